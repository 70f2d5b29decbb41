using System.ComponentModel;
using Sollania.Visualization.Sankey.Rendering;

namespace Sollania.Visualization.Sankey.Controls;

/// <summary>
/// Shows the last published Sankey bitmap at its own pixel size, or <see cref="EmptyMessage"/> while
/// there is none. It never renders itself; a size change raises <see cref="RenderRequested"/> so the
/// host renders a bitmap for the new size.
/// </summary>
[DesignerCategory("Code")]
public class SankeyViewControl : Control
{
    private Bitmap? _bitmap;
    private string _emptyMessage = string.Empty;

    public SankeyViewControl()
    {
        SetStyle(
            ControlStyles.UserPaint |
            ControlStyles.AllPaintingInWmPaint |
            ControlStyles.OptimizedDoubleBuffer |
            ControlStyles.ResizeRedraw,
            true);
    }

    /// <summary>Raised when the view's size changes and the shown bitmap no longer fits it.</summary>
    public event EventHandler? RenderRequested;

    [Category("Appearance")]
    [DefaultValue("")]
    public string EmptyMessage
    {
        get => _emptyMessage;
        set
        {
            _emptyMessage = value ?? string.Empty;
            Invalidate();
        }
    }

    /// <summary>Pixel size of the shown bitmap; empty while there is none.</summary>
    [Browsable(false)]
    public Size RenderedImageSize => _bitmap?.Size ?? Size.Empty;

    /// <summary>
    /// Takes the bitmap out of <paramref name="rendered"/>, so the caller may dispose the container,
    /// and replaces the shown one.
    /// </summary>
    public void Publish(SankeyRenderedBitmap rendered)
    {
        ArgumentNullException.ThrowIfNull(rendered);
        string description = rendered.AccessibleDescription;
        Bitmap bitmap = rendered.DetachBitmap();
        Bitmap? previous = _bitmap;
        _bitmap = bitmap;
        previous?.Dispose();
        AccessibleDescription = description;
        Invalidate();
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        base.OnPaint(e);
        if (_bitmap is { } bitmap)
        {
            // Drawn at its pixel size, not its dpi size, so a 144 dpi bitmap is not shrunk.
            e.Graphics.DrawImage(bitmap, new Rectangle(Point.Empty, bitmap.Size));
            return;
        }

        TextRenderer.DrawText(e.Graphics, _emptyMessage, Font, ClientRectangle, ForeColor,
            TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.WordBreak);
    }

    protected override void OnSizeChanged(EventArgs e)
    {
        base.OnSizeChanged(e);
        RenderRequested?.Invoke(this, EventArgs.Empty);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            _bitmap?.Dispose();
            _bitmap = null;
        }

        base.Dispose(disposing);
    }
}
