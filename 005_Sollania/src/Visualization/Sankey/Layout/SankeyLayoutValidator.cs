/*
 * Checks a finished Sankey layout against a fixed set of structural rules and returns every rule
 * it breaks as a critical issue, without stopping at the first one. Validate creates one shared
 * issue builder and passes it through six checks in turn: nodes, process guides, ports, bands,
 * longitudinal topology and labels. Issues therefore come out in that check order, and within each
 * check in the order the elements appear. The geometry helpers at the end sample Bézier edges into
 * polylines and test them for strict segment crossings, using the single GeometryTolerance for all
 * comparisons.
 */
using System.Collections.Immutable;
using Sollania.Visualization.Sankey.Model;

namespace Sollania.Visualization.Sankey.Layout;

/// <summary>
/// Implements the structural validation gates for a computed layout.
/// </summary>
public sealed class SankeyLayoutValidator
{
    /// <summary>
    /// Absolute slack, in logical units, used for containment, thickness comparisons and the sign
    /// products in SegmentsIntersect, so floating-point rounding does not raise issues.
    /// </summary>
    private const double GeometryTolerance = 1e-8;

    /// <summary>Validates a computed layout and returns every critical issue found.</summary>
    public ImmutableArray<SankeyLayoutIssue> Validate(SankeyLayout layout, SankeyTheme theme)
    {
        ArgumentNullException.ThrowIfNull(layout);
        ArgumentNullException.ThrowIfNull(theme);

        ImmutableArray<SankeyLayoutIssue>.Builder issues = ImmutableArray.CreateBuilder<SankeyLayoutIssue>();
        // The logical canvas always starts at the origin, so containment checks compare against
        // 0..Width and 0..Height of the reference size.
        var canvas = new SankeyRect(0, 0, layout.ReferenceCanvasSize.Width, layout.ReferenceCanvasSize.Height);
        // The checks do not depend on each other's results; each one appends to the same builder,
        // so an empty result means every check passed.
        ValidateNodes(layout, theme, canvas, issues);
        ValidateProcessGuides(layout, canvas, issues);
        ValidatePorts(layout, theme, issues);
        ValidateBands(layout, canvas, issues);
        ValidateLongitudinalTopology(layout, issues);
        ValidateLabels(layout, issues);
        return issues.ToImmutable();
    }

    private static void ValidateProcessGuides(
        SankeyLayout layout,
        SankeyRect canvas,
        ImmutableArray<SankeyLayoutIssue>.Builder issues)
    {
        // Counting distinct ordinal IDs against the array length detects duplicates but reports
        // only one issue, however many repeats there are.
        if (layout.ProcessGuides.Select(guide => guide.Id).Distinct(StringComparer.Ordinal).Count()
            != layout.ProcessGuides.Length)
        {
            AddCritical(issues, "PROCESS_GUIDE_ID_DUPLICATE", "Duplicate process-guide identifiers were found.");
        }

        HashSet<string> nodeIds = layout.Nodes.Select(node => node.NodeId).ToHashSet(StringComparer.Ordinal);
        foreach (var guide in layout.ProcessGuides)
        {
            // The canvas test only runs when the geometry is finite, because containment on NaN or
            // infinite bounds has no meaning; the node-reference test below runs either way.
            if (!guide.Curve.IsFinite || !guide.Bounds.IsFiniteAndNonNegative)
            {
                AddCritical(issues, "PROCESS_GUIDE_GEOMETRY_INVALID", "The process guide contains non-finite geometry.", guide.Id);
            }
            else if (!canvas.Contains(guide.Bounds, GeometryTolerance))
            {
                AddCritical(issues, "PROCESS_GUIDE_OUTSIDE_CANVAS", "The process guide lies outside the logical canvas.", guide.Id);
            }

            if (!nodeIds.Contains(guide.SourceNodeId) || !nodeIds.Contains(guide.TargetNodeId))
            {
                AddCritical(issues, "PROCESS_GUIDE_NODE_MISSING", "The process guide references a nonexistent node.", guide.Id);
            }
        }
    }

