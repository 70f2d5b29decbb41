using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Globalization;
using Sollania.Visualization.Sankey.Layout;
using Sollania.Visualization.Sankey.Model;

namespace Sollania.Visualization.Sankey.Rendering;

/// <summary>
/// Draws one laid-out frame onto a GDI+ surface in device pixels, in layer order: title, process
/// guides, band fills, nodes, band contours, labels and the diagnostic footer. Drawing resources
/// are created for each pass and disposed with it.
/// </summary>
public sealed class SankeyRenderer : IDisposable
{
    private readonly SankeyTheme _theme;
    private bool _disposed;

    public SankeyRenderer(SankeyTheme? theme)
    {
        // A null theme falls back to the light theme.
        _theme = theme ?? SankeyTheme.Light;
    }

    public void Render(Graphics graphics, SankeyFrame frame, SankeyLayout layout, SankeyRenderOptions options)
    {
        ArgumentNullException.ThrowIfNull(graphics);
        ArgumentNullException.ThrowIfNull(frame);
        ArgumentNullException.ThrowIfNull(layout);
        ArgumentNullException.ThrowIfNull(options);
        // Drawing resources live only for one pass, so Dispose only marks the renderer unusable.
        ObjectDisposedException.ThrowIf(_disposed, this);

        SankeyCanvasTransform transform = layout.Transform;
        // Pens and fonts are scaled by the output's pixels per logical unit, so strokes and text
        // grow with the export size.
        using var resources = new SankeyDrawingResources(_theme, transform.UniformPixelsPerLogicalUnit);
        IFormatProvider provider = options.FormatProvider;

        graphics.SmoothingMode = SmoothingMode.AntiAlias;
        graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
        // Grid-fitted antialiasing keeps text legible on a transparent backdrop, where ClearType
        // would leave coloured fringes.
        graphics.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;
        // A transparent clear leaves alpha in the image; otherwise the theme canvas colour is
        // painted.
        graphics.Clear(options.TransparentBackground ? Color.Transparent : SankeyDrawingResources.ToColor(_theme.CanvasColor));

        DrawTitle(graphics, resources, frame, transform, provider);

        // Guides are drawn first so that everything else lies over them.
        foreach (SankeyProcessGuideLayout guide in layout.ProcessGuides)
            DrawBezier(graphics, resources.ProcessGuidePen, guide.Curve, transform);

        // Bands arrive sorted large before small and thickest first, so thin bands stay on top.
        foreach (SankeyBandLayout band in layout.Bands.Where(band => !band.UsesCourtesyHairline))
        {
            using GraphicsPath path = BandPath(band, transform);
            // Courtesy hairlines are not filled; they appear only as a dashed centre line in the
            // contour pass.
            graphics.FillPath(resources.BandBrush(band.Style), path);
        }

        // Nodes are drawn over the band fills, so band ends tuck under the node rectangles.
        foreach (SankeyNodeLayout node in layout.Nodes)
        {
            RectangleF bounds = ToPixels(transform, node.Bounds);
            graphics.FillRectangle(resources.NodeBrush(node.Style), bounds);
            graphics.DrawRectangle(resources.NodeOutlinePen, bounds.X, bounds.Y, bounds.Width, bounds.Height);
        }

        // Contours and direction arrows come after the nodes, so arrows at target ports stay
        // visible. Hairlines are included here.
        foreach (SankeyBandLayout band in layout.Bands)
            DrawBandContour(graphics, resources, band, transform);

        foreach (SankeyLabelLayout label in layout.Labels)
        {
            // Node labels are always drawn; value labels only when ShowValueLabels is set.
            if (label.Placement == SankeyLabelPlacement.Node)
                DrawNodeLabel(graphics, resources, label, transform);
            else if (options.ShowValueLabels)
                DrawFlowLabel(graphics, resources, label, transform);
        }

        // The banner comes after the labels, so it lies over the diagram.
        if (frame.State != SankeyFrameState.Available)
            DrawUnavailableBanner(graphics, resources, frame, transform);

        DrawFooter(graphics, resources, frame, layout, options, provider);
    }

