namespace Sollania.Visualization.Sankey.Layout;

using Sollania.Visualization.Sankey.Model;

public sealed record SankeyScaleSnapshot
{
    public required SankeyScaleMode Mode { get; init; }
    public required double? ReferencePowerKw { get; init; }
    public required double? SourceChemicalPowerKw { get; init; }
    public required double? SourceMaximumFlowPowerKw { get; init; }
    public required double? SourceReferencePowerKw { get; init; }
    public required SankeyViewMode? SourceViewMode { get; init; }
    public required bool SourceAvailable { get; init; }
    public required bool Changed { get; init; }
    public required double? PendingSinceSimulationSeconds { get; init; }
    public required long? SnapshotSequence { get; init; }
}

// Automatic scale is a presentation aid, not a replacement for the selected frame's
// mathematical scale or the colour-to-kW legend. A single controller must therefore be
// associated with one display session and one meaningful power domain; dragging two
// views should use two controller instances rather than coupling their geometry.
public sealed class SankeyScaleController
{
    private readonly SankeyScaleOptions _options;
    private SankeyScaleMode _mode = SankeyScaleMode.AutomaticStable;
    private double? _referencePowerKw;
    private double? _pendingSinceSeconds;
    private long? _lastSequence;
    private double? _lastSourcePowerKw;
    private SankeyViewMode? _lastViewMode;

    public SankeyScaleController(SankeyScaleOptions? options = null)
    {
        _options = options ?? SankeyScaleOptions.Current;
        _options.Validate();
    }

    public SankeyScaleSnapshot Current => Snapshot(false);

    public SankeyScaleSnapshot Update(SankeyFrame frame)
    {
        ArgumentNullException.ThrowIfNull(frame);

        // The first frame after construction or Reset has no previous view, so it never counts as
        // a view change.
        var viewChanged = _lastViewMode.HasValue
            && _lastViewMode.Value != frame.ViewMode;
        if (viewChanged)
        {
            // Thermal and energy quantities have different domains; their colour
            // scales must never be interpreted through one shared reference.
            _pendingSinceSeconds = null;
            _lastSequence = null;
            // A locked reference survives a view change; only the automatic one is discarded.
            if (_mode == SankeyScaleMode.AutomaticStable)
                _referencePowerKw = null;
        }

        // Frames whose sequence is not newer than the last accepted one are ignored; frames
        // without a sequence are always processed and clear the stored sequence.
        if (frame.SnapshotSequence.HasValue
            && _lastSequence.HasValue
            && frame.SnapshotSequence.Value <= _lastSequence.Value)
        {
            return Snapshot(false);
        }

        _lastSequence = frame.SnapshotSequence;
        _lastViewMode = frame.ViewMode;
        var source = SelectSource(frame);
        _lastSourcePowerKw = source;

        // The selected domain-specific driving quantity is the automatic-scale input.
        // Geometries remain mathematical kW; this reference supplies the fixed colour
        // normalisation so the rendered flow height can reflect its actual power.
        if (_mode == SankeyScaleMode.Locked || source is null)
        {
            _pendingSinceSeconds = null;
            return Snapshot(false);
        }

        // Example: a source of 800 kW with HeadroomFraction 0.25 gives a candidate of 1000 kW, and
        // MinimumReferencePowerKw sets the floor when the source is small.
        var candidate = Math.Max(
            _options.MinimumReferencePowerKw,
            source.Value * (1d + _options.HeadroomFraction));
        // The first usable source sets the reference at once, with no hysteresis or waiting.
        if (_referencePowerKw is null)
        {
            _referencePowerKw = candidate;
            return Snapshot(true);
        }

        var reference = _referencePowerKw.Value;
        // Growth is immediate if the source is above the reference at all, or if the candidate
        // clears the increase hysteresis band; with a reference of 1000 kW and 0.1 that band
        // starts at 1100 kW.
        var requiresImmediateIncrease = source.Value > reference
            || candidate >= reference * (1d + _options.IncreaseHysteresisFraction);
        if (requiresImmediateIncrease)
        {
            // The observed value itself must be inside its reference; the headroom is
            // additional visual margin above that value.
            _referencePowerKw = candidate;
            _pendingSinceSeconds = null;
            return Snapshot(true);
        }

        // Shrinking needs the candidate at or below reference × (1 − DecreaseHysteresisFraction);
        // between the two bands the reference holds and any pending release is cancelled.
        var releaseCrossed = candidate <= reference
            * (1d - _options.DecreaseHysteresisFraction);
        if (!releaseCrossed)
        {
            _pendingSinceSeconds = null;
            return Snapshot(false);
        }

        var time = Finite(frame.SimulationTimeSeconds);
        // The stable window restarts when timing begins, when the frame time is missing or not
        // finite, or when simulation time runs backwards, so a rewound or timeless frame can never
        // complete a release.
        if (_pendingSinceSeconds is null
            || time is null
            || time.Value < _pendingSinceSeconds.Value)
        {
            _pendingSinceSeconds = time;
            return Snapshot(false);
        }

        // Example: pending since 40 s with StableWindowSeconds 30 releases on the first qualifying
        // frame at 70 s or later.
        var stableDuration = time.Value - _pendingSinceSeconds.Value;
        if (stableDuration < _options.StableWindowSeconds)
            return Snapshot(false);

        _referencePowerKw = candidate;
        _pendingSinceSeconds = null;
        return Snapshot(true);
    }

