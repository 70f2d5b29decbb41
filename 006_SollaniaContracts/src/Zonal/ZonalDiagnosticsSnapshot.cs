/*
 * Defines immutable diagnostic snapshot records for the zonal model: a stack balance, steam-water
 * heat transfer powers, recovery feedback flows and efficiency fractions. Every property is
 * required and init-only, so an object initializer must set all of them and they cannot change
 * afterward.
 */
using System.Text.Json.Serialization;
using Sollania.Contracts.Thermal;

namespace Sollania.Contracts.Zonal;

/// <summary>
/// Combines the shell stage and node snapshots with the exhaust stage identifier, shell loss,
/// storage rate, exhaust enthalpy flow and a balance residual. Record value equality compares all
/// of these members.
/// </summary>
public sealed record StackSystemSnapshot
{
    public required ThermalStageSnapshot ShellStage { get; init; }
    public required ThermalStageId ExhaustStageId { get; init; }
    public required ThermalNodeSnapshot ShellNode { get; init; }
    public required double ShellEnvironmentLossKw { get; init; }
    public required double ShellStorageRateKw { get; init; }
    public required double ExhaustEnthalpyFlowKw { get; init; }
    public required ThermalResidual BalanceResidual { get; init; }
}

public sealed record SteamWaterHeatTransferSnapshot
{
    public required double AppliedEvaporationPowerKw { get; init; }
    public required double SuperheaterTrainMetalToSteamPowerKw { get; init; }
    public required double AppliedFeedwaterPreheatPowerKw { get; init; }
    public required double TotalGrossHeatTransferPowerKw { get; init; }
}

/// <summary>
/// Recovered and applied powers are held separately for feedwater and for combustion air. Stored
/// energies are in kJ, while the storage rate is in kW.
/// </summary>
public sealed record RecoveryFeedbackSnapshot
{
    public required double RecoveredToFeedwaterPowerKw { get; init; }
    public required double RecoveredToCombustionAirPowerKw { get; init; }
    public required double AppliedToFeedwaterPowerKw { get; init; }
    public required double AppliedToCombustionAirPowerKw { get; init; }
    public required double FeedwaterStoredEnergyKj { get; init; }
    public required double CombustionAirStoredEnergyKj { get; init; }
    public required double StorageRateKw { get; init; }
    public required ThermalResidual BalanceResidual { get; init; }
}

public sealed record ZonalEfficiencySnapshot
{
    /// <summary>
    /// Every fraction is nullable, but required still forces the initializer to assign each one,
    /// even if only to null.
    /// </summary>
    public required double? CombustionReleaseEfficiencyFraction { get; init; }
    public required double? ReleasedHeatToSteamWaterUtilizationFraction { get; init; }
    public required double? UnreleasedChemicalFraction { get; init; }
    public required double? HotSideDirectEnvironmentLossFraction { get; init; }
    public required double? HotSideDirectEnvironmentHeatGainFraction { get; init; }
    public required double? HotSideDirectEnvironmentNetFraction { get; init; }
    public required double? StackExhaustSensibleFraction { get; init; }
    public required double? HotSideAndRecoveryStorageFraction { get; init; }
    public required double? BalanceResidualFraction { get; init; }
}