    /// <summary>Plain-text summary of the frame for screen readers and the view's description.</summary>
    public string CreateAccessibleDescription(SankeyFrame frame)
    {
        ArgumentNullException.ThrowIfNull(frame);
        // This summary always uses the current culture, not a render option's provider.
        IFormatProvider provider = CultureInfo.CurrentCulture;

        string header = $"{ModeTitle(frame.ViewMode)}. {Identity(frame, provider)}.";
        // An unavailable frame stops at its state and reason. Trailing periods are trimmed, so "No
        // data." still ends with a single period.
        if (frame.State != SankeyFrameState.Available)
            return $"{header} Diagram {frame.State.ToString().ToLowerInvariant()}: {(frame.UnavailableReason ?? "no reason given").TrimEnd('.')}.";

        // The three flows of largest magnitude are listed; negative flows rank by their absolute
        // value. Flows with no power or a non-finite power are skipped, and ties keep frame order.
        string largest = string.Join("; ", frame.Flows
            .Where(flow => flow.SignedPowerKw is { } power && double.IsFinite(power))
            .OrderByDescending(flow => Math.Abs(flow.SignedPowerKw!.Value))
            .Take(3)
            .Select(flow => $"{flow.Label} {FormatPower(flow.SignedPowerKw!.Value, provider)}"));
        // The "Largest flows" part is left out when no flow has a finite power.
        return $"{header} {frame.Nodes.Length} nodes, {frame.Flows.Length} flows. " +
               $"Balance {BalanceText(frame.Diagnostic?.State)}." +
               (largest.Length == 0 ? string.Empty : $" Largest flows: {largest}.");
    }

    public void Dispose() => _disposed = true;

    internal static string ModeTitle(SankeyViewMode viewMode) => viewMode == SankeyViewMode.SteamWaterEnthalpy
        ? "Longitudinal steam-water enthalpy"
        : "Current thermal distribution";

    /// <summary>
    /// The frame's own boundary comes first, then the longitudinal metadata's, and "N/A" when
    /// neither exists.
    /// </summary>
    internal static string BoundaryIdentity(SankeyFrame frame) =>
        frame.BoundaryId?.ToString() ?? frame.LongitudinalMetadata?.BoundaryId.ToString() ?? "N/A";

    /// <summary>
    /// Longitudinal reference details win. Otherwise a chemical reference power gives the fixed
    /// fuel-input text.
    /// </summary>
    internal static string ReferenceIdentity(SankeyFrame frame) => frame.LongitudinalMetadata is { } metadata
        ? $"{metadata.ReferenceId} {metadata.ReferenceVersion}"
        : frame.ChemicalReferencePowerKw is not null ? "Fuel chemical input" : "N/A";

    /// <summary>
    /// A missing sequence or time prints "N/A". The time keeps two decimals, so 12.5 prints
    /// "12.50".
    /// </summary>
    private static string Identity(SankeyFrame frame, IFormatProvider provider) =>
        $"Sequence {frame.SnapshotSequence?.ToString(provider) ?? "N/A"} · " +
        $"t = {frame.SimulationTimeSeconds?.ToString("0.00", provider) ?? "N/A"} s";

    /// <summary>
    /// A null state, meaning no diagnostic, and any unlisted state both read as unavailable.
    /// </summary>
    private static string BalanceText(SankeyDiagnosticState? state) => state switch
    {
        SankeyDiagnosticState.Closed => "closed",
        SankeyDiagnosticState.Warning => "warning",
        SankeyDiagnosticState.Invalid => "invalid",
        _ => "unavailable",
    };

    /// <summary>Below 1000 kW in kW with one decimal, above in MW with two, as the flow labels.</summary>
    private static string FormatPower(double kw, IFormatProvider provider) => Math.Abs(kw) < 1000d
        ? string.Format(provider, "{0:0.0} kW", SankeyDisplayFormatter.NormalizeRoundedZero(kw, 1))
        : string.Format(provider, "{0:0.00} MW", SankeyDisplayFormatter.NormalizeRoundedZero(kw / 1000d, 2));

