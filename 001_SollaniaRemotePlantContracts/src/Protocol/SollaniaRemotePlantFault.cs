using System.Text.Json.Serialization;

namespace Sollania.RemotePlant.Contracts.Protocol;

/// <summary>
/// Reports that the Unity remote physical mapping cannot carry the current process condition.
/// </summary>
public sealed record SollaniaRemotePlantFault : IRemotePlantMessage
{
    /// <summary>
    /// Gets the authenticated Unity session identifier.
    /// </summary>
    public required Guid SessionId { get; init; }

    /// <summary>
    /// Gets the committed remote step index on which the mapping fault was reported.
    /// </summary>
    public required long StepIndex { get; init; }

    /// <summary>
    /// Gets the structured fault reason.
    /// </summary>
    public required RemotePlantFaultReasonCode ReasonCode { get; init; }

    /// <summary>
    /// Gets the human-readable diagnostic message.
    /// </summary>
    public required string Message { get; init; }
}
