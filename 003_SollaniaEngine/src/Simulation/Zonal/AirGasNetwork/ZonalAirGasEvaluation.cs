/*
 * Bundles a coupled air/gas solve outcome: status, diagnostic text, network and combustion
 * diagnostics, thermal boundary, closure flow, thermal evaluation count and an optional candidate
 * for committing.
 */
using System.Runtime.CompilerServices;
using Sollania.Engine.Simulation.Zonal.Combustion;

namespace Sollania.Engine.Simulation.Zonal.AirGasNetwork;

/// <summary>
/// Immutable, zero-effect source result for a converged or failed air-gas solve.
/// </summary>
internal sealed record ZonalAirGasEvaluation(
    AirGasCoupledStatus Status,
    string Diagnostic,
    ZonalAirGasCandidate? Candidate,
    AirGasNetworkResult NetworkDiagnostic)
{
    internal AirFedCombustionEvaluation CombustionDiagnostic { get; init; } = null!;
    internal AirGasThermalBoundary NumericalBoundary { get; init; } = null!;
    internal AirGasFlowGuess? NumericalClosureFlow { get; init; }
    internal int ThermalEvaluations { get; init; }
    /// <summary>
    /// Both conditions are required, so a converged status without a candidate is still unusable.
    /// </summary>
    internal bool IsUsable => Status == AirGasCoupledStatus.Converged && Candidate is not null;
}
