/*
 * Immutable layout output: records for nodes, energy bands and process guides, each positioned by
 * a Bounds rectangle and a Layer, and linked to nodes by string ids rather than object references.
 */
namespace Sollania.Visualization.Sankey.Layout;

using System.Collections.Immutable;
using Sollania.Visualization.Sankey.Model;

/// <summary>Positioned node described by one renderer-agnostic primitive.</summary>
public sealed record SankeyNodeLayout
{
    public required string NodeId { get; init; }
    public required string Title { get; init; }
    public required string Subtitle { get; init; }
    public required SankeyRect Bounds { get; init; }
    public required SankeySemanticStyle Style { get; init; }
    /// <summary>
    /// Ports are held per side; an initializer must set both arrays, and a default ImmutableArray
    /// is distinct from an empty one.
    /// </summary>
    public required ImmutableArray<SankeyPortLayout> InputPorts { get; init; }
    public required ImmutableArray<SankeyPortLayout> OutputPorts { get; init; }
    public required SankeyPrimitiveLayer Layer { get; init; }
}

/// <summary>Positioned energy band as two untransformed cubic Bezier walls.</summary>
public sealed record SankeyBandLayout
{
    public required string FlowId { get; init; }
    public required string SourceNodeId { get; init; }
    public required string TargetNodeId { get; init; }
    /// <summary>
    /// The band's outline lies between FirstEdge and SecondEdge, and Bounds is stored alongside
    /// them rather than derived here.
    /// </summary>
    public required SankeyCubicBezier FirstEdge { get; init; }
    public required SankeyCubicBezier SecondEdge { get; init; }
    public required SankeyRect Bounds { get; init; }
    /// <summary>
    /// The sign is kept here, apart from both thickness fields.
    /// </summary>
    public required double SignedPowerKw { get; init; }
    public required double PhysicalThickness { get; init; }
    /// <summary>
    /// The record does not tie this value to PhysicalThickness, so whoever builds it sets both
    /// values and the hairline flag independently.
    /// </summary>
    public required double RenderedThickness { get; init; }
    public required bool UsesCourtesyHairline { get; init; }
    public required bool WasDirectionReversed { get; init; }
    public required SankeySemanticStyle Style { get; init; }
    public required SankeyPrimitiveLayer Layer { get; init; }
}

/// <summary>Positioned calculation-order guide that never affects energy thickness.</summary>
public sealed record SankeyProcessGuideLayout
{
    public required string Id { get; init; }
    public required string SourceNodeId { get; init; }
    public required string TargetNodeId { get; init; }
    /// <summary>
    /// A guide has one curve and no power or thickness field, so it carries no band width.
    /// </summary>
    public required SankeyCubicBezier Curve { get; init; }
    public required SankeyRect Bounds { get; init; }
    public required SankeyPrimitiveLayer Layer { get; init; }
}
