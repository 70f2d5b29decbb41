/*
 * Holds one immutable result for a superheater train of a primary and a final bank: gas and steam
 * stream states at inlet, between banks and outlet, attemperator water flows, power totals, metal
 * node states, solver iteration data, clamps and residuals. Every property is required and
 * init-only, so an object initializer must set all of them and none can change afterwards.
 */
using System.Collections.Immutable;
using Sollania.Contracts.Thermal;

namespace Sollania.Contracts.Zonal;

public sealed record SuperheaterTrainSnapshot
{
    public required SuperheaterBankSnapshot PrimarySuperheater { get; init; }

    public required double AttemperatorWaterMassFlowKgPerSecond { get; init; }

    public required double AttemperatorWaterEnthalpyFlowKw { get; init; }

    public required SuperheaterBankSnapshot FinalSuperheater { get; init; }

    public required HotGasStreamSnapshot GasIn { get; init; }

    public required HotGasStreamSnapshot GasBetweenBanks { get; init; }

    public required HotGasStreamSnapshot GasOut { get; init; }

    public required SteamStreamSnapshot SteamIn { get; init; }

    public required SteamStreamSnapshot SteamBetweenBanks { get; init; }

    public required SteamStreamSnapshot SteamOut { get; init; }

    public required double TotalGasToMetalPowerKw { get; init; }

    public required double TotalMetalToSteamPowerKw { get; init; }

    public required double TotalMetalStorageRateKw { get; init; }

    public required double SteamEnthalpyRisePowerKw { get; init; }

    public required double GasEnthalpyDropPowerKw { get; init; }

    public required ThermalNodeSnapshot PrimaryMetalNode { get; init; }

    public required ThermalNodeSnapshot FinalMetalNode { get; init; }

    /// <summary>
    /// Nothing here ties the iteration count to Converged; each is stored as given.
    /// </summary>
    public required int SolverIterationCount { get; init; }

    public required bool Converged { get; init; }

    /// <summary>
    /// Record equality compares this array by its underlying array reference, not element by
    /// element, so snapshots with equal clamp lists differ unless they share one array.
    /// </summary>
    public required ImmutableArray<ThermalClamp> Clamps { get; init; }

    public required ThermalResidual CouplingResidual { get; init; }

    public required ThermalResidual GasContinuityResidual { get; init; }

    public required ThermalResidual SteamContinuityResidual { get; init; }

    public required ThermalResidual GasExtractionResidual { get; init; }

    public required ThermalResidual SteamHeatingResidual { get; init; }

    public required ThermalStagePowerBalanceSnapshot Balance { get; init; }

    public required ThermalResidual OverallBalanceResidual { get; init; }
}