    private static void ValidateNodes(
        SankeyLayout layout,
        SankeyTheme theme,
        SankeyRect canvas,
        ImmutableArray<SankeyLayoutIssue>.Builder issues)
    {
        // Same distinct-count test as for guides: a single issue with no element ID, whatever the
        // number of duplicates.
        if (layout.Nodes.Select(node => node.NodeId).Distinct(StringComparer.Ordinal).Count() != layout.Nodes.Length)
        {
            AddCritical(issues, "NODE_ID_DUPLICATE", "Duplicate node identifiers were found.");
        }

        foreach (var node in layout.Nodes)
        {
            if (!node.Bounds.IsFiniteAndNonNegative)
            {
                AddCritical(issues, "NODE_RECT_INVALID", "The node rectangle is non-finite or has a negative dimension.", node.NodeId);
            }
            else if (!canvas.Contains(node.Bounds, GeometryTolerance))
            {
                AddCritical(issues, "NODE_OUTSIDE_CANVAS", "The node lies outside the logical canvas.", node.NodeId);
            }
        }

        // Every unordered pair is compared once, which is O(n²), and each overlapping pair gets
        // its own issue. A tolerance of 0 means rectangles that merely touch at an edge are
        // presumably not reported, depending on how Intersects treats its tolerance.
        for (int first = 0; first < layout.Nodes.Length; first++)
        {
            for (int second = first + 1; second < layout.Nodes.Length; second++)
            {
                SankeyNodeLayout first_node = layout.Nodes[first];
                SankeyNodeLayout second_node = layout.Nodes[second];
                if (first_node.Bounds.Intersects(second_node.Bounds, 0))
                {
                    AddCritical(issues, "NODE_OVERLAP", $"Nodes '{first_node.NodeId}' and '{second_node.NodeId}' overlap.");
                }
            }
        }

        // Converts the theme's hairline width from pixels to logical units. For example, 1 pixel
        // at 2 pixels per logical unit gives 0.5, so a hairline port must render at 0.5 ± 1e-8.
        double expectedHairline = theme.CourtesyHairlinePixels / layout.Transform.UniformPixelsPerLogicalUnit;
        // Port thickness rules are checked here over every input and output port of every node;
        // ValidatePorts covers IDs, capacity and connectivity instead.
        foreach (var port in layout.Nodes.SelectMany(node => node.InputPorts.Concat(node.OutputPorts)))
        {
            if (port.PhysicalThickness < -GeometryTolerance || port.RenderedThickness < -GeometryTolerance)
            {
                AddCritical(issues, "PORT_NEGATIVE_THICKNESS", "A port has negative thickness.", port.FlowId);
            }

            if (port.UsesCourtesyHairline
                && Math.Abs(port.RenderedThickness - expectedHairline) > GeometryTolerance)
            {
                AddCritical(issues, "HAIRLINE_SCALE_MISMATCH", "The hairline does not preserve its physical pixel thickness.", port.FlowId);
            }
        }
    }

    private static void ValidatePorts(SankeyLayout layout, SankeyTheme theme, ImmutableArray<SankeyLayoutIssue>.Builder issues)
    {
        foreach (var node in layout.Nodes)
        {
            SankeyPortLayout[] ports = node.InputPorts.Concat(node.OutputPorts).ToArray();
            // Port IDs only need to be unique within one node, across its inputs and outputs
            // together.
            if (ports.Select(port => port.PortId).Distinct(StringComparer.Ordinal).Count() != ports.Length)
            {
                AddCritical(issues, "PORT_ID_DUPLICATE", "A node contains duplicate port identifiers.", node.NodeId);
            }

            foreach (var side in ports.GroupBy(port => port.Side))
            {
                // Left and right ports stack along the node's height, and all other sides stack
                // along its width, minus padding at both ends. For example, height 100 and padding
                // 4 gives capacity 92, so left ports of 50 and 43 (93) are flagged.
                double capacity = side.Key is SankeyPortSide.Left or SankeyPortSide.Right
                    ? node.Bounds.Height - (2 * theme.PortPadding)
                    : node.Bounds.Width - (2 * theme.PortPadding);
                // Capacity is measured with physical (proportional) thickness, not rendered
                // thickness, so widened hairlines do not count against it.
                double used = side.Sum(port => port.PhysicalThickness);
                if (used > capacity + GeometryTolerance)
                {
                    AddCritical(issues, "PORT_CAPACITY_EXCEEDED", $"Physical thickness {used:R} exceeds capacity {capacity:R}.", node.NodeId);
                }
            }
        }

        foreach (var band in layout.Bands)
        {
            // Counts matching ports across all nodes, with an ordinal string comparison of flow
            // IDs. A band is valid only with exactly one output port and one input port, so both a
            // missing port and a duplicated one give the same issue with the counts shown.
            int sourcePorts = layout.Nodes.Sum(node => node.OutputPorts.Count(port => port.FlowId == band.FlowId));
            int destinationPorts = layout.Nodes.Sum(node => node.InputPorts.Count(port => port.FlowId == band.FlowId));
            if (sourcePorts != 1 || destinationPorts != 1)
            {
                AddCritical(issues, "BAND_PORT_CONNECTIVITY", $"The band requires one source port and one destination port; received {sourcePorts}/{destinationPorts}.", band.FlowId);
            }
        }
    }

