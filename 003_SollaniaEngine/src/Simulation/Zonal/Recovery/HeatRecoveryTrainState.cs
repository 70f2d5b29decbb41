namespace Sollania.Engine.Simulation.Zonal.Recovery;

using Sollania.Contracts.Thermal;
using Sollania.Engine.Simulation.Zonal.State;

/// <summary>
/// Owns the two stateful lines of the recovery train: one pass through the economizer
/// and one pass through the combustion-air preheater.
/// </summary>
/// <remarks>
/// Pass-specific mass flow, heat-transfer area, film coefficients, and absorption-power
/// limits intentionally remain concerns of their future recovery-device modules.
/// This state owner deliberately has no global limit property.
/// </remarks>
/// <param name="EconomizerLine">The feedwater-side line that receives boiler-exit gas.</param>
/// <param name="AirPreheaterLine">The combustion-air line that receives feedwater-exit gas.</param>
public sealed record HeatRecoveryTrainState
{
    /// <summary>
    /// Both lines are checked by node id, so an economizer state cannot be stored in the preheater
    /// slot or the reverse; swapping the arguments throws instead of silently mixing the lines.
    /// </summary>
    public HeatRecoveryTrainState(
        ThermalNodeState economizerLine,
        ThermalNodeState airPreheaterLine)
    {
        // Null checks run before the node-id checks, because reading NodeId on a null state would
        // throw a NullReferenceException instead of naming the argument.
        ArgumentNullException.ThrowIfNull(economizerLine);
        ArgumentNullException.ThrowIfNull(airPreheaterLine);

        if (economizerLine.NodeId != ThermalNodeId.EconomizerLine)
        {
            throw new ArgumentException(
                "The economizer state must use ThermalNodeId.EconomizerLine.",
                nameof(economizerLine));
        }

        if (airPreheaterLine.NodeId != ThermalNodeId.AirPreheaterLine)
        {
            throw new ArgumentException(
                "The air-preheater state must use ThermalNodeId.AirPreheaterLine.",
                nameof(airPreheaterLine));
        }

        // Assignment happens only after both checks pass, so a constructed train always holds a
        // matched pair of lines.
        EconomizerLine = economizerLine;
        AirPreheaterLine = airPreheaterLine;
    }

    /// <summary>Gets the feedwater-side line that receives boiler-exit gas.</summary>
    public ThermalNodeState EconomizerLine { get; }

    /// <summary>Gets the combustion-air line that receives feedwater-exit gas.</summary>
    public ThermalNodeState AirPreheaterLine { get; }
}
