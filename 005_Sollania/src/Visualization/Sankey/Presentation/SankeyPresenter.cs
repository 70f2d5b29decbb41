/*
 * Runs a rate-limited pipeline that pulls an engine snapshot, projects it into a Sankey frame for
 * the selected view mode, updates the scale, lays the frame out for the viewport and renders a
 * bitmap. TryRender is the only entry point for that work. It checks visibility, viewport size,
 * freeze state, the minimum interval and snapshot freshness in that order, and it returns a status
 * update on every path. The setters share state with TryRender: freezing or disabling automatic
 * scale locks the scale controller, and changing the view mode clears the last attempt time so the
 * next call is not throttled. Only a fully successful cycle records the rendered frame, viewport
 * and success count.
 */
using System.Globalization;

using Sollania.Contracts.Snapshots;
using Sollania.Visualization.Sankey.Layout;
using Sollania.Visualization.Sankey.Model;
using Sollania.Visualization.Sankey.Projection;
using Sollania.Visualization.Sankey.Rendering;

namespace Sollania.Visualization.Sankey.Presentation;

/// <summary>Provides deterministic five-hertz production, layout, scale, rendering, and freeze control.</summary>
public sealed class SankeyPresenter : IDisposable
{
    /// <summary>Gets the default minimum interval between rendering attempts.</summary>
    public static readonly TimeSpan DefaultMinimumRenderInterval = TimeSpan.FromMilliseconds(200.0);
    private readonly Func<EngineSnapshot> _snapshotProvider;
    private readonly SankeySnapshotAdapter _adapter;
    private readonly SankeyScaleController _scaleController;
    private readonly SankeyLayoutEngine _layoutEngine;
    private readonly SankeyBitmapFactory _bitmapFactory;
    private readonly TimeSpan _minimumRenderInterval;
    /// <summary>
    /// Holds the instant of the last attempt that passed the throttle; null makes the next attempt
    /// due immediately.
    /// </summary>
    private DateTimeOffset? _lastAttemptAtUtc;
    /// <summary>
    /// Holds the last successfully rendered frame; it is re-laid for frozen viewport changes and
    /// returned with the non-rendered statuses.
    /// </summary>
    private SankeyFrame? _lastRenderedFrame;
    /// <summary>
    /// Holds the viewport of the last successful render; stays null until then, so the first
    /// comparison always reports a change.
    /// </summary>
    private ViewportIdentity? _lastViewport;
    private bool _frozen;
    private bool _disposed;
    private bool _automaticScaleEnabled = true;
    private bool _showValueLabels = true;
    private SankeyViewMode _viewMode = SankeyViewMode.ThermalDistribution;
    /// <summary>
    /// Enthalpy mode starts unavailable, so it cannot be selected until a processed snapshot
    /// reports the needed data.
    /// </summary>
    private SankeyViewModeAvailability _enthalpyAvailability = new()
    {
        ViewMode = SankeyViewMode.SteamWaterEnthalpy,
        IsAvailable = false,
        Message = "Waiting for steam-water enthalpy data."
    };

    /// <summary>Initializes the presenter.</summary>
    /// <param name="snapshotProvider">The engine snapshot provider.</param>
    /// <param name="minimumRenderInterval">The rendering rate limit.</param>
    /// <param name="adapter">An optional adapter test double.</param>
    /// <param name="scaleController">An optional scale controller test double.</param>
    /// <param name="layoutEngine">An optional layout engine test double.</param>
    /// <param name="bitmapFactory">An optional bitmap factory test double.</param>
    public SankeyPresenter(
        Func<EngineSnapshot> snapshotProvider,
        TimeSpan? minimumRenderInterval = null,
        SankeySnapshotAdapter? adapter = null,
        SankeyScaleController? scaleController = null,
        SankeyLayoutEngine? layoutEngine = null,
        SankeyBitmapFactory? bitmapFactory = null)
    {
        ArgumentNullException.ThrowIfNull(snapshotProvider);

        _snapshotProvider = snapshotProvider;
        _minimumRenderInterval = minimumRenderInterval ?? DefaultMinimumRenderInterval;

        // A zero interval is accepted and makes every attempt due, which turns the throttle off.
        if (_minimumRenderInterval < TimeSpan.Zero)
            throw new ArgumentOutOfRangeException(nameof(minimumRenderInterval));

        // Missing collaborators fall back to default instances, and the presenter disposes
        // whichever bitmap factory it ends up holding.
        _adapter = adapter ?? new SankeySnapshotAdapter();
        _scaleController = scaleController ?? new SankeyScaleController();
        _layoutEngine = layoutEngine ?? new SankeyLayoutEngine();
        _bitmapFactory = bitmapFactory ?? new SankeyBitmapFactory();
    }

