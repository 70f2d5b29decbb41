/*
 * Repaints the whole dial in layers each time it is invalidated: bezel, face, optional colour
 * bands, ticks and labels, value box, needle and hub. Every setter goes through Set, which stores
 * the value and invalidates, so no derived state is kept between paints. The needle and bands use
 * Fraction on Minimum..Maximum. Tick labels and the shown value use the display range when
 * UseCustomDisplayRange is on, and both map onto the same 270° sweep.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Sollania;

/// <summary>
/// Round dial with a needle. Value runs over Minimum..Maximum; with UseCustomDisplayRange the scale
/// and the value text show the same position on DisplayMinimum..DisplayMaximum. Colour bands are
/// given in Value units.
/// </summary>
[DesignerCategory("Code")]
public class RadialGauge : Control
{
    // The scale sweeps 270° clockwise from lower left (GDI+ angles, 0° = east).
    private const float StartAngle = 135f, SweepAngle = 270f;
    /// <summary>
    /// Red is fixed, unlike the green and yellow colours, which have setters.
    /// </summary>
    private static readonly Color RedRangeColor = Color.Red;

    private double _minimum, _maximum = 100d, _value, _displayMinimum, _displayMaximum = 100d;
    private bool _useCustomDisplayRange, _showColorRanges;
    /// <summary>
    /// 11 major ticks split the sweep into 10 steps of 27°; 4 minor ticks per major divide each
    /// step into five.
    /// </summary>
    private int _majorTicks = 11, _minorTicksPerMajor = 4, _rangeAlpha = 120;
    private string _unitText = "", _valueFormat = "0.0";
    private double _greenStart, _greenEnd, _yellowStart, _yellowEnd, _redStart, _redEnd;
    private Color _greenColor = Color.LimeGreen, _yellowColor = Color.Orange;
    private Color _bezelOuter = Color.WhiteSmoke, _bezelInner = Color.WhiteSmoke, _dialBorder = Color.DimGray,
        _dialInnerBorder = Color.LightGray, _dialInner = Color.White, _dialOuter = Color.AliceBlue,
        _minorScale = Color.Gray, _valueBack = Color.FromArgb(140, 175, 238, 238);

    public RadialGauge()
    {
        SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer |
            ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor, true);
        Size = new Size(200, 200);
        ForeColor = Color.FromArgb(40, 40, 40);
    }

    public double Minimum { get => _minimum; set => Set(ref _minimum, value); }
    public double Maximum { get => _maximum; set => Set(ref _maximum, value); }
    /// <summary>NaN hides the needle and shows dashes; values past the ends park the needle at the end.</summary>
    public double Value { get => _value; set { if (!_value.Equals(value)) Set(ref _value, value); } }
    public double DisplayMinimum { get => _displayMinimum; set => Set(ref _displayMinimum, value); }
    public double DisplayMaximum { get => _displayMaximum; set => Set(ref _displayMaximum, value); }
    public bool UseCustomDisplayRange { get => _useCustomDisplayRange; set => Set(ref _useCustomDisplayRange, value); }
    /// <summary>
    /// At least two majors, so majors - 1 is never zero in the tick and decimal maths.
    /// </summary>
    public int MajorTicks { get => _majorTicks; set => Set(ref _majorTicks, Math.Max(2, value)); }
    public int MinorTicksPerMajor { get => _minorTicksPerMajor; set => Set(ref _minorTicksPerMajor, Math.Max(0, value)); }
    public string UnitText { get => _unitText; set => Set(ref _unitText, value ?? ""); }
    public string ValueFormat { get => _valueFormat; set => Set(ref _valueFormat, value ?? ""); }
    public bool ShowColorRanges { get => _showColorRanges; set => Set(ref _showColorRanges, value); }
    /// <summary>
    /// Clamped to 0..255, the range Color.FromArgb accepts for alpha.
    /// </summary>
    public int RangeAlpha { get => _rangeAlpha; set => Set(ref _rangeAlpha, Math.Max(0, Math.Min(255, value))); }
    public double GreenRangeStart { get => _greenStart; set => Set(ref _greenStart, value); }
    public double GreenRangeEnd { get => _greenEnd; set => Set(ref _greenEnd, value); }
    public double YellowRangeStart { get => _yellowStart; set => Set(ref _yellowStart, value); }
    public double YellowRangeEnd { get => _yellowEnd; set => Set(ref _yellowEnd, value); }
    public double RedRangeStart { get => _redStart; set => Set(ref _redStart, value); }
    public double RedRangeEnd { get => _redEnd; set => Set(ref _redEnd, value); }
    public Color GreenRangeColor { get => _greenColor; set => Set(ref _greenColor, value); }
    public Color YellowRangeColor { get => _yellowColor; set => Set(ref _yellowColor, value); }
    public Color BezelOuterColor { get => _bezelOuter; set => Set(ref _bezelOuter, value); }
    public Color BezelInnerColor { get => _bezelInner; set => Set(ref _bezelInner, value); }
    public Color DialBorderColor { get => _dialBorder; set => Set(ref _dialBorder, value); }
    public Color DialInnerBorderColor { get => _dialInnerBorder; set => Set(ref _dialInnerBorder, value); }
    public Color DialInnerColor { get => _dialInner; set => Set(ref _dialInner, value); }
    public Color DialOuterColor { get => _dialOuter; set => Set(ref _dialOuter, value); }
    public Color MinorScaleColor { get => _minorScale; set => Set(ref _minorScale, value); }
    public Color ValueBackColor { get => _valueBack; set => Set(ref _valueBack, value); }

    /// <summary>
    /// The single place where property changes trigger a repaint.
    /// </summary>
    private void Set<T>(ref T field, T value)
    {
        field = value;
        Invalidate();
    }

    // Position of v on the scale as 0..1; out-of-range values are held at the nearer end.
    private double Fraction(double v)
    {
        // An empty span gives 0. Example: on 0..200, v = 50 gives 0.25, which AngleOf turns into
        // 135 + 67.5 = 202.5°.
        double span = _maximum - _minimum;
        return span == 0d ? 0d : Math.Max(0d, Math.Min(1d, (v - _minimum) / span));
    }

    /// <summary>
    /// 0 maps to 135° (lower left), 0.5 to 270° (straight up, since y grows downward), and 1 to
    /// 405°, the same as 45° (lower right).
    /// </summary>
    private static float AngleOf(double fraction) => StartAngle + (float)(fraction * SweepAngle);

    private static PointF Polar(PointF c, float radius, float angleDeg)
    {
        double a = angleDeg * Math.PI / 180d;
        // With y growing downward, increasing angles turn clockwise on screen.
        return new PointF(c.X + radius * (float)Math.Cos(a), c.Y + radius * (float)Math.Sin(a));
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        Graphics g = e.Graphics;
        g.SmoothingMode = SmoothingMode.AntiAlias;
        g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
        // The dial fits the smaller side with a 2 px margin all round; below 20 px nothing is
        // drawn.
        float size = Math.Min(Width, Height) - 4f;
        if (size < 20f) return;
        var c = new PointF(Width / 2f, Height / 2f);
        // The face radius is 92 % of the bezel radius; all later radii are fractions of rd.
        float r = size / 2f, rd = r * 0.92f;

        var outer = new RectangleF(c.X - r, c.Y - r, 2 * r, 2 * r);
        using (var bezel = new LinearGradientBrush(outer, _bezelOuter, _bezelInner, 45f))
            g.FillEllipse(bezel, outer);
        using (var pen = new Pen(_dialBorder, 1.5f)) g.DrawEllipse(pen, outer);

        var dial = new RectangleF(c.X - rd, c.Y - rd, 2 * rd, 2 * rd);
        using (var path = new GraphicsPath())
        {
            path.AddEllipse(dial);
            // Radial gradient from the inner colour at the centre to the outer colour at the rim.
            using var brush = new PathGradientBrush(path) { CenterColor = _dialInner, SurroundColors = [_dialOuter] };
            g.FillPath(brush, path);
        }
        using (var pen = new Pen(_dialInnerBorder, 1f)) g.DrawEllipse(pen, dial);

        // Bands are drawn before the ticks, so the ticks lie on top of them.
        if (_showColorRanges)
        {
            DrawBand(g, c, rd, _greenStart, _greenEnd, _greenColor);
            DrawBand(g, c, rd, _yellowStart, _yellowEnd, _yellowColor);
            DrawBand(g, c, rd, _redStart, _redEnd, RedRangeColor);
        }

        double lo = _useCustomDisplayRange ? _displayMinimum : _minimum;
        double hi = _useCustomDisplayRange ? _displayMaximum : _maximum;
        int majors = _majorTicks, minors = _minorTicksPerMajor;
        // The label step is the display span divided by majors - 1, for example 100 / 10 = 10.
        // AxisScaler turns that step into one decimal count used for every label.
        int decimals = AxisScaler.DecimalsFromStep(Math.Abs(hi - lo) / (majors - 1));
        using var majorPen = new Pen(ForeColor, Math.Max(1.5f, rd / 60f));
        using var minorPen = new Pen(_minorScale, 1f);
        // Font sizes are in pixels and scale with the dial radius, with minimums for small dials.
        using var labelFont = new Font(Font.FontFamily, Math.Max(6f, rd / 10f), FontStyle.Regular, GraphicsUnit.Pixel);
        using var textBrush = new SolidBrush(ForeColor);
        using var centered = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };
        for (int i = 0; i < majors; i++)
        {
            double f = (double)i / (majors - 1);
            float a = AngleOf(f);
            g.DrawLine(majorPen, Polar(c, rd * 0.72f, a), Polar(c, rd * 0.88f, a));
            g.DrawString(AxisScaler.FormatTick(lo + f * (hi - lo), decimals), labelFont, textBrush, Polar(c, rd * 0.58f, a), centered);
            // No minor ticks follow the last major, since minors only fill the gap up to the next
            // major.
            if (i == majors - 1) break;
            for (int m = 1; m <= minors; m++)
            {
                // Minor m sits m/(minors + 1) of the way through its major step. With 11 majors
                // and 4 minors, the first minor lies at fraction 0.02, 5.4° past the start.
                float am = AngleOf(f + (double)m / (minors + 1) / (majors - 1));
                g.DrawLine(minorPen, Polar(c, rd * 0.79f, am), Polar(c, rd * 0.88f, am));
            }
        }

        // Value box below the hub: the reading on the display scale, with its unit.
        bool valid = !double.IsNaN(_value);
        double span = _maximum - _minimum;
        // Value is mapped linearly onto the display range without clamping, so a reading past the
        // ends shows beyond the scale while the needle stays at the end. Example: 4..20 shown as
        // 0..100 turns Value 12 into 50.
        double shown = !_useCustomDisplayRange || span == 0d ? _value
            : _displayMinimum + (_value - _minimum) / span * (_displayMaximum - _displayMinimum);
        // NaN shows dashes, and the unit is appended after a space only when one is set.
        string text = (valid ? shown.ToString(_valueFormat) : "---") + (_unitText.Length > 0 ? " " + _unitText : "");
        using var valueFont = new Font(Font.FontFamily, Math.Max(7f, rd / 8f), FontStyle.Bold, GraphicsUnit.Pixel);
        // A box as wide as the radius, centred below the hub, with its height tied to the font
        // size.
        var box = new RectangleF(c.X - rd * 0.5f, c.Y + rd * 0.56f, rd, valueFont.Size * 1.7f);
        using (var back = new SolidBrush(_valueBack)) g.FillRectangle(back, box);
        using (var pen = new Pen(_dialInnerBorder)) g.DrawRectangle(pen, box.X, box.Y, box.Width, box.Height);
        g.DrawString(text, valueFont, textBrush, box, centered);

        if (valid)
        {
            // The needle uses Value's position on Minimum..Maximum, whatever the display range.
            float a = AngleOf(Fraction(_value));
            float w = Math.Max(2f, rd / 25f);
            // Four points form a kite: the tip at 0.84 rd, two side points w from the centre at
            // right angles, and a short tail at 0.16 rd behind the hub.
            PointF[] needle = [Polar(c, rd * 0.84f, a), Polar(c, w, a + 90f), Polar(c, rd * 0.16f, a + 180f), Polar(c, w, a - 90f)];
            using var brush = new SolidBrush(Color.Firebrick);
            g.FillPolygon(brush, needle);
        }
        // The hub is drawn last, so it covers the needle's root.
        float hub = Math.Max(3f, rd * 0.07f);
        using (var brush = new SolidBrush(Color.DimGray)) g.FillEllipse(brush, c.X - hub, c.Y - hub, 2 * hub, 2 * hub);
    }

    private void DrawBand(Graphics g, PointF c, float rd, double start, double end, Color color)
    {
        double f0 = Fraction(start), f1 = Fraction(end);
        // Band ends are clamped to the scale first. A band that ends at or before its start after
        // clamping is skipped, including bands left at 0..0.
        if (f1 <= f0) return;
        // Radius 0.83 rd with a pen 0.1 rd wide covers about 0.78..0.88 rd, the same ring as the
        // tick marks.
        float rb = rd * 0.83f;
        using var pen = new Pen(Color.FromArgb(_rangeAlpha, color), rd * 0.1f);
        g.DrawArc(pen, c.X - rb, c.Y - rb, 2 * rb, 2 * rb, AngleOf(f0), (float)((f1 - f0) * SweepAngle));
    }
}
