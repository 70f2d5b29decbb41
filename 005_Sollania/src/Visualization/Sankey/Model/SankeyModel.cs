/*
 * Immutable records describing Sankey diagram content: reference metadata for a steam-water energy
 * boundary, and nodes with titles, logical column and lane placement, kind, circuit, preferred
 * order and style. Every property is required, so object initializers must set each one.
 */
namespace Sollania.Visualization.Sankey.Model;

public sealed record SankeyLongitudinalMetadata
{
    public required Contracts.Zonal.SteamWaterEnergyBoundaryId BoundaryId { get; init; }
    public required Contracts.Zonal.SteamEnergyReferenceId ReferenceId { get; init; }
    public required string ReferenceVersion { get; init; }
    public required string ReferenceDescription { get; init; }
    public required double ReferenceSpecificEnthalpyKjPerKg { get; init; }
    public required string PropertyModel { get; init; }
}

/// <summary>
/// Being a record, two nodes with equal property values compare equal.
/// </summary>
public sealed record SankeyNode
{
    public required string Id { get; init; }
    public required string Title { get; init; }
    public required string Subtitle { get; init; }
    public required int LogicalColumn { get; init; }
    public required int LogicalLane { get; init; }
    public required SankeyNodeKind Kind { get; init; }
    public required SankeyCircuit Circuit { get; init; }
    public required int PreferredOrder { get; init; }
    public required SankeySemanticStyle Style { get; init; }
}
