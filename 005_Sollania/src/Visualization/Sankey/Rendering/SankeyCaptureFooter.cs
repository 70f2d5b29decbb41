using System;

namespace Sollania.Visualization.Sankey.Rendering;

/// <summary>
/// Provenance metadata emitted as a footer line in Sankey raster captures. Supplying a
/// non-null instance on <see cref="SankeyRenderOptions"/> has no effect on interactive renders —
/// the footer is consumed only by the capture / snapshot pipeline.
/// </summary>
/// <remarks>
/// <b>Thread-safety:</b> Immutable; safe to share.
/// </remarks>
public sealed record SankeyCaptureFooter
{
    /// <summary>Gets the simulator name stamped on the capture (e.g. "Sollania v2.0.152.0").</summary>
    public required string SimulatorName { get; init; }

    /// <summary>Gets the UTC timestamp the capture was exported.</summary>
    public required DateTimeOffset ExportedAtUtc { get; init; }
}
