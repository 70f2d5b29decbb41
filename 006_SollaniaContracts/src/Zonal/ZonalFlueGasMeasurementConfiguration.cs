/*
 * Holds the settings for measuring flue-gas oxygen and trimming on it: reference temperature and
 * pressure, oxygen setpoints for natural gas and biomass, analyzer filter and delay, and the
 * oxygen trim's gains and limits. Each value is a required, init-only double whose field attribute
 * gives a unit, a mutability class, a numeric pair and the shared source note.
 */
using Sollania.Contracts.Thermal;

namespace Sollania.Contracts.Zonal;

public sealed record ZonalFlueGasMeasurementConfiguration
{
    private const string Source =
        "Uncalibrated engineering seed; requires external plant data and sensitivity analysis.";

    [ZonalConfigurationField(
        ThermalQuantityUnit.Kelvin,
        ZonalConfigurationMutability.ResetRequired,
        200d,
        2000d,
        Source)]
    public required double ReferenceTemperatureKelvin { init; get; }

    [ZonalConfigurationField(
        ThermalQuantityUnit.KilopascalsAbsolute,
        ZonalConfigurationMutability.ResetRequired,
        1d,
        22000d,
        Source)]
    public required double ReferencePressureKpaAbsolute { init; get; }

    [ZonalConfigurationField(
        ThermalQuantityUnit.Fraction,
        ZonalConfigurationMutability.ResetRequired,
        0d,
        0.21,
        Source)]
    public required double NaturalGasOxygenSetpointFraction { init; get; }

    [ZonalConfigurationField(
        ThermalQuantityUnit.Fraction,
        ZonalConfigurationMutability.ResetRequired,
        0d,
        0.21,
        Source)]
    public required double BiomassMinimumOxygenSetpointFraction { init; get; }

    /// <summary>
    /// This pair is the same as the biomass minimum's, 0 to 0.21, so the attribute alone does not
    /// keep the maximum above the minimum.
    /// </summary>
    [ZonalConfigurationField(
        ThermalQuantityUnit.Fraction,
        ZonalConfigurationMutability.ResetRequired,
        0d,
        0.21,
        Source)]
    public required double BiomassMaximumOxygenSetpointFraction { init; get; }

    /// <summary>
    /// The delay's pair below starts at 0, but this pair starts at 0.001, so a time constant of
    /// exactly zero falls outside it.
    /// </summary>
    [ZonalConfigurationField(
        ThermalQuantityUnit.Seconds,
        ZonalConfigurationMutability.ResetRequired,
        0.001d,
        300d,
        Source)]
    public required double AnalyzerFilterTimeConstantSeconds { init; get; }

    [ZonalConfigurationField(
        ThermalQuantityUnit.Seconds,
        ZonalConfigurationMutability.ResetRequired,
        0d,
        300d,
        Source)]
    public required double AnalyzerDelaySeconds { init; get; }

    [ZonalConfigurationField(
        ThermalQuantityUnit.Ratio,
        ZonalConfigurationMutability.ResetRequired,
        0d,
        100d,
        Source)]
    public required double OxygenTrimProportionalGain { init; get; }

    /// <summary>
    /// Although it is given per second, it is tagged as a ratio, like the proportional gain, and
    /// uses the same pair, 0 to 100.
    /// </summary>
    [ZonalConfigurationField(
        ThermalQuantityUnit.Ratio,
        ZonalConfigurationMutability.ResetRequired,
        0d,
        100d,
        Source)]
    public required double OxygenTrimIntegralGainPerSecond { init; get; }

    /// <summary>
    /// The trim minimum and maximum share the pair -1 to 1, which is symmetric about zero.
    /// </summary>
    [ZonalConfigurationField(
        ThermalQuantityUnit.Ratio,
        ZonalConfigurationMutability.ResetRequired,
        -1d,
        1d,
        Source)]
    public required double OxygenTrimMinimum { init; get; }

    [ZonalConfigurationField(
        ThermalQuantityUnit.Ratio,
        ZonalConfigurationMutability.ResetRequired,
        -1d,
        1d,
        Source)]
    public required double OxygenTrimMaximum { init; get; }
}
