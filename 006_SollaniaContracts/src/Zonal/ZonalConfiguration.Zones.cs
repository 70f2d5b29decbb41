/*
 * Records here hold the numeric parameters of a zonal thermal model: a furnace zone, a convective
 * pass, and a superheater train made of two stage records. Every property is required and
 * init-only, so an object initializer must set each one, and it cannot change afterwards. Being
 * records, two instances with equal values compare equal. Each numeric property carries a
 * ZonalConfigurationField attribute. It gives the unit, the ResetRequired mutability, two numbers
 * that in every field run from smaller to larger, and the shared source note.
 */
using Sollania.Contracts.Thermal;

namespace Sollania.Contracts.Zonal;

public sealed record ZonalFurnaceZoneConfiguration
{
    /// <summary>
    /// Each record keeps its own private copy of this note, so editing it here leaves the
    /// convective-pass record's text unchanged.
    /// </summary>
    private const string Source = "Uncalibrated engineering seed; requires external plant data and sensitivity analysis.";

    [ZonalConfigurationField(
        ThermalQuantityUnit.SquareMetres,
        ZonalConfigurationMutability.ResetRequired,
        0d,
        500d,
        Source)]
    public required double WaterwallsEffectiveRadiativeExchangeAreaSquareMetres { get; init; }

    [ZonalConfigurationField(
        ThermalQuantityUnit.SquareMetres,
        ZonalConfigurationMutability.ResetRequired,
        0d,
        100d,
        Source)]
    public required double EnvelopeEffectiveRadiativeExchangeAreaSquareMetres { get; init; }

    /// <summary>
    /// This conductance's lower value is 1, where the two radiative areas above start at 0.
    /// </summary>
    [ZonalConfigurationField(
        ThermalQuantityUnit.KilowattsPerKelvin,
        ZonalConfigurationMutability.ResetRequired,
        1d,
        60d,
        Source)]
    public required double WaterwallsGasConvectiveConductanceKwPerKelvin { get; init; }

    /// <summary>
    /// The unit is KelvinDifference, a temperature difference rather than an absolute temperature,
    /// with values from 5 to 40. The Evaporator2 approach in the convective pass uses the same unit
    /// and range.
    /// </summary>
    [ZonalConfigurationField(
        ThermalQuantityUnit.KelvinDifference,
        ZonalConfigurationMutability.ResetRequired,
        5d,
        40d,
        Source)]
    public required double WaterwallsMinimumApproachKelvin { get; init; }

    /// <summary>
    /// The lower value is 10 here, while the waterwall metal heat capacity below starts at 0.
    /// </summary>
    [ZonalConfigurationField(
        ThermalQuantityUnit.KilojoulesPerKelvin,
        ZonalConfigurationMutability.ResetRequired,
        10d,
        20000d,
        Source)]
    public required double EnvelopeHeatCapacityKjPerKelvin { get; init; }

    /// <summary>
    /// This envelope conductance may be 0, unlike GasToEnvelopeConductanceKwPerKelvin in the
    /// convective pass, which starts at 1.
    /// </summary>
    [ZonalConfigurationField(
        ThermalQuantityUnit.KilowattsPerKelvin,
        ZonalConfigurationMutability.ResetRequired,
        0d,
        100d,
        Source)]
    public required double EnvelopeGasConvectiveConductanceKwPerKelvin { get; init; }

    [ZonalConfigurationField(
        ThermalQuantityUnit.KilowattsPerKelvin,
        ZonalConfigurationMutability.ResetRequired,
        0d,
        30d,
        Source)]
    public required double EnvelopeLossConductanceKwPerKelvin { get; init; }

    [ZonalConfigurationField(
        ThermalQuantityUnit.KilojoulesPerKelvin,
        ZonalConfigurationMutability.ResetRequired,
        0d,
        30000d,
        Source)]
    public required double WaterwallsMetalHeatCapacityKjPerKelvin { get; init; }

    /// <summary>
    /// The range 1 to 1500 matches Evaporator2MetalToWaterConductanceKwPerKelvin.
    /// </summary>
    [ZonalConfigurationField(
        ThermalQuantityUnit.KilowattsPerKelvin,
        ZonalConfigurationMutability.ResetRequired,
        1d,
        1500d,
        Source)]
    public required double WaterwallsMetalToWaterConductanceKwPerKelvin { get; init; }
}

public sealed record ZonalConvectivePassConfiguration
{
    private const string Source = "Uncalibrated engineering seed; requires external plant data and sensitivity analysis.";

    [ZonalConfigurationField(
        ThermalQuantityUnit.KilowattsPerKelvin,
        ZonalConfigurationMutability.ResetRequired,
        1d,
        100d,
        Source)]
    public required double Evaporator2ConductanceKwPerKelvin { get; init; }

    [ZonalConfigurationField(
        ThermalQuantityUnit.KelvinDifference,
        ZonalConfigurationMutability.ResetRequired,
        5d,
        40d,
        Source)]
    public required double Evaporator2MinimumApproachKelvin { get; init; }

    /// <summary>
    /// This metal heat capacity starts at 1000, whereas the waterwall metal heat capacity in the
    /// furnace zone may be 0.
    /// </summary>
    [ZonalConfigurationField(
        ThermalQuantityUnit.KilojoulesPerKelvin,
        ZonalConfigurationMutability.ResetRequired,
        1000d,
        30000d,
        Source)]
    public required double Evaporator2MetalHeatCapacityKjPerKelvin { get; init; }

    [ZonalConfigurationField(
        ThermalQuantityUnit.KilowattsPerKelvin,
        ZonalConfigurationMutability.ResetRequired,
        1d,
        1500d,
        Source)]
    public required double Evaporator2MetalToWaterConductanceKwPerKelvin { get; init; }

    [ZonalConfigurationField(
        ThermalQuantityUnit.KilojoulesPerKelvin,
        ZonalConfigurationMutability.ResetRequired,
        10d,
        20000d,
        Source)]
    public required double EnvelopeHeatCapacityKjPerKelvin { get; init; }

    [ZonalConfigurationField(
        ThermalQuantityUnit.KilowattsPerKelvin,
        ZonalConfigurationMutability.ResetRequired,
        1d,
        40d,
        Source)]
    public required double GasToEnvelopeConductanceKwPerKelvin { get; init; }

    [ZonalConfigurationField(
        ThermalQuantityUnit.KilowattsPerKelvin,
        ZonalConfigurationMutability.ResetRequired,
        0d,
        30d,
        Source)]
    public required double EnvelopeLossConductanceKwPerKelvin { get; init; }
}

/// <summary>
/// The train holds no numbers or field attributes of its own. Both stages are required, so it
/// cannot be built without a primary and a final stage record.
/// </summary>
public sealed record ZonalSuperheaterTrainConfiguration
{
    public required ZonalSuperheaterStageConfiguration PrimarySuperheater { get; init; }

    public required ZonalSuperheaterStageConfiguration FinalSuperheater { get; init; }
}
