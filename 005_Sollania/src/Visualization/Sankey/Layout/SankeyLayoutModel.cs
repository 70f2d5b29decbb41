/*
 * Immutable double-precision geometry values for Sankey layout: points, displacement vectors,
 * sizes and axis-aligned rectangles. Points are shifted by vectors through + and -, and vectors
 * are scaled by a factor. Rectangles answer containment and overlap questions, grow or shrink by
 * margins, and give a bounding box around a set of points. The finiteness checks let callers
 * reject NaN or infinite results before using them.
 */
using System.Collections.Generic;
using System.Linq;

namespace Sollania.Visualization.Sankey.Layout;

public readonly record struct SankeyPoint(double X, double Y)
{
    public bool IsFinite => double.IsFinite(X) && double.IsFinite(Y);

    public static SankeyPoint operator +(SankeyPoint point, SankeyVector vector) => new(point.X + vector.X, point.Y + vector.Y);
    public static SankeyPoint operator -(SankeyPoint point, SankeyVector vector) => new(point.X - vector.X, point.Y - vector.Y);
}

public readonly record struct SankeyVector(double X, double Y)
{
    public bool IsFinite => double.IsFinite(X) && double.IsFinite(Y);
    public static SankeyVector operator *(SankeyVector vector, double factor) => new(vector.X * factor, vector.Y * factor);
}

public readonly record struct SankeySize(double Width, double Height)
{
    public bool IsFiniteAndNonNegative => double.IsFinite(Width) && double.IsFinite(Height) && Width >= 0d && Height >= 0d;
}

/// <summary>
/// Axis-aligned rectangle.
/// </summary>
public readonly record struct SankeyRect(double X, double Y, double Width, double Height)
{
    public double Left => X;
    public double Top => Y;
    public double Right => X + Width;
    public double Bottom => Y + Height;
    /// <summary>
    /// Top is the smaller Y and Bottom the larger, so the center is half the width and height past
    /// X and Y.
    /// </summary>
    public SankeyPoint Center => new(X + Width / 2d, Y + Height / 2d);
    public bool IsFiniteAndNonNegative => double.IsFinite(X) && double.IsFinite(Y) && double.IsFinite(Width) && double.IsFinite(Height) && Width >= 0d && Height >= 0d;

    /// <summary>
    /// The tolerance widens this rectangle on every side, and shared edges count as inside; e.g. X
    /// 0..10 contains X -0.5..10 when the tolerance is 0.5.
    /// </summary>
    public bool Contains(SankeyRect other, double tolerance = 0d) =>
        other.Left >= Left - tolerance &&
        other.Top >= Top - tolerance &&
        other.Right <= Right + tolerance &&
        other.Bottom <= Bottom + tolerance;

    /// <summary>
    /// Strict comparisons mean rectangles that only touch do not intersect at zero clearance, while
    /// a positive clearance also flags gaps smaller than it; e.g. X 0..10 and X 12..20 intersect
    /// with clearance 3, since 10+3 &gt; 12.
    /// </summary>
    public bool Intersects(SankeyRect other, double clearance = 0d) =>
        Left < other.Right + clearance &&
        Right + clearance > other.Left &&
        Top < other.Bottom + clearance &&
        Bottom + clearance > other.Top;

    /// <summary>
    /// The margin is applied to both sides, so the width grows by twice horizontal; negative
    /// margins shrink the rectangle and can make its size negative.
    /// </summary>
    public SankeyRect Inflate(double horizontal, double vertical) => new(X - horizontal, Y - vertical, Width + 2d * horizontal, Height + 2d * vertical);

    public static SankeyRect FromPoints(IEnumerable<SankeyPoint> points)
    {
        // The sequence is materialized once because four Min/Max passes follow.
        var list = points.ToArray();
        // Empty input gives a zero-size rectangle at the origin.
        if (list.Length == 0) return new SankeyRect(0, 0, 0, 0);
        var left = list.Min(point => point.X);
        var top = list.Min(point => point.Y);
        var right = list.Max(point => point.X);
        var bottom = list.Max(point => point.Y);
        return new SankeyRect(left, top, right - left, bottom - top);
    }
}
