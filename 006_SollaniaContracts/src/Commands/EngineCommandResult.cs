/*
 * Reports the outcome of one command: its status, error code and message, lists of applied
 * properties, warnings and errors, and the sequence, step, simulation time, revisions, lifecycle
 * state and snapshot sequence that come with it.
 */
using System.Collections.Immutable;
using Sollania.Contracts.Lifecycle;

namespace Sollania.Contracts.Commands;

/// <summary>
/// Per-command result.
/// </summary>
public sealed record EngineCommandResult
{
    public required Guid CommandId { get; init; }

    public required EngineCommandStatus Status { get; init; }

    public required EngineCommandErrorCode ErrorCode { get; init; }

    public required string Message { get; init; }

    /// <summary>
    /// The three lists start as empty arrays rather than default ones, so they can be enumerated
    /// even when left unset.
    /// </summary>
    public ImmutableArray<string> AppliedProperties { get; init; } = ImmutableArray<string>.Empty;

    public ImmutableArray<string> Warnings { get; init; } = ImmutableArray<string>.Empty;

    public ImmutableArray<string> Errors { get; init; } = ImmutableArray<string>.Empty;

    public long AcceptedCommandSequence { get; init; }

    public long AppliedAtStepIndex { get; init; }

    public double AppliedAtSimulationTimeSeconds { get; init; }

    public long ConfigurationRevision { get; init; }

    public long ActuatorRevision { get; init; }

    public EngineLifecycleState Lifecycle { get; init; }

    public long SnapshotSequence { get; init; }

    /// <summary>
    /// True only for Applied; every other status, Superseded included, reads as not succeeded.
    /// </summary>
    public bool Succeeded => Status == EngineCommandStatus.Applied;
}
