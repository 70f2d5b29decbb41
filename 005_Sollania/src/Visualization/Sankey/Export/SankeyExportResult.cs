using Sollania.Visualization.Sankey.Model;

namespace Sollania.Visualization.Sankey.Export;

/// <summary>What was written by one completed export.</summary>
public sealed record SankeyExportResult
{
    public required string DestinationPath { get; init; }
    public required SankeyExportImageFormat Format { get; init; }
    /// <summary>
    /// Read from the rendered bitmap, not copied from the settings.
    /// </summary>
    public required int WidthPixels { get; init; }
    public required int HeightPixels { get; init; }
    public required SankeyViewMode ViewMode { get; init; }
    /// <summary>
    /// These are copied from the frame and are null when the frame carries no sequence or time.
    /// </summary>
    public required long? SnapshotSequence { get; init; }
    public required double? SimulationTimeSeconds { get; init; }
    public required string BoundaryIdentity { get; init; }
    public required string ReferenceIdentity { get; init; }
}
