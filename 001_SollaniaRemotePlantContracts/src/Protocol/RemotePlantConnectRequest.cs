/*
 * Connect message carrying client identity, plant name, initial boundary pressure, return
 * continuity, an optional session id and the last applied step index.
 */
namespace Sollania.RemotePlant.Contracts.Protocol;

public sealed record RemotePlantConnectRequest : IRemotePlantMessage
{
    public required CondensateReturnContinuity ReturnContinuity { get; init; }

    public required Guid ClientInstanceId { get; init; }

    public required string PlantName { get; init; }

    public required double InitialBoundaryPressureKpaAbsolute { get; init; }

    /// <summary>
    /// Being required, this must be set explicitly, though null is allowed.
    /// </summary>
    public required Guid? ResumeSessionId { get; init; }

    public required long LastAppliedStepIndex { get; init; }
}
