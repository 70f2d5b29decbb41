/*
 * Holds one zone's instrument display and range settings as an immutable record whose properties
 * must all be set when it is created. Each property carries a ZonalConfigurationField attribute
 * giving its unit, HotMutable mutability, an allowed lower and upper bound, and the shared
 * provenance note.
 */
using Sollania.Contracts.Thermal;

namespace Sollania.Contracts.Zonal;

public sealed record ZonalInstrumentationConfiguration
{
    /// <summary>
    /// Every field cites this same note, so every value here is an uncalibrated starting figure.
    /// </summary>
    private const string Source = "Uncalibrated engineering seed; requires external plant data and sensitivity analysis.";

    [ZonalConfigurationField(ThermalQuantityUnit.KilogramsPerSecond, ZonalConfigurationMutability.HotMutable, 0.0d, 10000.0d, Source)]
    public required double SteamFlowMinimumKgPerSecond { get; init; }

    /// <summary>
    /// This maximum's lower bound of 0.001, against 0.0 for the minimum, keeps the top of the flow
    /// range above zero.
    /// </summary>
    [ZonalConfigurationField(ThermalQuantityUnit.KilogramsPerSecond, ZonalConfigurationMutability.HotMutable, 0.001d, 10000.0d, Source)]
    public required double SteamFlowMaximumKgPerSecond { get; init; }

    /// <summary>
    /// Gauge pressure is measured from atmospheric, so a lower bound of -1 bar gauge allows
    /// readings down to about full vacuum.
    /// </summary>
    [ZonalConfigurationField(ThermalQuantityUnit.BarGauge, ZonalConfigurationMutability.HotMutable, -1.0d, 1000.0d, Source)]
    public required double PressureGaugeDisplayMinimumBarGauge { get; init; }

    [ZonalConfigurationField(ThermalQuantityUnit.BarGauge, ZonalConfigurationMutability.HotMutable, 0.001d, 1000.0d, Source)]
    public required double PressureGaugeDisplayMaximumBarGauge { get; init; }

    /// <summary>
    /// The property is an int, but the attribute takes double bounds, so the 2 to 100 range is
    /// written as 2.0 and 100.0.
    /// </summary>
    [ZonalConfigurationField(ThermalQuantityUnit.None, ZonalConfigurationMutability.HotMutable, 2.0d, 100.0d, Source)]
    public required int PressureGaugeMajorTickCount { get; init; }

    [ZonalConfigurationField(ThermalQuantityUnit.None, ZonalConfigurationMutability.HotMutable, 0.0d, 20.0d, Source)]
    public required int PressureGaugeMinorTicksPerMajor { get; init; }

    /// <summary>
    /// The green and red band limits share the display scale's bounds of -1 to 1000 bar gauge.
    /// </summary>
    [ZonalConfigurationField(ThermalQuantityUnit.BarGauge, ZonalConfigurationMutability.HotMutable, -1.0d, 1000.0d, Source)]
    public required double PressureGaugeGreenRangeStartBarGauge { get; init; }

    [ZonalConfigurationField(ThermalQuantityUnit.BarGauge, ZonalConfigurationMutability.HotMutable, -1.0d, 1000.0d, Source)]
    public required double PressureGaugeGreenRangeEndBarGauge { get; init; }

    [ZonalConfigurationField(ThermalQuantityUnit.BarGauge, ZonalConfigurationMutability.HotMutable, -1.0d, 1000.0d, Source)]
    public required double PressureGaugeRedRangeStartBarGauge { get; init; }

    [ZonalConfigurationField(ThermalQuantityUnit.BarGauge, ZonalConfigurationMutability.HotMutable, -1.0d, 1000.0d, Source)]
    public required double PressureGaugeRedRangeEndBarGauge { get; init; }

    /// <summary>
    /// 273.15 K to 1073.15 K is 0 °C to 800 °C.
    /// </summary>
    [ZonalConfigurationField(ThermalQuantityUnit.Kelvin, ZonalConfigurationMutability.HotMutable, 273.15d, 1073.15d, Source)]
    public required double SteamTemperatureMinimumKelvin { get; init; }

    [ZonalConfigurationField(ThermalQuantityUnit.Kelvin, ZonalConfigurationMutability.HotMutable, 273.15d, 1073.15d, Source)]
    public required double SteamTemperatureMaximumKelvin { get; init; }

    [ZonalConfigurationField(ThermalQuantityUnit.KilogramsPerSecond, ZonalConfigurationMutability.HotMutable, 0.0d, 10000.0d, Source)]
    public required double ProductionFlowMinimumKgPerSecond { get; init; }

    [ZonalConfigurationField(ThermalQuantityUnit.KilogramsPerSecond, ZonalConfigurationMutability.HotMutable, 0.001d, 10000.0d, Source)]
    public required double ProductionFlowMaximumKgPerSecond { get; init; }

    /// <summary>
    /// The lower bound of 0.000001 keeps this maximum strictly positive, while other fraction
    /// fields may be 0.
    /// </summary>
    [ZonalConfigurationField(ThermalQuantityUnit.Fraction, ZonalConfigurationMutability.HotMutable, 0.000001d, 1.0d, Source)]
    public required double GlobalQualityMaximumFraction { get; init; }

    [ZonalConfigurationField(ThermalQuantityUnit.Fraction, ZonalConfigurationMutability.HotMutable, 0.0d, 1.0d, Source)]
    public required double OutletQualityMinimumFraction { get; init; }

    /// <summary>
    /// Unlike the other fraction fields, this upper bound allows values up to 2.0.
    /// </summary>
    [ZonalConfigurationField(ThermalQuantityUnit.Fraction, ZonalConfigurationMutability.HotMutable, 0.0d, 2.0d, Source)]
    public required double OutletQualityMaximumFraction { get; init; }
}
