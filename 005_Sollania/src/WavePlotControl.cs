/*
 * Keeps a rolling window of up to Capacity numeric samples and draws them as a line chart over a
 * fixed vertical range, with a dashed marker line and the newest value printed above the plot.
 * AddSample, Clear and SetMarkerValue change the held state and request a repaint. OnPaint reads
 * that state to lay out labels, grid and frame, then draws the samples in runs that are split
 * wherever a NaN appears. TryGetDataMinMax reads the same queue, so callers can fit YMin and YMax
 * to the data.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Sollania;

/// <summary>
/// Scrolling trend of the last Capacity samples over the fixed range YMin..YMax, newest at the
/// right. Samples past the range are drawn on its edge; NaN samples break the line. An optional
/// marker value is drawn as a dashed horizontal line.
/// </summary>
[DesignerCategory("Code")]
public class WavePlotControl : Control
{
    /// <summary>
    /// The horizontal step is plot width / (Capacity - 1), so a full window of 1000 samples spans
    /// the plot exactly.
    /// </summary>
    private const int Capacity = 1000;
    /// <summary>
    /// Oldest sample at the head, newest at the tail; paint order follows queue order from left to
    /// right.
    /// </summary>
    private readonly Queue<double> _samples = new();
    private double _yMin, _yMax = 1d;
    private double? _marker;
    private string _numberFormat = "F3";

    public WavePlotControl()
    {
        SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer |
            ControlStyles.ResizeRedraw, true);
    }

    /// <summary>
    /// Setters do not check that YMin is below YMax; with span zero or negative, Y puts every value
    /// on the plot's bottom edge.
    /// </summary>
    public double YMin { get => _yMin; set { _yMin = value; Invalidate(); } }
    public double YMax { get => _yMax; set { _yMax = value; Invalidate(); } }
    /// <summary>Format of the axis labels, the marker and the latest value, e.g. "F3".</summary>
    public string NumberFormat { get => _numberFormat; set { _numberFormat = value ?? ""; Invalidate(); } }

    public void AddSample(double value)
    {
        // Dropping the oldest before enqueueing keeps the count at or below Capacity.
        if (_samples.Count == Capacity) _samples.Dequeue();
        _samples.Enqueue(value);
        Invalidate();
    }

    public void Clear()
    {
        _samples.Clear();
        Invalidate();
    }

    public void SetMarkerValue(double? value)
    {
        _marker = value;
        Invalidate();
    }

    /// <summary>Smallest and largest finite sample held; false when there is none.</summary>
    public bool TryGetDataMinMax(out double min, out double max)
    {
        // Starting from the opposite infinities lets the first finite sample set both bounds.
        min = double.PositiveInfinity;
        max = double.NegativeInfinity;
        foreach (double v in _samples)
        {
            if (double.IsNaN(v) || double.IsInfinity(v)) continue;
            min = Math.Min(min, v);
            max = Math.Max(max, v);
        }
        // With no finite sample min stays +∞ and max −∞, so this is false; for samples {NaN, 2, 5}
        // it gives min 2, max 5, true.
        return min <= max;
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        base.OnPaint(e);
        Graphics g = e.Graphics;
        g.SmoothingMode = SmoothingMode.AntiAlias;
        g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
        // Only the YMin and YMax labels are measured, plus 8 px of padding, to size the left label
        // column.
        float labelWidth = Math.Max(g.MeasureString(_yMin.ToString(_numberFormat), Font).Width,
            g.MeasureString(_yMax.ToString(_numberFormat), Font).Width) + 8f;
        // One font height is left above the plot for the latest value and one below; the right
        // margin is 8 px.
        var plot = new RectangleF(labelWidth, Font.Height, Width - labelWidth - 8f, Height - 2f * Font.Height);
        if (plot.Width < 10f || plot.Height < 10f) return;
        double span = _yMax - _yMin;
        // Maps a value to a pixel row through its fraction of the range, clamped to 0..1; with
        // range 0..10, 2.5 lands a quarter of the height above the bottom and 12 sits on the top
        // edge.
        float Y(double v) => plot.Bottom - (float)(span <= 0d ? 0d : Math.Max(0d, Math.Min(1d, (v - _yMin) / span))) * plot.Height;

        using var textBrush = new SolidBrush(ForeColor);
        using var right = new StringFormat { Alignment = StringAlignment.Far, LineAlignment = StringAlignment.Center };
        using (var grid = new Pen(Color.FromArgb(60, ForeColor)) { DashStyle = DashStyle.Dot })
            for (int i = 0; i <= 4; i++)
            {
                // i from 0 to 4 gives five grid lines at 0, 25, 50, 75 and 100 % of the range.
                double v = _yMin + span * i / 4d;
                float y = Y(v);
                g.DrawLine(grid, plot.Left, y, plot.Right, y);
                // The label box is two font heights tall and centred on the grid line, ending 4 px
                // left of the plot.
                g.DrawString(v.ToString(_numberFormat), Font, textBrush, new RectangleF(0, y - Font.Height, labelWidth - 4f, 2 * Font.Height), right);
            }
        using (var frame = new Pen(ForeColor)) g.DrawRectangle(frame, plot.X, plot.Y, plot.Width, plot.Height);

        if (_marker is double marker)
        {
            float y = Y(marker);
            using var pen = new Pen(Color.DarkOrange, 1.5f) { DashStyle = DashStyle.Dash };
            g.DrawLine(pen, plot.Left, y, plot.Right, y);
            using var brush = new SolidBrush(Color.DarkOrange);
            g.DrawString(marker.ToString(_numberFormat), Font, brush, plot.Left + 4f, y - Font.Height - 1f);
        }

        // Newest sample at the right edge, Capacity samples across the full width.
        float step = plot.Width / (Capacity - 1);
        // Start of the oldest sample: with 1000 samples this is plot.Left, with one sample it is
        // plot.Right.
        float x = plot.Right - (_samples.Count - 1) * step;
        var run = new List<PointF>();
        using var line = new Pen(Color.RoyalBlue, 1.5f);
        // last takes every sample, NaN included, so a trailing NaN is what the top label shows.
        double last = double.NaN;
        foreach (double v in _samples)
        {
            // A NaN flushes the run collected so far and starts a new one, leaving a gap in the
            // line.
            if (double.IsNaN(v)) { DrawRun(g, line, run); run.Clear(); }
            else run.Add(new PointF(x, Y(v)));
            x += step;
            last = v;
        }
        // Flushes the run after the last NaN, or the whole series if none occurred.
        DrawRun(g, line, run);
        if (_samples.Count > 0)
        {
            using var far = new StringFormat { Alignment = StringAlignment.Far };
            g.DrawString(last.ToString(_numberFormat), Font, textBrush, new RectangleF(plot.X, 0, plot.Width, Font.Height + 2f), far);
        }
    }

    private static void DrawRun(Graphics g, Pen pen, List<PointF> run)
    {
        // DrawLines needs at least two points, so an isolated sample is drawn as a 2 px circle.
        if (run.Count > 1) g.DrawLines(pen, run.ToArray());
        else if (run.Count == 1) g.DrawEllipse(pen, run[0].X - 1f, run[0].Y - 1f, 2f, 2f);
    }
}
