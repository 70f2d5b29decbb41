/*
 * Describes a fuel release efficiency with a nominal value, a minimum and a maximum, and a
 * response time constant in seconds. It also holds two start/end pairs, one in load fraction and
 * one in temperature. Every member is a required init-only double tagged ResetRequired with the
 * shared Source note.
 */
using System.Diagnostics.CodeAnalysis;
using Sollania.Contracts.Thermal;

namespace Sollania.Contracts.Zonal;

public sealed record ZonalFuelDynamicReleaseEfficiencyConfiguration
{
    /// <summary>
    /// All eight attributes below share this text, so each value is marked as uncalibrated.
    /// </summary>
    private const string Source = "Uncalibrated engineering seed; requires external plant data and sensitivity analysis.";

    [ZonalConfigurationField(ThermalQuantityUnit.Fraction, ZonalConfigurationMutability.ResetRequired, 0.0, 1.0, Source)]
    public required double NominalReleaseEfficiency { get; init; }

    [ZonalConfigurationField(ThermalQuantityUnit.Fraction, ZonalConfigurationMutability.ResetRequired, 0.0, 1.0, Source)]
    public required double MinimumReleaseEfficiency { get; init; }

    [ZonalConfigurationField(ThermalQuantityUnit.Fraction, ZonalConfigurationMutability.ResetRequired, 0.0, 1.0, Source)]
    public required double MaximumReleaseEfficiency { get; init; }

    /// <summary>
    /// Unlike the fraction fields, which start at 0.0, this attribute's numbers run from 0.02 to
    /// 300 seconds, so zero is outside that span.
    /// </summary>
    [ZonalConfigurationField(ThermalQuantityUnit.Seconds, ZonalConfigurationMutability.ResetRequired, 0.02, 300.0, Source)]
    public required double ResponseTimeConstantSeconds { get; init; }

    [ZonalConfigurationField(ThermalQuantityUnit.Fraction, ZonalConfigurationMutability.ResetRequired, 0.0, 1.0, Source)]
    public required double LowLoadTransitionStartFraction { get; init; }

    [ZonalConfigurationField(ThermalQuantityUnit.Fraction, ZonalConfigurationMutability.ResetRequired, 0.0, 1.0, Source)]
    public required double LowLoadTransitionEndFraction { get; init; }

    /// <summary>
    /// Both temperature fields share the 273.15 to 2500 K span, which is 0 °C to about 2227 °C.
    /// </summary>
    [ZonalConfigurationField(ThermalQuantityUnit.Kelvin, ZonalConfigurationMutability.ResetRequired, 273.15, 2500.0, Source)]
    public required double ThermalReadinessStartTemperatureKelvin { get; init; }

    [ZonalConfigurationField(ThermalQuantityUnit.Kelvin, ZonalConfigurationMutability.ResetRequired, 273.15, 2500.0, Source)]
    public required double ThermalReadinessFullTemperatureKelvin { get; init; }
}
