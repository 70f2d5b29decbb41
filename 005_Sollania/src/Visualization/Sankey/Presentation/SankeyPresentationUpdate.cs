/*
 * Carries the outcome of one Sankey presentation step to callers. SankeyPresentationCapture
 * bundles a frame with its scale snapshot and view mode. SankeyPresentationUpdate pairs a status
 * and message with an optional frame, layout and rendered bitmap.
 */
using Sollania.Visualization.Sankey.Layout;
using Sollania.Visualization.Sankey.Model;
using Sollania.Visualization.Sankey.Rendering;

namespace Sollania.Visualization.Sankey.Presentation;

public sealed record SankeyPresentationCapture
{
    public required SankeyFrame Frame { get; init; }
    public required SankeyScaleSnapshot Scale { get; init; }
    public required SankeyViewMode ViewMode { get; init; }
}
/// <summary>
/// Disposing an update also disposes its bitmap, so a caller that keeps the bitmap must not dispose
/// the update while still using it.
/// </summary>
public sealed class SankeyPresentationUpdate : IDisposable
{
    internal SankeyPresentationUpdate(SankeyPresentationStatus status, string message, SankeyFrame? frame = null, SankeyLayout? layout = null, SankeyRenderedBitmap? renderedBitmap = null)
    {
        Status = status;
        Message = message;
        Frame = frame;
        Layout = layout;
        RenderedBitmap = renderedBitmap;
    }

    public SankeyPresentationStatus Status { get; }
    public string Message { get; }
    public SankeyFrame? Frame { get; }
    public SankeyLayout? Layout { get; }
    public SankeyRenderedBitmap? RenderedBitmap { get; }

    public void Dispose() => RenderedBitmap?.Dispose();
}
