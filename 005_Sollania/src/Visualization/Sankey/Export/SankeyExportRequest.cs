using Sollania.Visualization.Sankey.Presentation;

namespace Sollania.Visualization.Sankey.Export;

/// <summary>One image export of a captured frame.</summary>
public sealed record SankeyExportRequest
{
    public required SankeyPresentationCapture Source { get; init; }
    public required string DestinationPath { get; init; }
    public required SankeyExportSettings Settings { get; init; }
    /// <summary>Stamped on the image's capture footer.</summary>
    public required DateTimeOffset ExportedAtUtc { get; init; }
}
