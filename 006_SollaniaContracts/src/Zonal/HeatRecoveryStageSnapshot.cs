/*
 * Immutable record for one heat-recovery stage, pairing its thermal snapshot and effectiveness
 * with cold-side flow, inlet and outlet temperatures, and recovered power. Every member is
 * required, so each must be given at construction.
 */
namespace Sollania.Contracts.Zonal;

public sealed record HeatRecoveryStageSnapshot
{
    public required bool IsEnabled { get; init; }

    public required ThermalStageSnapshot Thermal { get; init; }

    public required double EffectivenessFraction { get; init; }

    public required double ColdSideMassFlowKgPerSecond { get; init; }

    public required double ColdSideInletTemperatureKelvin { get; init; }

    public required double ColdSideOutletTemperatureKelvin { get; init; }

    public required double RecoveredToColdSidePowerKw { get; init; }

    public required ThermalNodeSnapshot LineNode { get; init; }
}
