using System.Text.Json.Serialization;

namespace Sollania.RemotePlant.Contracts.Protocol;

/// <summary>
/// Confirms that the host applied one committed return-condensate fact.
/// </summary>
public sealed record RemotePlantCommitApplied : IRemotePlantMessage
{
    /// <summary>
    /// Gets the applied contiguous whole-condensate receipt sequence, or null when none was carried.
    /// </summary>
    public required long? ConfirmedReturnTransferSequence { get; init; }

    /// <summary>
    /// Gets the authenticated Unity session identifier.
    /// </summary>
    public required Guid SessionId { get; init; }

    /// <summary>
    /// Gets the committed remote step index that was applied.
    /// </summary>
    public required long StepIndex { get; init; }
}
