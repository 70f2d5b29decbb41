/*
 * Turns one frame of nodes and flows, a power scale and a viewport request into a measured,
 * validated layout on a fixed reference canvas. Build checks the request, returns the cached
 * layout when the cache key matches, and otherwise runs a fixed pipeline. The pipeline derives a
 * logical-units-per-kW factor and a pixel transform, then flow thicknesses and port sides, node
 * boxes, stacked ports, process guide curves, band edge curves and collision-avoiding labels.
 * Dictionaries keyed by flow id carry thickness and side data between stages, so each stage relies
 * on the ones before it. The validator's issues decide IsValid, and the finished layout replaces
 * the single cached entry.
 */
using System.Collections.Immutable;
using Sollania.Visualization.Sankey.Model;

namespace Sollania.Visualization.Sankey.Layout;

/// <summary>
/// Computes the complete measured layout for one immutable Sankey snapshot.
/// The engine is stateless with respect to rendering: it never touches WinForms.
/// </summary>
public sealed class SankeyLayoutEngine
{
    /// <summary>
    /// Supplies every reference dimension, margin, gap, font size and hairline width used below; it
    /// falls back to the Light theme when none is given.
    /// </summary>
    private readonly SankeyTheme _theme;
    private readonly SankeyLayoutValidator _validator;
    /// <summary>
    /// Guards the pair of cache fields below, so a reader never sees a key from one build paired
    /// with the layout of another.
    /// </summary>
    private readonly object _cacheSync = new();
    /// <summary>
    /// Key of the most recently built layout. It is null until the first successful build, and a
    /// null key never equals a real key.
    /// </summary>
    private LayoutCacheKey? _lastCacheKey;
    /// <summary>
    /// Single-entry cache. Each build that misses the cache overwrites it, so alternating between
    /// two requests rebuilds every time.
    /// </summary>
    private SankeyLayout? _lastLayout;

    /// <summary>
    /// Both dependencies are optional. A null theme becomes SankeyTheme.Light and a null validator
    /// becomes a fresh SankeyLayoutValidator.
    /// </summary>
    public SankeyLayoutEngine(
        SankeyTheme? theme = null,
        SankeyLayoutValidator? validator = null)
    {
        _theme = theme ?? SankeyTheme.Light;
        _validator = validator ?? new SankeyLayoutValidator();
    }

    /// <summary>
    /// Builds one deterministic layout from the renderer-independent contract
    /// model. Identical input and identical logical viewport produce
    /// byte-for-byte equivalent geometry.
    /// </summary>
    public SankeyLayout Build(
        SankeyFrame frame,
        SankeyScaleSnapshot scale,
        SankeyLayoutRequest request)
    {
        // Null arguments are rejected before any validation, cache lookup or layout work happens.
        ArgumentNullException.ThrowIfNull(frame);
        ArgumentNullException.ThrowIfNull(scale);
        ArgumentNullException.ThrowIfNull(request);

        // Runs before the cache lookup, so a bad viewport or format provider throws instead of
        // being answered from the cache. Only requests that passed this check can ever have been
        // cached.
        ValidateRequest(request);

        // The key holds frame identity fields (view mode, sequence, step, capture time), scale
        // fields, viewport, format and theme name, but not the node or flow contents. Two frames
        // that agree on those fields share one cache entry.
        LayoutCacheKey cacheKey = LayoutCacheKey.Create(frame, scale, request, _theme);

        // The lock covers only the lookup. The build itself runs unlocked, so concurrent callers
        // with the same key may both build, and the last one to finish wins the cache.
        lock (_cacheSync)
        {
            // Record equality compares every key field by value; a null _lastCacheKey never
            // matches.
            if (cacheKey == _lastCacheKey && _lastLayout is not null)
            {
                return _lastLayout;
            }
        }

        // The transform depends only on the request and the theme, so it is computed once and
        // reused for the hairline conversion and the result.
        SankeyCanvasTransform transform = CreateTransform(request);

        // The reference power of the scale snapshot determines the shared
        // logical-kW scale of the whole snapshot.
        double logicalUnitsPerKw = scale.ReferencePowerKw is > 0d
            ? _theme.MaximumBandThickness / scale.ReferencePowerKw.Value
            : 0d;

        // Converts the on-screen minimum band width from pixels into logical units. For example, a
        // 1-pixel hairline at 0.5 pixels per logical unit becomes 2 logical units, so smaller
        // viewports produce logically thicker hairlines.
        double hairlineLogical =
            _theme.CourtesyHairlinePixels / transform.UniformPixelsPerLogicalUnit;

        // With a hypothetical maximum band thickness of 60 and a reference power of 1200 kW, the
        // factor is 0.05 units per kW and a 300 kW flow is 15 units thick. Duplicate flow ids make
        // ToDictionary throw ArgumentException, and every later stage indexes by flow id.
        Dictionary<string, FlowThickness> thicknesses = frame.Flows.ToDictionary(
            flow => flow.Id,
            flow => CalculateThickness(flow, logicalUnitsPerKw, hairlineLogical),
            StringComparer.Ordinal);

        // Duplicate node ids throw here. In the non-steam-water views, a flow that names an absent
        // node throws KeyNotFoundException in DetermineSides.
        Dictionary<string, SankeyNode> nodesById = frame.Nodes.ToDictionary(
            node => node.Id,
            StringComparer.Ordinal);

        // Sides are decided once per flow and shared by node sizing and port placement, so both
        // stages agree on which face each band uses.
        Dictionary<string, SidePair> sidesByFlow = frame.Flows.ToDictionary(
            flow => flow.Id,
            flow => DetermineSides(flow, nodesById, frame.ViewMode),
            StringComparer.Ordinal);

        // The steam-water enthalpy view puts nodes at fixed coordinates. Every other view stacks
        // nodes in a lane and column grid.
        Dictionary<string, SankeyRect> nodeBounds = frame.ViewMode == SankeyViewMode.SteamWaterEnthalpy
            ? PlaceLongitudinalNodes(frame.Nodes, frame.Flows, thicknesses, sidesByFlow)
            : PlaceNodes(frame.Nodes, frame.Flows, thicknesses, sidesByFlow);

        // Ports are keyed by flow id and direction, so each flow has at most one output port and
        // one input port.
        Dictionary<PortKey, SankeyPortLayout> ports =
            PlacePorts(frame.Flows, nodeBounds, nodesById, thicknesses, sidesByFlow);

        // Node layouts are built before the guides and labels because both of those read the final
        // node bounds.
        ImmutableArray<SankeyNodeLayout> nodes =
            CreateNodeLayouts(frame.Nodes, frame.Flows, nodeBounds, ports);

        // Guides connect node edge midpoints, so they need the node bounds that were just
        // computed.
        ImmutableArray<SankeyProcessGuideLayout> guides =
            CreateProcessGuides(nodes, frame.ViewMode);

        // Bands are built from the port centres and use rendered thickness for their edges.
        ImmutableArray<SankeyBandLayout> bands =
            CreateBands(frame.Flows, ports, thicknesses);

        // Labels go last because they must avoid the node boxes and read band geometry to find
        // their anchors.
        ImmutableArray<SankeyLabelLayout> labels =
            CreateLabels(frame, nodes, bands, request.FormatProvider);

        // Issues and IsValid are placeholders here; the validator inspects this preliminary layout
        // and the real values are filled in with a copy below.
        SankeyLayout unvalidated = new()
        {
            ViewMode = frame.ViewMode,
            SnapshotSequence = frame.SnapshotSequence,
            ReferenceCanvasSize = new SankeySize(_theme.ReferenceWidth, _theme.ReferenceHeight),
            ContentBounds = ContentBounds,
            Transform = transform,
            Scale = scale,
            LogicalUnitsPerKw = logicalUnitsPerKw,
            ProcessGuides = guides,
            Bands = bands,
            Nodes = nodes,
            Labels = labels,
            Issues = [],
            IsValid = true
        };

        // The validator receives the full geometry plus the theme, so it can check sizes against
        // theme limits.
        ImmutableArray<SankeyLayoutIssue> issues = _validator.Validate(unvalidated, _theme);

        // The with-expression copies the record. IsValid is false only when at least one issue is
        // Critical, and an empty issue list counts as valid because All is true on an empty
        // sequence.
        SankeyLayout result = unvalidated with
        {
            Issues = issues,
            IsValid = issues.All(issue => issue.Severity != SankeyLayoutIssueSeverity.Critical)
        };

        // The key and the layout are written together under the lock so the pair stays consistent
        // for readers.
        lock (_cacheSync)
        {
            _lastCacheKey = cacheKey;
            _lastLayout = result;
        }

        return result;
    }