    private void DrawTitle(Graphics graphics, SankeyDrawingResources resources, SankeyFrame frame,
        SankeyCanvasTransform transform, IFormatProvider provider)
    {
        RectangleF area = ToPixels(transform, new SankeyRect(
            _theme.Margin, _theme.Margin, _theme.ReferenceWidth - 2d * _theme.Margin, _theme.TitleAreaHeight));
        // The title and the identity share the upper 55%, at near and far alignment. The context
        // uses the next 35%, leaving 10% above the separator.
        var upper = new RectangleF(area.X, area.Y, area.Width, area.Height * 0.55f);
        var lower = new RectangleF(area.X, upper.Bottom, area.Width, area.Height * 0.35f);

        graphics.DrawString(ModeTitle(frame.ViewMode), resources.TitleFont, resources.TextBrush, upper, resources.NearFormat);
        graphics.DrawString(Identity(frame, provider), resources.NodeSubtitleFont, resources.MutedTextBrush, upper, resources.FarFormat);

        // In longitudinal mode the reference details are shown. Otherwise the boundary and the
        // chemical input are shown, with "N/A" for a missing or non-finite power.
        string context = frame.LongitudinalMetadata is { } metadata
            ? $"Boundary {metadata.BoundaryId} · Reference {metadata.ReferenceId} {metadata.ReferenceVersion}: " +
              $"{metadata.ReferenceDescription} ({metadata.ReferenceSpecificEnthalpyKjPerKg.ToString("0.00", provider)} kJ/kg, {metadata.PropertyModel})"
            : $"Boundary {BoundaryIdentity(frame)} · Chemical input " +
              (frame.ChemicalReferencePowerKw is { } chemical && double.IsFinite(chemical) ? FormatPower(chemical, provider) : "N/A");
        graphics.DrawString(context, resources.NodeSubtitleFont, resources.MutedTextBrush, lower, resources.NearFormat);
        graphics.DrawLine(resources.SeparatorPen, area.Left, area.Bottom, area.Right, area.Bottom);
    }

    private static GraphicsPath BandPath(SankeyBandLayout band, SankeyCanvasTransform transform)
    {
        // The first wall runs source to target and the second back again, so the closed figure is
        // the area between them.
        var path = new GraphicsPath();
        SankeyCubicBezier first = band.FirstEdge;
        SankeyCubicBezier second = band.SecondEdge;
        path.AddBezier(ToPixels(transform, first.Start), ToPixels(transform, first.Control1),
            ToPixels(transform, first.Control2), ToPixels(transform, first.End));
        path.AddBezier(ToPixels(transform, second.End), ToPixels(transform, second.Control2),
            ToPixels(transform, second.Control1), ToPixels(transform, second.Start));
        path.CloseFigure();
        return path;
    }

    private static void DrawBandContour(Graphics graphics, SankeyDrawingResources resources, SankeyBandLayout band,
        SankeyCanvasTransform transform)
    {
        // Both walls are cubics in the same parameter, so averaging their control points gives the
        // exact midline at every t.
        SankeyCubicBezier center = new(
            Midpoint(band.FirstEdge.Start, band.SecondEdge.Start),
            Midpoint(band.FirstEdge.Control1, band.SecondEdge.Control1),
            Midpoint(band.FirstEdge.Control2, band.SecondEdge.Control2),
            Midpoint(band.FirstEdge.End, band.SecondEdge.End));

        // A hairline is not to scale; its dashed line with an arrow end shows it is only a courtesy
        // trace of a flow too small to draw.
        if (band.UsesCourtesyHairline)
        {
            DrawBezier(graphics, resources.HairlinePen, center, transform);
            return;
        }

        Pen wall = resources.StrokePen(band.Style);
        DrawBezier(graphics, wall, band.FirstEdge, transform);
        DrawBezier(graphics, wall, band.SecondEdge, transform);

        // Flows run from source to target after any reversal, so the arrow always points at the
        // target port, along the tangent of the band's centre line there.
        PointF tip = ToPixels(transform, center.End);
        // The point at t = 0.9 stands in for the tangent direction at the target end.
        PointF back = ToPixels(transform, center.Evaluate(0.9d));
        double dx = tip.X - back.X, dy = tip.Y - back.Y, length = Math.Sqrt(dx * dx + dy * dy);
        float thickness = (float)(band.RenderedThickness * transform.UniformPixelsPerLogicalUnit);
        // There is no arrow for a degenerate direction or a band under 6 px thick.
        if (length < 1e-6 || thickness < 6f)
            return;

        // The half-width is 30% of the thickness, capped at 9 logical units. At 1 px per unit, a
        // 20 px band gets a half-width of 6 and a 40 px band gets 9.
        float half = Math.Min(thickness * 0.3f, (float)(9d * transform.UniformPixelsPerLogicalUnit));
        float ux = (float)(dx / length), uy = (float)(dy / length);
        // The arrow base sits 1.6 half-widths behind the tip, and its corners lie on the
        // perpendicular (-uy, ux).
        var baseCenter = new PointF(tip.X - ux * half * 1.6f, tip.Y - uy * half * 1.6f);
        graphics.FillPolygon(resources.DirectionBrush,
        [
            tip,
            new PointF(baseCenter.X - uy * half, baseCenter.Y + ux * half),
            new PointF(baseCenter.X + uy * half, baseCenter.Y - ux * half)
        ]);
    }

