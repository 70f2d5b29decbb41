using System.Text.Json.Serialization;

namespace Sollania.RemotePlant.Contracts.Protocol;

/// <summary>
/// Publishes the authoritative Unity-remote feedwater transition state.
/// </summary>
public sealed record SollaniaStateChanged : IRemotePlantMessage
{
    /// <summary>
    /// Gets the accepted or unchanged-pending feedwater return acceptance state.
    /// </summary>
    public required FeedwaterReturnAcceptance ReturnAcceptance { get; init; }

    /// <summary>
    /// Gets the ordered return receipt, commit, and confirm state.
    /// </summary>
    public required CondensateReturnContinuity ReturnContinuity { get; init; }

    /// <summary>
    /// Gets the remote session identifier.
    /// </summary>
    public required Guid SessionId { get; init; }

    /// <summary>
    /// Gets the current committed remote step index.
    /// </summary>
    public required long CurrentStepIndex { get; init; }

    /// <summary>
    /// Gets the remote simulation time in seconds.
    /// </summary>
    public required double SimulationTimeSeconds { get; init; }

    /// <summary>
    /// Gets the remote life-cycle state.
    /// </summary>
    public required SollaniaLifecycleState LifecycleState { get; init; }

    /// <summary>
    /// Gets a value indicating whether the remote boundary attachment is live.
    /// </summary>
    public required bool RemoteBoundaryAttached { get; init; }
}
