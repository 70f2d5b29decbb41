/*
 * Groups the dynamic release efficiency settings for the base fuel and the assist fuel, both
 * required when the object is created.
 */
namespace Sollania.Contracts.Zonal;

public sealed record ZonalDynamicReleaseEfficiencyConfiguration
{
    public required ZonalFuelDynamicReleaseEfficiencyConfiguration BaseFuel { init; get; }

    public required ZonalFuelDynamicReleaseEfficiencyConfiguration AssistFuel { init; get; }
}
