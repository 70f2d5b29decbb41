/*
 * Holds the outcome of one air and flue-gas network solve or prescribed-flow trial. Each component
 * gets a record of its flow, densities, temperatures and pressure terms. A separate record lists
 * fans whose pressure-ratio excess was tolerated. The overall result carries status, counts and
 * the node and component lists. The solver fills all three together when it materializes a result.
 * Failures come back with empty lists and a NaN residual.
 */
using System.Collections.Generic;

namespace Sollania.Engine.Simulation.Zonal.AirGasNetwork;

/// <summary>
/// StaticPressureDifferencePa is inlet minus outlet static pressure. PressureResidualPa is what
/// remains of the component's pressure balance after solving. A closed damper reports IsClosed with
/// a residual of zero.
/// </summary>
internal readonly record struct AirGasComponentResult(AirGasComponent Id, AirGasNode Inlet,
    AirGasNode Outlet, double MassFlowKgPerSecond, double InletVolumeFlowCubicMetresPerSecond,
    double InletDensityKgPerCubicMetre, double OutletDensityKgPerCubicMetre,
    double InletTemperatureKelvin, double OutletTemperatureKelvin,
    double StaticPressureDifferencePa, double SignedLossPa, double FanTotalRisePa,
    double PressureResidualPa, bool IsClosed)
{
    public AirGasComponent Id { get; init; } = Id;
    public AirGasNode Inlet { get; init; } = Inlet;
    public AirGasNode Outlet { get; init; } = Outlet;
    public double MassFlowKgPerSecond { get; init; } = MassFlowKgPerSecond;
    public double InletVolumeFlowCubicMetresPerSecond { get; init; } = InletVolumeFlowCubicMetresPerSecond;
    public double InletDensityKgPerCubicMetre { get; init; } = InletDensityKgPerCubicMetre;
    public double OutletDensityKgPerCubicMetre { get; init; } = OutletDensityKgPerCubicMetre;
    public double InletTemperatureKelvin { get; init; } = InletTemperatureKelvin;
    public double OutletTemperatureKelvin { get; init; } = OutletTemperatureKelvin;
    public double StaticPressureDifferencePa { get; init; } = StaticPressureDifferencePa;
    public double SignedLossPa { get; init; } = SignedLossPa;
    public double FanTotalRisePa { get; init; } = FanTotalRisePa;
    public double PressureResidualPa { get; init; } = PressureResidualPa;
    public bool IsClosed { get; init; } = IsClosed;
}

/// <summary>
/// Fraction is the fan's |outlet − inlet| / min(inlet, outlet) static pressure ratio.
/// MaximumFraction is the configured limit that ratio exceeded.
/// </summary>
internal readonly record struct AirGasFanPressureLimit(AirGasComponent Component, double Fraction,
    double MaximumFraction)
{
    public AirGasComponent Component { get; init; } = Component;
    public double Fraction { get; init; } = Fraction;
    public double MaximumFraction { get; init; } = MaximumFraction;
}

internal sealed record AirGasNetworkResult(AirGasSolveStatus Status, string Diagnostic,
    string Provenance, AirGasFlowGuess Flow, double ExhaustMassFlowKgPerSecond,
    int Iterations, int Evaluations, double MaximumPressureResidualPa,
    IReadOnlyList<AirGasNodeResult> Nodes, IReadOnlyList<AirGasComponentResult> Components)
{
    /// <summary>
    /// Only Converged counts, so OutsideDomain results and every NoConvergence result,
    /// prescribed-flow trials included, are not usable.
    /// </summary>
    internal bool IsUsable { get => Status == AirGasSolveStatus.Converged; }
    /// <summary>
    /// The 0.05 default is replaced by the options value whenever the solver materializes a result.
    /// </summary>
    internal double MaximumPressureFraction { get; init; } = 0.05;
    internal IReadOnlyList<AirGasFanPressureLimit> FanPressureLimits { get; init; } = [];
}
