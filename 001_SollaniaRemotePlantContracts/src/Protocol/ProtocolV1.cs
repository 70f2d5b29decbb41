/*
 * Immutable message records that share IRemotePlantMessage: two describe the outcome of a connect,
 * one carrying session, step and lifecycle details and the other a reason code and message, and a
 * third reports plant state tied to a session and step index.
 */
namespace Sollania.RemotePlant.Contracts.Protocol;

/// <summary>
/// As a sealed record with init-only properties, it compares by value across all members and can
/// change only through a with-expression copy.
/// </summary>
public sealed record SollaniaConnectAccepted : IRemotePlantMessage
{
    public required CondensateReturnContinuity ReturnContinuity { get; init; }
    public required FeedwaterReturnAcceptance InitialReturnAcceptance { get; init; }
    public required Guid SessionId { get; init; }
    public required Guid SollaniaInstanceId { get; init; }
    public required double FixedStepSeconds { get; init; }
    public required long CurrentStepIndex { get; init; }
    public required double SimulationTimeSeconds { get; init; }

    public required SollaniaLifecycleState LifecycleState { get; init; }
    public required long ExpectedBoundaryStepIndex { get; init; }
    public required bool ResumedSession { get; init; }
    /// <summary>
    /// Being required yet nullable, it must still be set explicitly in every initializer, with null
    /// as a legal value.
    /// </summary>
    public required long? PendingCommitStepIndex { get; init; }
}

public sealed record SollaniaConnectRejected : IRemotePlantMessage
{
    public required ConnectRejectionReasonCode ReasonCode { get; init; }
    public required string Message { get; init; }
}

public sealed record PlantBoundaryReady : IRemotePlantMessage
{
    public required CondensateReturnTransfer CondensateReturn { get; init; }
    public required Guid SessionId { get; init; }
    /// <summary>
    /// Together with SessionId, this identifies which simulation step the plant state below belongs
    /// to.
    /// </summary>
    public required long AppliesToStepIndex { get; init; }
    public required double PlantPressureKpaAbsolute { get; init; }
    public required double PlantTemperatureKelvin { get; init; }
    public required double PlantWaterMassKg { get; init; }
    public required double PlantDryAirMassKg { get; init; }
    public required double RequestedElectricalLoadFraction { get; init; }
    public required double EffectiveAdmissionOpeningFraction { get; init; }
}
