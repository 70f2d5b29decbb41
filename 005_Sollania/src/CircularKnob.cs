using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Sollania;

/// <summary>
/// Rotary knob turned by dragging or the mouse wheel over Minimum..Maximum. Operator changes raise
/// ValueChanged at once; the marker may then glide to the new position. Radii are fractions of the
/// knob's unit radius, DisplayMinimum..DisplayMaximum is the scale shown for the same travel.
/// </summary>
[DefaultEvent(nameof(ValueChanged))]
[DesignerCategory("Code")]
public class CircularKnob : Control
{
    private const float StartAngle = 135f, SweepAngle = 270f;
    private const int MajorTickCount = 11, MinorTicksPerMajor = 4;

    private readonly System.Windows.Forms.Timer _animationTimer = new() { Interval = 15 };
    private double _minimum, _maximum = 100d, _value, _shown, _displayMinimum, _displayMaximum = 100d;
    private bool _dragging, _userAnimation;
    private bool _readOnly, _showLabels = true, _showTicks = true, _showValue = true, _useCustomValueFont;
    private string _valueFormat = "0";
    private Font _valueFont = new("Lucida Console", 10f);
    private float _paddingFactor, _clickSensitiveRadius = 1f, _knobOuterRadius = 0.4f, _centerCircleRadius = 0.4f,
        _metalRingInnerRadius = 0.4f, _metalRingOuterRadius = 0.78f, _markerInnerRadius = 0.45f, _markerOuterRadius = 0.72f,
        _markerThickness = 3f, _majorTickInnerRadius = 0.9f, _majorTickOuterRadius = 1f, _minorTickInnerRadius = 0.94f,
        _minorTickOuterRadius = 1f, _metalTextureStrength = 0.4f;
    private int _metalModulationFrequency = 4;
    private Color _bezelOuter = Color.WhiteSmoke, _bezelInner = Color.White, _center = Color.FromArgb(255, 239, 206),
        _centerEdge = Color.FromArgb(204, 199, 176), _marker = Color.FromArgb(137, 86, 0),
        _ringHighlight = Color.WhiteSmoke, _ringShadow = Color.Gainsboro;

