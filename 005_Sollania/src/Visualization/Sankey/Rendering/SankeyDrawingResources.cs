/*
 * Builds and owns the GDI+ brushes, pens, fonts and string formats that one Sankey render pass
 * draws with, all sized from a theme and a pixels-per-logical-unit scale. The constructor creates
 * a node brush, a band brush and a stroke pen for each semantic style value, along with a fixed
 * set of shared fonts, brushes, pens and formats. Callers read these through the properties and
 * the style lookup methods. FittedNodeTitleFont shrinks the node title font in quarter-pixel steps
 * until a label fits, caching each size it creates. Dispose releases the style maps, the cached
 * fonts and the fixed objects once; later calls return at once.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using Sollania.Visualization.Sankey.Layout;
using Sollania.Visualization.Sankey.Model;

namespace Sollania.Visualization.Sankey.Rendering;

/// <summary>
/// Owned GDI+ resources for one render pass. Disposing them in one place keeps repeated frame
/// rendering deterministic and avoids holding shared mutable drawing objects.
/// </summary>
internal sealed class SankeyDrawingResources : IDisposable
{
    private bool _disposed;
    /// <summary>
    /// Filled in the constructor with an entry for every defined SankeySemanticStyle value, so
    /// BandBrush, NodeBrush and StrokePen find an entry for any defined style.
    /// </summary>
    private readonly Dictionary<SankeySemanticStyle, Brush> _bandBrushes = new();
    private readonly Dictionary<SankeySemanticStyle, SolidBrush> _nodeBrushes = new();
    private readonly Dictionary<SankeySemanticStyle, Pen> _strokePens = new();
    /// <summary>
    /// Keyed by font size in quarter pixels, so 23 means 5.75 px. It grows as FittedNodeTitleFont
    /// meets new sizes and is emptied of live fonts only by Dispose.
    /// </summary>
    private readonly Dictionary<int, Font> _fittedNodeTitleFonts = new();

    public SankeyDrawingResources(SankeyTheme theme, double pixelsPerLogicalUnit)
    {
        ArgumentNullException.ThrowIfNull(theme);
        // A NaN, infinite, zero or negative scale is rejected before any GDI+ object is created,
        // so a failed check leaks nothing.
        if (!double.IsFinite(pixelsPerLogicalUnit) || pixelsPerLogicalUnit <= 0.0)
            throw new ArgumentOutOfRangeException(nameof(pixelsPerLogicalUnit));

        // Structural pens never go below one pixel: a scale of 0.5 gives width 1, while a scale of
        // 2.5 gives width 2.5.
        float structuralPenWidth = (float)Math.Max(1.0, pixelsPerLogicalUnit);
        foreach (SankeySemanticStyle style in Enum.GetValues<SankeySemanticStyle>())
        {
            SankeyVisualStyle visual = theme.StyleFor(style);
            Color fill = ToColor(visual.Fill);
            Color stroke = ToColor(visual.Stroke);
            // Node fills keep the theme's RGB but replace its alpha with a fixed 222, so nodes are
            // equally translucent whatever alpha the theme supplies.
            _nodeBrushes[style] = new SolidBrush(Color.FromArgb(222, fill.R, fill.G, fill.B));
            _bandBrushes[style] = CreateBandBrush(style, fill);
            var pen = new Pen(stroke, structuralPenWidth)
            {
                LineJoin = LineJoin.Round,
                StartCap = LineCap.Round,
                EndCap = LineCap.Round
            };
            // Residual outlines are dotted and physical-loss outlines are dashed, pairing with the
            // hatched band brushes from CreateBandBrush; all other styles keep solid pens.
            if (style == SankeySemanticStyle.Residual)
                pen.DashStyle = DashStyle.Dot;
            else if (style == SankeySemanticStyle.PhysicalLoss)
                pen.DashStyle = DashStyle.Dash;
            _strokePens[style] = pen;
        }

        // The chart title is 1.35 times the node title size. For example, a node title size of 10
        // at scale 1 gives 13.5 px, while at scale 0.5 it gives 6.75 px, which is raised to the 9
        // px floor.
        float titlePixels = FontPixels(theme.NodeTitleFontSize * 1.35, pixelsPerLogicalUnit, 9.0);
        float nodeTitlePixels = FontPixels(theme.NodeTitleFontSize, pixelsPerLogicalUnit, 7.0);
        float subtitlePixels = FontPixels(theme.NodeSubtitleFontSize, pixelsPerLogicalUnit, 6.0);
        float flowPixels = FontPixels(theme.FlowLabelFontSize, pixelsPerLogicalUnit, 6.0);

        TitleFont = new Font("Segoe UI", titlePixels, FontStyle.Bold, GraphicsUnit.Pixel);
        NodeTitleFont = new Font("Segoe UI", nodeTitlePixels, FontStyle.Bold, GraphicsUnit.Pixel);
        NodeSubtitleFont = new Font("Segoe UI", subtitlePixels, FontStyle.Regular, GraphicsUnit.Pixel);
        FlowFont = new Font("Segoe UI", flowPixels, FontStyle.Regular, GraphicsUnit.Pixel);
        // The diagnostic font shares the flow label pixel size and differs only by being bold.
        DiagnosticFont = new Font("Segoe UI", flowPixels, FontStyle.Bold, GraphicsUnit.Pixel);

        TextBrush = new SolidBrush(ToColor(theme.TextColor));
        MutedTextBrush = new SolidBrush(Color.FromArgb(185, 68, 76, 84));
        LabelBackgroundBrush = new SolidBrush(Color.FromArgb(224, 255, 255, 255));
        WarningBackgroundBrush = new SolidBrush(Color.FromArgb(222, 255, 246, 209));
        InvalidBackgroundBrush = new SolidBrush(Color.FromArgb(226, 255, 226, 230));
        DirectionBrush = new SolidBrush(Color.FromArgb(174, 32, 38, 44));

        CalloutPen = new Pen(Color.FromArgb(170, 75, 82, 88), structuralPenWidth)
        {
            DashStyle = DashStyle.Dot,
            StartCap = LineCap.Round,
            EndCap = LineCap.Round
        };
        HairlinePen = new Pen(Color.FromArgb(220, 45, 51, 57), structuralPenWidth)
        {
            DashStyle = DashStyle.Dash,
            StartCap = LineCap.Round,
            EndCap = LineCap.ArrowAnchor
        };
        // The process guide pen is 1.25 times the logical scale in pixels, with a floor of 1.25 px
        // rather than the 1 px floor used by the other structural pens.
        ProcessGuidePen = new Pen(Color.FromArgb(190, 50, 128, 191), (float)Math.Max(1.25, 1.25 * pixelsPerLogicalUnit))
        {
            DashStyle = DashStyle.Dash,
            StartCap = LineCap.Round,
            EndCap = LineCap.ArrowAnchor
        };
        NodeOutlinePen = new Pen(Color.FromArgb(210, 43, 49, 55), structuralPenWidth)
        {
            LineJoin = LineJoin.Round
        };
        SeparatorPen = new Pen(Color.FromArgb(130, 92, 101, 109), structuralPenWidth);

        // These formats start from GenericTypographic, so measuring omits the default GDI+
        // padding. NoWrap with EllipsisCharacter keeps each label on one line and trims any
        // overflow.
        CenterFormat = new StringFormat(StringFormat.GenericTypographic)
        {
            Alignment = StringAlignment.Center,
            LineAlignment = StringAlignment.Center,
            Trimming = StringTrimming.EllipsisCharacter,
            FormatFlags = StringFormatFlags.NoWrap
        };
        NearFormat = new StringFormat(StringFormat.GenericTypographic)
        {
            Alignment = StringAlignment.Near,
            LineAlignment = StringAlignment.Center,
            Trimming = StringTrimming.EllipsisCharacter,
            FormatFlags = StringFormatFlags.NoWrap
        };
        FarFormat = new StringFormat(StringFormat.GenericTypographic)
        {
            Alignment = StringAlignment.Far,
            LineAlignment = StringAlignment.Center,
            Trimming = StringTrimming.EllipsisCharacter,
            FormatFlags = StringFormatFlags.NoWrap
        };
    }

    public Font TitleFont { get; }
    public Font NodeTitleFont { get; }
    public Font NodeSubtitleFont { get; }
    public Font FlowFont { get; }
    public Font DiagnosticFont { get; }
    public SolidBrush TextBrush { get; }
    public SolidBrush MutedTextBrush { get; }
    public SolidBrush LabelBackgroundBrush { get; }
    public SolidBrush WarningBackgroundBrush { get; }
    public SolidBrush InvalidBackgroundBrush { get; }
    public SolidBrush DirectionBrush { get; }
    public Pen CalloutPen { get; }
    public Pen HairlinePen { get; }
    public Pen ProcessGuidePen { get; }
    public Pen NodeOutlinePen { get; }
    public Pen SeparatorPen { get; }
    public StringFormat CenterFormat { get; }
    public StringFormat NearFormat { get; }
    public StringFormat FarFormat { get; }

    /// <summary>
    /// The dictionary indexer throws KeyNotFoundException for a value outside the enum's defined
    /// members.
    /// </summary>
    public Brush BandBrush(SankeySemanticStyle style) => _bandBrushes[style];
    public Brush NodeBrush(SankeySemanticStyle style) => _nodeBrushes[style];
    public Pen StrokePen(SankeySemanticStyle style) => _strokePens[style];

    /// <summary>
    /// Node titles are the only variable-length labels that can collide with the node's stable
    /// left/right slots. Measure once, then choose the largest owned font that fits the full
    /// horizontal and vertical usable area. Ellipsis remains a last-resort safeguard for
    /// impossible labels rather than the normal path for diagnostic-length equipment or stream
    /// identifiers.
    /// </summary>
    public Font FittedNodeTitleFont(Graphics graphics, string text, float availableWidth, float availableHeight)
    {
        ArgumentNullException.ThrowIfNull(graphics);
        ArgumentNullException.ThrowIfNull(text);

        // An area that is not finite or not positive cannot be fitted, so the unscaled title font
        // is returned.
        if (!float.IsFinite(availableWidth) || availableWidth <= 0f ||
            !float.IsFinite(availableHeight) || availableHeight <= 0f)
            return NodeTitleFont;

        // A layout width of int.MaxValue measures the text's natural single-line size, and NoWrap
        // keeps it on one line.
        SizeF preferred = graphics.MeasureString(text, NodeTitleFont, int.MaxValue, CenterFormat);
        if (preferred.Width <= availableWidth && preferred.Height <= availableHeight)
            return NodeTitleFont;

        // The Math.Max(1f, …) guards avoid dividing by zero for empty text. Example: preferred
        // 200x20 at 12 px into 100x30 gives scales 0.5 and 1.5, so the ideal size is 12*0.5*0.96 =
        // 5.76 px, or 23 quarter pixels.
        float widthScale = availableWidth / Math.Max(1f, preferred.Width);
        float heightScale = availableHeight / Math.Max(1f, preferred.Height);
        float idealPixels = NodeTitleFont.Size * Math.Min(widthScale, heightScale) * 0.96f;
        int minimumQuarterPixels = Math.Max(20, (int)Math.Floor(idealPixels * 4f));
        int preferredQuarterPixels = (int)Math.Floor(NodeTitleFont.Size * 4f);
        // The cap of one below the preferred quarter size keeps the first candidate strictly
        // smaller than the font that already failed. For 12 px that cap is 47.
        int quarterPixels = Math.Min(minimumQuarterPixels, preferredQuarterPixels - 1);

        // GDI fonts accept quarter-pixel sizes. Shrinking in that same unit allows
        // measurement and rasterization to converge where an integer-only quotient
        // can be a pixel too small.
        while (quarterPixels >= 20)
        {
            Font candidate = NodeTitleFontFor(quarterPixels);
            SizeF measured = graphics.MeasureString(text, candidate, int.MaxValue, CenterFormat);
            if (measured.Width <= availableWidth && measured.Height <= availableHeight)
                return candidate;

            // Each failed candidate lowers the size by a quarter pixel. Twenty quarter pixels, or
            // 5 px, is the floor.
            quarterPixels--;
        }
        // When nothing at or above 5 px fits, the 5 px font is returned even though the text
        // overflows, leaving trimming to the drawing format. The returned font is cached and owned
        // here, so callers must not dispose it.
        return NodeTitleFontFor(20);
    }

    public void Dispose()
    {
        if (_disposed)
            return;

        foreach (Brush brush in _bandBrushes.Values)
            brush.Dispose();
        foreach (Brush brush in _nodeBrushes.Values)
            brush.Dispose();
        foreach (Pen pen in _strokePens.Values)
            pen.Dispose();
        // Fonts handed out by FittedNodeTitleFont are released here, so they are unusable once
        // this object is disposed.
        foreach (Font font in _fittedNodeTitleFonts.Values)
            font.Dispose();

        TitleFont.Dispose();
        NodeTitleFont.Dispose();
        NodeSubtitleFont.Dispose();
        FlowFont.Dispose();
        DiagnosticFont.Dispose();
        TextBrush.Dispose();
        MutedTextBrush.Dispose();
        LabelBackgroundBrush.Dispose();
        WarningBackgroundBrush.Dispose();
        InvalidBackgroundBrush.Dispose();
        DirectionBrush.Dispose();
        CalloutPen.Dispose();
        HairlinePen.Dispose();
        ProcessGuidePen.Dispose();
        NodeOutlinePen.Dispose();
        SeparatorPen.Dispose();
        CenterFormat.Dispose();
        NearFormat.Dispose();
        FarFormat.Dispose();
        _disposed = true;
    }
    private Font NodeTitleFontFor(int quarterPixelSize)
    {
        // Reusing cached sizes means repeated labels of equal length create no further GDI+ fonts.
        if (_fittedNodeTitleFonts.TryGetValue(quarterPixelSize, out Font? cached))
            return cached;

        // The new font copies the family and style of NodeTitleFont, sized in pixels at
        // quarterPixelSize / 4; for example, 23 gives 5.75 px.
        var font = new Font(
            NodeTitleFont.FontFamily,
            quarterPixelSize / 4f,
            NodeTitleFont.Style,
            GraphicsUnit.Pixel);
        _fittedNodeTitleFonts.Add(quarterPixelSize, font);
        return font;
    }

    /// <summary>
    /// Loss and residual bands draw the fill color, with a fixed alpha, as a hatch foreground over
    /// translucent white. Every other style uses the theme fill as is, including its alpha.
    /// </summary>
    private static Brush CreateBandBrush(SankeySemanticStyle style, Color fill) => style switch
    {
        SankeySemanticStyle.PhysicalLoss => new HatchBrush(
            HatchStyle.ForwardDiagonal,
            Color.FromArgb(205, fill.R, fill.G, fill.B),
            Color.FromArgb(92, 255, 255, 255)),
        SankeySemanticStyle.Residual => new HatchBrush(
            HatchStyle.DottedDiamond,
            Color.FromArgb(220, fill.R, fill.G, fill.B),
            Color.FromArgb(64, 255, 255, 255)),
        _ => new SolidBrush(fill)
    };

    /// <summary>
    /// Converts a logical size to pixels, then raises it to the floor. For example, size 8 at scale
    /// 0.5 gives 4 px, which is raised to a 6 px floor.
    /// </summary>
    private static float FontPixels(double logicalSize, double pixelsPerLogicalUnit, double minimumPixels) =>
        (float)Math.Max(minimumPixels, logicalSize * pixelsPerLogicalUnit);

    /// <summary>
    /// All four channels, including alpha, are copied unchanged from the theme color.
    /// </summary>
    internal static Color ToColor(SankeyColor color) => Color.FromArgb(color.A, color.R, color.G, color.B);
}
