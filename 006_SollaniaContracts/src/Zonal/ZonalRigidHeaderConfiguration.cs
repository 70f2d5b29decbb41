/*
 * Holds the required, init-only settings of a rigid header: volume, initial and minimum pressure,
 * and maximum temperature. Each is tagged ResetRequired with a unit, a numeric pair and the shared
 * Source note.
 */
using Sollania.Contracts.Thermal;

namespace Sollania.Contracts.Zonal;

public sealed record ZonalRigidHeaderConfiguration
{
    /// <summary>
    /// This text matches the Source constants of the other configuration records, but this copy is
    /// private to this record.
    /// </summary>
    private const string Source = "Uncalibrated engineering seed; requires external plant data and sensitivity analysis.";

    [ZonalConfigurationField(ThermalQuantityUnit.CubicMetres, ZonalConfigurationMutability.ResetRequired, 0.01d, 100d, Source)]
    public required double VolumeCubicMetres { get; init; }

    [ZonalConfigurationField(ThermalQuantityUnit.KilopascalsAbsolute, ZonalConfigurationMutability.ResetRequired, 1d, 22000d, Source)]
    public required double InitialPressureKpaAbsolute { get; init; }

    /// <summary>
    /// This record has no check that ties the initial pressure to this minimum, because each is set
    /// on its own.
    /// </summary>
    [ZonalConfigurationField(ThermalQuantityUnit.KilopascalsAbsolute, ZonalConfigurationMutability.ResetRequired, 0.611657d, 22000d, Source)]
    public required double MinimumPressureKpaAbsolute { get; init; }

    [ZonalConfigurationField(ThermalQuantityUnit.Kelvin, ZonalConfigurationMutability.ResetRequired, 273.16d, 1073.15d, Source)]
    public required double MaximumTemperatureKelvin { get; init; }
}
