/*
 * Immutable record holding a summary flag, a list of stage names and one clamp snapshot per engine
 * stage; its properties are init-only, so changes are made through `with` copies.
 */
using System.Collections.Immutable;

namespace Sollania.Contracts.Snapshots;

public sealed record EngineClampSnapshot
{
    public bool AnyActive { get; init; }

    /// <summary>
    /// Starts empty rather than default, because a default ImmutableArray throws when enumerated.
    /// </summary>
    public ImmutableArray<string> ActiveStages { get; init; } = ImmutableArray<string>.Empty;

    /// <summary>
    /// Each stage starts as a fresh instance, so none is null.
    /// </summary>
    public EngineStageClampSnapshot Flame { get; init; } = new();

    public EngineStageClampSnapshot SuperheaterTrain { get; init; } = new();

    public EngineStageClampSnapshot Evaporator { get; init; } = new();

    public EngineStageClampSnapshot Economizer { get; init; } = new();

    public EngineStageClampSnapshot Wall { get; init; } = new();

    public EngineStageClampSnapshot AirPreheater { get; init; } = new();

    public EngineStageClampSnapshot Stack { get; init; } = new();
}
