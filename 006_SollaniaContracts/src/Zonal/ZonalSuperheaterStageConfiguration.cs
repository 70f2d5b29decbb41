/*
 * Describes one superheater stage as an immutable record of conductances, metal heat capacity,
 * temperature limits and wet-steam conductance factors, all required at creation. Each property
 * carries a unit, ResetRequired mutability, a lower then a higher number, and the shared Source
 * note.
 */
using Sollania.Contracts.Thermal;

namespace Sollania.Contracts.Zonal;

public sealed record ZonalSuperheaterStageConfiguration
{
    /// <summary>
    /// Shared by every tag in this record; unlike the drum record's note, it points to outside
    /// plant data.
    /// </summary>
    private const string Source = "Uncalibrated engineering seed; requires external plant data and sensitivity analysis.";

    [ZonalConfigurationField(ThermalQuantityUnit.KilowattsPerKelvin, ZonalConfigurationMutability.ResetRequired, 0.0, 200.0, Source)]
    public required double GasToMetalConductanceKwPerKelvin { get; init; }

    [ZonalConfigurationField(ThermalQuantityUnit.KilowattsPerKelvin, ZonalConfigurationMutability.ResetRequired, 0.0, 200.0, Source)]
    public required double MetalToSteamConductanceKwPerKelvin { get; init; }

    [ZonalConfigurationField(ThermalQuantityUnit.KilojoulesPerKelvin, ZonalConfigurationMutability.ResetRequired, 100.0, 20000.0, Source)]
    public required double MetalHeatCapacityKjPerKelvin { get; init; }

    [ZonalConfigurationField(ThermalQuantityUnit.KelvinDifference, ZonalConfigurationMutability.ResetRequired, 0.0, 50.0, Source)]
    public required double MinimumApproachKelvin { get; init; }

    [ZonalConfigurationField(ThermalQuantityUnit.Kelvin, ZonalConfigurationMutability.ResetRequired, 523.15, 823.15, Source)]
    public required double MaximumSteamOutletTemperatureKelvin { get; init; }

    /// <summary>
    /// Metal may be tagged up to 1273.15 K, 450 K above the 823.15 K top of the steam outlet span;
    /// both spans start at 523.15 K.
    /// </summary>
    [ZonalConfigurationField(ThermalQuantityUnit.Kelvin, ZonalConfigurationMutability.ResetRequired, 523.15, 1273.15, Source)]
    public required double MaximumMetalTemperatureKelvin { get; init; }

    /// <summary>
    /// Tagged from 0.8 to 1.0, a narrower band than a full 0 to 1 fraction.
    /// </summary>
    [ZonalConfigurationField(ThermalQuantityUnit.Fraction, ZonalConfigurationMutability.ResetRequired, 0.8, 1.0, Source)]
    public required double MinimumInletVaporQuality { get; init; }

    [ZonalConfigurationField(ThermalQuantityUnit.Ratio, ZonalConfigurationMutability.ResetRequired, 0.5, 3.0, Source)]
    public required double WetConductanceExponent { get; init; }

    [ZonalConfigurationField(ThermalQuantityUnit.Fraction, ZonalConfigurationMutability.ResetRequired, 0.0, 0.25, Source)]
    public required double MinimumConductanceFraction { get; init; }
}
