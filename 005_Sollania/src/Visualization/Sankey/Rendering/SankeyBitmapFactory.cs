using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using Sollania.Visualization.Sankey.Layout;
using Sollania.Visualization.Sankey.Model;

namespace Sollania.Visualization.Sankey.Rendering;

/// <summary>
/// A bitmap produced by the Sankey rendering pipeline. The container owns <see cref="Bitmap"/>
/// until <see cref="DetachBitmap"/> transfers it, and may be disposed at any time.
/// </summary>
public sealed class SankeyRenderedBitmap : IDisposable
{
    /// <summary>
    /// Null once the bitmap has been detached or disposed; the Bitmap property then throws
    /// ObjectDisposedException.
    /// </summary>
    private Bitmap? _bitmap;

    internal SankeyRenderedBitmap(Bitmap bitmap, TimeSpan renderDuration, string accessibleDescription)
    {
        _bitmap = bitmap;
        RenderDuration = renderDuration;
        AccessibleDescription = accessibleDescription;
    }

    public Bitmap Bitmap => _bitmap ?? throw new ObjectDisposedException(nameof(SankeyRenderedBitmap));
    public TimeSpan RenderDuration { get; }
    public string AccessibleDescription { get; }
    /// <summary>
    /// Four bytes per pixel, matching the 32bpp format the factory allocates. The long cast and
    /// checked block keep large viewports from wrapping, e.g. 4000 x 3000 gives 48,000,000 bytes.
    /// </summary>
    public long ApproximatePixelBytes => checked((long)Bitmap.Width * Bitmap.Height * 4L);

    /// <summary>
    /// Transfers bitmap ownership to the caller while preserving the one-dispose rule across the
    /// rest of the renderer. The container remains safe to dispose after a completed transfer.
    /// </summary>
    public Bitmap DetachBitmap()
    {
        Bitmap result = Bitmap;
        // Clearing the field before returning means a later Dispose no longer touches the caller's
        // bitmap. A second detach throws because the Bitmap property sees null.
        _bitmap = null;
        return result;
    }

    public void Dispose()
    {
        _bitmap?.Dispose();
        _bitmap = null;
    }
}

/// <summary>
/// Coordinates complete backend bitmap generation. It never draws directly onto Form pixels
/// and never uses interactive cache layers.
/// </summary>
public sealed class SankeyBitmapFactory : IDisposable
{
    private readonly SankeyRenderer _renderer;
    private readonly bool _ownsRenderer;
    private bool _disposed;

    public SankeyBitmapFactory(SankeyRenderer? renderer = null)
    {
        _renderer = renderer ?? new SankeyRenderer(null);
        // Only a renderer this factory created is disposed with it; a renderer passed in stays
        // with the caller.
        _ownsRenderer = renderer == null;
    }

    public SankeyRenderedBitmap Create(SankeyFrame frame, SankeyLayout layout) =>
        Create(frame, layout, SankeyRenderOptions.Screen);

    public SankeyRenderedBitmap Create(SankeyFrame frame, SankeyLayout layout, SankeyRenderOptions options)
    {
        ArgumentNullException.ThrowIfNull(frame);
        ArgumentNullException.ThrowIfNull(layout);
        ArgumentNullException.ThrowIfNull(options);
        ObjectDisposedException.ThrowIf(_disposed, this);

        int width = layout.Transform.ViewportWidthPixels;
        int height = layout.Transform.ViewportHeightPixels;
        if (width <= 0 || height <= 0)
            throw new ArgumentOutOfRangeException(nameof(layout));

        // Bitmap resolution follows the layout's DPI scale, e.g. a scale of 1.5 gives 144 dpi.
        float resolution = (float)(96.0 * layout.Transform.DpiScale);
        if (!float.IsFinite(resolution) || resolution <= 0f)
            throw new ArgumentOutOfRangeException(nameof(layout));

        Bitmap? bitmap = null;
        try
        {
            // Premultiplied ARGB matches the byte estimate in ApproximatePixelBytes.
            bitmap = new Bitmap(width, height, PixelFormat.Format32bppPArgb);
            bitmap.SetResolution(resolution, resolution);

            // Only the drawing is timed; allocation and the accessible description fall outside
            // the measured span.
            Stopwatch stopwatch = Stopwatch.StartNew();
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                _renderer.Render(graphics, frame, layout, options);
            }
            stopwatch.Stop();

            string accessibleDescription = _renderer.CreateAccessibleDescription(frame);
            var result = new SankeyRenderedBitmap(bitmap, stopwatch.Elapsed, accessibleDescription);
            // Clearing the local hands ownership to the result, so the finally block disposes the
            // bitmap only when a step before this line threw.
            bitmap = null;
            return result;
        }
        finally
        {
            bitmap?.Dispose();
        }
    }

    public void Dispose()
    {
        // Repeated Dispose calls are no-ops, so an owned renderer is disposed at most once.
        if (_disposed)
            return;

        if (_ownsRenderer)
            _renderer.Dispose();

        _disposed = true;
    }
}