    public SankeyScaleSnapshot Lock(double? referencePowerKw = null)
    {
        // An explicit value wins; otherwise the current automatic reference is frozen, and locking
        // before any usable frame throws.
        var value = referencePowerKw ?? _referencePowerKw
            ?? throw new InvalidOperationException(
                "No automatic reference is available to lock.");
        if (!double.IsFinite(value) || value < _options.MinimumReferencePowerKw)
        {
            throw new ArgumentOutOfRangeException(nameof(referencePowerKw));
        }

        // Re-locking at the same value in locked mode reports no change.
        var changed = _mode != SankeyScaleMode.Locked || _referencePowerKw != value;
        _mode = SankeyScaleMode.Locked;
        _referencePowerKw = value;
        _pendingSinceSeconds = null;
        return Snapshot(changed);
    }

    public SankeyScaleSnapshot Unlock()
    {
        // Unlock keeps the locked reference as the starting automatic reference.
        var changed = _mode != SankeyScaleMode.AutomaticStable;
        _mode = SankeyScaleMode.AutomaticStable;
        _pendingSinceSeconds = null;
        return Snapshot(changed);
    }

    public void Reset()
    {
        _mode = SankeyScaleMode.AutomaticStable;
        _referencePowerKw = null;
        _pendingSinceSeconds = null;
        _lastSequence = null;
        _lastSourcePowerKw = null;
        _lastViewMode = null;
    }

    /// <summary>
    /// Only one of the two domain-specific source fields is filled, matching the last view mode;
    /// both are null before the first accepted frame.
    /// </summary>
    private SankeyScaleSnapshot Snapshot(bool changed)
    {
        // Preserve the domain-specific drivers explicitly rather than discarding this state
        // after each update. Thermal source view uses the additional driving reference.
        // Steam source view uses the maximum driving-flow quantity. This makes viewModel
        // power diagnostics reconcile with the same reference value used by scaling.
        return new SankeyScaleSnapshot
        {
            Mode = _mode,
            ReferencePowerKw = _referencePowerKw,
            SourceChemicalPowerKw = _lastViewMode == SankeyViewMode.ThermalDistribution
                ? _lastSourcePowerKw
                : null,
            SourceMaximumFlowPowerKw = _lastViewMode == SankeyViewMode.SteamWaterEnthalpy
                ? _lastSourcePowerKw
                : null,
            SourceReferencePowerKw = _lastSourcePowerKw,
            SourceViewMode = _lastViewMode,
            SourceAvailable = _lastSourcePowerKw is not null,
            Changed = changed,
            PendingSinceSimulationSeconds = _pendingSinceSeconds,
            SnapshotSequence = _lastSequence
        };
    }


    /// <summary>
    /// Values below the minimum reference count as absent, so a near-zero flow never drives the
    /// scale.
    /// </summary>
    private bool IsUsableSource(double? value) =>
        value is { } v && double.IsFinite(v) && v >= _options.MinimumReferencePowerKw;

    /// <summary>
    /// Returns null when no flow qualifies, because Max over an empty sequence of nullable doubles
    /// yields null.
    /// </summary>
    private double? SelectSource(SankeyFrame frame)
    {
        if (frame.ViewMode == SankeyViewMode.ThermalDistribution)
        {
            return IsUsableSource(frame.ChemicalReferencePowerKw)
                ? frame.ChemicalReferencePowerKw
                : null;
        }

        // For steam/water sources, choose the maximum driving demand of quantities that
        // actually create visible world lines. Residual and diagnostic closure records
        // would otherwise mask a genuinely increased turbine demand whenever another
        // residual is larger. Regulator release remains visible and therefore participates
        // while diagnostic valve work explicitly does not.
        return frame.Flows
            .Where(flow => flow.DataQuality == SankeyDataQuality.Valid
                && flow.BoundaryRole != SankeyFlowBoundaryRole.Diagnostic
                && flow.FlowClass != SankeyFlowClass.Residual
                && IsUsableSource(flow.GeometryPowerKw))
            .Select(flow => (double?)flow.GeometryPowerKw)
            .Max();
    }

    private static double? Finite(double? value)
    {
        return value is { } v && double.IsFinite(v) ? v : null;
    }
}