    /// <summary>Gets a value indicating whether the original frame is frozen.</summary>
    public bool IsFrozen => _frozen;

    /// <summary>Gets a value indicating whether automatic scale changes are enabled.</summary>
    public bool AutomaticScaleEnabled => _automaticScaleEnabled;

    /// <summary>Gets a value indicating whether value labels are enabled.</summary>
    public bool ShowValueLabels => _showValueLabels;


    /// <summary>Gets the current physical interpretation mode.</summary>
    public SankeyViewMode ViewMode => _viewMode;

    /// <summary>Gets the enthalpy-mode availability determined from the latest processed snapshot.</summary>
    public SankeyViewModeAvailability SteamWaterEnthalpyAvailability => _enthalpyAvailability;

    /// <summary>Gets the last rendered snapshot sequence.</summary>
    public long? LastRenderedSequence => _lastRenderedFrame?.SnapshotSequence;

    /// <summary>Gets the number of successful render operations.</summary>
    public int SuccessfulRenderCount { get; private set; }

    /// <summary>Gets the current scale.</summary>
    public SankeyScaleSnapshot CurrentScale => _scaleController.Current;

    /// <summary>Returns the current immutable last-rendered Model and scale for exact export.</summary>
    public SankeyPresentationCapture? CaptureLastRendered()
    {
        ObjectDisposedException.ThrowIf(_disposed, this);

        // The scale is read from the controller at capture time and is not stored with the frame,
        // so it reflects any lock applied since the render.
        return _lastRenderedFrame is null ? null : new SankeyPresentationCapture()
        {
            Frame = _lastRenderedFrame,
            Scale = _scaleController.Current,
            ViewMode = _lastRenderedFrame.ViewMode
        };
    }

    /// <summary>
    /// Selects the physical display mode. Availability is returned through <paramref name="message" />.
    /// </summary>
    public bool TrySetViewMode(SankeyViewMode viewMode, out string message)
    {
        ObjectDisposedException.ThrowIf(_disposed, this);

        // Undefined numeric enum values throw instead of producing a false result.
        if (!Enum.IsDefined(viewMode))
            throw new ArgumentOutOfRangeException(nameof(viewMode), viewMode, null);

        if (_frozen)
        {
            message = "Resume the Sankey diagram before changing the view mode.";
            return false;
        }

        // Availability comes from the latest snapshot that got past the staleness check in
        // TryRender.
        if (viewMode == SankeyViewMode.SteamWaterEnthalpy && !_enthalpyAvailability.IsAvailable)
        {
            message = _enthalpyAvailability.Message;
            return false;
        }

        // Reselecting the current mode succeeds without clearing the attempt time, so no extra
        // render is triggered.
        if (_viewMode == viewMode)
        {
            message = ViewModeSelectedMessage(viewMode);
            return true;
        }

        // Projection with the new mode yields the same sequence but a different mode, which
        // IsNewerThanLastRendered treats as newer, so it is not rejected as stale.
        _viewMode = viewMode;

        // A mode change must be observable even if the source sequence is unchanged.
        _lastAttemptAtUtc = null;

        message = ViewModeSelectedMessage(viewMode);
        return true;
    }

