/*
 * Defines three immutable configuration records (safety valve, auxiliary equipment and control
 * dynamics) whose properties are all `required` and `init`-only, so each must be set when the
 * record is created. A `ZonalConfigurationField` attribute tags every property with a unit, a
 * mutability class and the record's `Source` note. Numeric properties also pass two bounds, while
 * the enum-valued ones pass none. Every safety-valve setting is marked `ResetRequired`; the
 * auxiliary and control-dynamics settings are marked `HotMutable`.
 */
using Sollania.Contracts.Thermal;

namespace Sollania.Contracts.Zonal;

public sealed record ZonalSafetyValveConfiguration
{
    /// <summary>
    /// A private constant in each record, so the other two records repeat the same text rather than
    /// sharing one.
    /// </summary>
    const string Source = "Uncalibrated engineering seed; requires external plant data and sensitivity analysis.";
    [ZonalConfigurationField(ThermalQuantityUnit.SquareMetres, ZonalConfigurationMutability.ResetRequired, 0.00001, 1.0, Source)]
    public required double MaximumAreaSquareMetres { get; init; }
    /// <summary>
    /// Enum-valued, so this attribute takes no numeric bounds; the same applies to `Mode`.
    /// </summary>
    [ZonalConfigurationField(ThermalQuantityUnit.None, ZonalConfigurationMutability.ResetRequired, Source)]
    public required ValveCharacteristic Characteristic { get; init; }
    [ZonalConfigurationField(ThermalQuantityUnit.Fraction, ZonalConfigurationMutability.ResetRequired, 0.01, 1.0, Source)]
    public required double DischargeCoefficient { get; init; }
    /// <summary>
    /// The lower bound of 1.01 keeps the ratio strictly above 1.
    /// </summary>
    [ZonalConfigurationField(ThermalQuantityUnit.Ratio, ZonalConfigurationMutability.ResetRequired, 1.01, 2.0, Source)]
    public required double HeatCapacityRatio { get; init; }
    [ZonalConfigurationField(ThermalQuantityUnit.Seconds, ZonalConfigurationMutability.ResetRequired, 0.001, 60.0, Source)]
    public required double ActuatorTimeConstantSeconds { get; init; }
    [ZonalConfigurationField(ThermalQuantityUnit.None, ZonalConfigurationMutability.ResetRequired, Source)]
    public required SafetyMode Mode { get; init; }
    [ZonalConfigurationField(ThermalQuantityUnit.KilopascalsAbsolute, ZonalConfigurationMutability.ResetRequired, 1, 22000, Source)]
    public required double SetPressureKpaAbsolute { get; init; }
    /// <summary>
    /// The upper bound of 0.99 excludes a blowdown fraction of exactly 1.
    /// </summary>
    [ZonalConfigurationField(ThermalQuantityUnit.Fraction, ZonalConfigurationMutability.ResetRequired, 0, 0.99, Source)]
    public required double BlowdownFraction { get; init; }
    /// <summary>
    /// Uses the same 1 to 22000 kPa absolute bounds as `SetPressureKpaAbsolute`.
    /// </summary>
    [ZonalConfigurationField(ThermalQuantityUnit.KilopascalsAbsolute, ZonalConfigurationMutability.ResetRequired, 1, 22000, Source)]
    public required double SinkPressureKpaAbsolute { get; init; }
    [ZonalConfigurationField(ThermalQuantityUnit.Fraction, ZonalConfigurationMutability.ResetRequired, 0.01, 1.0, Source)]
    public required double MaximumLiftFraction { get; init; }
    [ZonalConfigurationField(ThermalQuantityUnit.Fraction, ZonalConfigurationMutability.ResetRequired, 0.0, 1.0, Source)]
    public required double LiftMidpointOverpressureFraction { get; init; }
    [ZonalConfigurationField(ThermalQuantityUnit.Ratio, ZonalConfigurationMutability.ResetRequired, 0.01, 10000.0, Source)]
    public required double LiftSlope { get; init; }
    /// <summary>
    /// Like `HeatCapacityRatio`, this ratio has a lower bound of 1.01, which excludes 1.
    /// </summary>
    [ZonalConfigurationField(ThermalQuantityUnit.Ratio, ZonalConfigurationMutability.ResetRequired, 1.01, 1000.0, Source)]
    public required double EqualPercentageRange { get; init; }
}

public sealed record ZonalAuxiliaryEquipmentConfiguration
{
    const string Source = "Uncalibrated engineering seed; requires external plant data and sensitivity analysis.";
    /// <summary>
    /// Marked `HotMutable`, unlike the valve settings, and its range starts at 0.0, so a zero
    /// maximum flow is within bounds.
    /// </summary>
    [ZonalConfigurationField(ThermalQuantityUnit.KilogramsPerSecond, ZonalConfigurationMutability.HotMutable, 0.0, 1000.0, Source)]
    public required double BlowdownValveMaximumMassFlowKgPerSecond { get; init; }
}

public sealed record ZonalControlDynamicsConfiguration
{
    const string Source = "Uncalibrated engineering seed; requires external plant data and sensitivity analysis.";
    /// <summary>
    /// The 0.001 lower bound excludes a zero time constant.
    /// </summary>
    [ZonalConfigurationField(ThermalQuantityUnit.Seconds, ZonalConfigurationMutability.HotMutable, 0.001, 3600.0, Source)]
    public required double PressureSetpointTrackingTimeConstantSeconds { get; init; }
    [ZonalConfigurationField(ThermalQuantityUnit.Fraction, ZonalConfigurationMutability.HotMutable, 0.001, 1.0, Source)]
    public required double WaterLevelControlSpanFraction { get; init; }
}