    private static void ValidateBands(SankeyLayout layout, SankeyRect canvas, ImmutableArray<SankeyLayoutIssue>.Builder issues)
    {
        if (layout.Bands.Select(band => band.FlowId).Distinct(StringComparer.Ordinal).Count() != layout.Bands.Length)
        {
            AddCritical(issues, "BAND_ID_DUPLICATE", "Duplicate band identifiers were found.");
        }

        // seenSmall records whether a SmallBand has appeared yet; previousThickness starts at
        // infinity so the first band can never fail the thickness-order test.
        bool seenSmall = false;
        double previousThickness = double.PositiveInfinity;
        foreach (var band in layout.Bands)
        {
            if (!band.FirstEdge.IsFinite || !band.SecondEdge.IsFinite ||
                !band.Bounds.IsFiniteAndNonNegative ||
                band.PhysicalThickness < -GeometryTolerance || band.RenderedThickness < -GeometryTolerance)
            {
                AddCritical(issues, "BAND_GEOMETRY_INVALID", "The band contains non-finite coordinates or negative thickness.", band.FlowId);
                // A band with broken geometry skips every later test, and previousThickness is not
                // updated from it, so the next band is compared with the last valid band.
                continue;
            }

            if (!canvas.Contains(band.Bounds, GeometryTolerance))
            {
                AddCritical(issues, "BAND_OUTSIDE_CANVAS", "The band lies outside the logical canvas.", band.FlowId);
            }

            // A hairline may be drawn thicker than its proportional value but never thinner; every
            // other band must render at exactly its physical thickness, within tolerance.
            if (band.UsesCourtesyHairline)
            {
                if (band.RenderedThickness + GeometryTolerance < band.PhysicalThickness)
                {
                    AddCritical(issues, "HAIRLINE_SHRINKS_FLOW", "The hairline cannot be thinner than the proportional thickness.", band.FlowId);
                }
            }
            else if (Math.Abs(band.RenderedThickness - band.PhysicalThickness) > GeometryTolerance)
            {
                AddCritical(issues, "PROPORTIONAL_THICKNESS_CHANGED", "A normal band changed its proportional thickness.", band.FlowId);
            }

            if (HasSelfIntersection(band))
            {
                AddCritical(issues, "BAND_SELF_INTERSECTION", "The band's closed edges self-intersect.", band.FlowId);
            }

            // Bands must arrive in draw order: once any SmallBand has appeared, every later
            // LargeBand is flagged.
            if (band.Layer == SankeyPrimitiveLayer.SmallBand)
            {
                seenSmall = true;
            }
            else if (seenSmall && band.Layer == SankeyPrimitiveLayer.LargeBand)
            {
                AddCritical(issues, "BAND_DRAW_ORDER", "A large band appears after smaller bands.", band.FlowId);
            }

            // Rendered thickness may only stay the same or shrink between a band and the one
            // before it in the list, and only when both share a layer. For the first band the
            // lookup compares it with itself. Example: thicknesses 5 then 7 in the same layer flag
            // the second band.
            if (band.RenderedThickness > previousThickness + GeometryTolerance
                && band.Layer == layout.Bands[Math.Max(0, layout.Bands.IndexOf(band) - 1)].Layer)
            {
                AddCritical(issues, "BAND_THICKNESS_ORDER", "Bands in a layer are not ordered from largest to smallest.", band.FlowId);
            }

            previousThickness = band.RenderedThickness;
        }
    }

    private static void ValidateLabels(SankeyLayout layout, ImmutableArray<SankeyLayoutIssue>.Builder issues)
    {
        foreach (var label in layout.Labels)
        {
            // Labels are checked against ContentBounds, not the full canvas. The geometry and
            // containment tests are independent, so one invalid label can produce both issues.
            if (!label.Bounds.IsFiniteAndNonNegative || !label.Anchor.IsFinite)
            {
                AddCritical(issues, "LABEL_GEOMETRY_INVALID", "The label contains invalid geometry.", label.Id);
            }

            if (!layout.ContentBounds.Contains(label.Bounds, GeometryTolerance))
            {
                AddCritical(issues, "LABEL_OUTSIDE_CONTENT", "The label lies outside the usable area.", label.Id);
            }

            if (label.HasCriticalCollision)
            {
                AddCritical(issues, "LABEL_COLLISION", "The label could not be placed without a critical collision.", label.Id);
            }
        }

        // Every label not placed on a node counts as a flow label, and only flow labels are tested
        // against each other, pairwise with zero tolerance.
        SankeyLabelLayout[] flowLabels = layout.Labels.Where(label => label.Placement != SankeyLabelPlacement.Node).ToArray();
        for (int first = 0; first < flowLabels.Length; first++)
        {
            for (int second = first + 1; second < flowLabels.Length; second++)
            {
                if (flowLabels[first].Bounds.Intersects(flowLabels[second].Bounds, 0))
                {
                    AddCritical(issues, "FLOW_LABEL_OVERLAP", $"Labels '{flowLabels[first].Id}' and " +
                        $"'{flowLabels[second].Id}' overlap.");
                }
            }
        }
    }