    /// <summary>Freezes or resumes dynamic layout geometry.</summary>
    /// <param name="frozen"><see langword="true" /> to freeze the frame.</param>
    public void SetFrozen(bool frozen)
    {
        ObjectDisposedException.ThrowIf(_disposed, this);

        if (_frozen == frozen)
            return;

        _frozen = frozen;

        if (frozen)
        {
            // The lock is applied only once a reference power exists; before the first scale
            // update there is nothing to hold.
            if (_scaleController.Current.ReferencePowerKw.HasValue)
            {
                _ = _scaleController.Lock(null);
            }
        }
        else if (_automaticScaleEnabled)
        {
            // Resuming unlocks only when automatic scale is on; otherwise the scale stays locked.
            _scaleController.Unlock();
        }
    }

    /// <summary>Enables or disables automatic user-scale updates.</summary>
    /// <param name="enabled"><see langword="true" /> to enable automatic scale updates.</param>
    public void SetAutomaticScale(bool enabled)
    {
        ObjectDisposedException.ThrowIf(_disposed, this);

        if (_automaticScaleEnabled == enabled)
            return;

        _automaticScaleEnabled = enabled;

        if (enabled)
        {
            // While frozen the lock is kept; SetFrozen(false) performs the unlock later.
            if (!_frozen)
                _scaleController.Unlock();
        }
        else if (_scaleController.Current.ReferencePowerKw.HasValue)
        {
            _ = _scaleController.Lock(null);
        }
    }

    /// <summary>Enables or disables value labels.</summary>
    /// <param name="show"><see langword="true" /> to show value labels.</param>
    public void SetShowValueLabels(bool show)
    {
        ObjectDisposedException.ThrowIf(_disposed, this);
        // Takes effect on the next rendering cycle; no render is forced and the throttle is not
        // reset.
        _showValueLabels = show;
    }

