using System.Collections.Immutable;

namespace Sollania.Visualization.Sankey.Layout;

/// <summary>
/// Represents <c>SankeyLabelLayout</c> in the exchange, visualization, and automation layer.
/// </summary>
public sealed record SankeyLabelLayout
{
    /// <summary>
    /// Gets or initializes the id value associated with this layout-label operation.
    /// </summary>
    public required string Id { get; init; }

    /// <summary>
    /// Gets or initializes the text value associated with this layout-label operation.
    /// </summary>
    public required string Text { get; init; }

    /// <summary>
    /// Gets or initializes the placement value associated with this layout-label operation.
    /// </summary>
    public required SankeyLabelPlacement Placement { get; init; }

    /// <summary>
    /// Gets or initializes the bounds value associated with this layout-label operation.
    /// </summary>
    public required SankeyRect Bounds { get; init; }

    /// <summary>
    /// Gets or initializes the anchor value associated with this layout-label operation.
    /// </summary>
    public required SankeyPoint Anchor { get; init; }

    /// <summary>
    /// Gets or initializes the leader line value associated with this layout-label operation.
    /// </summary>
    public required ImmutableArray<SankeyPoint> LeaderLine { get; init; }

    /// <summary>
    /// Gets or initializes the priority value associated with this layout-label operation.
    /// </summary>
    public required int Priority { get; init; }

    /// <summary>
    /// Gets or initializes the has critical collision value associated with this layout-label operation.
    /// </summary>
    public required bool HasCriticalCollision { get; init; }

    /// <summary>
    /// Gets or initializes the layer value associated with this layout-label operation.
    /// </summary>
    public required SankeyPrimitiveLayer Layer { get; init; }
}