    /// <summary>
    /// Usable drawing area of the reference canvas: inset by the margin on every side and by the
    /// title and footer strips. For example, a hypothetical 1600-wide canvas with a margin of 20
    /// gives X 20 and width 1560. It is recomputed on every access.
    /// </summary>
    private SankeyRect ContentBounds =>
        new(
            _theme.Margin,
            _theme.Margin + _theme.TitleAreaHeight,
            _theme.ReferenceWidth - 2d * _theme.Margin,
            _theme.ReferenceHeight - 2d * _theme.Margin - _theme.TitleAreaHeight -
            _theme.FooterAreaHeight);

    /// <summary>
    /// Throws ArgumentOutOfRangeException or ArgumentNullException; it never adjusts the request.
    /// </summary>
    private void ValidateRequest(SankeyLayoutRequest request)
    {
        if (request.ViewportWidthPixels <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(request.ViewportWidthPixels));
        }

        if (request.ViewportHeightPixels <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(request.ViewportHeightPixels));
        }

        // Rejects NaN, infinity, zero and negative scales, all of which would break the
        // logical-size division below.
        if (!double.IsFinite(request.DpiScale) || request.DpiScale <= 0d)
        {
            throw new ArgumentOutOfRangeException(nameof(request.DpiScale));
        }

        // The format provider is required because FormatFlow and the cache key both read it.
        ArgumentNullException.ThrowIfNull(request.FormatProvider);

        // Logical size is pixels divided by the DPI scale. For example, 1920 pixels at a scale of
        // 1.5 is 1280 logical units.
        double logicalWidth = request.ViewportWidthPixels / request.DpiScale;
        double logicalHeight = request.ViewportHeightPixels / request.DpiScale;

        // The 1e-9 tolerance keeps a viewport that lands exactly on the minimum, after
        // floating-point division, from being rejected.
        if (logicalWidth + 1e-9 < _theme.MinimumLogicalViewportWidth ||
            logicalHeight + 1e-9 < _theme.MinimumLogicalViewportHeight)
        {
            // The message formats the minimums with the round-trip "R" specifier so the reported
            // limits are exact.
            throw new ArgumentOutOfRangeException(
                nameof(request),
                $"The minimum viewport is {_theme.MinimumLogicalViewportWidth:R} x " +
                $"{_theme.MinimumLogicalViewportHeight:R} logical units.");
        }
    }

    /// <summary>
    /// Fits the reference canvas uniformly into the viewport, using the smaller of the two pixel
    /// ratios, and centres it. For example, a 2000x900 viewport and a 1600x900 reference give
    /// ratios 1.25 and 1.0, so the scale is 1.0 with a 200-pixel X offset and no Y offset. The DPI
    /// scale is stored but does not enter this calculation.
    /// </summary>
    private SankeyCanvasTransform CreateTransform(SankeyLayoutRequest request)
    {
        double scale = Math.Min(
            request.ViewportWidthPixels / _theme.ReferenceWidth,
            request.ViewportHeightPixels / _theme.ReferenceHeight);

        return new SankeyCanvasTransform
        {
            ReferenceWidth = _theme.ReferenceWidth,
            ReferenceHeight = _theme.ReferenceHeight,
            ViewportWidthPixels = request.ViewportWidthPixels,
            ViewportHeightPixels = request.ViewportHeightPixels,
            DpiScale = request.DpiScale,
            UniformPixelsPerLogicalUnit = scale,
            OffsetXPixels = (request.ViewportWidthPixels - _theme.ReferenceWidth * scale) / 2d,
            OffsetYPixels = (request.ViewportHeightPixels - _theme.ReferenceHeight * scale) / 2d
        };
    }

    /// <summary>
    /// Physical is the thickness proportional to power and is used for node sizing and port
    /// stacking. Rendered is at least the hairline width and is used for drawing. Hairline records
    /// that the thickness was raised, and HasGeometry false removes the flow from ports, sizing and
    /// bands.
    /// </summary>
    private readonly record struct FlowThickness(
        double Physical,
        double Rendered,
        bool Hairline,
        bool HasGeometry);

    /// <summary>
    /// Maps a flow's geometry power to thickness in logical units using the shared per-kW factor.
    /// </summary>
    private static FlowThickness CalculateThickness(
        SankeyFlow flow,
        double logicalUnitsPerKw,
        double hairlineLogical)
    {
        // Flows whose data quality is not Valid, or whose power is missing, non-finite or
        // negative, get no geometry at all.
        if (flow.DataQuality != SankeyDataQuality.Valid ||
            flow.GeometryPowerKw is not { } power ||
            !double.IsFinite(power) ||
            power < 0d)
        {
            return new FlowThickness(0d, 0d, false, false);
        }

        double physical = power * logicalUnitsPerKw;

        // Zero power, or a zero factor when no positive reference power exists, keeps HasGeometry
        // true but gives zero thickness. Such flows still receive ports, but CreateBands skips
        // them.
        if (physical == 0d)
        {
            return new FlowThickness(0d, 0d, false, true);
        }

        // With a hairline of 2 units, a physical thickness of 0.5 is drawn at 2 and flagged as
        // hairline, while 5 is drawn at 5. Only the rendered value is raised; node sizing and port
        // stacking keep using 0.5.
        bool hairline = physical < hairlineLogical;
        double rendered = hairline ? hairlineLogical : physical;

        return new FlowThickness(physical, rendered, hairline, true);
    }

    /// <summary>
    /// Which face of the source node the band leaves from and which face of the target node it
    /// enters.
    /// </summary>
    private readonly record struct SidePair(SankeyPortSide Source, SankeyPortSide Target);

    /// <summary>
    /// Checks run in order and the first match wins: the steam-water view tables, then two specific
    /// flow ids, then flow classes that always run horizontally, then same-lane flows, and finally
    /// a vertical route by lane rank.
    /// </summary>
    private static SidePair DetermineSides(
        SankeyFlow flow,
        IReadOnlyDictionary<string, SankeyNode> nodesById,
        SankeyViewMode viewMode)
    {
        if (viewMode == SankeyViewMode.SteamWaterEnthalpy)
        {
            // The presence of this node switches the whole frame to the condenser side table.
            // PlaceLongitudinalNodes makes the same check to pick its coordinate table, so sides
            // and positions stay matched.
            return nodesById.ContainsKey("sweetwater-condenser-hot")
                ? CondenserSides(flow)
                : DetermineLongitudinalSides(flow);
        }

        // Reached only outside the steam-water view. The indexer throws KeyNotFoundException when
        // a flow names a node that is not in the frame.
        SankeyNode source = nodesById[flow.SourceNodeId];
        SankeyNode target = nodesById[flow.TargetNodeId];

        // The side pair depends on which end is the chemical-input node, so the band leaves or
        // enters that node through its bottom face.
        if (flow.Id == "instantaneous-residual")
        {
            return source.Id == "chemical-input"
                ? new SidePair(SankeyPortSide.Bottom, SankeyPortSide.Right)
                : new SidePair(SankeyPortSide.Right, SankeyPortSide.Bottom);
        }

        if (flow.Id == "combustion-air-preheat-applied")
        {
            return source.LogicalColumn <= target.LogicalColumn
                ? new SidePair(SankeyPortSide.Right, SankeyPortSide.Left)
                : new SidePair(SankeyPortSide.Left, SankeyPortSide.Right);
        }

        // These classes run left to right by column whatever their lanes. When the columns are
        // equal, the source uses its right face.
        if (flow.FlowClass is SankeyFlowClass.ChemicalInput
            or SankeyFlowClass.ReleasedChemical
            or SankeyFlowClass.HotGasPassThrough
            or SankeyFlowClass.StackExhaust)
        {
            return source.LogicalColumn <= target.LogicalColumn
                ? new SidePair(SankeyPortSide.Right, SankeyPortSide.Left)
                : new SidePair(SankeyPortSide.Left, SankeyPortSide.Right);
        }

        // Lane and circuit must both match for a horizontal route; otherwise the flow falls
        // through to the vertical rule.
        if (source.LogicalLane == target.LogicalLane &&
            source.Circuit == target.Circuit)
        {
            return source.LogicalColumn <= target.LogicalColumn
                ? new SidePair(SankeyPortSide.Right, SankeyPortSide.Left)
                : new SidePair(SankeyPortSide.Left, SankeyPortSide.Right);
        }

        // For example, a source in lane 2 (rank 1) and a target in lane 1 (rank 2) give Bottom to
        // Top. Equal ranks also go Bottom to Top.
        int sourceRank = LaneRank(source);
        int targetRank = LaneRank(target);

        return sourceRank <= targetRank
            ? new SidePair(SankeyPortSide.Bottom, SankeyPortSide.Top)
            : new SidePair(SankeyPortSide.Top, SankeyPortSide.Bottom);
    }

    /// <summary>
    /// Per-id overrides for the condenser arrangement. Any id not listed falls back to the general
    /// longitudinal rules.
    /// </summary>
    private static SidePair CondenserSides(SankeyFlow flow) =>
        flow.Id switch
        {
            "longitudinal-global-residual" =>
                flow.SourceNodeId == "longitudinal-balance"
                    ? new SidePair(SankeyPortSide.Bottom, SankeyPortSide.Top)
                    : new SidePair(SankeyPortSide.Top, SankeyPortSide.Bottom),
            "condenser-feedwater-heat" =>
                new SidePair(SankeyPortSide.Left, SankeyPortSide.Bottom),
            "condenser-drum-extraction" =>
                new SidePair(SankeyPortSide.Bottom, SankeyPortSide.Top),
            "condenser-condensate" =>
                new SidePair(SankeyPortSide.Right, SankeyPortSide.Left),
            "condensate-electrical-input" =>
                new SidePair(SankeyPortSide.Right, SankeyPortSide.Bottom),
            "condensate-motor-and-elevation" =>
                new SidePair(SankeyPortSide.Right, SankeyPortSide.Left),
            "longitudinal-inventory-storage" =>
                flow.SourceNodeId == "longitudinal-inventory"
                    ? new SidePair(SankeyPortSide.Bottom, SankeyPortSide.Top)
                    : new SidePair(SankeyPortSide.Top, SankeyPortSide.Bottom),
            _ => DetermineLongitudinalSides(flow)
        };

    /// <summary>
    /// Ordered checks, first match wins. An id test placed after a class test is never reached by a
    /// flow of that class; for example, an AppliedHeat flow always gets Bottom to Top.
    /// </summary>
    private static SidePair DetermineLongitudinalSides(SankeyFlow flow)
    {
        if (flow.Id == "longitudinal-spray-water")
        {
            return new SidePair(SankeyPortSide.Top, SankeyPortSide.Bottom);
        }

        if (flow.Id == "longitudinal-separated-liquid-return")
        {
            // Both ends use their bottom faces. CreateBands flips this flow's inlet normal so that
            // its two edges do not cross at the target.
            return new SidePair(SankeyPortSide.Bottom, SankeyPortSide.Bottom);
        }

        if (flow.Id == "longitudinal-inventory-to-drum-metal")
        {
            return flow.SourceNodeId == "longitudinal-inventory"
                ? new SidePair(SankeyPortSide.Bottom, SankeyPortSide.Top)
                : new SidePair(SankeyPortSide.Top, SankeyPortSide.Bottom);
        }

        if (flow.Id == "longitudinal-drum-metal-environment")
        {
            return flow.SourceNodeId == "longitudinal-drum-metal"
                ? new SidePair(SankeyPortSide.Left, SankeyPortSide.Right)
                : new SidePair(SankeyPortSide.Right, SankeyPortSide.Left);
        }

        if (flow.Id == "longitudinal-drum-metal-storage")
        {
            return flow.SourceNodeId == "longitudinal-drum-metal"
                ? new SidePair(SankeyPortSide.Bottom, SankeyPortSide.Top)
                : new SidePair(SankeyPortSide.Top, SankeyPortSide.Bottom);
        }

        if (flow.FlowClass == SankeyFlowClass.AppliedHeat)
        {
            return new SidePair(SankeyPortSide.Bottom, SankeyPortSide.Top);
        }

        // Direction follows which end is the balance node, so that node always uses its right
        // face.
        if (flow.Id == "longitudinal-global-residual")
        {
            return flow.SourceNodeId == "longitudinal-balance"
                ? new SidePair(SankeyPortSide.Right, SankeyPortSide.Left)
                : new SidePair(SankeyPortSide.Left, SankeyPortSide.Right);
        }

        if (flow.FlowClass == SankeyFlowClass.Storage)
        {
            return flow.SourceNodeId == "longitudinal-storage"
                ? new SidePair(SankeyPortSide.Top, SankeyPortSide.Bottom)
                : new SidePair(SankeyPortSide.Bottom, SankeyPortSide.Top);
        }

        // Boundary outputs drop downward, except those into the factory node, which continue left
        // to right through the default rule.
        if (flow.BoundaryRole == SankeyFlowBoundaryRole.BoundaryOutput &&
            flow.TargetNodeId != "longitudinal-factory")
        {
            return new SidePair(SankeyPortSide.Bottom, SankeyPortSide.Top);
        }

        // Default main-line route: out of the right face, into the left face.
        return new SidePair(SankeyPortSide.Right, SankeyPortSide.Left);
    }

    /// <summary>
    /// Ranks lanes in their top-to-bottom order on the canvas (LaneRegion places 0, 2, 1, 3 at
    /// increasing Y). Any other lane ranks after them as lane + 4.
    /// </summary>
    private static int LaneRank(SankeyNode node) =>
        node.LogicalLane switch
        {
            0 => 0,
            2 => 1,
            1 => 2,
            3 => 3,
            _ => node.LogicalLane + 4
        };

    /// <summary>
    /// Sizes each node from the bands on its faces, then stacks the nodes of each column and lane
    /// cell, centred vertically inside the lane's region.
    /// </summary>
    private Dictionary<string, SankeyRect> PlaceNodes(
        ImmutableArray<SankeyNode> nodes,
        ImmutableArray<SankeyFlow> flows,
        IReadOnlyDictionary<string, FlowThickness> thicknesses,
        IReadOnlyDictionary<string, SidePair> sidesByFlow)
    {
        // A single node identifier can have edges on all four sides. Its side footprint
        // is therefore bucketed by node AND side before the node box and port profiles
        // are placed. Treating "max(left, right)" as one vertical extent would collapse
        // two independent horizontal port stacks into the same position.
        Dictionary<(string NodeId, SankeyPortSide Side), double> sideTotals = [];

        // Footprints use physical thickness, so hairline-raised bands add less to a node's size
        // than their drawn width.
        foreach (SankeyFlow flow in flows)
        {
            FlowThickness thickness = thicknesses[flow.Id];

            if (!thickness.HasGeometry)
            {
                continue;
            }

            SidePair sides = sidesByFlow[flow.Id];

            // Both ends of a flow add to their own node and face, so a flow between two faces of
            // the same node counts twice on that node.
            AddSideFootprint(flow.SourceNodeId, sides.Source, thickness.Physical);
            AddSideFootprint(flow.TargetNodeId, sides.Target, thickness.Physical);
        }

        Dictionary<string, SankeySize> sizes = new(StringComparer.Ordinal);

        foreach (SankeyNode node in nodes)
        {
            // Left and right stacks run vertically, so they set the height; top and bottom stacks
            // run horizontally, so they set the width. For example, left 40, right 70 and padding
            // 6 give a height of max(minimum, 82).
            double horizontal = Math.Max(
                SideFootprint(node.Id, SankeyPortSide.Left),
                SideFootprint(node.Id, SankeyPortSide.Right));

            double vertical = Math.Max(
                SideFootprint(node.Id, SankeyPortSide.Top),
                SideFootprint(node.Id, SankeyPortSide.Bottom));

            sizes[node.Id] = new SankeySize(
                Math.Max(_theme.NodeWidth, vertical + 2d * _theme.PortPadding),
                Math.Max(
                    _theme.MinimumNodeHeight,
                    horizontal + 2d * _theme.PortPadding));
        }

        Dictionary<string, SankeyRect> bounds = new(StringComparer.Ordinal);

        // Each column and lane cell forms one vertical stack of nodes. Iterating lanes and then
        // columns keeps the order fixed, and the order does not affect the coordinates.
        foreach (IGrouping<(int Column, int Lane), SankeyNode> stream in nodes
                     .GroupBy(node => (Column: node.LogicalColumn, Lane: node.LogicalLane))
                     .OrderBy(group => group.Key.Lane)
                     .ThenBy(group => group.Key.Column))
        {
            // The ordinal id tiebreak gives a stable order when preferred orders are equal.
            SankeyNode[] streamNodes = stream
                .OrderBy(node => node.PreferredOrder)
                .ThenBy(node => node.Id, StringComparer.Ordinal)
                .ToArray();

            (double streamTop, double streamHeight) = LaneRegion(stream.Key.Lane);

            // For example, two nodes of height 60 and 80 with a gap of 10 give a total of 150. In
            // lane 1 (top 456, height 184) the first node starts at 456 + 17 = 473. A stack taller
            // than its region starts above the region's top.
            double totalHeight = streamNodes.Sum(node => sizes[node.Id].Height) +
                                 _theme.NodeGap * Math.Max(0, streamNodes.Length - 1);

            double y = streamTop + (streamHeight - totalHeight) / 2d;

            foreach (SankeyNode node in streamNodes)
            {
                SankeySize size = sizes[node.Id];
                // X comes only from the column, so nodes in the same column stay vertically
                // aligned even when their widths differ.
                double center = ColumnCenter(node.LogicalColumn);

                bounds[node.Id] = new SankeyRect(
                    center - size.Width / 2d,
                    y,
                    size.Width,
                    size.Height);

                // Each node's own height plus the gap moves the cursor down to the next node.
                y += size.Height + _theme.NodeGap;
            }
        }

        return bounds;

        // Captured local function. GetValueOrDefault treats a face seen for the first time as 0
        // before adding.
        void AddSideFootprint(string nodeId, SankeyPortSide side, double thickness)
        {
            var key = (nodeId, side);
            sideTotals[key] = sideTotals.GetValueOrDefault(key) + thickness;
        }

        // Faces with no bands report 0, so a node with no flows falls back to the theme's minimum
        // size.
        double SideFootprint(string nodeId, SankeyPortSide side) =>
            sideTotals.GetValueOrDefault((nodeId, side));
    }

    /// <summary>
    /// Uses the same footprint sizing as PlaceNodes but puts each node at a fixed centre from a
    /// coordinate table instead of a lane grid.
    /// </summary>
    private Dictionary<string, SankeyRect> PlaceLongitudinalNodes(
        ImmutableArray<SankeyNode> nodes,
        ImmutableArray<SankeyFlow> flows,
        IReadOnlyDictionary<string, FlowThickness> thicknesses,
        IReadOnlyDictionary<string, SidePair> sidesByFlow)
    {
        Dictionary<(string NodeId, SankeyPortSide Side), double> sideTotals = [];

        foreach (SankeyFlow flow in flows)
        {
            FlowThickness thickness = thicknesses[flow.Id];
            if (!thickness.HasGeometry) continue;
            SidePair sides = sidesByFlow[flow.Id];
            Add(flow.SourceNodeId, sides.Source, thickness.Physical);
            Add(flow.TargetNodeId, sides.Target, thickness.Physical);
        }

        Dictionary<string, SankeyRect> bounds = new(StringComparer.Ordinal);
        // Chooses the condenser coordinate table by the same node test DetermineSides uses.
        bool condenser = nodes.Any(n => n.Id == "sweetwater-condenser-hot");

        foreach (SankeyNode node in nodes)
        {
            double horizontal = Math.Max(
                Side(node.Id, SankeyPortSide.Left), Side(node.Id, SankeyPortSide.Right));
            double vertical = Math.Max(
                Side(node.Id, SankeyPortSide.Top), Side(node.Id, SankeyPortSide.Bottom));
            SankeySize size = new(
                Math.Max(_theme.NodeWidth, vertical + 2d * _theme.PortPadding),
                Math.Max(_theme.MinimumNodeHeight, horizontal + 2d * _theme.PortPadding));

            // Authored longitudinal solver/port-topology coordinates are locked.
            SankeyPoint center = condenser
                ? CondenserCenter(node.Id)
                : LongitudinalNodeCenter(node.Id);

            // The rectangle is placed around the fixed centre, so a larger footprint grows the
            // node equally in both directions.
            bounds[node.Id] = new SankeyRect(
                center.X - size.Width / 2.0d,
                center.Y - size.Height / 2.0d,
                size.Width,
                size.Height);
        }

        return bounds;

        void Add(string nodeId, SankeyPortSide side, double thickness)
        {
            var key = (nodeId, side);
            sideTotals[key] = sideTotals.GetValueOrDefault(key) + thickness;
        }

        double Side(string nodeId, SankeyPortSide side) =>
            sideTotals.GetValueOrDefault((nodeId, side));
    }

    /// <summary>
    /// Fixed centres in reference-canvas units. Any id not listed throws InvalidOperationException,
    /// so every node in a steam-water frame must appear here or in CondenserCenter.
    /// </summary>
    private static SankeyPoint LongitudinalNodeCenter(string nodeId) =>
        nodeId switch
        {
            "sweetwater-condenser-hot" => new(565, 576),
            "sweetwater-condenser-feedwater" => new(210, 260),
            "condensate-electricity" => new(665, 732),
            "condensate-external-loss" => new(1470, 576),
            "longitudinal-spray-water" => new(995, 576),
            "longitudinal-raw-feedwater" => new(92, 378),
            "longitudinal-economizer" => new(249, 378),
            "longitudinal-inventory" => new(406, 378),
            "longitudinal-separator" => new(563, 378),
            "longitudinal-primary-superheater" => new(720, 378),
            "longitudinal-attemperator" => new(877, 378),
            "longitudinal-final-superheater" => new(1034, 378),
            "longitudinal-post-final-superheater-split" => new(1191, 378),
            "longitudinal-header" => new(1348, 378),
            "longitudinal-factory" => new(1505, 378),
            "longitudinal-applied-heat" => new(800, 153),
            "longitudinal-environment" => new(92, 576),
            "longitudinal-drum-metal" => new(300, 576),
            "longitudinal-drum-safety" => new(820, 576),
            "longitudinal-superheater-safety" => new(1191, 576),
            "longitudinal-blowdown" => new(430, 732),
            "longitudinal-storage" => new(1348, 732),
            "longitudinal-drum-metal-storage" => new(300, 732),
            "longitudinal-balance" => new(850, 732),
            "longitudinal-residual" => new(1050, 732),
            _ => throw new InvalidOperationException(
                $"Longitudinal node '{nodeId}' does not have an H4 position.")
        };

    /// <summary>
    /// Condenser arrangement centres. Ids not listed fall through to LongitudinalNodeCenter, which
    /// still throws for unknown ids.
    /// </summary>
    private static SankeyPoint CondenserCenter(string id) =>
        // Authored §3 solver and port-topology centers.
        id switch
        {
            "longitudinal-raw-feedwater" => new(92, 330),
            "longitudinal-economizer" => new(212, 330),
            "sweetwater-condenser-feedwater" => new(340, 330),
            "longitudinal-inventory" => new(460, 330),
            "longitudinal-separator" => new(590, 330),
            "longitudinal-primary-superheater" => new(720, 330),
            "longitudinal-attemperator" => new(850, 330),
            "longitudinal-final-superheater" => new(980, 330),
            "longitudinal-post-final-superheater-split" => new(1110, 330),
            "longitudinal-header" => new(1240, 330),
            "longitudinal-factory" => new(1450, 330),
            "condenser-inventory-accumulation" => new(760, 650),
            "sweetwater-condenser-hot" => new(400, 730),
            "longitudinal-spray-water" => new(920, 730),
            "condensate-electricity" => new(800, 780),
            "condensate-external-loss" => new(1060, 730),
            "longitudinal-drum-metal" => new(510, 550),
            "longitudinal-environment" => new(650, 550),
            "longitudinal-drum-metal-storage" => new(510, 650),
            "longitudinal-drum-safety" => new(784, 400),
            "longitudinal-superheater-safety" => new(1110, 550),
            "longitudinal-blowdown" => new(340, 550),
            "longitudinal-storage" => new(1240, 730),
            "longitudinal-balance" => new(110, 540),
            "longitudinal-residual" => new(110, 650),
            _ => LongitudinalNodeCenter(id)
        };

    /// <summary>
    /// Eleven evenly spaced column centres, 0 through 10, spanning the width between margins;
    /// columns outside that range are clamped. For example, margin 20, node width 120 and width
    /// 1600 give first 80, last 1520 and a step of 144, so column 3 is centred at 512.
    /// </summary>
    private double ColumnCenter(int column)
    {
        double first = _theme.Margin + _theme.NodeWidth / 2d;

        double last = _theme.ReferenceWidth - _theme.Margin -
                      _theme.NodeWidth / 2d;

        return first +
               Math.Clamp(column, 0, 10) * (last - first) / 10d;
    }

    /// <summary>
    /// Fixed vertical bands in reference units, ordered top to bottom as 0, 2, 1, 3. Any lane other
    /// than 0 to 3 shares lane 3's region.
    /// </summary>
    private static (double Top, double Height) LaneRegion(int lane) =>
        lane switch
        {
            0 => (88, 216),
            2 => (330, 102),
            1 => (456, 184),
            3 => (676, 104),
            _ => (676, 104)
        };

    /// <summary>
    /// Creates one port specification per flow end, groups them by node and face, and stacks each
    /// group along that face, centred within the padded span.
    /// </summary>
    private Dictionary<PortKey, SankeyPortLayout> PlacePorts(
        ImmutableArray<SankeyFlow> flows,
        IReadOnlyDictionary<string, SankeyRect> nodeBounds,
        IReadOnlyDictionary<string, SankeyNode> nodesById,
        IReadOnlyDictionary<string, FlowThickness> thicknesses,
        IReadOnlyDictionary<string, SidePair> sidesByFlow)
    {
        // Flows without geometry contribute no specifications, so they get no ports and no bands.
        List<PortSpec> specifications = [];

        foreach (SankeyFlow flow in flows)
        {
            FlowThickness thickness = thicknesses[flow.Id];

            if (!thickness.HasGeometry)
            {
                continue;
            }

            SidePair sides = sidesByFlow[flow.Id];

            specifications.Add(new PortSpec(
                flow,
                flow.SourceNodeId,
                flow.TargetNodeId,
                flow.SourcePortId,
                IsOutput: true,
                sides.Source,
                thickness));

            specifications.Add(new PortSpec(
                flow,
                flow.TargetNodeId,
                flow.SourceNodeId,
                flow.TargetPortId,
                IsOutput: false,
                sides.Target,
                thickness));
        }

        Dictionary<PortKey, SankeyPortLayout> result = [];

        foreach (IGrouping<(string NodeId, SankeyPortSide Side), PortSpec> group in
                 specifications.GroupBy(spec => (spec.NodeId, spec.Side)))
        {
            SankeyRect node = nodeBounds[group.Key.NodeId];

            // Ports follow the far node's position. Side faces sort by the far node's lane rank,
            // top and bottom faces by its column, with the flow id as a tiebreak. The last key
            // puts the output first when one flow has both ends on the same face of a node.
            PortSpec[] portSpecs = group
                .OrderBy(spec => PortSortCoordinate(nodesById[spec.OtherNodeId], spec.Side))
                .ThenBy(spec => spec.Flow.Id, StringComparer.Ordinal)
                .ThenBy(spec => spec.IsOutput ? 0 : 1)
                .ToArray();

            // Side faces stack along the node's height and top or bottom faces along its width,
            // minus padding at both ends.
            double span = group.Key.Side is SankeyPortSide.Left or SankeyPortSide.Right
                ? node.Height - 2d * _theme.PortPadding
                : node.Width - 2d * _theme.PortPadding;

            double totalThickness = portSpecs.Sum(spec => spec.Thickness.Physical);
            // Centres the stack in the span. For example, span 100, total 60 and padding 6 give a
            // start of 26. A stack longer than the span starts at the padding and runs past the
            // far padding.
            double offset = _theme.PortPadding + Math.Max(0, span - totalThickness) / 2d;

            foreach (PortSpec spec in portSpecs)
            {
                // Port centre is half the band into its slot. Continuing the example, a first band
                // of 20 is centred at 36 and the next slot starts at 46.
                double centerOffset = offset + spec.Thickness.Physical / 2d;

                SankeyPoint point = PortPoint(node, group.Key.Side, centerOffset);

                SankeyPortLayout port = new()
                {
                    PortId = spec.PortId,
                    FlowId = spec.Flow.Id,
                    NodeId = spec.NodeId,
                    IsOutput = spec.IsOutput,
                    Side = spec.Side,
                    Center = point,
                    PhysicalThickness = spec.Thickness.Physical,
                    RenderedThickness = spec.Thickness.Rendered,
                    UsesCourtesyHairline = spec.Thickness.Hairline
                };

                // The key includes direction, so a flow whose source and target are the same node
                // still gets two distinct ports.
                result[new PortKey(spec.Flow.Id, spec.IsOutput)] = port;

                // Slots advance by physical thickness, so ports touch edge to edge.
                // Hairline-rendered bands are drawn wider than their slot and can overlap their
                // neighbours.
                offset += spec.Thickness.Physical;
            }
        }

        return result;
    }

    /// <summary>
    /// Multiplying by 100 keeps the first key dominant while the second stays below 100. For
    /// example, a far node with lane rank 1 in column 4 scores 104 on a side face.
    /// </summary>
    private static int PortSortCoordinate(SankeyNode other, SankeyPortSide side) =>
        side switch
        {
            SankeyPortSide.Left or SankeyPortSide.Right =>
                LaneRank(other) * 100 + other.LogicalColumn,
            _ => other.LogicalColumn * 100 + LaneRank(other)
        };

    /// <summary>
    /// The offset runs down from the node's top on left and right faces and right from its left
    /// edge on top and bottom faces.
    /// </summary>
    private static SankeyPoint PortPoint(
        SankeyRect node,
        SankeyPortSide side,
        double centerOffset) =>
        side switch
        {
            SankeyPortSide.Left => new SankeyPoint(node.Left, node.Top + centerOffset),
            SankeyPortSide.Right => new SankeyPoint(node.Right, node.Top + centerOffset),
            SankeyPortSide.Top => new SankeyPoint(node.Left + centerOffset, node.Top),
            SankeyPortSide.Bottom => new SankeyPoint(node.Left + centerOffset, node.Bottom),
            _ => throw new ArgumentOutOfRangeException(nameof(side))
        };

    /// <summary>
    /// Node layouts come out in lane, column, preferred order and id order. Each node collects the
    /// ports of its flows by direction; flows with no port are dropped, and the ports are sorted by
    /// face, then position, then id.
    /// </summary>
    private static ImmutableArray<SankeyNodeLayout> CreateNodeLayouts(
        ImmutableArray<SankeyNode> sourceNodes,
        ImmutableArray<SankeyFlow> flows,
        IReadOnlyDictionary<string, SankeyRect> bounds,
        IReadOnlyDictionary<PortKey, SankeyPortLayout> ports) =>
        [
            ..sourceNodes
                .OrderBy(node => node.LogicalLane)
                .ThenBy(node => node.LogicalColumn)
                .ThenBy(node => node.PreferredOrder)
                .ThenBy(node => node.Id, StringComparer.Ordinal)
                .Select(node => new SankeyNodeLayout
                {
                    NodeId = node.Id,
                    Title = node.Title,
                    Subtitle = node.Subtitle,
                    Bounds = bounds[node.Id],
                    Style = node.Style,
                    InputPorts =
                    [
                        ..flows
                            .Where(flow => flow.TargetNodeId == node.Id)
                            .Select(flow => ports.GetValueOrDefault(new PortKey(flow.Id, false)))
                            .Where(port => port is not null)
                            .Cast<SankeyPortLayout>()
                            .OrderBy(port => port.Side)
                            .ThenBy(port => port.Center.X)
                            .ThenBy(port => port.Center.Y)
                            .ThenBy(port => port.FlowId, StringComparer.Ordinal)
                    ],
                    OutputPorts =
                    [
                        ..flows
                            .Where(flow => flow.SourceNodeId == node.Id)
                            .Select(flow => ports.GetValueOrDefault(new PortKey(flow.Id, true)))
                            .Where(port => port is not null)
                            .Cast<SankeyPortLayout>()
                            .OrderBy(port => port.Side)
                            .ThenBy(port => port.Center.X)
                            .ThenBy(port => port.Center.Y)
                            .ThenBy(port => port.FlowId, StringComparer.Ordinal)
                    ],
                    Layer = SankeyPrimitiveLayer.Node
                })
        ];

    /// <summary>
    /// Draws the main process chain as curves between consecutive nodes of a fixed id sequence.
    /// Every id in the sequence must exist among the nodes, or the dictionary indexer throws.
    /// </summary>
    private static ImmutableArray<SankeyProcessGuideLayout> CreateProcessGuides(
        ImmutableArray<SankeyNodeLayout> nodes,
        SankeyViewMode viewMode)
    {
        string[] sequence = viewMode == SankeyViewMode.SteamWaterEnthalpy
            ?
            [
                "longitudinal-raw-feedwater",
                "longitudinal-economizer",
                "longitudinal-inventory",
                "longitudinal-separator",
                "longitudinal-primary-superheater",
                "longitudinal-attemperator",
                "longitudinal-final-superheater",
                "longitudinal-post-final-superheater-split",
                "longitudinal-header",
                "longitudinal-factory"
            ]
            :
            [
                "feedwater",
                "water-economizer",
                "drum-evaporator-1",
                "water-evaporator-2",
                "steam-separation",
                "steam-primary-superheater",
                "steam-attemperator",
                "steam-final-superheater",
                "process-header"
            ];

        // The condenser feedwater node is inserted right after the economizer. If the economizer
        // id were absent, IndexOf would return -1 and the insert would go at the front.
        if (nodes.Any(node => node.NodeId == "sweetwater-condenser-feedwater"))
        {
            List<string> withCondenser = [.. sequence];

            int economizerIndex = withCondenser.IndexOf(
                viewMode == SankeyViewMode.SteamWaterEnthalpy
                    ? "longitudinal-economizer"
                    : "water-economizer");

            withCondenser.Insert(economizerIndex + 1, "sweetwater-condenser-feedwater");
            sequence = [.. withCondenser];
        }

        Dictionary<string, SankeyNodeLayout> nodesById = nodes.ToDictionary(
            node => node.NodeId,
            StringComparer.Ordinal);

        // A chain of n nodes has n - 1 links, which is the exact builder capacity.
        ImmutableArray<SankeyProcessGuideLayout>.Builder guides =
            ImmutableArray.CreateBuilder<SankeyProcessGuideLayout>(sequence.Length - 1);

        for (int index = 0; index < sequence.Length - 1; index++)
        {
            SankeyNodeLayout current = nodesById[sequence[index]];
            SankeyNodeLayout next = nodesById[sequence[index + 1]];

            // Links run from the right-edge midpoint of one node to the left-edge midpoint of the
            // next.
            SankeyPoint start = new(current.Bounds.Right, current.Bounds.Center.Y);
            SankeyPoint end = new(next.Bounds.Left, next.Bounds.Center.Y);
            // Control points a third of the way along, each at its own endpoint's height, give
            // horizontal tangents at both ends. For example, start X 300 and end X 450 put the
            // controls at 350 and 400.
            double delta = end.X - start.X;

            SankeyCubicBezier curve = new(
                start,
                new(start.X + delta / 3d, start.Y),
                new(end.X - delta / 3d, end.Y),
                end);

            // The id combines both node ids, so each link has a unique id.
            guides.Add(new SankeyProcessGuideLayout
            {
                Id = "steam-water-process:" + current.NodeId + ":" + next.NodeId,
                SourceNodeId = current.NodeId,
                TargetNodeId = next.NodeId,
                Curve = curve,
                Bounds = SankeyRect.FromPoints([curve.Start, curve.Control1, curve.Control2, curve.End]),
                Layer = SankeyPrimitiveLayer.ProcessGuide
            });
        }

        return guides.ToImmutable();
    }

    /// <summary>
    /// Builds each drawable band as two edge curves offset from a centre curve by half the rendered
    /// thickness, then orders the bands for drawing.
    /// </summary>
    private ImmutableArray<SankeyBandLayout> CreateBands(
        ImmutableArray<SankeyFlow> flows,
        IReadOnlyDictionary<PortKey, SankeyPortLayout> ports,
        IReadOnlyDictionary<string, FlowThickness> thicknesses)
    {
        List<SankeyBandLayout> result = [];
        // Condenser curve overrides apply only when both of these flows are in the frame. This
        // test looks at flows, unlike the node test used for sides and positions.
        bool condenser = flows.Any(f => f.Id == "condenser-condensate") &&
                         flows.Any(f => f.Id == "longitudinal-spray-water");

        foreach (SankeyFlow flow in flows)
        {
            FlowThickness thickness = thicknesses[flow.Id];

            // Zero-thickness flows keep their ports for node layouts but produce no band.
            if (!thickness.HasGeometry || thickness.Physical <= 0d)
            {
                continue;
            }

            // Both ends need a port; a flow missing either is skipped.
            if (!ports.TryGetValue(new PortKey(flow.Id, true), out SankeyPortLayout? source) ||
                !ports.TryGetValue(new PortKey(flow.Id, false), out SankeyPortLayout? target))
            {
                continue;
            }

            // A band carries a signed power value, so a flow without one is skipped even when it
            // has geometry.
            if (flow.SignedPowerKw is null)
            {
                continue;
            }

            var curve = condenser ? CondenserCurve(flow, source, target) : CreateCenterCurve(flow, source, target);
            // Normals point across the band at each end: vertical for side faces and horizontal
            // for top and bottom faces.
            var outlet = PortNormal(source.Side);
            var inlet = PortNormal(target.Side);
            // These two id-specific sign flips reverse one end's offset direction so that the
            // first and second edges stay on consistent sides for these particular face pairs.
            if (flow.Id == "condenser-feedwater-heat" && source.Side == SankeyPortSide.Left && target.Side == SankeyPortSide.Bottom) outlet *= -1;
            if (flow.Id == "longitudinal-separated-liquid-return") inlet *= -1;
            // For example, a rendered thickness of 10 puts each edge 5 units from the centre
            // curve.
            var half = thickness.Rendered / 2;
            var firstEdge = OffsetCurve(curve, outlet * half, inlet * half);
            var secondEdge = OffsetCurve(curve, outlet * -half, inlet * -half);

            // Bands rendered 12 units or thicker go to the large-band layer, and thinner ones to
            // the small-band layer.
            result.Add(new SankeyBandLayout
            {
                FlowId = flow.Id,
                SourceNodeId = flow.SourceNodeId,
                TargetNodeId = flow.TargetNodeId,
                FirstEdge = firstEdge,
                SecondEdge = secondEdge,
                Bounds = SankeyRect.FromPoints([
                    firstEdge.Start, firstEdge.Control1, firstEdge.Control2, firstEdge.End,
                    secondEdge.Start, secondEdge.Control1, secondEdge.Control2, secondEdge.End
                ]),
                SignedPowerKw = flow.SignedPowerKw.Value,
                PhysicalThickness = thickness.Physical,
                RenderedThickness = thickness.Rendered,
                UsesCourtesyHairline = thickness.Hairline,
                WasDirectionReversed = flow.WasDirectionReversed,
                Style = FlowStyle(flow),
                Layer = thickness.Rendered >= 12 ? SankeyPrimitiveLayer.LargeBand : SankeyPrimitiveLayer.SmallBand
            });
        }

        // Sorted by layer, then thickest first within a layer, then by id, which gives a fixed
        // drawing order.
        return [.. result
            .OrderBy(band => band.Layer)
            .ThenByDescending(band => band.RenderedThickness)
            .ThenBy(band => band.FlowId, StringComparer.Ordinal)];
    }

    /// <summary>
    /// Curve overrides for the condenser arrangement that use absolute reference-canvas coordinates
    /// for some control points. Other flows use CreateCenterCurve.
    /// </summary>
    private static SankeyCubicBezier CondenserCurve(
        SankeyFlow flow,
        SankeyPortLayout source,
        SankeyPortLayout target)
    {
        SankeyPoint start = source.Center;
        SankeyPoint end = target.Center;

        if (flow.Id == "condenser-feedwater-heat")
        {
            return new(start, new(150d, start.Y), new(200d, end.Y + 120d), end);
        }

        if (flow.Id == "longitudinal-inventory-storage")
        {
            return flow.SourceNodeId == "longitudinal-inventory"
                ? new SankeyCubicBezier(start, new(start.X + 350d, start.Y + 80d), new(end.X, end.Y - 120d), end)
                : new SankeyCubicBezier(start, new(start.X, start.Y - 120d), new(end.X + 350d, end.Y + 80d), end);
        }

        if (flow.Id == "longitudinal-separated-liquid-return")
        {
            return new(start, new(start.X, 450d), new(end.X, 450d), end);
        }

        return CreateCenterCurve(flow, source, target);
    }

    /// <summary>
    /// Centre-line curve between two port centres. A few ids get fixed control heights or X
    /// positions; otherwise the shape depends on which faces the ports are on.
    /// </summary>
    private static SankeyCubicBezier CreateCenterCurve(
        SankeyFlow flow,
        SankeyPortLayout source,
        SankeyPortLayout target)
    {
        SankeyPoint start = source.Center;
        SankeyPoint end = target.Center;

        if (flow.Id == "longitudinal-separated-liquid-return")
        {
            return new(start, new(start.X, 540d), new(end.X, 540d), end);
        }

        if (flow.FlowClass == SankeyFlowClass.Storage &&
            flow.Id is "longitudinal-inventory-storage" or "longitudinal-header-storage")
        {
            return new(start, new(start.X, 700d), new(end.X, 700d), end);
        }

        if (flow.Id == "instantaneous-residual")
        {
            // Both controls sit at a fixed X of 328. A right-face end keeps its own height, and
            // any other face moves 35% of the vertical rise toward the other end.
            double increase = end.Y - start.Y;
            SankeyPoint sourceControl = source.Side == SankeyPortSide.Right ? new(328d, start.Y) : new(328d, start.Y + increase * 0.35);
            SankeyPoint targetControl = target.Side == SankeyPortSide.Right ? new(328d, end.Y) : new(328d, end.Y - increase * 0.35);
            return new(start, sourceControl, targetControl, end);
        }

        if (flow.Id == "combustion-air-preheat-applied")
        {
            return new(start, new(start.X, 88), new(end.X, 88), end);
        }

        // Both ends on side faces give an S-curve with horizontal tangents. For example, start X
        // 100 and end X 300 put the controls at X 190 and X 210.
        if (source.Side is SankeyPortSide.Left or SankeyPortSide.Right &&
            target.Side is SankeyPortSide.Left or SankeyPortSide.Right)
        {
            double delta = end.X - start.X;
            return new(
                start,
                new(start.X + delta * 0.45d, start.Y),
                new(end.X - delta * 0.45d, end.Y),
                end);
        }

        // Every other face combination gets vertical tangents. For example, a rise of 200 puts the
        // first control 84 below the start and the second 84 above the end.
        double fallbackDelta = end.Y - start.Y;
        return new(
            start,
            new(start.X, start.Y + fallbackDelta * 0.42d),
            new(end.X, end.Y - fallbackDelta * 0.42d),
            end);
    }

    /// <summary>
    /// Unit vectors perpendicular to the band's direction at a port; the face's direction does not
    /// change the sign.
    /// </summary>
    private static SankeyVector PortNormal(SankeyPortSide side) =>
        side switch
        {
            SankeyPortSide.Left or SankeyPortSide.Right => new SankeyVector(0, 1),
            SankeyPortSide.Top or SankeyPortSide.Bottom => new SankeyVector(1, 0),
            _ => throw new ArgumentOutOfRangeException(nameof(side))
        };

    /// <summary>
    /// Shifts the start and first control by the source offset and the second control and end by
    /// the target offset. Each edge therefore stays parallel to the centre curve at both ends.
    /// </summary>
    private static SankeyCubicBezier OffsetCurve(
        SankeyCubicBezier curve,
        SankeyVector sourceOffset,
        SankeyVector targetOffset) =>
        new(
            curve.Start + sourceOffset,
            curve.Control1 + sourceOffset,
            curve.Control2 + targetOffset,
            curve.End + targetOffset);

    // ---------------------------------------------------------------------
    // Labels
    // ---------------------------------------------------------------------

    private ImmutableArray<SankeyLabelLayout> CreateLabels(
        SankeyFrame frame,
        ImmutableArray<SankeyNodeLayout> nodes,
        ImmutableArray<SankeyBandLayout> bands,
        IFormatProvider formatProvider)
    {
        // Holds only flow label rectangles. Node boxes are checked separately in IsFree, so node
        // labels are not added here.
        List<SankeyLabelLayout> labels = [];
        List<SankeyRect> occupied = [];

        foreach (SankeyNodeLayout node in nodes)
        {
            // Node labels fill the node box minus padding; the width and height are clamped at
            // zero when the padding exceeds the box.
            SankeyRect nodeBounds = new(
                node.Bounds.X + _theme.LabelPadding,
                node.Bounds.Y + _theme.LabelPadding,
                Math.Max(0, node.Bounds.Width - 2d * _theme.LabelPadding),
                Math.Max(0, node.Bounds.Height - 2d * _theme.LabelPadding));

            // Node labels get a fixed priority of 100 and are never marked as colliding.
            labels.Add(new SankeyLabelLayout
            {
                Id = "node:" + node.NodeId,
                Text = node.Title + "\n" + node.Subtitle,
                Placement = SankeyLabelPlacement.Node,
                Bounds = nodeBounds,
                Anchor = node.Bounds.Center,
                LeaderLine = [],
                Priority = 100,
                HasCriticalCollision = false,
                Layer = SankeyPrimitiveLayer.Label
            });
        }

        Dictionary<string, SankeyFlow> flowsById = frame.Flows.ToDictionary(
            flow => flow.Id,
            StringComparer.Ordinal);

        // Higher-priority flows are placed first and claim free space before lower ones; the id
        // breaks ties.
        foreach (SankeyBandLayout band in bands
                     .OrderByDescending(band => flowsById[band.FlowId].LabelPriority)
                     .ThenBy(band => band.FlowId, StringComparer.Ordinal))
        {
            SankeyFlow flow = flowsById[band.FlowId];
            string text = FormatFlow(flow, band.UsesCourtesyHairline, formatProvider);
            SankeySize size = EstimateText(text, _theme.FlowLabelFontSize);
            // Anchor is the middle of the band's centre curve, at parameter 0.5.
            SankeyPoint anchor = CenterCurve(band).Evaluate(0.5d);

            SankeyRect candidate = CenteredRect(anchor, size);

            // An inside label needs a band thick enough for the text plus 2 units and no thinner
            // than the theme minimum. The band's bounds must also be wider than the text plus
            // padding, and the spot must be clear of nodes and earlier labels.
            bool fitsInBand =
                band.RenderedThickness >= Math.Max(
                    _theme.FlowLabelMinimumBandThickness,
                    size.Height + 2d) &&
                band.Bounds.Width >= size.Width + 2d * _theme.LabelPadding &&
                IsFree(candidate, nodes, occupied);

            SankeyRect labelBounds;
            SankeyLabelPlacement placement;
            bool critical;

            if (fitsInBand)
            {
                labelBounds = candidate;
                placement = SankeyLabelPlacement.Internal;
                critical = false;
            }
            else
            {
                (labelBounds, critical) =
                    FindCalloutBounds(anchor, size, nodes, occupied);

                placement = SankeyLabelPlacement.Callout;
            }

            // Every placed label, including a critical fallback, is recorded so later labels avoid
            // it.
            occupied.Add(labelBounds);

            // Callouts get a two-point leader from the anchor to the label's centre; inside labels
            // have none.
            labels.Add(new SankeyLabelLayout
            {
                Id = "flow:" + flow.Id,
                Text = text,
                Placement = placement,
                Bounds = labelBounds,
                Anchor = anchor,
                LeaderLine = placement == SankeyLabelPlacement.Callout ? [anchor, labelBounds.Center] : [],
                Priority = flow.LabelPriority,
                HasCriticalCollision = critical,
                Layer = SankeyPrimitiveLayer.Label
            });
        }

        return [.. labels];
    }

    /// <summary>
    /// Searches for a clear callout spot in three stages: 78 offsets around the anchor, then a grid
    /// scan of the content area, then a clamped spot marked critical.
    /// </summary>
    private (SankeyRect Bounds, bool Critical) FindCalloutBounds(
        SankeyPoint anchor,
        SankeySize size,
        ImmutableArray<SankeyNodeLayout> nodes,
        IReadOnlyList<SankeyRect> occupied)
    {
        // Rows are one label height plus the clearance apart, so neighbouring candidates do not
        // overlap.
        double verticalStep = size.Height + _theme.LabelClearance;

        // Positive values put the label's left edge right of the anchor. Negative values put its
        // right edge 12, 44 or 82 units left of the anchor, alternating sides at growing distance.
        double[] offsets =
        [
            12,
            -size.Width - 12,
            44,
            -size.Width - 44,
            82,
            -size.Width - 82
        ];

        // Alternates below and above the anchor's row at increasing distance, up to six rows each
        // way, trying the anchor's own row first.
        int[] verticalIndexes =
        [
            0,
            1,
            -1,
            2,
            -2,
            3,
            -3,
            4,
            -4,
            5,
            -5,
            6,
            -6
        ];

        // All vertical positions are tried at one horizontal offset before moving to the next, so
        // nearer horizontal offsets win over nearer rows.
        foreach (double xOffset in offsets)
        {
            foreach (int verticalIndex in verticalIndexes)
            {
                var candidate = new SankeyRect(
                    anchor.X + xOffset,
                    anchor.Y - size.Height / 2d + verticalIndex * verticalStep,
                    size.Width,
                    size.Height);

                if (IsFree(candidate, nodes, occupied))
                {
                    return (candidate, false);
                }
            }
        }

        // Last deterministic fallback: first free cell in the diagram flow area.
        double stepX = Math.Max(72d, size.Width + _theme.LabelClearance);
        // The grid scan uses columns at least 72 units apart and rows one label height plus
        // clearance apart.
        double stepY = size.Height + _theme.LabelClearance;

        // Scans row by row from the top-left and takes the first free cell.
        for (double y = ContentBounds.Top; y + size.Height <= ContentBounds.Bottom; y += stepY)
        {
            for (double x = ContentBounds.Left; x + size.Width <= ContentBounds.Right; x += stepX)
            {
                var candidate = new SankeyRect(x, y, size.Width, size.Height);

                if (IsFree(candidate, nodes, occupied))
                {
                    return (candidate, false);
                }
            }
        }

        // This state is rendered and marked critical, but the label remains on
        // canvas for diagnostics instead of being hidden.
        double clampedX = Math.Clamp(
            anchor.X + 12d,
            ContentBounds.Left,
            ContentBounds.Right - size.Width);

        // If the label is wider or taller than the content area, Math.Clamp's minimum exceeds its
        // maximum and it throws ArgumentException.
        double clampedY = Math.Clamp(
            anchor.Y - size.Height / 2d,
            ContentBounds.Top,
            ContentBounds.Bottom - size.Height);

        return (new SankeyRect(clampedX, clampedY, size.Width, size.Height), true);
    }

    /// <summary>
    /// A candidate is free when it lies fully inside the content bounds and keeps the label
    /// clearance from every node box and every label already placed.
    /// </summary>
    private bool IsFree(
        SankeyRect candidate,
        ImmutableArray<SankeyNodeLayout> nodes,
        IReadOnlyList<SankeyRect> occupied) =>
        ContentBounds.Contains(candidate) &&
        nodes.All(node => !candidate.Intersects(node.Bounds, _theme.LabelClearance)) &&
        occupied.All(label => !candidate.Intersects(label, _theme.LabelClearance));

    /// <summary>
    /// Averages the two edges point by point. Because the edges are equal and opposite offsets,
    /// this recovers the centre curve that CreateBands built.
    /// </summary>
    private static SankeyCubicBezier CenterCurve(SankeyBandLayout band) =>
        new(
            Midpoint(band.FirstEdge.Start, band.SecondEdge.Start),
            Midpoint(band.FirstEdge.Control1, band.SecondEdge.Control1),
            Midpoint(band.FirstEdge.Control2, band.SecondEdge.Control2),
            Midpoint(band.FirstEdge.End, band.SecondEdge.End));

    private static SankeyPoint Midpoint(SankeyPoint first, SankeyPoint second) =>
        new((first.X + second.X) / 2d, (first.Y + second.Y) / 2d);

    private static SankeyRect CenteredRect(SankeyPoint center, SankeySize size) =>
        new(
            center.X - size.Width / 2d,
            center.Y - size.Height / 2d,
            size.Width,
            size.Height);

    /// <summary>
    /// Width is the widest line's sum of per-character em fractions times the font size, plus 8.
    /// Height is lines times the font size times 1.24, plus 4. For example, "Ab" at size 10 gives a
    /// width of (0.66 + 0.56) × 10 + 8 = 20.2 and a height of 12.4 + 4 = 16.4.
    /// </summary>
    private static SankeySize EstimateText(string text, double fontSize)
    {
        string[] lines = text.Split('\n');

        // Deliberately conservative estimate of the rendered text extent.
        double width = lines.Max(line => line.Sum(character => CharacterWidth(character)) * fontSize);

        return new SankeySize(width + 8d, lines.Length * fontSize * 1.24d + 4d);
    }

    /// <summary>
    /// Per-character width in ems: narrow glyphs 0.34, wide ones 0.92, other capitals 0.66 and
    /// everything else 0.56.
    /// </summary>
    private static double CharacterWidth(char character)
    {
        return character switch
        {
            ' ' or '1' or 'I' or 'i' or 'l' or '·' => 0.34d,
            'M' or 'W' or 'm' or 'w' => 0.92d,
            _ when char.IsUpper(character) => 0.66d,
            _ => 0.56d
        };
    }

    /// <summary>
    /// Builds "label: value", optionally followed by a share of chemical input and a hairline note.
    /// A missing or non-finite power prints N/A.
    /// </summary>
    private static string FormatFlow(
        SankeyFlow flow,
        bool hairline,
        IFormatProvider formatProvider)
    {
        if (flow.SignedPowerKw is not { } signed || !double.IsFinite(signed))
        {
            return flow.Label + ": N/A";
        }

        // Magnitudes under 1000 kW print in kW with one decimal, and larger ones in MW with two,
        // keeping the sign. For example, -250 gives "-250.0 kW" and 1534.6 gives "1.53 MW". The
        // decimal count passed to NormalizeRoundedZero matches the format's.
        string value = Math.Abs(signed) < 1000d
            ? string.Format(formatProvider, "{0:0.0} kW", SankeyDisplayFormatter.NormalizeRoundedZero(signed, 1))
            : string.Format(formatProvider, "{0:0.00} MW", SankeyDisplayFormatter.NormalizeRoundedZero(signed / 1000d, 2));

        // The percentage is appended only when it is present and finite.
        string percentage = flow.PercentageOfChemicalInput is { } share && double.IsFinite(share)
            ? string.Format(formatProvider, " · {0:0.0} %", SankeyDisplayFormatter.NormalizeRoundedZero(share, 1))
            : string.Empty;

        string note = hairline ? " · minimum thickness" : string.Empty;

        return $"{flow.Label}: {value}{percentage}{note}";
    }

    /// <summary>
    /// Maps a flow class to a drawing style. Steam-water enthalpy flows are split by explicit id
    /// lists into liquid water and wet steam, and any other id becomes superheated steam; classes
    /// not listed become Unavailable.
    /// </summary>
    private static SankeySemanticStyle FlowStyle(SankeyFlow flow) =>
        flow.FlowClass switch
        {
            SankeyFlowClass.ChemicalInput or
            SankeyFlowClass.ReleasedChemical => SankeySemanticStyle.FuelChemical,
            SankeyFlowClass.UnreleasedChemical or
            SankeyFlowClass.EnvironmentNet or
            SankeyFlowClass.StackExhaust => SankeySemanticStyle.PhysicalLoss,
            SankeyFlowClass.HotGasPassThrough => SankeySemanticStyle.HotGas,
            SankeyFlowClass.SteamWaterEnthalpy =>
                flow.Id is "condenser-post-economizer" or "condenser-post-condenser" or "condenser-condensate" or "longitudinal-spray-water" or "spray-to-attemperator" or "longitudinal-raw-feedwater" or "longitudinal-applied-feedwater" or "longitudinal-separated-liquid-return" or "longitudinal-blowdown-out"
                    ? SankeySemanticStyle.LiquidWater
                    : flow.Id is "condenser-drum-extraction" or "longitudinal-wet-steam-withdrawal" or "longitudinal-separator-to-primary-superheater" or "longitudinal-drum-safety-out"
                        ? SankeySemanticStyle.WetSteam
                        : SankeySemanticStyle.SuperheatedSteam,
            SankeyFlowClass.DrumMetalExchange => SankeySemanticStyle.DrumMetal,
            SankeyFlowClass.AppliedHeat => SankeySemanticStyle.InternalRecovery,
            SankeyFlowClass.SteamWaterHeatTransfer when flow.Id == "feedwater-preheat-applied" => SankeySemanticStyle.LiquidWater,
            SankeyFlowClass.SteamWaterHeatTransfer => flow.Id is "primary-superheater-metal-to-steam" or "final-superheater-metal-to-steam"
                ? SankeySemanticStyle.SuperheatedSteam
                : SankeySemanticStyle.WetSteam,
            SankeyFlowClass.InternalRecovery => SankeySemanticStyle.InternalRecovery,
            SankeyFlowClass.Storage or
            SankeyFlowClass.DrumMetalStorage => SankeySemanticStyle.Storage,
            SankeyFlowClass.Residual => SankeySemanticStyle.Residual,
            _ => SankeySemanticStyle.Unavailable
        };

    /// <summary>
    /// Identifies a port by flow id and direction; each flow contributes at most one port of each
    /// kind.
    /// </summary>
    private readonly record struct PortKey(string FlowId, bool IsOutput);

    /// <summary>
    /// NodeId is the node the port sits on, and OtherNodeId is the far end, which is used only for
    /// ordering.
    /// </summary>
    private sealed record PortSpec(
        SankeyFlow Flow,
        string NodeId,
        string OtherNodeId,
        string PortId,
        bool IsOutput,
        SankeyPortSide Side,
        FlowThickness Thickness);

    /// <summary>
    /// Positional record with value equality, compared in Build against the previous key. The theme
    /// is represented only by its name, so two theme instances with the same name count as equal.
    /// </summary>
    private sealed record LayoutCacheKey(
        SankeyViewMode ViewMode,
        long? SnapshotSequence,
        long? StepIndex,
        DateTimeOffset CapturedAtUtc,
        SankeyScaleMode ScaleMode,
        double? ReferencePowerKw,
        int ViewportWidthPixels,
        int ViewportHeightPixels,
        double DpiScale,
        string FormatKey,
        string ThemeName)
    {
        public static LayoutCacheKey Create(
            SankeyFrame frame,
            SankeyScaleSnapshot scale,
            SankeyLayoutRequest request,
            SankeyTheme theme)
        {
            // A CultureInfo is keyed by its culture name. Any other provider is keyed by its
            // ToString result, and a null result becomes an empty string.
            string formatKey = request.FormatProvider is System.Globalization.CultureInfo culture
                ? culture.Name
                : request.FormatProvider.ToString() ?? string.Empty;

            return new(
                frame.ViewMode,
                frame.SnapshotSequence,
                frame.StepIndex,
                frame.CapturedAtUtc,
                scale.Mode,
                scale.ReferencePowerKw,
                request.ViewportWidthPixels,
                request.ViewportHeightPixels,
                request.DpiScale,
                formatKey,
                theme.Name);
        }
    }
}
