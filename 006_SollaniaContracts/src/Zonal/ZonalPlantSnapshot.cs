/*
 * Immutable record that gathers one plant-wide snapshot from the zone, system and balance
 * snapshots, plus step and iteration counts. Its members are required and init-only, so callers
 * supply every part at construction. Record equality compares the nested snapshots through their
 * own equality.
 */
using Sollania.Contracts.Thermal;

namespace Sollania.Contracts.Zonal;

public sealed record ZonalPlantSnapshot
{
    public required AirGasNetworkSnapshot AirGasNetwork { get; init; }

    /// <summary>
    /// A plain double in seconds with no range check here, so zero or negative values pass through
    /// unchanged.
    /// </summary>
    public required double MacroStepSeconds { get; init; }

    public required ZonalCombustionSnapshot Combustion { get; init; }

    public required FurnaceZoneSnapshot FurnaceZone1 { get; init; }

    public required ConvectiveZoneSnapshot ConvectiveZone2 { get; init; }

    public required SteamWaterSystemSnapshot SteamWaterSystem { get; init; }

    public required IntegratedSteamPathSnapshot SteamPath { get; init; }

    public required HeatRecoveryTrainSnapshot HeatRecovery { get; init; }

    public required StackSystemSnapshot Stack { get; init; }

    public required DirectBoilerEfficiencyWindowSnapshot DirectBoilerEfficiency { get; init; }

    public required ZonalEnergyBalanceSnapshot EnergyBalance { get; init; }

    public required SteamWaterLongitudinalEnergySnapshot SteamWaterLongitudinalEnergy { get; init; }

    public required int TotalInternalSubstepCount { get; init; }

    public required int PredictorCorrectorIterationCount { get; init; }
}
