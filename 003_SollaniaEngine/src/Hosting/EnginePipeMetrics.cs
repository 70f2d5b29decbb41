/*
 * Holds one reading of the command pipe's state as an immutable value: backlog per queue, oldest
 * command age, outcome counters, peak backlog and applied latency. It copies these into the
 * contracts snapshot type.
 */
namespace Sollania.Engine.Hosting;

internal readonly record struct EnginePipeMetrics(
    int TransactionalBacklog,
    int PriorityBacklog,
    int CoalescedActuatorBacklog,
    double OldestCommandAgeSeconds,
    long AcceptedCount,
    long AppliedCount,
    long RejectedCount,
    long SupersededCount,
    long CancelledCount,
    int MaximumObservedBacklog,
    double LastAppliedLatencyMilliseconds,
    double AverageAppliedLatencyMilliseconds)
{
    /// <summary>
    /// Copies each value unchanged into the same-named snapshot property. A field added to the
    /// record must also be mapped here, or the snapshot leaves it at its default.
    /// </summary>
    public Contracts.Snapshots.EngineCommandPipeSnapshot ToSnapshot() =>
        new()
        {
            TransactionalBacklog = TransactionalBacklog,
            PriorityBacklog = PriorityBacklog,
            CoalescedActuatorBacklog = CoalescedActuatorBacklog,
            OldestCommandAgeSeconds = OldestCommandAgeSeconds,
            AcceptedCount = AcceptedCount,
            AppliedCount = AppliedCount,
            RejectedCount = RejectedCount,
            SupersededCount = SupersededCount,
            CancelledCount = CancelledCount,
            MaximumObservedBacklog = MaximumObservedBacklog,
            LastAppliedLatencyMilliseconds = LastAppliedLatencyMilliseconds,
            AverageAppliedLatencyMilliseconds = AverageAppliedLatencyMilliseconds,
        };
}
