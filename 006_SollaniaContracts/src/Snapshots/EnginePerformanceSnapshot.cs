/*
 * Three immutable records carry engine step timing, command-pipe backlog and counters, and
 * steam-delivery solids masses. Every property is init-only, so values are fixed once an object
 * initializer finishes. Record equality compares all properties, so two snapshots with identical
 * figures are equal.
 */
namespace Sollania.Contracts.Snapshots;

public sealed record EnginePerformanceSnapshot
{
    public double LastStepMicroseconds { get; init; }
    public double AverageStepMicroseconds { get; init; }
    public double RecentAverageStepMicroseconds { get; init; }
    public double WallClockElapsedSeconds { get; init; }
    public double RealTimeFactor { get; init; }
    public double SchedulerLagSeconds { get; init; }
    public long CatchUpStepCount { get; init; }
}

/// <summary>
/// Backlog sizes are int while the lifetime counts are long, so the counters have far more room
/// before overflow than the queue figures.
/// </summary>
public sealed record EngineCommandPipeSnapshot
{
    public int TransactionalBacklog { get; init; }
    public int PriorityBacklog { get; init; }
    public int CoalescedActuatorBacklog { get; init; }
    public double OldestCommandAgeSeconds { get; init; }
    public long AcceptedCount { get; init; }
    public long AppliedCount { get; init; }
    public long RejectedCount { get; init; }
    public long SupersededCount { get; init; }
    public long CancelledCount { get; init; }
    public int MaximumObservedBacklog { get; init; }
    public double LastAppliedLatencyMilliseconds { get; init; }
    public double AverageAppliedLatencyMilliseconds { get; init; }
}

/// <summary>
/// Nothing in this record ties the before, after, input, export and residual masses together; any
/// balance among them is left to whichever code fills it.
/// </summary>
public sealed record SteamDeliverySolidsSnapshot
{
    public double HeaderBeforeKg { get; init; }
    public double HeaderAfterKg { get; init; }
    public double CarryoverInputKg { get; init; }
    public double SprayInputKg { get; init; }
    public double SafetyExportKg { get; init; }
    public double FactoryExportKg { get; init; }
    public double FactoryExportKgPerSecond { get; init; }
    public double ResidualKg { get; init; }
}