    private static void ValidateLongitudinalTopology(
        SankeyLayout layout,
        ImmutableArray<SankeyLayoutIssue>.Builder issues)
    {
        // These topology rules apply only in the SteamWaterEnthalpy view; every other mode skips
        // them.
        if (layout.ViewMode != Sollania.Visualization.Sankey.Model.SankeyViewMode.SteamWaterEnthalpy)
        {
            return;
        }

        foreach (var band in layout.Bands)
        {
            // A band may touch its own source and target nodes; any other node it passes through
            // is an error.
            SankeyNodeLayout[] unrelatedNodes = layout.Nodes.Where(
                node => node.NodeId != band.SourceNodeId && node.NodeId != band.TargetNodeId).ToArray();
            // Samples t = 0, 1/32, …, 1 (33 values) on both edges and the centre curve. The first
            // hit reports once and stops, so each band gives at most one intersection issue. A
            // thin node lying between two samples can be missed.
            for (int sample = 0; sample <= 32; sample++)
            {
                double t = sample / 32d;
                var samples = new[]
                {
                    band.FirstEdge.Evaluate(t), BandCenterCurve(band).Evaluate(t), band.SecondEdge.Evaluate(t)
                };
                if (samples.Any(point => unrelatedNodes.Any(node => Contains(node.Bounds, point))))
                {
                    AddCritical(issues, "LONGITUDINAL_BAND_NODE_INTERSECTION",
                        "A longitudinal band crosses an unrelated node.", band.FlowId);
                    break;
                }
            }
        }

        for (int first = 0; first < layout.Bands.Length; first++)
        {
            SankeyBandLayout firstBand = layout.Bands[first];
            SankeyPoint[] firstPoints = Sample(BandCenterCurve(firstBand));
            for (int second = first + 1; second < layout.Bands.Length; second++)
            {
                SankeyBandLayout secondBand = layout.Bands[second];
                // Bands that share any endpoint node naturally meet there, so such pairs are never
                // tested for crossing.
                if (firstBand.SourceNodeId == secondBand.SourceNodeId
                    || firstBand.SourceNodeId == secondBand.TargetNodeId
                    || firstBand.TargetNodeId == secondBand.SourceNodeId
                    || firstBand.TargetNodeId == secondBand.TargetNodeId)
                {
                    continue;
                }

                SankeyPoint[] secondPoints = Sample(BandCenterCurve(secondBand));
                if (PolylinesIntersect(firstPoints, secondPoints))
                {
                    // The issue is attached to the later band in the list; the message names both.
                    AddCritical(issues, "LONGITUDINAL_BAND_CROSSING",
                        $"Bands '{firstBand.FlowId}' and '{secondBand.FlowId}' cross without a shared node.",
                        secondBand.FlowId);
                }
            }
        }
    }

    /// <summary>
    /// A cubic Bézier is linear in its control points, so averaging the matching control points of
    /// the two edges gives exactly the curve of their pointwise midpoints.
    /// </summary>
    private static SankeyCubicBezier BandCenterCurve(SankeyBandLayout band) =>
        new SankeyCubicBezier(
            Midpoint(band.FirstEdge.Start, band.SecondEdge.Start),
            Midpoint(band.FirstEdge.Control1, band.SecondEdge.Control1),
            Midpoint(band.FirstEdge.Control2, band.SecondEdge.Control2),
            Midpoint(band.FirstEdge.End, band.SecondEdge.End));

    private static SankeyPoint Midpoint(SankeyPoint first, SankeyPoint second) =>
        new SankeyPoint((first.X + second.X) / 2, (first.Y + second.Y) / 2);

    /// <summary>
    /// 33 points, giving 32 segments, at the same t values used in ValidateLongitudinalTopology.
    /// </summary>
    private static SankeyPoint[] Sample(SankeyCubicBezier curve) =>
        Enumerable.Range(0, 33).Select(index => curve.Evaluate(index / 32d)).ToArray();

