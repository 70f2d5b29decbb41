/*
 * Draws a vertical gauge tube with a scale on its left, a translucent water fill up to the true
 * level, a solid line for the true level and a dashed line for the indicated one. Every range or
 * value setter calls UpdateLevels, which either starts the timer or sets the drawn fractions
 * straight to their targets. Each timer tick moves _shownLevel and _shownFalseLevel toward the
 * current targets and stops the timer once both are close. OnPaint reads only those drawn
 * fractions, so the lines can lag behind the properties until the animation settles.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Sollania;

/// <summary>
/// Gauge glass of the drum: the true level Value on the scale DisplayMinimum..Maximum and the
/// indicated level FalseValue on FalseMinimum..FalseMaximum, drawn as two lines over the same tube.
/// Values past an end are drawn at that end. The lines glide to new values every AnimationInterval ms.
/// </summary>
[DesignerCategory("Code")]
public class LevelTube : Control
{
    /// <summary>
    /// Eight intervals give nine ticks; the even ones are long and labelled, so the scale shows
    /// five numbers: DisplayMinimum, three values between, and Maximum.
    /// </summary>
    private const int Divisions = 8;
    /// <summary>
    /// Alpha 90 keeps the water translucent over the tube's back colour.
    /// </summary>
    private static readonly Color WaterColor = Color.FromArgb(90, 100, 160, 220);

    /// <summary>
    /// A Windows Forms timer ticks on the UI thread, the same thread as OnPaint, so the drawn
    /// fractions are only touched from that thread.
    /// </summary>
    private readonly System.Windows.Forms.Timer _animationTimer = new();
    /// <summary>
    /// Both scales default to 0..100; the true level and the printed scale are placed by
    /// DisplayMinimum and Maximum.
    /// </summary>
    private double _minimum, _maximum = 100d, _value, _falseMinimum, _falseMaximum = 100d, _falseValue, _displayMinimum;
    /// <summary>
    /// Only UpdateLevels and the timer tick write these; OnPaint turns them into pixel heights.
    /// </summary>
    private double _shownLevel, _shownFalseLevel; // 0..1 of the tube height, as drawn
    /// <summary>
    /// 33 ms gives about 30 animation steps per second.
    /// </summary>
    private int _animationInterval = 33;
    private string _unitText = "";
    private bool _showValue = true;
    private float _levelLineWidth = 2f;
    private Color _internalBackColor = Color.MintCream, _levelLineColor = Color.DarkSlateGray,
        _falseLevelLineColor = Color.Magenta, _valueBackColor = Color.FromArgb(200, 255, 224, 192);

    public LevelTube()
    {
        // Double buffering avoids flicker while the animation repaints the whole control on each
        // tick, and ResizeRedraw lays the scale out again on every resize.
        SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer |
            ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor, true);
        Size = new Size(110, 250);
        // Set here because the field initializer does not pass through the AnimationInterval
        // setter.
        _animationTimer.Interval = _animationInterval;
        _animationTimer.Tick += AnimationTimerOnTick;
    }

    public double Minimum { get => _minimum; set { _minimum = value; UpdateLevels(); } }
    public double Maximum { get => _maximum; set { _maximum = value; UpdateLevels(); } }
    public double Value { get => _value; set { _value = value; UpdateLevels(); } }
    public double FalseMinimum { get => _falseMinimum; set { _falseMinimum = value; UpdateLevels(); } }
    public double FalseMaximum { get => _falseMaximum; set { _falseMaximum = value; UpdateLevels(); } }
    public double FalseValue { get => _falseValue; set { _falseValue = value; UpdateLevels(); } }
    /// <summary>Bottom of the visible true-level scale; the top is Maximum.</summary>
    public double DisplayMinimum { get => _displayMinimum; set { _displayMinimum = value; UpdateLevels(); } }
    /// <summary>
    /// Null becomes empty, so OnPaint always has a string to draw.
    /// </summary>
    public string UnitText { get => _unitText; set { _unitText = value ?? ""; Invalidate(); } }
    public bool ShowValue { get => _showValue; set { _showValue = value; Invalidate(); } }
    /// <summary>Milliseconds between animation steps; 0 or less draws new values at once.</summary>
    public int AnimationInterval
    {
        get => _animationInterval;
        set
        {
            _animationInterval = value;
            // The timer is given only positive intervals, because a Windows Forms timer rejects
            // values below 1. Zero or less stops a running animation, and UpdateLevels then sets
            // the lines to their targets at once.
            if (value > 0) _animationTimer.Interval = value; else _animationTimer.Stop();
            UpdateLevels();
        }
    }
    public float LevelLineWidth { get => _levelLineWidth; set { _levelLineWidth = value; Invalidate(); } }
    public Color InternalBackColor { get => _internalBackColor; set { _internalBackColor = value; Invalidate(); } }
    public Color LevelLineColor { get => _levelLineColor; set { _levelLineColor = value; Invalidate(); } }
    public Color FalseLevelLineColor { get => _falseLevelLineColor; set { _falseLevelLineColor = value; Invalidate(); } }
    public Color ValueBackColor { get => _valueBackColor; set { _valueBackColor = value; Invalidate(); } }

    /// <summary>
    /// Maps v onto 0..1 and clamps it. An empty range or a NaN value gives 0, the tube bottom.
    /// Example: v = 75 on 50..150 gives 0.25, and v = 200 gives 1.
    /// </summary>
    private static double Fraction(double v, double lo, double hi)
        => hi == lo || double.IsNaN(v) ? 0d : Math.Max(0d, Math.Min(1d, (v - lo) / (hi - lo)));

    /// <summary>
    /// The true level uses DisplayMinimum as its bottom, so it lines up with the printed scale.
    /// </summary>
    private double TargetLevel => Fraction(_value, _displayMinimum, _maximum);
    private double TargetFalseLevel => Fraction(_falseValue, _falseMinimum, _falseMaximum);

    private void UpdateLevels()
    {
        // Animation runs only with a created, visible handle. Otherwise the drawn levels jump
        // straight to their targets. The tick reads the targets afresh, so a change during an
        // animation just turns it toward the new value.
        if (_animationInterval > 0 && IsHandleCreated && Visible)
            _animationTimer.Start();
        else
        {
            _shownLevel = TargetLevel;
            _shownFalseLevel = TargetFalseLevel;
        }
        Invalidate();
    }

    private void AnimationTimerOnTick(object? sender, EventArgs e)
    {
        // Each step covers a quarter of the remaining distance and lands within 0.2 % of the height.
        double level = TargetLevel, falseLevel = TargetFalseLevel;
        // Starting at 0 with a target of 1, the remaining gap shrinks to 0.75, 0.56, 0.42 and so
        // on. It drops below 0.002 after 22 ticks (0.75^22 ≈ 0.0018), about 0.7 s at 33 ms.
        _shownLevel += (level - _shownLevel) / 4d;
        _shownFalseLevel += (falseLevel - _shownFalseLevel) / 4d;
        // Both lines must be close before they are set exactly and the timer stops, so the slower
        // line keeps the animation running.
        if (Math.Abs(level - _shownLevel) < 0.002d && Math.Abs(falseLevel - _shownFalseLevel) < 0.002d)
        {
            _shownLevel = level;
            _shownFalseLevel = falseLevel;
            _animationTimer.Stop();
        }
        Invalidate();
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        Graphics g = e.Graphics;
        g.SmoothingMode = SmoothingMode.AntiAlias;
        g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
        int fh = Font.Height;
        // The top margin leaves a line for the unit text. The bottom margin leaves half a line, so
        // the lowest scale number, which is centred on the tube bottom, is not cut off.
        float top = fh + 6f, bottom = Height - (fh / 2f + 2f);
        // The scale column fits the wider of the two end labels plus 6 px; they are formatted with
        // no decimals, like the tick labels.
        float scaleWidth = Math.Max(g.MeasureString(_displayMinimum.ToString("0"), Font).Width,
            g.MeasureString(_maximum.ToString("0"), Font).Width) + 6f;
        var tube = new RectangleF(scaleWidth + 4f, top, Width - scaleWidth - 10f, bottom - top);
        // A control this small draws nothing, not even the unit text.
        if (tube.Width < 4f || tube.Height < 4f) return;

        using var textBrush = new SolidBrush(ForeColor);
        using var right = new StringFormat { Alignment = StringAlignment.Far, LineAlignment = StringAlignment.Center };
        using var centered = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };
        g.DrawString(_unitText, Font, textBrush, new RectangleF(0, 0, Width, fh + 4f), centered);

        using (var pen = new Pen(ForeColor))
        using (var minorPen = new Pen(Color.Gray))
            for (int i = 0; i <= Divisions; i++)
            {
                // Example: with a tube height of 200 and i = 2, the tick sits 50 px above the
                // bottom, and its label is DisplayMinimum plus 2/8 of the span, 25 for 0..100.
                float y = tube.Bottom - tube.Height * i / Divisions;
                bool major = i % 2 == 0;
                // Major ticks reach 6 px and minor ticks 3 px to the left of the tube.
                g.DrawLine(major ? pen : minorPen, tube.X - (major ? 6f : 3f), y, tube.X, y);
                if (major)
                    g.DrawString((_displayMinimum + (_maximum - _displayMinimum) * i / Divisions).ToString("0"), Font, textBrush,
                        new RectangleF(0, y - fh, scaleWidth, 2 * fh), right);
            }

        // The corner radius is at most 8 and at most half the width, so the left and right arcs
        // cannot overlap.
        float r = Math.Min(8f, tube.Width / 2f);
        using var tubePath = new GraphicsPath();
        // Four quarter arcs run clockwise from the top-left corner, and CloseFigure joins them
        // with the straight sides.
        tubePath.AddArc(tube.X, tube.Y, 2 * r, 2 * r, 180, 90);
        tubePath.AddArc(tube.Right - 2 * r, tube.Y, 2 * r, 2 * r, 270, 90);
        tubePath.AddArc(tube.Right - 2 * r, tube.Bottom - 2 * r, 2 * r, 2 * r, 0, 90);
        tubePath.AddArc(tube.X, tube.Bottom - 2 * r, 2 * r, 2 * r, 90, 90);
        tubePath.CloseFigure();
        using (var brush = new SolidBrush(_internalBackColor)) g.FillPath(brush, tubePath);

        // A fraction of 0 lands on the tube bottom and 1 on its top.
        float yTrue = tube.Bottom - (float)(_shownLevel * tube.Height);
        float yFalse = tube.Bottom - (float)(_shownFalseLevel * tube.Height);
        // Clipping to the rounded tube keeps the fill and the lines inside its corners; the state
        // is restored so the outline is drawn unclipped.
        GraphicsState state = g.Save();
        g.SetClip(tubePath);
        using (var water = new SolidBrush(WaterColor)) g.FillRectangle(water, tube.X, yTrue, tube.Width, tube.Bottom - yTrue);
        // The dashed indicated line goes first so the solid true line lies on top where they meet;
        // widths below 1 are raised to 1.
        using (var pen = new Pen(_falseLevelLineColor, Math.Max(1f, _levelLineWidth)) { DashStyle = DashStyle.Dash })
            g.DrawLine(pen, tube.X, yFalse, tube.Right, yFalse);
        using (var pen = new Pen(_levelLineColor, Math.Max(1f, _levelLineWidth)))
            g.DrawLine(pen, tube.X, yTrue, tube.Right, yTrue);
        g.Restore(state);
        using (var pen = new Pen(Color.Gray, 1.5f)) g.DrawPath(pen, tubePath);
    }

    protected override void Dispose(bool disposing)
    {
        // The timer is owned by the control and disposed with it.
        if (disposing) _animationTimer.Dispose();
        base.Dispose(disposing);
    }
}
