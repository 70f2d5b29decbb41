using System.Collections.Immutable;
using Sollania.Visualization.Sankey.Model;

namespace Sollania.Visualization.Sankey.Layout;

/// <summary>
/// Represents <c>SankeyLayout</c> in the exchange, visualization, and automation layer.
/// </summary>
public sealed record SankeyLayout
{
    /// <summary>
    /// Gets or initializes the view mode value associated with this layout.
    /// </summary>
    public required SankeyViewMode ViewMode { get; init; }

    /// <summary>
    /// Gets or initializes the snapshot sequence value associated with this layout.
    /// </summary>
    public required long? SnapshotSequence { get; init; }

    /// <summary>
    /// Gets or initializes the reference canvas size value associated with this layout.
    /// </summary>
    public required SankeySize ReferenceCanvasSize { get; init; }

    /// <summary>
    /// Gets or initializes the content bounds value associated with this layout.
    /// </summary>
    public required SankeyRect ContentBounds { get; init; }

    /// <summary>
    /// Gets or initializes the transform value associated with this layout.
    /// </summary>
    public required SankeyCanvasTransform Transform { get; init; }

    /// <summary>
    /// Gets or initializes the scale value associated with this layout.
    /// </summary>
    public required SankeyScaleSnapshot Scale { get; init; }

    /// <summary>
    /// Gets or initializes the logical units per kw value associated with this layout.
    /// </summary>
    public required double LogicalUnitsPerKw { get; init; }

    /// <summary>
    /// Gets or initializes the process guides value associated with this layout.
    /// </summary>
    public required ImmutableArray<SankeyProcessGuideLayout> ProcessGuides { get; init; }

    /// <summary>
    /// Gets or initializes the bands value associated with this layout.
    /// </summary>
    public required ImmutableArray<SankeyBandLayout> Bands { get; init; }

    /// <summary>
    /// Gets or initializes the nodes value associated with this layout.
    /// </summary>
    public required ImmutableArray<SankeyNodeLayout> Nodes { get; init; }

    /// <summary>
    /// Gets or initializes the labels value associated with this layout.
    /// </summary>
    public required ImmutableArray<SankeyLabelLayout> Labels { get; init; }

    /// <summary>
    /// Gets or initializes the issues value associated with this layout.
    /// </summary>
    public required ImmutableArray<SankeyLayoutIssue> Issues { get; init; }

    /// <summary>
    /// Gets or initializes the is valid value associated with this layout.
    /// </summary>
    public required bool IsValid { get; init; }
}