    public CircularKnob()
    {
        SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer |
            ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor | ControlStyles.Selectable, true);
        Size = new Size(150, 150);
        ForeColor = Color.FromArgb(40, 40, 40);
        Cursor = Cursors.Hand;
        _animationTimer.Tick += AnimationTimerOnTick;
    }

    /// <summary>Raised when the operator turns the knob; never by SetValueSilently.</summary>
    public event EventHandler? ValueChanged;

    public double Minimum { get => _minimum; set { _minimum = value; SetValueSilently(_value); } }
    public double Maximum { get => _maximum; set { _maximum = value; SetValueSilently(_value); } }
    public double Value => _value;
    public double DisplayMinimum { get => _displayMinimum; set => Set(ref _displayMinimum, value); }
    public double DisplayMaximum { get => _displayMaximum; set => Set(ref _displayMaximum, value); }
    public bool ReadOnly
    {
        get => _readOnly;
        set
        {
            if (_readOnly == value) return;
            _readOnly = value;
            if (value) _dragging = false;
            Cursor = value ? Cursors.Default : Cursors.Hand;
            Invalidate();
        }
    }
    /// <summary>True while the operator holds the knob with the mouse.</summary>
    public bool IsUserInteracting => _dragging;
    /// <summary>True while the marker still glides to a position the operator chose.</summary>
    public bool IsUserAnimating => _userAnimation && _animationTimer.Enabled;
    public bool ShowLabels { get => _showLabels; set => Set(ref _showLabels, value); }
    public bool ShowTicks { get => _showTicks; set => Set(ref _showTicks, value); }
    public bool ShowValue { get => _showValue; set => Set(ref _showValue, value); }
    public string ValueFormat { get => _valueFormat; set => Set(ref _valueFormat, value ?? ""); }
    public bool UseCustomValueFont { get => _useCustomValueFont; set => Set(ref _useCustomValueFont, value); }
    public Font ValueFont { get => _valueFont; set => Set(ref _valueFont, value ?? Font); }
    public float PaddingFactor { get => _paddingFactor; set => Set(ref _paddingFactor, value); }
    public float ClickSensitiveRadius { get => _clickSensitiveRadius; set => Set(ref _clickSensitiveRadius, value); }
    public float KnobOuterRadius { get => _knobOuterRadius; set => Set(ref _knobOuterRadius, value); }
    public float CenterCircleRadius { get => _centerCircleRadius; set => Set(ref _centerCircleRadius, value); }
    public float MetalRingInnerRadius { get => _metalRingInnerRadius; set => Set(ref _metalRingInnerRadius, value); }
    public float MetalRingOuterRadius { get => _metalRingOuterRadius; set => Set(ref _metalRingOuterRadius, value); }
    public float MarkerInnerRadius { get => _markerInnerRadius; set => Set(ref _markerInnerRadius, value); }
    public float MarkerOuterRadius { get => _markerOuterRadius; set => Set(ref _markerOuterRadius, value); }
    public float MarkerThickness { get => _markerThickness; set => Set(ref _markerThickness, value); }
    public float MajorTickInnerRadius { get => _majorTickInnerRadius; set => Set(ref _majorTickInnerRadius, value); }
    public float MajorTickOuterRadius { get => _majorTickOuterRadius; set => Set(ref _majorTickOuterRadius, value); }
    public float MinorTickInnerRadius { get => _minorTickInnerRadius; set => Set(ref _minorTickInnerRadius, value); }
    public float MinorTickOuterRadius { get => _minorTickOuterRadius; set => Set(ref _minorTickOuterRadius, value); }
    /// <summary>Depth of the brushed-metal shading of the ring, 0 = flat.</summary>
    public float MetalTextureStrength { get => _metalTextureStrength; set => Set(ref _metalTextureStrength, value); }
    /// <summary>Number of light reflections around the metal ring; they turn with the knob.</summary>
    public int MetalModulationFrequency { get => _metalModulationFrequency; set => Set(ref _metalModulationFrequency, value); }
    public Color BezelOuterColor { get => _bezelOuter; set => Set(ref _bezelOuter, value); }
    public Color BezelInnerColor { get => _bezelInner; set => Set(ref _bezelInner, value); }
    public Color CenterColor { get => _center; set => Set(ref _center, value); }
    public Color CenterEdgeColor { get => _centerEdge; set => Set(ref _centerEdge, value); }
    public Color MarkerColor { get => _marker; set => Set(ref _marker, value); }
    public Color RingHighlightColor { get => _ringHighlight; set => Set(ref _ringHighlight, value); }
    public Color RingShadowColor { get => _ringShadow; set => Set(ref _ringShadow, value); }

    private void Set<T>(ref T field, T value)
    {
        field = value;
        Invalidate();
    }

    /// <summary>
    /// Sets the value without raising ValueChanged, e.g. from the engine. With animate the marker
    /// glides there; otherwise it jumps. Either way Value holds the new value at once.
    /// </summary>
    public void SetValueSilently(double value, bool animate = false)
    {
        _value = Clamp(value);
        _userAnimation = false;
        StartMove(animate);
    }

    private double Clamp(double v) => double.IsNaN(v) ? _minimum : Math.Max(_minimum, Math.Min(_maximum, v));

    private void SetUserValue(double value, bool animate)
    {
        double v = Clamp(value);
        _userAnimation = animate;
        bool changed = v != _value;
        _value = v;
        StartMove(animate);
        if (changed) ValueChanged?.Invoke(this, EventArgs.Empty);
    }

    private void StartMove(bool animate)
    {
        if (animate && IsHandleCreated && Visible && _shown != _value)
            _animationTimer.Start();
        else
        {
            _animationTimer.Stop();
            _shown = _value;
        }
        Invalidate();
    }

    private void AnimationTimerOnTick(object? sender, EventArgs e)
    {
        // Eases a third of the remaining way per tick and lands when within 0.2 % of the travel.
        _shown += (_value - _shown) / 3d;
        if (Math.Abs(_value - _shown) <= Math.Abs(_maximum - _minimum) * 0.002d)
        {
            _shown = _value;
            _animationTimer.Stop();
        }
        Invalidate();
    }

    private float Radius()
    {
        float margin = _showLabels ? Font.Height * 1.5f : 1f;
        float extent = Math.Max(Math.Max(_majorTickOuterRadius, _metalRingOuterRadius + 0.05f),
            Math.Max(_minorTickInnerRadius, _minorTickOuterRadius));
        return Math.Max(1f, (Math.Min(Width, Height) / 2f - margin) * (1f - _paddingFactor) / extent);
    }

    private float AngleOf(double v)
    {
        double span = _maximum - _minimum;
        double f = span == 0d ? 0d : Math.Max(0d, Math.Min(1d, (v - _minimum) / span));
        return StartAngle + (float)(f * SweepAngle);
    }

    private static PointF Polar(PointF c, float radius, float angleDeg)
    {
        double a = angleDeg * Math.PI / 180d;
        return new PointF(c.X + radius * (float)Math.Cos(a), c.Y + radius * (float)Math.Sin(a));
    }

    // Value under the pointer; in the dead zone at the bottom it sticks to the end nearer the marker.
    private double ValueAt(Point p)
    {
        double deg = Math.Atan2(p.Y - Height / 2d, p.X - Width / 2d) * 180d / Math.PI;
        double rel = ((deg - StartAngle) % 360d + 360d) % 360d;
        if (rel > SweepAngle)
            return _value - _minimum < (_maximum - _minimum) / 2d ? _minimum : _maximum;
        return _minimum + rel / SweepAngle * (_maximum - _minimum);
    }

    protected override void OnMouseDown(MouseEventArgs e)
    {
        base.OnMouseDown(e);
        if (_readOnly || e.Button != MouseButtons.Left) return;
        double dx = e.X - Width / 2d, dy = e.Y - Height / 2d;
        if (Math.Sqrt(dx * dx + dy * dy) > _clickSensitiveRadius * Radius()) return;
        Focus();
        _dragging = true;
        SetUserValue(ValueAt(e.Location), animate: true);
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
        base.OnMouseMove(e);
        if (_dragging && !_readOnly) SetUserValue(ValueAt(e.Location), animate: false);
    }

    protected override void OnMouseUp(MouseEventArgs e)
    {
        base.OnMouseUp(e);
        _dragging = false;
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        Graphics g = e.Graphics;
        g.SmoothingMode = SmoothingMode.AntiAlias;
        g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
        var c = new PointF(Width / 2f, Height / 2f);
        float r = Radius(), angle = AngleOf(_shown);

        using var centered = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };
        using var textBrush = new SolidBrush(ForeColor);
        if (_showTicks || _showLabels)
        {
            double step = (_displayMaximum - _displayMinimum) / (MajorTickCount - 1);
            int decimals = AxisScaler.DecimalsFromStep(Math.Abs(step));
            using var majorPen = new Pen(ForeColor, 1.5f);
            using var minorPen = new Pen(Color.Gray, 1f);
            for (int i = 0; i < MajorTickCount; i++)
            {
                float a = StartAngle + i * SweepAngle / (MajorTickCount - 1);
                if (_showTicks)
                {
                    g.DrawLine(majorPen, Polar(c, r * _majorTickInnerRadius, a), Polar(c, r * _majorTickOuterRadius, a));
                    for (int m = 1; m <= MinorTicksPerMajor && i < MajorTickCount - 1; m++)
                    {
                        float am = a + m * SweepAngle / (MajorTickCount - 1) / (MinorTicksPerMajor + 1);
                        g.DrawLine(minorPen, Polar(c, r * _minorTickInnerRadius, am), Polar(c, r * _minorTickOuterRadius, am));
                    }
                }
                if (_showLabels)
                    g.DrawString(AxisScaler.FormatTick(_displayMinimum + i * step, decimals), Font, textBrush,
                        Polar(c, r * _majorTickOuterRadius + Font.Height * 0.8f, a), centered);
            }
        }

        float rb = r * (_metalRingOuterRadius + 0.05f);
        var bezelRect = new RectangleF(c.X - rb, c.Y - rb, 2 * rb, 2 * rb);
        using (var bezel = new LinearGradientBrush(bezelRect, _bezelOuter, _bezelInner, 45f))
            g.FillEllipse(bezel, bezelRect);
        using (var pen = new Pen(Color.DarkGray)) g.DrawEllipse(pen, bezelRect);

        // Metal ring: light from the upper left, with reflections that turn with the marker.
        float ri = r * _metalRingInnerRadius, ro = r * _metalRingOuterRadius;
        const int segments = 72;
        for (int s = 0; s < segments; s++)
        {
            float a0 = s * 360f / segments, mid = (a0 + 180f / segments) * (float)Math.PI / 180f;
            double light = 0.5 + 0.5 * Math.Cos(mid + 3 * Math.PI / 4);
            double groove = 1d - _metalTextureStrength * 0.5 * (1 - Math.Cos(_metalModulationFrequency * (mid - angle * Math.PI / 180d)));
            using var path = new GraphicsPath();
            path.AddArc(c.X - ro, c.Y - ro, 2 * ro, 2 * ro, a0, 360f / segments + 0.5f);
            path.AddArc(c.X - ri, c.Y - ri, 2 * ri, 2 * ri, a0 + 360f / segments + 0.5f, -(360f / segments + 0.5f));
            path.CloseFigure();
            using var brush = new SolidBrush(Shade(Blend(_ringShadow, _ringHighlight, light), groove));
            g.FillPath(brush, path);
        }
        using (var pen = new Pen(Color.Gray))
        {
            g.DrawEllipse(pen, c.X - ro, c.Y - ro, 2 * ro, 2 * ro);
            float rk = r * _knobOuterRadius;
            g.DrawEllipse(pen, c.X - rk, c.Y - rk, 2 * rk, 2 * rk);
        }

        float rc = r * _centerCircleRadius;
        if (rc > 1f)
        {
            using var path = new GraphicsPath();
            path.AddEllipse(c.X - rc, c.Y - rc, 2 * rc, 2 * rc);
            using var brush = new PathGradientBrush(path) { CenterColor = _center, SurroundColors = [_centerEdge] };
            g.FillPath(brush, path);
            using var pen = new Pen(_centerEdge);
            g.DrawPath(pen, path);
        }

        using (var pen = new Pen(_marker, _markerThickness) { StartCap = LineCap.Round, EndCap = LineCap.Round })
            g.DrawLine(pen, Polar(c, r * _markerInnerRadius, angle), Polar(c, r * _markerOuterRadius, angle));

        if (_showValue)
        {
            double span = _maximum - _minimum;
            double shown = _displayMinimum + (span == 0d ? 0d : (_shown - _minimum) / span) * (_displayMaximum - _displayMinimum);
            g.DrawString(shown.ToString(_valueFormat), _useCustomValueFont ? _valueFont : Font, textBrush, c, centered);
        }
    }

    private static Color Blend(Color a, Color b, double t) => Color.FromArgb(
        (int)(a.R + (b.R - a.R) * t), (int)(a.G + (b.G - a.G) * t), (int)(a.B + (b.B - a.B) * t));

    private static Color Shade(Color c, double f) => Color.FromArgb((int)(c.R * f), (int)(c.G * f), (int)(c.B * f));

    protected override void Dispose(bool disposing)
    {
        if (disposing) _animationTimer.Dispose();
        base.Dispose(disposing);
    }
}
