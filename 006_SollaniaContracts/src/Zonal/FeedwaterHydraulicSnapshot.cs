/*
 * Holds one immutable set of feedwater hydraulic results as a sealed record, so two instances
 * compare equal by value across all listed properties. Every property is required and init-only. A
 * producer must set each one in a single object initializer, and nothing can change it afterwards.
 * Changed copies come only from a with expression.
 */
using System.Collections.Immutable;

namespace Sollania.Contracts.Zonal;

public sealed record FeedwaterHydraulicSnapshot
{
    public required double TotalMassFlowKgPerSecond { get; init; }
    public required double CollectorPressureKpaAbsolute { get; init; }
    /// <summary>
    /// The limit texts and Regime are stored as plain strings, and nothing in this record parses or
    /// checks what they contain.
    /// </summary>
    public required string CommonLimits { get; init; }
    public required string FeedwaterLimits { get; init; }
    public required int SolverEvaluationCount { get; init; }
    public required int HydraulicSolveCount { get; init; }
    /// <summary>
    /// Spray and Losses are nested snapshots, and the record's generated equality compares them
    /// through their own Equals implementations.
    /// </summary>
    public required SprayHydraulicSnapshot Spray { get; init; }
    public required string Regime { get; init; }
    public required double SourcePressureKpaAbsolute { get; init; }
    public required double SourceDensityKgPerCubicMetre { get; init; }
    public required double SourceHeightAbovePumpMetres { get; init; }
    public required double SourceAvailableMassKg { get; init; }
    public required double SourceSolidsPpm { get; init; }
    public required double NpshAvailableMetres { get; init; }
    public required double NpshRequiredMetres { get; init; }
    public required double NpshMarginMetres { get; init; }
    public required double DrumPressureUsedKpaAbsolute { get; init; }
    /// <summary>
    /// The attempted values are non-nullable, while the matching suction, discharge and
    /// differential pressures below are nullable, so a snapshot can carry attempted figures even
    /// when those results are null.
    /// </summary>
    public required double AttemptedMassFlowKgPerSecond { get; init; }
    public required double AttemptedSuctionPressureKpaAbsolute { get; init; }
    public required double AttemptedPumpDifferentialPressureKpa { get; init; }
    public required double MassFlowKgPerSecond { get; init; }
    public required double? SuctionPressureKpaAbsolute { get; init; }
    public required double? DischargePressureKpaAbsolute { get; init; }
    public required double? PumpDifferentialPressureKpa { get; init; }
    public required double? PressureMarginKpa { get; init; }
    public required double? HydraulicResidualKpa { get; init; }
    public required double? HeldBoundaryDifferentialKpa { get; init; }
    public required FeedwaterPressureLossSnapshot Losses { get; init; }
    public required double? SourceSpecificEnthalpyKjPerKg { get; init; }
    public required double? SuctionTemperatureKelvin { get; init; }
    public required double? DischargeSpecificEnthalpyKjPerKg { get; init; }
    public required double? DeliverySpecificEnthalpyKjPerKg { get; init; }
    public required double HydraulicPowerKw { get; init; }
    public required double SourceElevationPowerKw { get; init; }
    public required double WaterPowerKw { get; init; }
    public required double PumpDissipationPowerKw { get; init; }
    public required double ShaftPowerKw { get; init; }
    public required double ElectricalPowerKw { get; init; }
    public required double MotorLossPowerKw { get; init; }
    public required double ElevationPowerKw { get; init; }
    /// <summary>
    /// Only these two energy residuals may be null; the electrical, shaft and mass residuals at the
    /// end always hold a number.
    /// </summary>
    public required double? PumpEnergyResidualKw { get; init; }
    public required double? CircuitEnergyResidualKw { get; init; }
    public required bool IsWithinDomain { get; init; }
    public required bool HasMaterialFlow { get; init; }
    public required double ElectricalEnergyResidualKw { get; init; }
    public required double ShaftEnergyResidualKw { get; init; }
    public required double MassResidualKgPerSecond { get; init; }
}
