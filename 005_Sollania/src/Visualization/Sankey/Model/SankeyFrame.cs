/*
 * Holds an immutable snapshot of a Sankey diagram as init-only records. A frame carries its nodes,
 * flows and annotations with sequence, time, boundary and state fields, and each flow links a
 * source node and port to a target node and port. Record equality compares properties, but
 * ImmutableArray compares by underlying array reference, so frames with equal contents in separate
 * arrays are unequal.
 */
using System.Collections.Immutable;
using Sollania.Contracts.Zonal;

namespace Sollania.Visualization.Sankey.Model;

public sealed record SankeyFrame
{
    /// <summary>
    /// The only member without required, so initializers may omit it and it then stays null.
    /// </summary>
    public AttemperatorWaterSupplySource? WaterSupplySource { get; init; }
    public required SankeyViewMode ViewMode { get; init; }
    /// <summary>
    /// Required nullable members must still be named in every initializer, even when set to null.
    /// </summary>
    public required long? SnapshotSequence { get; init; }
    public required long? StepIndex { get; init; }
    public required double? SimulationTimeSeconds { get; init; }
    public required long? ConfigurationRevision { get; init; }
    public required DateTimeOffset CapturedAtUtc { get; init; }
    public required ZonalEnergyBoundaryId? BoundaryId { get; init; }
    public required double? ChemicalReferencePowerKw { get; init; }
    public required SankeyLongitudinalMetadata? LongitudinalMetadata { get; init; }
    /// <summary>
    /// Required forces assignment but still accepts a default, uninitialized array, and enumerating
    /// that array throws.
    /// </summary>
    public required ImmutableArray<SankeyNode> Nodes { get; init; }
    public required ImmutableArray<SankeyFlow> Flows { get; init; }
    public required ImmutableArray<SankeyAnnotation> Annotations { get; init; }
    public required SankeyDiagnostic? Diagnostic { get; init; }
    public required SankeyFrameState State { get; init; }
    public required string? UnavailableReason { get; init; }
}

public sealed record SankeyFlow
{
    public required string Id { get; init; }
    public required string SourceNodeId { get; init; }
    public required string SourcePortId { get; init; }
    public required string TargetNodeId { get; init; }
    public required string TargetPortId { get; init; }
    public required double? SignedPowerKw { get; init; }
    public required double? GeometryPowerKw { get; init; }
    public required SankeyFlowClass FlowClass { get; init; }
    public required SankeyFlowBoundaryRole BoundaryRole { get; init; }
    public required string? Label { get; init; }
    public required string Unit { get; init; }
    public required double? PercentageOfChemicalInput { get; init; }
    public required SteamEnergyReferenceId? EnergyReferenceId { get; init; }
    public required SankeyDataQuality DataQuality { get; init; }
    public required int LabelPriority { get; init; }
    public required bool WasDirectionReversed { get; init; }
}
