/*
 * Holds one zone's as-received fuel description: feed flow limits, heating value, elemental,
 * moisture and ash mass fractions, and inlet temperature and pressure. Each value is a required
 * init-only double. Its attribute gives a unit, the ResetRequired mutability, and two numbers,
 * with the first below the second. Every attribute also carries the shared Source note.
 */
using System.Diagnostics.CodeAnalysis;
using Sollania.Contracts.Thermal;

namespace Sollania.Contracts.Zonal;

/// <summary>
/// As a sealed record, instances compare by value, and with-expressions make changed copies.
/// Because every property is required, an object initializer that leaves any of them out does not
/// compile.
/// </summary>
public sealed record ZonalFuelConfiguration
{
    /// <summary>
    /// Every attribute in this record gets this same text, which marks all twelve values as seeds
    /// rather than measured data.
    /// </summary>
    private const string Source =
        "Dimensionally converted educational engineering seed; not a calibrated value.";

    [ZonalConfigurationField(ThermalQuantityUnit.KilogramsPerSecond, ZonalConfigurationMutability.ResetRequired, 0.0, 50.0, Source)]
    public required double MaximumMassFlowKgPerSecond { get; init; }

    [ZonalConfigurationField(ThermalQuantityUnit.Fraction, ZonalConfigurationMutability.ResetRequired, 0.0, 0.25, Source)]
    public required double MinimumStableFlowFraction { get; init; }

    /// <summary>
    /// The unit is kJ/kg, and the numbers 5,000 to 55,000 equal 5 to 55 MJ/kg.
    /// </summary>
    [ZonalConfigurationField(ThermalQuantityUnit.KilojoulesPerKilogram, ZonalConfigurationMutability.ResetRequired, 5_000.0, 55_000.0, Source)]
    public required double LowerHeatingValueAsReceivedKjPerKg { get; init; }

    /// <summary>
    /// Each mass-fraction field gets its own upper number, from 0.05 for sulfur to 1.0 for carbon,
    /// and all of them start at 0.0.
    /// </summary>
    [ZonalConfigurationField(ThermalQuantityUnit.Fraction, ZonalConfigurationMutability.ResetRequired, 0.0, 1.0, Source)]
    public required double CarbonMassFractionAsReceived { get; init; }

    [ZonalConfigurationField(ThermalQuantityUnit.Fraction, ZonalConfigurationMutability.ResetRequired, 0.0, 0.30, Source)]
    public required double HydrogenMassFractionAsReceived { get; init; }

    [ZonalConfigurationField(ThermalQuantityUnit.Fraction, ZonalConfigurationMutability.ResetRequired, 0.0, 0.60, Source)]
    public required double OxygenMassFractionAsReceived { get; init; }

    [ZonalConfigurationField(ThermalQuantityUnit.Fraction, ZonalConfigurationMutability.ResetRequired, 0.0, 0.10, Source)]
    public required double NitrogenMassFractionAsReceived { get; init; }

    [ZonalConfigurationField(ThermalQuantityUnit.Fraction, ZonalConfigurationMutability.ResetRequired, 0.0, 0.05, Source)]
    public required double SulfurMassFractionAsReceived { get; init; }

    [ZonalConfigurationField(ThermalQuantityUnit.Fraction, ZonalConfigurationMutability.ResetRequired, 0.0, 0.70, Source)]
    public required double MoistureMassFractionAsReceived { get; init; }

    [ZonalConfigurationField(ThermalQuantityUnit.Fraction, ZonalConfigurationMutability.ResetRequired, 0.0, 0.20, Source)]
    public required double AshMassFractionAsReceived { get; init; }

    /// <summary>
    /// The Kelvin numbers 273.15 and 373.15 equal 0 °C and 100 °C.
    /// </summary>
    [ZonalConfigurationField(ThermalQuantityUnit.Kelvin, ZonalConfigurationMutability.ResetRequired, 273.15, 373.15, Source)]
    public required double InletTemperatureKelvin { get; init; }

    /// <summary>
    /// This pressure is absolute in kPa, so the lower number, 80, is below standard atmospheric
    /// pressure of 101.325 kPa.
    /// </summary>
    [ZonalConfigurationField(ThermalQuantityUnit.KilopascalsAbsolute, ZonalConfigurationMutability.ResetRequired, 80.0, 500.0, Source)]
    public required double InletPressureKpaAbsolute { get; init; }
}
