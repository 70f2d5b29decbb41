/*
 * Holds the starting state and fixed limits of a steam-water drum model in an immutable record
 * whose eight properties must all be set at creation. Each property is tagged with its unit,
 * ResetRequired mutability, a lower then a higher number, and the shared Source note.
 */
using Sollania.Contracts.Thermal;

namespace Sollania.Contracts.Zonal;

public sealed record ZonalSteamWaterSystemConfiguration
{
    /// <summary>
    /// One note shared by every tag below, marking these values as seeds rather than calibrated
    /// data.
    /// </summary>
    private const string Source = "Dimensionally converted educational engineering seed; not a calibrated value.";

    [ZonalConfigurationField(ThermalQuantityUnit.Kilograms, ZonalConfigurationMutability.ResetRequired, 500.0, 10000.0, Source)]
    public required double InitialWaterMassKg { get; init; }

    [ZonalConfigurationField(ThermalQuantityUnit.KilopascalsAbsolute, ZonalConfigurationMutability.ResetRequired, 80.0, 500.0, Source)]
    public required double InitialPressureKpaAbsolute { get; init; }

    [ZonalConfigurationField(ThermalQuantityUnit.CubicMetres, ZonalConfigurationMutability.ResetRequired, 0.5, 20.0, Source)]
    public required double DrumVolumeCubicMetres { get; init; }

    /// <summary>
    /// The tagged span starts at 1000, above the 500 top of the initial pressure span, so values
    /// inside both spans keep the start below the maximum.
    /// </summary>
    [ZonalConfigurationField(ThermalQuantityUnit.KilopascalsAbsolute, ZonalConfigurationMutability.ResetRequired, 1000.0, 6000.0, Source)]
    public required double MaximumPressureKpaAbsolute { get; init; }

    [ZonalConfigurationField(ThermalQuantityUnit.Kilograms, ZonalConfigurationMutability.ResetRequired, 0.0, 3000.0, Source)]
    public required double MinimumWaterInventoryKg { get; init; }

    [ZonalConfigurationField(ThermalQuantityUnit.KilojoulesPerKelvin, ZonalConfigurationMutability.ResetRequired, 3097.910493002, 12297.9947001122, Source)]
    public required double DrumMetalHeatCapacityKjPerKelvin { get; init; }

    [ZonalConfigurationField(ThermalQuantityUnit.KilowattsPerKelvin, ZonalConfigurationMutability.ResetRequired, 0.0, 124.736233164072, Source)]
    public required double InventoryToDrumMetalConductanceKwPerKelvin { get; init; }

    [ZonalConfigurationField(ThermalQuantityUnit.KilowattsPerKelvin, ZonalConfigurationMutability.ResetRequired, 0.0, 0.0444060990064097, Source)]
    public required double DrumMetalEnvironmentLossConductanceKwPerKelvin { get; init; }
}
