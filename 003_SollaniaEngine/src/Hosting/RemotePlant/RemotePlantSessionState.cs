using Sollania.RemotePlant.Contracts.Protocol;

namespace Sollania.Engine.Hosting.RemotePlant;

/// <summary>
/// Copy of the coordinator's session fields taken under its gate; it does not change afterwards.
/// </summary>
public sealed record RemotePlantSessionState
{
    public required RemotePlantSessionPhase Phase { get; init; }
    public required Guid? SessionId { get; init; }
    public required Guid? ClientInstanceId { get; init; }
    public required string? PlantName { get; init; }
    public required long ExpectedBoundaryStepIndex { get; init; }
    /// <summary>
    /// -1 until a boundary or a delivery confirmation has been seen in the session.
    /// </summary>
    public required long BoundaryReceivedStepIndex { get; init; }
    public required long DeliveryConfirmedStepIndex { get; init; }
    public required double ActiveBoundaryPressureKpaAbsolute { get; init; }
    /// <summary>
    /// At most one commit is outstanding, so this is 0 or 1.
    /// </summary>
    public required int OutstandingRemoteCommitCount { get; init; }
    public required bool DetachRequested { get; init; }
    public required long IdempotentDuplicateCount { get; init; }
    public required string? LastVisibleError { get; init; }
}

/// <summary>
/// A session or step-sequence violation; the pipe server answers it with a fault carrying
/// ReasonCode.
/// </summary>
public sealed class RemotePlantSynchronizationException(RemotePlantFaultReasonCode reasonCode, string message)
    : InvalidOperationException(message)
{
    public RemotePlantFaultReasonCode ReasonCode { get; } = reasonCode;
}
