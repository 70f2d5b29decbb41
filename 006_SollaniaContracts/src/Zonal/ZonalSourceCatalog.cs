/*
 * Three immutable configuration records for a zonal thermal model: heat recovery (economizer and
 * air preheater), the stack shell, and the surrounding environment. Each property is required and
 * init-only, so a caller must set every value when creating the record and cannot change it later;
 * a with-expression makes a new record instead. Every property carries ZonalConfigurationField
 * metadata giving its unit, the ResetRequired mutability and the shared Source note, and numeric
 * properties also pass a pair of numbers.
 */
namespace Sollania.Contracts.Zonal;

public sealed record ZonalHeatRecoveryConfiguration
{
    /// <summary>
    /// This private text is repeated in each record, so editing one copy leaves the other two
    /// records unchanged.
    /// </summary>
    private const string Source = "Uncalibrated engineering seed; requires external plant data and sensitivity analysis.";

    /// <summary>
    /// The non-numeric settings (the series order and both enable flags) pass
    /// ThermalQuantityUnit.None and leave out the number pair. They name assumptionSource
    /// explicitly because, in the numeric calls, that argument's position comes after the pair.
    /// </summary>
    [ZonalConfigurationField(Thermal.ThermalQuantityUnit.None, ZonalConfigurationMutability.ResetRequired, assumptionSource: Source)]
    public required HeatRecoverySeriesOrder SeriesOrder { get; init; }

    [ZonalConfigurationField(Thermal.ThermalQuantityUnit.None, ZonalConfigurationMutability.ResetRequired, assumptionSource: Source)]
    public required bool EconomizerEnabled { get; init; }

    [ZonalConfigurationField(
        Thermal.ThermalQuantityUnit.KilowattsPerKelvin,
        ZonalConfigurationMutability.ResetRequired,
        1d,
        40d,
        Source)]
    public required double EconomizerConductanceKwPerKelvin { get; init; }

    /// <summary>
    /// KelvinDifference tags a temperature gap, not an absolute temperature, so 5 and 40 stand for
    /// the same span in kelvin or degrees Celsius.
    /// </summary>
    [ZonalConfigurationField(
        Thermal.ThermalQuantityUnit.KelvinDifference,
        ZonalConfigurationMutability.ResetRequired,
        5d,
        40d,
        Source)]
    public required double EconomizerSaturationSubcoolingMarginKelvin { get; init; }

    [ZonalConfigurationField(
        Thermal.ThermalQuantityUnit.KelvinDifference,
        ZonalConfigurationMutability.ResetRequired,
        5d,
        40d,
        Source)]
    public required double EconomizerMinimumGasToFeedApproachKelvin { get; init; }

    [ZonalConfigurationField(
        Thermal.ThermalQuantityUnit.KilojoulesPerKelvin,
        ZonalConfigurationMutability.ResetRequired,
        10d,
        500d,
        Source)]
    public required double EconomizerLineHeatCapacityKjPerKelvin { get; init; }

    [ZonalConfigurationField(Thermal.ThermalQuantityUnit.None, ZonalConfigurationMutability.ResetRequired, assumptionSource: Source)]
    public required bool AirPreheaterEnabled { get; init; }

    [ZonalConfigurationField(
        Thermal.ThermalQuantityUnit.KilowattsPerKelvin,
        ZonalConfigurationMutability.ResetRequired,
        1d,
        200d,
        Source)]
    public required double AirPreheaterConductanceKwPerKelvin { get; init; }

    [ZonalConfigurationField(
        Thermal.ThermalQuantityUnit.KelvinDifference,
        ZonalConfigurationMutability.ResetRequired,
        5d,
        40d,
        Source)]
    public required double AirPreheaterMinimumApproachKelvin { get; init; }

    /// <summary>
    /// With the 273.15 offset, the pair 323.15 and 873.15 equals 50 °C and 600 °C.
    /// </summary>
    [ZonalConfigurationField(
        Thermal.ThermalQuantityUnit.Kelvin,
        ZonalConfigurationMutability.ResetRequired,
        323.15d,
        873.15d,
        Source)]
    public required double AirPreheaterMaximumOutletTemperatureKelvin { get; init; }

    [ZonalConfigurationField(
        Thermal.ThermalQuantityUnit.KilojoulesPerKelvin,
        ZonalConfigurationMutability.ResetRequired,
        10d,
        500d,
        Source)]
    public required double AirPreheaterLineHeatCapacityKjPerKelvin { get; init; }
}

/// <summary>
/// Stack shell settings: shell heat capacity, gas-to-shell and shell-loss conductances, and an exit
/// temperature.
/// </summary>
public sealed record ZonalStackConfiguration
{
    private const string Source = "Uncalibrated engineering seed; requires external plant data and sensitivity analysis.";

    [ZonalConfigurationField(
        Thermal.ThermalQuantityUnit.KilojoulesPerKelvin,
        ZonalConfigurationMutability.ResetRequired,
        5d,
        5000d,
        Source)]
    public required double ShellHeatCapacityKjPerKelvin { get; init; }

    [ZonalConfigurationField(
        Thermal.ThermalQuantityUnit.KilowattsPerKelvin,
        ZonalConfigurationMutability.ResetRequired,
        1d,
        100d,
        Source)]
    public required double GasToShellConductanceKwPerKelvin { get; init; }

    /// <summary>
    /// Unlike the other conductances in these records, this pair starts at 0 rather than 1.
    /// </summary>
    [ZonalConfigurationField(
        Thermal.ThermalQuantityUnit.KilowattsPerKelvin,
        ZonalConfigurationMutability.ResetRequired,
        0d,
        40d,
        Source)]
    public required double ShellLossConductanceKwPerKelvin { get; init; }

    /// <summary>
    /// The pair 363.15 and 473.15 equals 90 °C and 200 °C.
    /// </summary>
    [ZonalConfigurationField(
        Thermal.ThermalQuantityUnit.Kelvin,
        ZonalConfigurationMutability.ResetRequired,
        363.15d,
        473.15d,
        Source)]
    public required double MinimumExitTemperatureKelvin { get; init; }
}

/// <summary>
/// Ambient conditions around the plant: air temperature and absolute atmospheric pressure.
/// </summary>
public sealed record ZonalEnvironmentConfiguration
{
    private const string Source = "Uncalibrated engineering seed; requires external plant data and sensitivity analysis.";

    /// <summary>
    /// The pair 263.15 and 323.15 equals -10 °C and 50 °C.
    /// </summary>
    [ZonalConfigurationField(
        Thermal.ThermalQuantityUnit.Kelvin,
        ZonalConfigurationMutability.ResetRequired,
        263.15d,
        323.15d,
        Source)]
    public required double AmbientTemperatureKelvin { get; init; }

    /// <summary>
    /// The pressure is absolute, not gauge, and the pair 80 to 110 kPa includes standard sea-level
    /// pressure of 101.325 kPa.
    /// </summary>
    [ZonalConfigurationField(
        Thermal.ThermalQuantityUnit.KilopascalsAbsolute,
        ZonalConfigurationMutability.ResetRequired,
        80d,
        110d,
        Source)]
    public required double AtmosphericPressureKpaAbsolute { get; init; }
}
