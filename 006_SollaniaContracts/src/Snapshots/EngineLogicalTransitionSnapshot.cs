/*
 * Immutable record of one logical signal's state: which signal, whether it is active, and its step
 * and simulated time.
 */
namespace Sollania.Contracts.Snapshots;

public sealed record EngineLogicalTransitionSnapshot
{
    public long Sequence { get; init; }

    public long StepIndex { get; init; }

    public double SimulationTimeSeconds { get; init; }

    public EngineLogicalSignalId SignalId { get; init; }

    public bool IsActive { get; init; }
}
