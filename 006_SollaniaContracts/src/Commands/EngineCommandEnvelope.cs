/*
 * Wraps one engine command payload with a generated id, an arrival time and an origin. It also
 * carries an optional correlation id, an optional authority token and optional expected snapshot,
 * configuration and actuator revisions. Create is the factory that fills in the id and the
 * timestamp.
 */
using Sollania.Contracts.Lifecycle;

namespace Sollania.Contracts.Commands;

/// <summary>
/// Command envelope carrying the payload, its source and optional expected revisions.
/// </summary>
public sealed record EngineCommandEnvelope
{
    public required Guid CommandId { get; init; }

    public Guid? CorrelationId { get; init; }

    /// <summary>
    /// Left unset through an object initializer, this reads Ui, the zero member, rather than the
    /// Test value that Create supplies by default.
    /// </summary>
    public EngineCommandSource Source { get; init; }

    public DateTimeOffset ReceivedAtUtc { get; init; }

    public long? ExpectedSnapshotSequence { get; init; }

    public long? ExpectedConfigurationRevision { get; init; }

    public long? ExpectedActuatorRevision { get; init; }

    /// <summary>
    /// Optional authority token.
    /// </summary>
    public string? AuthorityToken { get; init; }

    public required EngineCommand Payload { get; init; }

    /// <summary>
    /// Each call draws a new Guid and reads the UTC clock, so two envelopes built from the same
    /// payload get distinct CommandIds; a null payload throws ArgumentNullException.
    /// </summary>
    public static EngineCommandEnvelope Create(
        EngineCommand payload,
        EngineCommandSource source = EngineCommandSource.Test,
        long? expectedSnapshotSequence = null,
        long? expectedConfigurationRevision = null,
        long? expectedActuatorRevision = null,
        Guid? correlationId = null,
        string? authorityToken = null) => new()
        {
            CommandId = Guid.NewGuid(),
            CorrelationId = correlationId,
            Source = source,
            ReceivedAtUtc = DateTimeOffset.UtcNow,
            ExpectedSnapshotSequence = expectedSnapshotSequence,
            ExpectedConfigurationRevision = expectedConfigurationRevision,
            ExpectedActuatorRevision = expectedActuatorRevision,
            AuthorityToken = authorityToken,
            Payload = payload ?? throw new ArgumentNullException(nameof(payload))
        };
}
