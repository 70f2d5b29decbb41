/*
 * Holds the settings for a factory line: a sink pressure and two resistance terms. Each is
 * required and init-only, and is tagged through ZonalConfigurationField with a unit, ResetRequired
 * mutability, a numeric pair and the shared Source note.
 */
using Sollania.Contracts.Thermal;

namespace Sollania.Contracts.Zonal;

public sealed record ZonalFactoryLineConfiguration
{
    private const string Source = "Uncalibrated engineering seed; requires external plant data and sensitivity analysis.";

    [ZonalConfigurationField(ThermalQuantityUnit.KilopascalsAbsolute, ZonalConfigurationMutability.ResetRequired, 1d, 22000d, Source)]
    public required double SinkPressureKpaAbsolute { get; init; }

    /// <summary>
    /// Both resistance terms pass ThermalQuantityUnit.None and the same numeric pair, 0 to 10000.
    /// </summary>
    [ZonalConfigurationField(ThermalQuantityUnit.None, ZonalConfigurationMutability.ResetRequired, 0d, 10000d, Source)]
    public required double QuadraticResistanceKpaPerKgPerSecondSquared { get; init; }

    [ZonalConfigurationField(ThermalQuantityUnit.None, ZonalConfigurationMutability.ResetRequired, 0d, 10000d, Source)]
    public required double LinearResistanceKpaPerKgPerSecond { get; init; }
}
