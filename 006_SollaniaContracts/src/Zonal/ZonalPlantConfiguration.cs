/*
 * Declares two immutable configuration records for a zonal thermal plant model: one holds solver
 * numerics such as step size, iteration limits and tolerances, and the other holds a condenser's
 * design values. Every property is required and init-only, so an object initializer must set all
 * of them, and none can change afterwards. Each property carries a ZonalConfigurationField
 * attribute. It gives the quantity's unit, the ResetRequired mutability, two numeric arguments and
 * a source text. Any use of that metadata happens in code that reads the attribute.
 */
using Sollania.Contracts.Thermal;

namespace Sollania.Contracts.Zonal;

public sealed record ZonalNumericsConfiguration
{
    /// <summary>
    /// Every numerics field cites this text as its source. It has to be a const so that it can be
    /// passed as an attribute argument.
    /// </summary>
    private const string Source =
        "Approved numerical gate seed; requires convergence campaign before promotion.";

    /// <summary>
    /// Both numeric arguments are 0.02 here. In every other field of both records, the first
    /// argument is smaller than the second.
    /// </summary>
    [ZonalConfigurationField(ThermalQuantityUnit.Seconds,
        ZonalConfigurationMutability.ResetRequired,
        0.02, 0.02,
        Source)]
    public required double MacroStepSeconds { get; init; }

    [ZonalConfigurationField(ThermalQuantityUnit.Kilowatts,
        ZonalConfigurationMutability.ResetRequired,
        0.1, 10.0,
        Source)]
    public required double MinimumBalanceReferencePowerKw { get; init; }

    [ZonalConfigurationField(ThermalQuantityUnit.KilogramsPerSecond,
        ZonalConfigurationMutability.ResetRequired,
        1e-08, 0.01,
        Source)]
    public required double InactiveHotGasMassFlowKgPerSecond { get; init; }

    [ZonalConfigurationField(ThermalQuantityUnit.Kilowatts,
        ZonalConfigurationMutability.ResetRequired,
        0.001, 0.1,
        Source)]
    public required double UnitBalanceAbsoluteToleranceKw { get; init; }
    /// <summary>
    /// Iteration limits are int values with the Count unit, so their numeric arguments are whole
    /// numbers, 16 and 128 for furnace coupling.
    /// </summary>
    [ZonalConfigurationField(ThermalQuantityUnit.Count,
        ZonalConfigurationMutability.ResetRequired, 16,
        128, Source)]
    public required int MaximumFurnaceCouplingIterations { get; init; }
    [ZonalConfigurationField(ThermalQuantityUnit.Fraction,
        ZonalConfigurationMutability.ResetRequired,
        1e-12, 0.0001, Source)]
    public required double FurnaceCouplingRelativeTolerance { get; init; }
    [ZonalConfigurationField(ThermalQuantityUnit.Count,
        ZonalConfigurationMutability.ResetRequired, 1,
        16, Source)]
    public required int MaximumPredictorCorrectorIterations { get; init; }
    [ZonalConfigurationField(ThermalQuantityUnit.Fraction,
        ZonalConfigurationMutability.ResetRequired,
        1e-09, 0.0001, Source)]
    public required double PredictorCorrectorRelativeTolerance { get; init; }
    [ZonalConfigurationField(ThermalQuantityUnit.Count,
        ZonalConfigurationMutability.ResetRequired, 1,
        64, Source)]
    public required int MaximumInternalSubsteps { get; init; }
    [ZonalConfigurationField(ThermalQuantityUnit.Count,
        ZonalConfigurationMutability.ResetRequired, 1,
        48, Source)]
    public required int MaximumSteamOutletCouplingIterations { get; init; }
    [ZonalConfigurationField(ThermalQuantityUnit.Fraction,
        ZonalConfigurationMutability.ResetRequired,
        1e-12, 0.0001, Source)]
    public required double SteamOutletCouplingRelativeTolerance { get; init; }
}

/// <summary>
/// Unlike the numerics record, each field here repeats the literal source text instead of using a
/// shared constant. The first numeric arguments are either 0.0 or a small positive floor.
/// </summary>
public sealed record ZonalSweetwaterCondenserConfiguration
{
    [ZonalConfigurationField(ThermalQuantityUnit.KilowattsPerKelvin,
        ZonalConfigurationMutability.ResetRequired, 0.0,
        1_000_000.0, "AssumedEngineeringDesign")]
    public required double OverallConductanceKwPerKelvin { get; init; }
    [ZonalConfigurationField(ThermalQuantityUnit.KilogramsPerSecond,
        ZonalConfigurationMutability.ResetRequired, 1e-06,
        1000.0, "AssumedEngineeringDesign")]
    public required double MaximumCondensateMassFlowKgPerSecond { get; init; }
    /// <summary>
    /// By its unit, this resistance multiplies a squared mass flow to give a pressure in kPa. For
    /// example, 10 at 2 kg/s gives 10 × 4 = 40 kPa.
    /// </summary>
    [ZonalConfigurationField(ThermalQuantityUnit.KilopascalsPerMassFlowSquared,
        ZonalConfigurationMutability.ResetRequired, 0.0,
        1_000_000.0, "AssumedEngineeringDesign")]
    public required double SteamExtractionResistanceKpaPerMassFlowSquared { get; init; }
    [ZonalConfigurationField(ThermalQuantityUnit.KilopascalsPerMassFlowSquared,
        ZonalConfigurationMutability.ResetRequired, 0.0,
        1_000_000.0, "AssumedEngineeringDesign")]
    public required double ColdSideResistanceKpaPerMassFlowSquared { get; init; }
    /// <summary>
    /// This field and the two subcooling minimums below share the 0.001 and 100.0 arguments in the
    /// KelvinDifference unit.
    /// </summary>
    [ZonalConfigurationField(ThermalQuantityUnit.KelvinDifference,
        ZonalConfigurationMutability.ResetRequired, 0.001,
        100.0, "AssumedEngineeringDesign")]
    public required double MinimumApproachKelvin { get; init; }
    [ZonalConfigurationField(ThermalQuantityUnit.KelvinDifference,
        ZonalConfigurationMutability.ResetRequired, 0.001,
        100.0, "AssumedEngineeringDesign")]
    public required double MinimumCondensateSubcoolingKelvin { get; init; }
    [ZonalConfigurationField(ThermalQuantityUnit.KelvinDifference,
        ZonalConfigurationMutability.ResetRequired, 0.001,
        100.0, "AssumedEngineeringDesign")]
    public required double MinimumFeedwaterOutletSubcoolingKelvin { get; init; }
}