    /// <summary>
    /// Attempts an immediate synchronous production/layout/rendering cycle.
    /// Failed attempts do not report the snapshot as rendered.
    /// </summary>
    /// <param name="nowUtc">The UTC instant of the attempt.</param>
    /// <param name="canRender">Indicates whether rendering is permitted.</param>
    /// <param name="viewportWidthPixels">The viewport width in device pixels.</param>
    /// <param name="viewportHeightPixels">The viewport height in device pixels.</param>
    /// <param name="dpiScale">The device-pixel scale.</param>
    /// <param name="forceLayout">Indicates whether the positions must be recalculated.</param>
    /// <param name="formatProvider">The numeric and unit format provider.</param>
    public SankeyPresentationUpdate TryRender(
        DateTimeOffset nowUtc,
        bool canRender,
        int viewportWidthPixels,
        int viewportHeightPixels,
        double dpiScale,
        bool forceLayout = false,
        IFormatProvider? formatProvider = null)
    {
        ObjectDisposedException.ThrowIf(_disposed, this);

        // The normalized instant is both stored for throttling and passed to the adapter.
        DateTimeOffset attemptAtUtc = nowUtc.ToUniversalTime();

        // These early returns leave the attempt time untouched, so they do not use up the
        // rate-limit window.
        if (!canRender)
        {
            return Update(
                SankeyPresentationStatus.Suspended,
                "Rendering suspended while the window is not visible.");
        }

        // For example, 1600 × 900 pixels at scale 1.5 gives about 1066.7 × 600 logical units,
        // which is then compared with the theme minimums.
        if (!IsViewportSupported(viewportWidthPixels, viewportHeightPixels, dpiScale))
        {
            return Update(
                SankeyPresentationStatus.ViewportTooSmall,
                "The available area is smaller than 960 × 540 logical units.");
        }

        ViewportIdentity currentViewport = new(
            viewportWidthPixels,
            viewportHeightPixels,
            dpiScale);

        bool viewportChanged = _lastViewport != currentViewport;

        // A frozen presenter may still re-lay its last frame when the viewport changes or a layout
        // is forced, without reading a new snapshot.
        bool canUseFrozenViewportUpdate =
            _frozen &&
            _lastRenderedFrame is not null &&
            (viewportChanged || forceLayout);

        // The frozen check runs before the throttle, so frozen calls never update the attempt
        // time.
        if (_frozen && !canUseFrozenViewportUpdate)
        {
            return Update(
                SankeyPresentationStatus.Frozen,
                "Frame frozen; the last rendered sequence is preserved.",
                frame: _lastRenderedFrame);
        }

        // Throttled calls return the last rendered frame so the caller can keep showing it.
        if (!IsDue(attemptAtUtc))
        {
            return Update(
                SankeyPresentationStatus.Throttled,
                "Update skipped due to the 5 Hz limit.",
                frame: _lastRenderedFrame);
        }

        // The time is recorded before the work, so a failing attempt still consumes the interval
        // and failures are not retried faster than the limit.
        _lastAttemptAtUtc = attemptAtUtc;

        try
        {
            SankeyFrame frame;

            if (canUseFrozenViewportUpdate)
            {
                frame = _lastRenderedFrame!;
            }
            else
            {
                // A null snapshot becomes an exception and leaves through the catch block as a
                // Failed status.
                EngineSnapshot snapshot =
                    _snapshotProvider() ??
                    throw new InvalidOperationException(
                        "The provider returned a null EngineSnapshot.");

                // Availability is computed here but stored only if the frame is not stale.
                SankeyViewModeAvailability enthalpyAvailability =
                    DetermineEnthalpyAvailability(snapshot);

                frame = _adapter.Project(snapshot, attemptAtUtc, _viewMode);

                bool isSameFrameIdentity = IsSameFrameIdentity(frame);

                // A frame is stale unless it is newer, or it has the same sequence and mode and a
                // changed viewport or forced layout calls for a relayout. Example: with sequence
                // 10 in thermal mode rendered, another sequence 10 thermal frame at the same
                // viewport is stale, but the same frame after a resize is re-laid.
                if (
                    !IsNewerThanLastRendered(frame) &&
                    (!isSameFrameIdentity || !(viewportChanged || forceLayout))
                )
                {
                    // The stale status carries the freshly projected frame, not the last rendered
                    // one.
                    return Update(
                        SankeyPresentationStatus.StaleSnapshot,
                        "The observed sequence is not newer than the rendered sequence.",
                        frame);
                }

                // This runs before layout and rendering, so the availability stays updated even if
                // a later step throws.
                _enthalpyAvailability = enthalpyAvailability;
            }

            // The frozen path keeps the current scale instead of feeding the old frame back into
            // the controller.
            SankeyScaleSnapshot scale = canUseFrozenViewportUpdate
                ? _scaleController.Current
                : _scaleController.Update(frame);

            // With automatic scale off, any update that left the Locked mode is locked again, so
            // the user's scale holds.
            if (!_automaticScaleEnabled && scale.ReferencePowerKw.HasValue && scale.Mode != SankeyScaleMode.Locked)
            {
                scale = _scaleController.Lock(null);
            }

            // The format provider falls back to the current culture, both here and for the render
            // options.
            SankeyLayout layout = _layoutEngine.Build(
                frame,
                scale,
                SankeyLayoutRequest.Create(
                    viewportWidthPixels,
                    viewportHeightPixels,
                    dpiScale,
                    formatProvider ?? CultureInfo.CurrentCulture));

            SankeyRenderedBitmap renderedBitmap = _bitmapFactory.Create(
                frame,
                layout,
                new SankeyRenderOptions
                {
                    ShowValueLabels = _showValueLabels,
                    FormatProvider = formatProvider ?? CultureInfo.CurrentCulture,
                });

            // State is committed only after the bitmap is created, so an exception in layout or
            // rendering keeps the previous frame and viewport.
            _lastRenderedFrame = frame;
            _lastViewport = currentViewport;
            SuccessfulRenderCount++;

            return Update(
                SankeyPresentationStatus.Rendered,
                "Sankey frame rendered.",
                frame,
                layout,
                renderedBitmap);
        }
        catch (Exception exception)
        {
            // Failures return the last rendered frame rather than the frame that failed.
            return Update(
                SankeyPresentationStatus.Failed,
                $"The Sankey diagram could not be updated: {exception.Message}",
                frame: _lastRenderedFrame);
        }
    }

    /// <summary>Releases the render target.</summary>
    public void Dispose()
    {
        // Repeated calls return early, so the bitmap factory is disposed only once.
        if (_disposed)
            return;

        _bitmapFactory.Dispose();
        _disposed = true;
    }

