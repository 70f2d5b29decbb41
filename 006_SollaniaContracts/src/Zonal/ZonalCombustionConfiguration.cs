/*
 * Holds a zone's combustion settings as an immutable record: the base and assist fuels, their
 * dynamic release efficiencies, the air composition and an excess-air band. Every property is
 * required and init-only, so each must be set when the object is created. The scalar values carry
 * a field attribute that gives a unit, a mutability class, a numeric pair and the shared source
 * note.
 */
using Sollania.Contracts.Thermal;

namespace Sollania.Contracts.Zonal;

public sealed record ZonalCombustionConfiguration
{
    private const string Source =
        "Uncalibrated engineering seed; requires external plant data and sensitivity analysis.";

    public required ZonalFuelConfiguration BaseFuel { init; get; }

    public required ZonalFuelConfiguration AssistFuel { init; get; }

    public required ZonalDynamicReleaseEfficiencyConfiguration DynamicReleaseEfficiency { init; get; }

    [ZonalConfigurationField(
        ThermalQuantityUnit.Fraction,
        ZonalConfigurationMutability.ResetRequired,
        0.19,
        0.23,
        Source)]
    public required double AirOxygenMoleFraction { init; get; }

    [ZonalConfigurationField(
        ThermalQuantityUnit.Fraction,
        ZonalConfigurationMutability.ResetRequired,
        0.77,
        0.81,
        Source)]
    public required double AirNitrogenMoleFraction { init; get; }

    /// <summary>
    /// The minimum's pair (1 to 1.2) and the maximum's pair (1.2 to 3) meet at 1.2, so values
    /// picked inside them keep the minimum at or below the maximum.
    /// </summary>
    [ZonalConfigurationField(
        ThermalQuantityUnit.Ratio,
        ZonalConfigurationMutability.ResetRequired,
        1d,
        1.2,
        Source)]
    public required double MinimumExcessAirRatio { init; get; }

    [ZonalConfigurationField(
        ThermalQuantityUnit.Ratio,
        ZonalConfigurationMutability.ResetRequired,
        1.2,
        3d,
        Source)]
    public required double MaximumExcessAirRatio { init; get; }
}
