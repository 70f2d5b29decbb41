namespace Sollania.Contracts.Zonal;

using Sollania.Contracts.Thermal;

/// <summary>
/// Minimum and maximum values and segment duration range of an automatic staircase profile.
/// </summary>
public sealed record ZonalAutomaticRangeConfiguration
{
    /// <summary>
    /// Provenance text for every field in this record. Each range record carries its own copy.
    /// </summary>
    private const string Source = "Dimensionally converted educational engineering seed; not a calibrated value.";

    /// <summary>
    /// The unit is None because one record serves both steam consumption and fuel moisture, so the
    /// unit depends on which property holds it. The bounds allow negative values down to -1000.
    /// </summary>
    [ZonalConfigurationField(
        ThermalQuantityUnit.None,
        ZonalConfigurationMutability.HotMutable,
        -1000.0,
        1000.0,
        Source)]
    public required double MinimumValue { get; init; }

    [ZonalConfigurationField(
        ThermalQuantityUnit.None,
        ZonalConfigurationMutability.HotMutable,
        -1000.0,
        1000.0,
        Source)]
    public required double MaximumValue { get; init; }

    /// <summary>
    /// Both segment durations must lie between 0.01 s and 86400 s (one day), so a zero-length
    /// segment fails the declared range.
    /// </summary>
    [ZonalConfigurationField(
        ThermalQuantityUnit.Seconds,
        ZonalConfigurationMutability.HotMutable,
        0.01,
        86400.0,
        Source)]
    public required double MinimumSegmentSeconds { get; init; }

    [ZonalConfigurationField(
        ThermalQuantityUnit.Seconds,
        ZonalConfigurationMutability.HotMutable,
        0.01,
        86400.0,
        Source)]
    public required double MaximumSegmentSeconds { get; init; }
}

/// <summary>
/// Steam-consumption and fuel-moisture range configuration for the
/// automatic staircase scenario profile.
/// </summary>
public sealed record ZonalAutomaticScenarioConfiguration
{
    /// <summary>
    /// Automatic steam-consumption staircase range.
    /// </summary>
    public required ZonalAutomaticRangeConfiguration SteamConsumption { get; init; }

    /// <summary>
    /// Automatic fuel-moisture staircase range in percentage points.
    /// </summary>
    public required ZonalAutomaticRangeConfiguration FuelMoistureVariationPercent
    {
        // This property has no field attribute of its own. Its limits come from the attributes on
        // the nested range record.
        get;
        init;
    }
}

/// <summary>
/// Alarm thresholds and hysteresis.
/// </summary>
/// <param name="WaterLevelMinimumMillimetres">Lowest accepted drum level.</param>
/// <param name="WaterLevelMaximumMillimetres">Highest accepted drum level.</param>
/// <param name="PressureMinimumBarGauge">Lowest accepted drum pressure.</param>
/// <param name="PressureMaximumBarGauge">Highest accepted drum pressure.</param>
/// <param name="SuperheaterLowSuperheatAlarmKelvin">Minimum acceptable superheat.</param>
/// <param name="EconomizerLowSubcoolingAlarmKelvin">Minimum acceptable economizer subcooling.</param>
/// <param name="EconomizerMinimumTemperatureRiseAlarmKelvin">Minimum acceptable feed-water temperature rise.</param>
/// <param name="AirPreheaterMinimumTemperatureRiseAlarmKelvin">Minimum acceptable preheated-air temperature rise.</param>
/// <param name="TemperatureAlarmHysteresisKelvin">Hysteresis for low-approach and rise alarms.</param>
/// <param name="LowTemperatureAlarmKelvin">Low-temperature alarm threshold.</param>
public sealed record ZonalAlarmConfiguration
{
    /// <summary>
    /// Provenance text shared by every alarm field.
    /// </summary>
    private const string Source = "Dimensionally converted educational engineering seed; not a calibrated value.";

    /// <summary>
    /// The unit is None because the attribute has no millimetre unit. The symmetric range of
    /// ±100000 also accepts negative levels.
    /// </summary>
    [ZonalConfigurationField(
        ThermalQuantityUnit.None,
        ZonalConfigurationMutability.HotMutable,
        -100000.0,
        100000.0,
        Source)]
    public required double WaterLevelMinimumMillimetres { get; init; }

    [ZonalConfigurationField(
        ThermalQuantityUnit.None,
        ZonalConfigurationMutability.HotMutable,
        -100000.0,
        100000.0,
        Source)]
    public required double WaterLevelMaximumMillimetres { get; init; }

    /// <summary>
    /// The range is in gauge pressure, so the lower bound of -1 bar gauge sits close to a full
    /// vacuum against atmospheric pressure.
    /// </summary>
    [ZonalConfigurationField(
        ThermalQuantityUnit.BarGauge,
        ZonalConfigurationMutability.HotMutable,
        -1.0,
        1000.0,
        Source)]
    public required double PressureMinimumBarGauge { get; init; }

    [ZonalConfigurationField(
        ThermalQuantityUnit.BarGauge,
        ZonalConfigurationMutability.HotMutable,
        -1.0,
        1000.0,
        Source)]
    public required double PressureMaximumBarGauge { get; init; }

    /// <summary>
    /// These thresholds are temperature differences, so they use KelvinDifference, and a value of 0
    /// K is valid. Only LowTemperatureAlarmKelvin below is an absolute temperature.
    /// </summary>
    [ZonalConfigurationField(
        ThermalQuantityUnit.KelvinDifference,
        ZonalConfigurationMutability.HotMutable,
        0.0,
        100.0,
        Source)]
    public required double SuperheaterLowSuperheatAlarmKelvin { get; init; }

    [ZonalConfigurationField(
        ThermalQuantityUnit.KelvinDifference,
        ZonalConfigurationMutability.HotMutable,
        0.0,
        100.0,
        Source)]
    public required double EconomizerLowSubcoolingAlarmKelvin { get; init; }

    [ZonalConfigurationField(
        ThermalQuantityUnit.KelvinDifference,
        ZonalConfigurationMutability.HotMutable,
        0.0,
        100.0,
        Source)]
    public required double EconomizerMinimumTemperatureRiseAlarmKelvin { get; init; }

    [ZonalConfigurationField(
        ThermalQuantityUnit.KelvinDifference,
        ZonalConfigurationMutability.HotMutable,
        0.0,
        100.0,
        Source)]
    public required double AirPreheaterMinimumTemperatureRiseAlarmKelvin { get; init; }

    /// <summary>
    /// This single band is shared by the superheat, subcooling and temperature-rise alarms. It is
    /// limited to 0 to 100 K, the same range as those thresholds.
    /// </summary>
    [ZonalConfigurationField(
        ThermalQuantityUnit.KelvinDifference,
        ZonalConfigurationMutability.HotMutable,
        0.0,
        100.0,
        Source)]
    public required double TemperatureAlarmHysteresisKelvin { get; init; }

    /// <summary>
    /// This is an absolute temperature in Kelvin. The minimum of 1 K keeps it above absolute zero.
    /// For example, 273.15 K is 0 °C.
    /// </summary>
    [ZonalConfigurationField(
        ThermalQuantityUnit.Kelvin,
        ZonalConfigurationMutability.HotMutable,
        1.0,
        2000.0,
        Source)]
    public required double LowTemperatureAlarmKelvin { get; init; }
}
