/*
 * Holds a scene in image space and paints it scaled to the control. OnPaint applies one scale
 * transform, then draws the background, both flames, overlays sorted by ZIndex, labels, and
 * optionally the area outlines. All stored coordinates stay in canvas pixels. Overlays and labels
 * are keyed by Id, so adding an existing Id replaces it. Their spec objects are shared with the
 * caller and hold the cached image, text size and last drawn bounds. A half-second timer makes
 * label backgrounds blink, and clicks are mapped back into image space to find an area.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace Sollania;

/// <summary>
/// Process mimic: a composed background with overlay images, flames, flow arrows, value labels and
/// clickable areas, all given in image space (the composition's CanvasSize) and scaled to the
/// control.
/// </summary>
[DefaultEvent(nameof(AreaClicked))]
[DesignerCategory("Code")]
public class MimicCanvas : Control
{
    /// <summary>
    /// Stretch is the only sizing mode, and ImageScale always stretches.
    /// </summary>
    public enum BackgroundSizingMode
    {
        Stretch
    }

    /// <summary>
    /// 500 ms per phase: a blinking background shows for half a second, then hides for half a
    /// second.
    /// </summary>
    private readonly System.Windows.Forms.Timer _blinkTimer = new() { Interval = 500 };
    private bool _blinkOn = true;
    /// <summary>
    /// Default image space until a composition with a non-empty CanvasSize is loaded; it is also
    /// the divisor in ImageScale.
    /// </summary>
    private Size _canvasSize = new(1350, 840);
    private Bitmap? _background;
    /// <summary>
    /// Keyed by spec Id; adding the same Id again replaces the earlier spec.
    /// </summary>
    private readonly Dictionary<string, MimicImageSpec> _overlays = new();
    private readonly Dictionary<string, LabelSpec> _labels = new();
    private FlowArrowSpec[] _flowArrows = [];
    private Area[] _areas = [];
    /// <summary>
    /// Percentages from 0 to 100, already clamped by their setters.
    /// </summary>
    private float _gasIntensity, _bagIntensity;

    public MimicCanvas()
    {
        SetStyle(
            ControlStyles.UserPaint |
            ControlStyles.AllPaintingInWmPaint |
            ControlStyles.OptimizedDoubleBuffer |
            ControlStyles.ResizeRedraw,
            true
        );

        // Blinking labels lose their background every other tick; only their last bounds repaint.
        _blinkTimer.Tick += (_, _) =>
        {
            // _lastBounds is in image space, so ToClient scales it first. A label that has never
            // been drawn has empty bounds and repaints only a tiny padded rectangle.
            _blinkOn = !_blinkOn;
            foreach (LabelSpec label in _labels.Values.Where(l => l.Blink))
                Invalidate(ToClient(label._lastBounds));
        };
    }

    /// <summary>Raised with the Id of the area under a mouse click.</summary>
    public event EventHandler<AreaClickedEventArgs>? AreaClicked;

    #region Public Properties

    [DefaultValue(BackgroundSizingMode.Stretch)]
    public BackgroundSizingMode BackgroundSizing { get; set { field = value; Invalidate(); } } = BackgroundSizingMode.Stretch;

    /// <summary>Outlines every clickable area with its Id.</summary>
    [DefaultValue(false)]
    public bool ShowAreasDebug { get; set { field = value; Invalidate(); } }

    public FlowRenderMode FlowRendering { get; set; }

    public bool FlowArrowsDefinedInImageSpace { get; set; } = true;

    // Flames: base centre in image space, length at 100 % intensity, base width as a fraction of
    // the length, tilt clockwise from straight up. The flame is clipped to the area named by
    // *_FlameAreaId when such an area is loaded.
    public bool Gas_FlameEnabled { get; set { field = value; Invalidate(); } }
    /// <summary>
    /// When no loaded area has this Id, DrawFlame leaves the flame unclipped.
    /// </summary>
    public string Gas_FlameAreaId { get; set; } = "";
    public double Gas_FlamePositionX { get; set; }
    public double Gas_FlamePositionY { get; set; }
    /// <summary>
    /// 0.5 makes the base half as wide as the flame is long.
    /// </summary>
    public double Gas_FlameBaseAspect { get; set; } = 0.5;
    public double Gas_FlameTiltAngleDeg { get; set; }
    public double Gas_FlameMaxHeight { get; set; } = 100;

    public bool Bag_FlameEnabled { get; set { field = value; Invalidate(); } }
    public string Bag_FlameAreaId { get; set; } = "";
    public double Bag_FlamePositionX { get; set; }
    public double Bag_FlamePositionY { get; set; }
    public double Bag_FlameBaseAspect { get; set; } = 0.5;
    public double Bag_FlameTiltAngleDeg { get; set; }
    public double Bag_FlameMaxHeight { get; set; } = 100;

    #endregion

    #region Public Methods

    /// <summary>Intensity in percent (0..100) of the gas flame's full length.</summary>
    public void SetGasFlameIntensity(float percent)
    {
        // Clamping happens before the equality check, so a repeated out-of-range value such as 120
        // after 100 causes no repaint.
        percent = Math.Clamp(percent, 0f, 100f);
        if (_gasIntensity == percent) return;
        _gasIntensity = percent;
        Invalidate();
    }

    public void SetBagFlameIntensity(float percent)
    {
        percent = Math.Clamp(percent, 0f, 100f);
        if (_bagIntensity == percent) return;
        _bagIntensity = percent;
        Invalidate();
    }

    /// <summary>
    /// Flattens the visible layers by ZIndex into one bitmap of CanvasSize, which also becomes the
    /// image space for everything else.
    /// </summary>
    public void LoadBackgroundComposition(MimicBackgroundCompositionSpec spec)
    {
        // An empty CanvasSize keeps the current image space, so positions given earlier stay
        // valid.
        if (!spec.CanvasSize.IsEmpty) _canvasSize = spec.CanvasSize;
        // A 32-bit ARGB bitmap keeps a transparent base transparent.
        var bitmap = new Bitmap(_canvasSize.Width, _canvasSize.Height, PixelFormat.Format32bppArgb);
        using (Graphics g = Graphics.FromImage(bitmap))
        {
            g.Clear(spec.TransparentBase ? Color.Transparent : spec.BaseColor);
            // Hidden layers are skipped. OrderBy is stable, so layers with equal ZIndex draw in
            // list order, with later ones on top.
            foreach (MimicBackgroundImageSpec layer in spec.Images.Where(i => i.Visible).OrderBy(i => i.ZIndex))
            {
                // A direct Image wins over the resource key, and a layer with no image is skipped.
                // Each layer is drawn at its own pixel size at Location, not stretched.
                Image? image = layer.Image ?? MimicResourceImages.TryGet(layer.ResourceKey ?? "");
                if (image is not null)
                    DrawImage(g, image, new Rectangle(layer.Location, image.Size), layer.Opacity);
            }
        }

        // The old bitmap is disposed only once the new one is ready; from here the canvas owns the
        // new one.
        _background?.Dispose();
        _background = bitmap;
        Invalidate();
    }

    /// <summary>
    /// Keeps the spec itself, so toggling its Visible (then Invalidate) shows or hides it.
    /// </summary>
    public void SetOrAddOverlayImage(MimicImageSpec spec)
    {
        Image? image = spec.Image ?? MimicResourceImages.TryGet(spec.ResourceKey ?? "");
        // The image is cached as a Bitmap, copied first if it is another Image type, so painting
        // need not resolve it again. A spec with no image is still stored but never drawn.
        spec._cachedImage = image is null ? null : image as Bitmap ?? new Bitmap(image);
        _overlays[spec.Id] = spec;
        Invalidate();
    }

    public bool TryGetOverlayImage(string id, [MaybeNullWhen(false)] out MimicImageSpec spec) => _overlays.TryGetValue(id, out spec);

    public void ClearOverlayImages()
    {
        _overlays.Clear();
        Invalidate();
    }

    public void SetOrAddLabel(LabelSpec label)
    {
        // Marks the text size stale so DrawLabel measures it again with this label's font.
        // Blinking starts only once RefreshLabelBlinkState runs.
        label._textSizeValid = false;
        _labels[label.Id] = label;
        Invalidate();
    }

    public bool TryGetLabel(string id, [MaybeNullWhen(false)] out LabelSpec label) => _labels.TryGetValue(id, out label);

    public void ClearLabels()
    {
        _labels.Clear();
        // Re-evaluating blink state after clearing stops the timer and repaints.
        RefreshLabelBlinkState();
    }

    /// <summary>Sets the text of each known label Id; unknown Ids are skipped.</summary>
    public void UpdateLabelValues(IEnumerable<KeyValuePair<string, string>> values)
    {
        bool changed = false;
        foreach (KeyValuePair<string, string> value in values)
        {
            // Unknown Ids and unchanged texts are skipped, so a batch with no real change causes
            // no repaint.
            if (!_labels.TryGetValue(value.Key, out LabelSpec? label) || label.Text == value.Value) continue;
            label.Text = value.Value;
            label._textSizeValid = false;
            changed = true;
        }
        if (changed) Invalidate();
    }

    /// <summary>
    /// Adapts tuples to the key-value overload, which does the work.
    /// </summary>
    public void UpdateLabelValues(IEnumerable<(string Id, string Text)> values) =>
        UpdateLabelValues(values.Select(v => new KeyValuePair<string, string>(v.Id, v.Text)));

    /// <summary>Runs the blink timer only while some visible label has Blink set.</summary>
    public void RefreshLabelBlinkState()
    {
        // Hidden blinking labels do not keep the timer running.
        _blinkTimer.Enabled = _labels.Values.Any(l => l.Blink && l.Visible);
        // With the timer off, the phase is forced on, so a label that stopped blinking mid-cycle
        // keeps its background.
        if (!_blinkTimer.Enabled) _blinkOn = true;
        Invalidate();
    }

    public void LoadFlowArrows(FlowArrowSpec[] arrows)
    {
        _flowArrows = arrows;
    }

    public void LoadAreas(Area[] areas)
    {
        // The caller's array is kept as is. Hit-testing, flame clipping and the debug view all
        // read it, and the first matching area wins.
        _areas = areas;
        Invalidate();
    }

    #endregion

    #region Painting

    protected override void OnPaint(PaintEventArgs e)
    {
        base.OnPaint(e);
        Graphics g = e.Graphics;
        g.SmoothingMode = SmoothingMode.AntiAlias;
        // One scale transform puts all later drawing in image-space coordinates. Example: a
        // 1350×840 canvas in a 675×420 client gives 0.5, so an overlay at (200, 100) lands at
        // (100, 50).
        g.ScaleTransform(ImageScale.Width, ImageScale.Height);

        // The canvas rectangle is stretched by the transform to fill the client area.
        if (_background is not null)
            g.DrawImage(_background, new Rectangle(Point.Empty, _canvasSize));

        // Flames are drawn before overlays and labels, so those cover them.
        DrawFlame(g, Gas_FlameEnabled, _gasIntensity, Gas_FlamePositionX, Gas_FlamePositionY, Gas_FlameBaseAspect, Gas_FlameTiltAngleDeg, Gas_FlameMaxHeight, Gas_FlameAreaId);
        DrawFlame(g, Bag_FlameEnabled, _bagIntensity, Bag_FlamePositionX, Bag_FlamePositionY, Bag_FlameBaseAspect, Bag_FlameTiltAngleDeg, Bag_FlameMaxHeight, Bag_FlameAreaId);

        foreach (MimicImageSpec spec in _overlays.Values.Where(o => o.Visible && o._cachedImage is not null).OrderBy(o => o.ZIndex))
        {
            // Bounds are recorded in image space at the image's own size; they are not used for
            // blink repaint, only labels are.
            spec._lastBounds = new Rectangle(spec.Location, spec._cachedImage!.Size);
            DrawImage(g, spec._cachedImage, spec._lastBounds, spec.Opacity);
        }

        foreach (LabelSpec label in _labels.Values.Where(l => l.Visible))
            DrawLabel(g, label);

        if (ShowAreasDebug)
        {
            using var fill = new SolidBrush(Color.FromArgb(50, Color.Red));
            using var pen = new Pen(Color.Red, 1.5f);
            foreach (Area area in _areas)
            {
                using GraphicsPath path = AreaPath(area);
                g.FillPath(fill, path);
                g.DrawPath(pen, path);
                // The Id is drawn 2 px inside the area's first vertex, scaled like everything
                // else.
                g.DrawString(area.Id, Font, Brushes.DarkRed, area.Points[0][0] + 2, area.Points[0][1] + 2);
            }
        }
    }

    private void DrawLabel(Graphics g, LabelSpec label)
    {
        Font font = label.Font ?? Font;
        // Text is measured only when stale. The height is at least the font height, so an empty
        // text still gets a full-height box.
        if (!label._textSizeValid)
        {
            SizeF measured = g.MeasureString(label.Text, font);
            label._lastTextSize = new Size((int)Math.Ceiling(measured.Width), Math.Max((int)Math.Ceiling(measured.Height), font.Height));
            label._textSizeValid = true;
        }

        Padding padding = label.Padding;
        // A positive FixedWidth replaces the measured width and already includes the padding.
        // Example: text 60 wide with padding 4 on each side gives 68.
        int width = label.FixedWidth > 0 ? label.FixedWidth : label._lastTextSize.Width + padding.Horizontal;
        label._lastBounds = new Rectangle(label.Location, new Size(width, label._lastTextSize.Height + padding.Vertical));
        // The background is skipped for transparent labels and during the off phase of blinking
        // ones; the text is drawn in both phases.
        if (!label.BackTransparent && (_blinkOn || !label.Blink))
        {
            using var back = new SolidBrush(label.BackColor);
            g.FillRectangle(back, label._lastBounds);
        }

        using var fore = new SolidBrush(label.ForeColor);
        // NoWrap keeps the text on one line. The alignment only shows when FixedWidth differs from
        // the text width.
        using var format = new StringFormat(StringFormatFlags.NoWrap)
        {
            Alignment = label.Alignment switch
            {
                TextAlignment.Center => StringAlignment.Center,
                TextAlignment.Right => StringAlignment.Far,
                _ => StringAlignment.Near
            },
            LineAlignment = StringAlignment.Center
        };
        // The text rectangle sits inside the padding, with the measured height.
        var text = new RectangleF(label.Location.X + padding.Left, label.Location.Y + padding.Top, width - padding.Horizontal, label._lastTextSize.Height);
        g.DrawString(label.Text, font, fore, text, format);
    }

    /// <summary>
    /// A teardrop from the base centre to the tip, white-yellow in the core fading to red at the
    /// edge; length follows the intensity.
    /// </summary>
    private void DrawFlame(Graphics g, bool enabled, float intensity, double x, double y, double aspect, double tiltDeg, double maxHeight, string areaId)
    {
        // Length scales with intensity: MaxHeight 100 at 40 % gives h = 40, and with aspect 0.5, w
        // = 20. Anything under one pixel either way is not drawn, which covers 0 %.
        float h = (float)(maxHeight * intensity / 100.0), w = (float)(h * aspect);
        if (!enabled || h < 1f || w < 1f) return;

        // Saving the state first means the layers drawn later are neither rotated nor clipped.
        GraphicsState state = g.Save();
        // The area path is in image space, like the flame, and Intersect keeps any clip already in
        // place.
        if (_areas.FirstOrDefault(a => a.Id == areaId) is Area clip)
        {
            using GraphicsPath clipPath = AreaPath(clip);
            g.SetClip(clipPath, CombineMode.Intersect);
        }
        // Translating then rotating draws the flame about its base centre at the origin. Because y
        // runs downward, positive tilts turn it clockwise.
        g.TranslateTransform((float)x, (float)y);
        g.RotateTransform((float)tiltDeg);

        using var path = new GraphicsPath();
        // Two curves rise from the base corners to the tip at (0, -h). The third bulges w*0.2
        // below the base, giving the teardrop its round bottom.
        path.AddBezier(-w / 2, 0, -w / 2, -h * 0.45f, -w * 0.1f, -h * 0.7f, 0, -h);
        path.AddBezier(0, -h, w * 0.1f, -h * 0.7f, w / 2, -h * 0.45f, w / 2, 0);
        path.AddBezier(w / 2, 0, w / 2, w * 0.2f, -w / 2, w * 0.2f, -w / 2, 0);
        path.CloseFigure();
        // The bright centre sits a quarter of the way up, and FocusScales widens the core before
        // it fades to the translucent red rim.
        using var brush = new PathGradientBrush(path)
        {
            CenterPoint = new PointF(0, -h * 0.25f),
            CenterColor = Color.FromArgb(250, 255, 245, 170),
            SurroundColors = [Color.FromArgb(190, 230, 60, 0)],
            FocusScales = new PointF(0.3f, 0.5f)
        };
        g.FillPath(brush, path);
        g.Restore(state);
    }

    private static void DrawImage(Graphics g, Image image, Rectangle bounds, float opacity)
    {
        // Opacity of 1 or more draws directly. Below that, the colour matrix scales each pixel's
        // alpha, clamped at 0; for example, 0.5 halves it.
        if (opacity >= 1f)
        {
            g.DrawImage(image, bounds);
            return;
        }
        using var attributes = new ImageAttributes();
        attributes.SetColorMatrix(new ColorMatrix { Matrix33 = Math.Max(0f, opacity) });
        // The whole image is the source rectangle and is drawn into bounds.
        g.DrawImage(image, bounds, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, attributes);
    }

    /// <summary>
    /// Each point is an [x, y] pair in image space; the caller disposes the returned path.
    /// </summary>
    private static GraphicsPath AreaPath(Area area)
    {
        var path = new GraphicsPath();
        path.AddPolygon(area.Points.Select(p => new PointF(p[0], p[1])).ToArray());
        return path;
    }

    #endregion

    #region Geometry and Mouse

    /// <summary>Client pixels per image-space pixel (Stretch: the image space fills the control).</summary>
    private SizeF ImageScale => new((float)ClientSize.Width / _canvasSize.Width, (float)ClientSize.Height / _canvasSize.Height);

    /// <summary>
    /// Converts image-space bounds to client pixels, flooring left and top and rounding right and
    /// bottom up, plus one extra pixel on every side. Example: at scale 0.5, bounds (10,10)-(31,21)
    /// become (4,4)-(17,12).
    /// </summary>
    private Rectangle ToClient(Rectangle bounds)
    {
        SizeF k = ImageScale;
        return Rectangle.FromLTRB((int)(bounds.Left * k.Width) - 1, (int)(bounds.Top * k.Height) - 1,
            (int)Math.Ceiling(bounds.Right * k.Width) + 1, (int)Math.Ceiling(bounds.Bottom * k.Height) + 1);
    }

    private Area? HitArea(Point location)
    {
        SizeF k = ImageScale;
        // Dividing by the scale turns the client point back into image space; the first area in
        // array order whose polygon contains it wins.
        var p = new PointF(location.X / k.Width, location.Y / k.Height);
        return _areas.FirstOrDefault(a =>
        {
            using GraphicsPath path = AreaPath(a);
            return path.IsVisible(p);
        });
    }

    protected override void OnMouseClick(MouseEventArgs e)
    {
        base.OnMouseClick(e);
        // AreaClicked is raised only when an area is hit, and carries the original mouse
        // arguments.
        if (HitArea(e.Location) is Area area)
            AreaClicked?.Invoke(this, new AreaClickedEventArgs(area.Id, e));
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // The background bitmap is owned by the canvas and disposed with the timer.
            _blinkTimer.Dispose();
            _background?.Dispose();
        }
        base.Dispose(disposing);
    }

    #endregion
}