    private static void DrawNodeLabel(Graphics graphics, SankeyDrawingResources resources, SankeyLabelLayout label,
        SankeyCanvasTransform transform)
    {
        RectangleF area = ToPixels(transform, label.Bounds);
        // The first line is the title and the second the subtitle. Any further lines are not
        // drawn.
        string[] lines = label.Text.Split('\n');
        string title = lines[0];
        string subtitle = lines.Length > 1 ? lines[1] : string.Empty;

        // The subtitle keeps its size; the title takes the largest font that fits what is left.
        float subtitleHeight = subtitle.Length == 0 ? 0f : resources.NodeSubtitleFont.GetHeight(graphics);
        Font titleFont = resources.FittedNodeTitleFont(graphics, title, area.Width, area.Height - subtitleHeight);
        float titleHeight = titleFont.GetHeight(graphics);
        // The text block is centred vertically. When it is taller than the box, it starts at the
        // box top rather than above it.
        float top = area.Y + Math.Max(0f, (area.Height - titleHeight - subtitleHeight) / 2f);

        graphics.DrawString(title, titleFont, resources.TextBrush,
            new RectangleF(area.X, top, area.Width, titleHeight), resources.CenterFormat);
        if (subtitleHeight > 0f)
            graphics.DrawString(subtitle, resources.NodeSubtitleFont, resources.MutedTextBrush,
                new RectangleF(area.X, top + titleHeight, area.Width, subtitleHeight), resources.CenterFormat);
    }

    private static void DrawFlowLabel(Graphics graphics, SankeyDrawingResources resources, SankeyLabelLayout label,
        SankeyCanvasTransform transform)
    {
        // The leader line is drawn only when it has at least two points, and it goes under the
        // label box.
        if (label.LeaderLine.Length >= 2)
            graphics.DrawLines(resources.CalloutPen, [.. label.LeaderLine.Select(point => ToPixels(transform, point))]);

        RectangleF area = ToPixels(transform, label.Bounds);
        // The layout sizes the box from estimated glyph widths; where the installed font runs wider,
        // the box grows about its centre so the whole text shows.
        float measured = graphics.MeasureString(label.Text, resources.FlowFont, PointF.Empty, resources.CenterFormat).Width + 4f;
        if (measured > area.Width)
            area.Inflate((measured - area.Width) / 2f, 0f);
        // A label the layout could only force into place is flagged with the invalid background.
        graphics.FillRectangle(label.HasCriticalCollision ? resources.InvalidBackgroundBrush : resources.LabelBackgroundBrush, area);
        graphics.DrawString(label.Text, resources.FlowFont, resources.TextBrush, area, resources.CenterFormat);
    }

    private void DrawUnavailableBanner(Graphics graphics, SankeyDrawingResources resources, SankeyFrame frame,
        SankeyCanvasTransform transform)
    {
        // The banner sits one node gap below the title area and is three flow-label font sizes
        // tall.
        RectangleF area = ToPixels(transform, new SankeyRect(
            _theme.Margin, _theme.Margin + _theme.TitleAreaHeight + _theme.NodeGap,
            _theme.ReferenceWidth - 2d * _theme.Margin, _theme.FlowLabelFontSize * 3d));
        // A faulted frame gets the invalid colour; any other unavailable state gets the warning
        // colour.
        graphics.FillRectangle(frame.State == SankeyFrameState.Faulted
            ? resources.InvalidBackgroundBrush
            : resources.WarningBackgroundBrush, area);
        graphics.DrawString($"Diagram {frame.State.ToString().ToLowerInvariant()}: {frame.UnavailableReason ?? "no reason given"}",
            resources.DiagnosticFont, resources.TextBrush, area, resources.CenterFormat);
    }

