/*
 * Immutable record pairing a last sequence number with a set of recent logical transition entries.
 */
using System.Collections.Immutable;

namespace Sollania.Contracts.Snapshots;

public sealed record EngineLogicalTransitionJournalSnapshot
{
    public long LastSequence { get; init; }

    /// <summary>
    /// Starts as Empty rather than a default ImmutableArray, which would throw when enumerated.
    /// </summary>
    public ImmutableArray<EngineLogicalTransitionSnapshot> Recent { get; init; } =
        ImmutableArray<EngineLogicalTransitionSnapshot>.Empty;
}
