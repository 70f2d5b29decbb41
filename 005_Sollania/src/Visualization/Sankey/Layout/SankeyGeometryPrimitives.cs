/*
 * Holds the value types passed around by a Sankey layout: a cubic Bezier curve that can be
 * sampled, the viewport and DPI inputs of a layout request, a uniform scale-plus-offset map from
 * logical to pixel coordinates, and the placed geometry of one flow port on a node. The transform
 * scales both axes by one factor, so shapes keep their aspect ratio, and it adds the pixel offsets
 * after scaling. These types only carry layout inputs and results; they do not compute the layout.
 */
using System;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace Sollania.Visualization.Sankey.Layout;

public readonly record struct SankeyCubicBezier(
    SankeyPoint Start,
    SankeyPoint Control1,
    SankeyPoint Control2,
    SankeyPoint End)
{
    public bool IsFinite => Start.IsFinite && Control1.IsFinite && Control2.IsFinite && End.IsFinite;

    public SankeyPoint Evaluate(double t)
    {
        // Clamping makes any t outside 0..1 return an endpoint instead of extrapolating the curve,
        // so t = 1.5 yields End.
        double clampedT = Math.Clamp(t, 0d, 1d);
        double inverse = 1d - clampedT;
        double inverseSquared = inverse * inverse;
        double tSquared = clampedT * clampedT;

        // Bernstein weights: at t = 0.5 they are 0.125, 0.375, 0.375 and 0.125, so the midpoint
        // leans toward the two control points.
        double x =
            inverseSquared * inverse * Start.X +
            3d * inverseSquared * clampedT * Control1.X +
            3d * inverse * tSquared * Control2.X +
            tSquared * clampedT * End.X;

        double y =
            inverseSquared * inverse * Start.Y +
            3d * inverseSquared * clampedT * Control1.Y +
            3d * inverse * tSquared * Control2.Y +
            tSquared * clampedT * End.Y;

        return new SankeyPoint(x, y);
    }
}

public sealed record SankeyLayoutRequest
{
    public required int ViewportWidthPixels { get; init; }

    public required int ViewportHeightPixels { get; init; }

    public required double DpiScale { get; init; }

    public required IFormatProvider FormatProvider { get; init; }

    public static SankeyLayoutRequest Create(
        int viewportWidthPixels,
        int viewportHeightPixels,
        double dpiScale,
        IFormatProvider? formatProvider = null)
        => new()
        {
            ViewportWidthPixels = viewportWidthPixels,
            ViewportHeightPixels = viewportHeightPixels,
            DpiScale = dpiScale,
            FormatProvider = formatProvider ?? CultureInfo.CurrentCulture
        };
}

public sealed record SankeyCanvasTransform
{
    public required double ReferenceWidth { get; init; }

    public required double ReferenceHeight { get; init; }

    public required int ViewportWidthPixels { get; init; }

    public required int ViewportHeightPixels { get; init; }

    public required double DpiScale { get; init; }

    public required double UniformPixelsPerLogicalUnit { get; init; }

    public required double OffsetXPixels { get; init; }

    public required double OffsetYPixels { get; init; }

    /// <summary>
    /// Example: with scale 2 and offsets (10, 20), the logical point (3, 4) maps to (16, 28).
    /// </summary>
    public SankeyPoint ToPixels(SankeyPoint logicalPoint)
        => new(
            OffsetXPixels + logicalPoint.X * UniformPixelsPerLogicalUnit,
            OffsetYPixels + logicalPoint.Y * UniformPixelsPerLogicalUnit);

    /// <summary>
    /// Only the origin gets the offset; width and height are lengths, so they are only scaled.
    /// </summary>
    public SankeyRect ToPixels(SankeyRect logicalRectangle)
    {
        var origin = ToPixels(new SankeyPoint(logicalRectangle.X, logicalRectangle.Y));
        return new SankeyRect(
            origin.X,
            origin.Y,
            logicalRectangle.Width * UniformPixelsPerLogicalUnit,
            logicalRectangle.Height * UniformPixelsPerLogicalUnit);
    }
}

public sealed record SankeyPortLayout
{
    public required string PortId { get; init; }

    public required string FlowId { get; init; }

    public required string NodeId { get; init; }

    public required bool IsOutput { get; init; }

    public required SankeyPortSide Side { get; init; }

    public required SankeyPoint Center { get; init; }

    public required double PhysicalThickness { get; init; }

    public required double RenderedThickness { get; init; }

    public required bool UsesCourtesyHairline { get; init; }
}