    private void DrawFooter(Graphics graphics, SankeyDrawingResources resources, SankeyFrame frame, SankeyLayout layout,
        SankeyRenderOptions options, IFormatProvider provider)
    {
        RectangleF area = ToPixels(layout.Transform, new SankeyRect(
            _theme.Margin, _theme.ReferenceHeight - _theme.Margin - _theme.FooterAreaHeight,
            _theme.ReferenceWidth - 2d * _theme.Margin, _theme.FooterAreaHeight));
        graphics.DrawLine(resources.SeparatorPen, area.Left, area.Top, area.Right, area.Top);
        // An 8% gap under the separator, then two rows of 46% each.
        var upper = new RectangleF(area.X, area.Y + area.Height * 0.08f, area.Width, area.Height * 0.46f);
        var lower = new RectangleF(area.X, upper.Bottom, area.Width, area.Height * 0.46f);

        SankeyDiagnostic? diagnostic = frame.Diagnostic;
        SankeyLayoutIssue? critical = layout.Issues.FirstOrDefault(issue => issue.Severity == SankeyLayoutIssueSeverity.Critical);
        string balance = $"Balance {BalanceText(diagnostic?.State)}";
        if (diagnostic?.AuthoritativeResidualPowerKw is { } residual && double.IsFinite(residual))
            balance += $" · residual {FormatPower(residual, provider)}";
        // The relative residual is shown as a percentage, so 0.0123 prints "(1.23 %)". Only the
        // first diagnostic message is appended.
        if (diagnostic?.AuthoritativeResidualRelative is { } relative && double.IsFinite(relative))
            balance += string.Format(provider, " ({0:0.00} %)", SankeyDisplayFormatter.NormalizeRoundedZero(relative * 100d, 2));
        if (diagnostic is { Messages: { IsDefaultOrEmpty: false } messages })
            balance += " · " + messages[0];
        if (critical is not null)
            balance += " · Layout: " + critical.Message;

        // A critical layout issue or an invalid balance gets the invalid colour, a warning gets
        // the warning colour, and otherwise there is no background.
        Brush? background = critical is not null || diagnostic?.State == SankeyDiagnosticState.Invalid
            ? resources.InvalidBackgroundBrush
            : diagnostic?.State == SankeyDiagnosticState.Warning ? resources.WarningBackgroundBrush : null;
        SizeF measured = graphics.MeasureString(balance, resources.DiagnosticFont, (int)area.Width, resources.NearFormat);
        if (background is not null)
            graphics.FillRectangle(background, upper.X, upper.Y, Math.Min(measured.Width + 8f, area.Width * 0.7f), upper.Height);
        graphics.DrawString(balance, resources.DiagnosticFont, resources.TextBrush,
            new RectangleF(upper.X + 4f, upper.Y, area.Width * 0.7f - 8f, upper.Height), resources.NearFormat);

        string scale = layout.Scale.ReferencePowerKw is { } reference
            ? $"Unit kW · Scale: widest band {FormatPower(reference, provider)}" +
              (layout.Scale.Mode == SankeyScaleMode.Locked ? " (locked)" : string.Empty)
            : "Unit kW · Scale N/A";
        graphics.DrawString(scale, resources.FlowFont, resources.MutedTextBrush, upper, resources.FarFormat);

        if (options.CaptureFooter is { } footer)
        {
            string capture = $"{footer.SimulatorName} · Exported " +
                             footer.ExportedAtUtc.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + " UTC · " +
                             $"{ModeTitle(frame.ViewMode)} · {Identity(frame, provider)} · Boundary {BoundaryIdentity(frame)}";
            graphics.DrawString(capture, resources.FlowFont, resources.MutedTextBrush, lower, resources.NearFormat);
        }
    }

    private static void DrawBezier(Graphics graphics, Pen pen, SankeyCubicBezier curve, SankeyCanvasTransform transform) =>
        graphics.DrawBezier(pen, ToPixels(transform, curve.Start), ToPixels(transform, curve.Control1),
            ToPixels(transform, curve.Control2), ToPixels(transform, curve.End));

    private static SankeyPoint Midpoint(SankeyPoint first, SankeyPoint second) =>
        new((first.X + second.X) / 2d, (first.Y + second.Y) / 2d);

    private static PointF ToPixels(SankeyCanvasTransform transform, SankeyPoint point)
    {
        SankeyPoint pixels = transform.ToPixels(point);
        // GDI+ takes single precision, so coordinates are narrowed here.
        return new PointF((float)pixels.X, (float)pixels.Y);
    }

    private static RectangleF ToPixels(SankeyCanvasTransform transform, SankeyRect rectangle)
    {
        SankeyRect pixels = transform.ToPixels(rectangle);
        return new RectangleF((float)pixels.X, (float)pixels.Y, (float)pixels.Width, (float)pixels.Height);
    }
}
