/*
 * Groups a zonal boiler setup into immutable records: plant identity strings, fuel-side and
 * feedwater-side operating values, and PID gain sets, with the controller record pairing one PID
 * set for water level and one for pressure. Each annotated property gets a ZonalConfigurationField
 * attribute holding a unit, the HotMutable mutability, a lower and upper bound for numeric fields,
 * and a source note. Every property is required and init-only, so an instance must be built with
 * all values set and cannot be changed afterwards.
 */
using Sollania.Contracts.Thermal;

namespace Sollania.Contracts.Zonal;

public sealed record ZonalPlantInformationConfiguration
{
    /// <summary>
    /// Passed as the last attribute argument on all three identity fields, so they share one note;
    /// the other records declare their own Source constants.
    /// </summary>
    private const string Source = "Uncalibrated engineering seed; requires external plant data and sensitivity analysis.";

    [ZonalConfigurationField(ThermalQuantityUnit.None, ZonalConfigurationMutability.HotMutable, Source)]
    public required string CustomerName { get; init; }

    [ZonalConfigurationField(ThermalQuantityUnit.None, ZonalConfigurationMutability.HotMutable, Source)]
    public required string BoilerId { get; init; }

    [ZonalConfigurationField(ThermalQuantityUnit.None, ZonalConfigurationMutability.HotMutable, Source)]
    public required string CreationDate { get; init; }
}

public sealed record ZonalFuelOperationConfiguration
{
    private const string Source = "Dimensionally converted educational engineering seed; not a calibrated value.";

    [ZonalConfigurationField(ThermalQuantityUnit.None, ZonalConfigurationMutability.HotMutable, Source)]
    public required FuelKind Kind { get; init; }

    [ZonalConfigurationField(ThermalQuantityUnit.None, ZonalConfigurationMutability.HotMutable, Source)]
    public required FuelFlowUnit DisplayFlowUnit { get; init; }

    /// <summary>
    /// Bounded from 0.001 to 5,000, so the lower limit excludes zero while still allowing very
    /// light fluids.
    /// </summary>
    [ZonalConfigurationField(
        ThermalQuantityUnit.None,
        ZonalConfigurationMutability.HotMutable,
        0.001d,
        5_000.0d,
        Source)]
    public required double DisplayDensityKgPerCubicMetre { get; init; }

    /// <summary>
    /// Each excess air ratio is bounded separately from 1.0 to 5.0, and nothing here requires the
    /// full-load value to sit above or below the minimum-load value.
    /// </summary>
    [ZonalConfigurationField(
        ThermalQuantityUnit.Ratio,
        ZonalConfigurationMutability.HotMutable,
        1.0d,
        5.0d,
        Source)]
    public required double MinimumLoadExcessAirRatio { get; init; }

    [ZonalConfigurationField(
        ThermalQuantityUnit.Ratio,
        ZonalConfigurationMutability.HotMutable,
        1.0d,
        5.0d,
        Source)]
    public required double FullLoadExcessAirRatio { get; init; }

    /// <summary>
    /// Both actuator time constants share the range 0.001 to 30 seconds, so neither can be zero.
    /// </summary>
    [ZonalConfigurationField(
        ThermalQuantityUnit.Seconds,
        ZonalConfigurationMutability.HotMutable,
        0.001d,
        30.0d,
        Source)]
    public required double ActuatorPrimaryTimeConstantSeconds { get; init; }

    [ZonalConfigurationField(
        ThermalQuantityUnit.Seconds,
        ZonalConfigurationMutability.HotMutable,
        0.001d,
        30.0d,
        Source)]
    public required double ActuatorSecondaryTimeConstantSeconds { get; init; }

    /// <summary>
    /// Tagged as a ratio per second and bounded from 0.01 to 100.
    /// </summary>
    [ZonalConfigurationField(
        ThermalQuantityUnit.Ratio,
        ZonalConfigurationMutability.HotMutable,
        0.01d,
        100.0d,
        Source)]
    public required double ActuatorSlewPerSecond { get; init; }
}

public sealed record ZonalFeedwaterOperationConfiguration
{
    private const string Source = "Dimensionally converted educational engineering seed; not a calibrated value.";

    /// <summary>
    /// Its lower bound of 0.0 allows a zero maximum command, and its source note is a literal
    /// string rather than this record's Source constant.
    /// </summary>
    [ZonalConfigurationField(
        ThermalQuantityUnit.KilogramsPerSecond,
        ZonalConfigurationMutability.HotMutable,
        0.0d,
        1000.0d,
        "AssumedEngineeringDesign")]
    public required double MaximumCommandMassFlowKgPerSecond { get; init; }

    [ZonalConfigurationField(
        ThermalQuantityUnit.Seconds,
        ZonalConfigurationMutability.HotMutable,
        0.001d,
        30.0d,
        Source)]
    public required double ActuatorPrimaryTimeConstantSeconds { get; init; }

    [ZonalConfigurationField(
        ThermalQuantityUnit.Seconds,
        ZonalConfigurationMutability.HotMutable,
        0.001d,
        30.0d,
        Source)]
    public required double ActuatorSecondaryTimeConstantSeconds { get; init; }
}

public sealed record ZonalPidConfiguration
{
    private const string Source = "Dimensionally converted educational engineering seed; not a calibrated value.";

    /// <summary>
    /// The proportional, integral and derivative gains all range from -10,000 to 10,000, so a
    /// negative gain can be configured.
    /// </summary>
    [ZonalConfigurationField(
        ThermalQuantityUnit.Ratio,
        ZonalConfigurationMutability.HotMutable,
        -10_000.0d,
        10_000.0d,
        Source)]
    public required double ProportionalGain { get; init; }

    [ZonalConfigurationField(
        ThermalQuantityUnit.Ratio,
        ZonalConfigurationMutability.HotMutable,
        -10_000.0d,
        10_000.0d,
        Source)]
    public required double IntegralGain { get; init; }

    [ZonalConfigurationField(
        ThermalQuantityUnit.Ratio,
        ZonalConfigurationMutability.HotMutable,
        -10_000.0d,
        10_000.0d,
        Source)]
    public required double DerivativeGain { get; init; }

    /// <summary>
    /// Unlike the other three gains, this one cannot be negative; its range starts at 0.0.
    /// </summary>
    [ZonalConfigurationField(
        ThermalQuantityUnit.Ratio,
        ZonalConfigurationMutability.HotMutable,
        0.0d,
        10_000.0d,
        Source)]
    public required double AntiWindupGain { get; init; }
}

/// <summary>
/// Its two properties have no field attribute; only their nested PID values carry units, bounds and
/// a source note.
/// </summary>
public sealed record ZonalControllerConfiguration
{
    public required ZonalPidConfiguration WaterLevel { get; init; }

    public required ZonalPidConfiguration Pressure { get; init; }
}
