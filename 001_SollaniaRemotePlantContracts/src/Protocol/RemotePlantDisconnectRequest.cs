using System.Text.Json.Serialization;

namespace Sollania.RemotePlant.Contracts.Protocol;

/// <summary>
/// Requests an intentional TCP disconnect while preserving the session identifier for later resume.
/// </summary>
public sealed record RemotePlantDisconnectRequest : IRemotePlantMessage
{
    /// <summary>
    /// Gets the disconnect-scoped condensate return continuity state.
    /// </summary>
    public required CondensateReturnContinuity ReturnContinuity { get; init; }

    /// <summary>
    /// Gets the session identifier to resume after disconnect.
    /// </summary>
    public required Guid SessionId { get; init; }

    /// <summary>
    /// Gets the last remote step index applied by Unity.
    /// </summary>
    public required long LastAppliedStepIndex { get; init; }

    /// <summary>
    /// Gets the human-readable disconnect reason.
    /// </summary>
    public required string Reason { get; init; }
}