    private static bool PolylinesIntersect(
        IReadOnlyList<SankeyPoint> first,
        IReadOnlyList<SankeyPoint> second)
    {
        // Every segment is checked against every other segment, and the method returns at the
        // first crossing; a list with fewer than two points has no segments and returns false.
        for (int firstIndex = 0; firstIndex < first.Count - 1; firstIndex++)
        {
            for (int secondIndex = 0; secondIndex < second.Count - 1; secondIndex++)
            {
                if (SegmentsIntersect(
                    first[firstIndex], first[firstIndex + 1],
                    second[secondIndex], second[secondIndex + 1]))
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Inclusive point-in-rectangle test, widened by the tolerance on all four sides, so points on
    /// a node's border count as inside.
    /// </summary>
    private static bool Contains(SankeyRect bounds, SankeyPoint point) =>
        point.X >= bounds.Left - GeometryTolerance
        && point.X <= bounds.Right + GeometryTolerance
        && point.Y >= bounds.Top - GeometryTolerance
        && point.Y <= bounds.Bottom + GeometryTolerance;

    private static bool HasSelfIntersection(SankeyBandLayout band)
    {
        // Each edge is sampled at 25 points (24 segments), a coarser grid than the 32 segments
        // used for topology.
        var first = Enumerable.Range(0, 25)
            .Select(index => band.FirstEdge.Evaluate(index / 24d)).ToArray();
        var second = Enumerable.Range(0, 25)
            .Select(index => band.SecondEdge.Evaluate(index / 24d)).ToArray();

        // A band fails if either edge crosses itself, or if the two edges cross each other
        // anywhere. Edges that only touch, such as at a shared end point, are not counted, because
        // SegmentsIntersect ignores touching.
        if (PolylineSelfIntersects(first) || PolylineSelfIntersects(second))
        {
            return true;
        }

        for (int segment = 0; segment < 24; segment++)
        {
            for (int other = 0; other < 24; other++)
            {
                if (SegmentsIntersect(first[segment], first[segment + 1],
                    second[other], second[other + 1]))
                {
                    return true;
                }
            }
        }

        return false;
    }

    private static bool PolylineSelfIntersects(IReadOnlyList<SankeyPoint> points)
    {
        for (int first = 0; first < points.Count - 1; first++)
        {
            // Starting at first + 2 skips the neighbouring segment, which always shares a vertex
            // and would otherwise count as a hit.
            for (int second = first + 2; second < points.Count - 1; second++)
            {
                if (SegmentsIntersect(points[first], points[first + 1],
                    points[second], points[second + 1]))
                {
                    return true;
                }
            }
        }

        return false;
    }

    private static bool SegmentsIntersect(
        SankeyPoint firstStart,
        SankeyPoint firstEnd,
        SankeyPoint secondStart,
        SankeyPoint secondEnd)
    {
        // Each value tells which side of one segment's line an endpoint of the other segment lies
        // on.
        double d1 = Orientation(firstStart, firstEnd, secondStart);
        double d2 = Orientation(firstStart, firstEnd, secondEnd);
        double d3 = Orientation(secondStart, secondEnd, firstStart);
        double d4 = Orientation(secondStart, secondEnd, firstEnd);
        // Reports only proper crossings: each segment's endpoints must lie strictly on opposite
        // sides of the other, so collinear, touching or end-to-end segments return false. Example:
        // (0,0)–(2,2) against (0,2)–(2,0) gives d1·d2 = 4·−4 and d3·d4 = −4·4, so both are
        // negative and the result is true.
        return d1 * d2 < -GeometryTolerance && d3 * d4 < -GeometryTolerance;
    }

    /// <summary>
    /// 2D cross product of second − first and third − first, equal to twice the signed area of the
    /// triangle: its sign tells which side third is on, and zero means collinear.
    /// </summary>
    private static double Orientation(SankeyPoint first, SankeyPoint second, SankeyPoint third) =>
        ((second.X - first.X) * (third.Y - first.Y)) - ((second.Y - first.Y) * (third.X - first.X));

    /// <summary>
    /// Every issue this validator produces is Critical. Pairwise issues pass no element ID and name
    /// both elements in the message instead.
    /// </summary>
    private static void AddCritical(
        ImmutableArray<SankeyLayoutIssue>.Builder issues,
        string code,
        string message,
        string? elementId = null)
    {
        issues.Add(new SankeyLayoutIssue
        {
            Code = code,
            Severity = SankeyLayoutIssueSeverity.Critical,
            Message = message,
            ElementId = elementId
        });
    }
}