    private bool IsDue(DateTimeOffset nowUtc)
    {
        // An instant earlier than the stored one counts as due, so a clock that moves backwards
        // cannot block rendering until the old time comes round again.
        return !_lastAttemptAtUtc.HasValue ||
               nowUtc < _lastAttemptAtUtc.Value ||
               nowUtc - _lastAttemptAtUtc.Value >= _minimumRenderInterval;
    }

    /// <summary>
    /// With no previous frame, any frame is newer. If the previous frame had a sequence, the new
    /// one must be newer by the validator or share the sequence with a different view mode. If the
    /// previous frame had none, any frame that has a sequence counts as newer.
    /// </summary>
    private bool IsNewerThanLastRendered(SankeyFrame frame)
    {
        if (_lastRenderedFrame is null)
            return true;

        if (_lastRenderedFrame.SnapshotSequence is { } previous)
        {
            if (SankeyEnergyValidator.HasNewerSnapshotSequence(frame, previous))
                return true;

            return frame.SnapshotSequence == previous &&
                   frame.ViewMode != _lastRenderedFrame.ViewMode;
        }

        return frame.SnapshotSequence.HasValue;
    }


    /// <summary>
    /// Two frames match when both their sequence and their view mode are equal; a null sequence on
    /// both sides counts as equal.
    /// </summary>
    private bool IsSameFrameIdentity(SankeyFrame frame)
    {
        return _lastRenderedFrame is not null &&
               frame.SnapshotSequence == _lastRenderedFrame.SnapshotSequence &&
               frame.ViewMode == _lastRenderedFrame.ViewMode;
    }

    /// <summary>
    /// Enthalpy mode needs both the zonal plant and its steam-water longitudinal energy to be
    /// present; each missing level has its own message.
    /// </summary>
    private static SankeyViewModeAvailability DetermineEnthalpyAvailability(EngineSnapshot snapshot)
    {
        Sollania.Contracts.Zonal.ZonalPlantSnapshot? zonalPlant = snapshot.ZonalPlant;

        if (zonalPlant is null)
        {
            return Unavailable("Enthalpy mode requires EngineSnapshot.ZonalPlant.");
        }

        if (zonalPlant.SteamWaterLongitudinalEnergy is null)
        {
            return Unavailable("The snapshot does not publish SteamWaterLongitudinalEnergy; enthalpy mode remains disabled.");
        }

        return new SankeyViewModeAvailability
        {
            ViewMode = SankeyViewMode.SteamWaterEnthalpy,
            IsAvailable = true,
            Message = string.Empty
        };
    }

    private static SankeyViewModeAvailability Unavailable(string message)
        => new()
        {
            ViewMode = SankeyViewMode.SteamWaterEnthalpy,
            IsAvailable = false,
            Message = message
        };

    private static string ViewModeSelectedMessage(SankeyViewMode viewMode)
        => viewMode == SankeyViewMode.SteamWaterEnthalpy
            ? "Steam-water enthalpy mode selected."
            : "Thermal-distribution mode selected.";

    private static bool IsViewportSupported(int widthPixels, int heightPixels, double dpiScale)
    {
        // Non-positive sizes and zero, negative, infinite or NaN scales are rejected before the
        // division below.
        if (widthPixels <= 0 || heightPixels <= 0 || !double.IsFinite(dpiScale) || dpiScale <= 0.0)
            return false;

        double logicalWidth = widthPixels / dpiScale;
        double logicalHeight = heightPixels / dpiScale;

        return logicalWidth >= SankeyTheme.Light.MinimumLogicalViewportWidth &&
               logicalHeight >= SankeyTheme.Light.MinimumLogicalViewportHeight;
    }

    private static SankeyPresentationUpdate Update(
        SankeyPresentationStatus status,
        string message,
        SankeyFrame? frame = null,
        SankeyLayout? layout = null,
        SankeyRenderedBitmap? renderedBitmap = null)
        => new(status, message, frame, layout, renderedBitmap);

    /// <summary>
    /// Record equality compares all three values, which is how the viewport-change check works; a
    /// change of scale alone counts as a new viewport.
    /// </summary>
    private readonly record struct ViewportIdentity(
        int WidthPixels,
        int HeightPixels,
        double DpiScale);
}
