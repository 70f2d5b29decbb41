/*
 * Shows live Sankey diagrams of engine snapshots and exports the last rendered frame as an image.
 * A 200 ms WinForms timer calls TryUpdatePresentation, which passes visibility, viewport size, DPI
 * scale and the `_forceLayout` flag to SankeyPresenter.TryRender, then shows a rendered bitmap in
 * SankeyView and the frame data in the status strip. The timer runs only while the form is shown
 * and not minimized, and while frozen only until a pending forced layout has rendered. Exports
 * capture the presenter's last rendered frame and run asynchronously; `_activeExportCancellation`
 * is shared by the export button, status updates and disposal. DisposePresentation cancels any
 * export, stops polling and releases the presenter, and handlers that read `_presenter` return
 * early once it is null.
 */
using System.ComponentModel;
using System.Globalization;

using Sollania.Contracts.Snapshots;
using Sollania.Visualization.Sankey.Controls;
using Sollania.Visualization.Sankey.Export;
using Sollania.Visualization.Sankey.Layout;
using Sollania.Visualization.Sankey.Model;
using Sollania.Visualization.Sankey.Presentation;
using Sollania.Visualization.Sankey.Rendering;

namespace Sollania;

/// <summary>
/// Non-modal diagnostic window for the accepted engine snapshots.
/// </summary>
public class SankeyForm : Form
{
    /// <summary>
    /// One exporter instance, reused by both the button-driven and the programmatic export paths.
    /// </summary>
    private readonly SankeyImageExporter _imageExporter = new();

    /// <summary>
    /// Set to null by DisposePresentation; the handlers that use it return early when it is null,
    /// and the public properties fall back to defaults.
    /// </summary>
    private SankeyPresenter? _presenter;
    /// <summary>
    /// Non-null only while a button-started export is running: a second Export click cancels it,
    /// and PublishUpdate leaves RenderStatusLabel alone so the export status stays visible.
    /// </summary>
    private CancellationTokenSource? _activeExportCancellation;
    /// <summary>
    /// Makes DisposePresentation run once, and stops TryUpdatePresentation and OnLayout from doing
    /// work after teardown.
    /// </summary>
    private bool _presentationDisposed;
    /// <summary>
    /// Starts true so the first render performs layout. Setting changes and RenderRequested set it
    /// again, and only a Rendered update clears it; while frozen it also keeps the refresh timer
    /// running until that render happens.
    /// </summary>
    private bool _forceLayout = true;
    /// <summary>
    /// Raised while the radio buttons are set from code, so ViewModeRadioButton_CheckedChanged does
    /// not read those changes as user requests.
    /// </summary>
    private bool _synchronizingViewMode;
    /// <summary>
    /// Re-entrancy guard, because assigning MinimumSize can trigger another layout pass.
    /// </summary>
    private bool _updatingMinimumSize;

    // Mono has no Control.DeviceDpi; the form's own Graphics reports the same DPI.
    private new int DeviceDpi { get { using var graphics = CreateGraphics(); return (int)Math.Round(graphics.DpiX); } }

    /// <summary>
    /// InitializeComponent runs while `_presenter` is still null, so any designer-triggered
    /// handlers return early; the final PerformLayout lets OnLayout set a DPI-based minimum size
    /// once the presenter exists.
    /// </summary>
    public SankeyForm(Func<EngineSnapshot?> snapshotProvider)
    {
        ArgumentNullException.ThrowIfNull(snapshotProvider);

        InitializeComponent();
        _presenter = new SankeyPresenter(snapshotProvider);
        SankeyView.RenderRequested += SankeyView_RenderRequested;
        UpdateModePresentation(); // ensures enthalpy button stays disabled if not available
        PerformLayout();
    }


    /// <summary>Newest accepted snapshot sequence successfully rendered by this form.</summary>
    public long? LastRenderedSequence => _presenter?.LastRenderedSequence;

    /// <summary>Count of successful Sankey renders for process-local diagnostics/tests.</summary>
    public int SuccessfulRenderCount => _presenter?.SuccessfulRenderCount ?? 0;

    /// <summary>Whether the visible diagram is intentionally decoupled from live polling.</summary>
    public bool IsFrozen => _presenter?.IsFrozen ?? false;

    /// <summary>Currently selected public Sankey presentation.</summary>
    public SankeyViewMode ViewMode => _presenter?.ViewMode ?? SankeyViewMode.ThermalDistribution;

    /// <summary>Whether the longitudinal steam-water enthalpy mode can be used for the current snapshot.</summary>
    public bool IsSteamWaterEnthalpyModeAvailable => _presenter?.SteamWaterEnthalpyAvailability.IsAvailable ?? false;

    /// <summary>
    /// Exports the last accepted frame. This is intended for automated validation
    /// without clicking the export button; it uses the same export pipeline as
    /// user-initiated exports.
    /// </summary>
    public Task<SankeyExportResult> ExportCurrentFrameAsync(
        string destinationPath,
        SankeyExportSettings settings,
        DateTimeOffset exportedAtUtc,
        CancellationToken cancellationToken = default)
    {
        // Throws after DisposePresentation has cleared the presenter.
        var presenter = _presenter ?? throw new ObjectDisposedException(nameof(SankeyForm));
        // The capture is null until at least one render has succeeded.
        var capture = presenter.CaptureLastRendered()
                      ?? throw new InvalidOperationException("No accepted Sankey frame is available for export yet.");

        // Unlike ExportButton_Click, this path does not register a cancellation source or change
        // any status text.
        return ExportCaptureAsync(capture, destinationPath, settings, exportedAtUtc, cancellationToken);
    }

    /// <summary>
    /// Sets the form's MinimumSize from the theme's minimum logical viewport, scaled by DPI, plus
    /// the space taken by the window frame, panel and status strip (form size minus view client
    /// size). For example, at 144 DPI the scale is 1.5, so a logical width of 800 needs 1200 pixels
    /// of view width plus that space. It is skipped when the window is maximized or minimized.
    /// </summary>
    protected override void OnLayout(LayoutEventArgs levent)
    {
        base.OnLayout(levent);
        if (_presenter == null || _presentationDisposed || _updatingMinimumSize || WindowState != FormWindowState.Normal)
            return;

        // DPI below 96 is clamped to a scale of 1.0, so the minimum size never shrinks below the
        // logical one.
        double dpiScale = Math.Max(1.0, DeviceDpi / 96.0);
        var theme = SankeyTheme.Light;
        var minimumClientSize = new Size(
            (int)Math.Ceiling(theme.MinimumLogicalViewportWidth * dpiScale) + (Width - SankeyView.ClientSize.Width),
            (int)Math.Ceiling(theme.MinimumLogicalViewportHeight * dpiScale) + (Height - SankeyView.ClientSize.Height));
        // Skipping an unchanged assignment avoids starting another layout pass.
        if (MinimumSize == minimumClientSize)
            return;

        _updatingMinimumSize = true;
        try
        {
            MinimumSize = minimumClientSize;
        }
        finally
        {
            _updatingMinimumSize = false;
        }
    }

    /// <summary>
    /// Renders right away so the first frame does not wait a full timer interval.
    /// </summary>
    private void SankeyForm_Shown(object? sender, EventArgs e)
    {
        UpdateRefreshTimerState();
        TryUpdatePresentation(DateTimeOffset.UtcNow);
    }

    /// <summary>
    /// Dispose calls DisposePresentation again later; its flag makes the second call do nothing.
    /// </summary>
    private void SankeyForm_FormClosed(object? sender, FormClosedEventArgs e) => DisposePresentation();

    /// <summary>
    /// Resizing covers minimize and restore, which change whether the timer may run.
    /// </summary>
    private void SankeyForm_Resize(object? sender, EventArgs e) => UpdateRefreshTimerState();

    private void SankeyForm_VisibleChanged(object? sender, EventArgs e) => UpdateRefreshTimerState();

    private void RefreshTimer_Tick(object? sender, EventArgs e) => TryUpdatePresentation(DateTimeOffset.UtcNow);

    /// <summary>
    /// Freezing leaves `_forceLayout` false so the timer stops. Resuming forces layout and renders
    /// immediately instead of waiting for the next tick.
    /// </summary>
    private void FreezeButton_Click(object? sender, EventArgs e)
    {
        if (_presenter == null)
            return;

        _presenter.SetFrozen(!_presenter.IsFrozen);

        // Resuming forces the next accepted snapshot through layout.
        _forceLayout = !_presenter.IsFrozen;
        UpdateModePresentation();
        UpdateRefreshTimerState();
        if (!_presenter.IsFrozen)
            TryUpdatePresentation(DateTimeOffset.UtcNow);
    }

    /// <summary>
    /// The change only sets the force flag; the next timer tick applies it. The checkbox is
    /// disabled while frozen, so this runs only in live mode.
    /// </summary>
    private void AutomaticScaleCheckBox_CheckedChanged(object? sender, EventArgs e)
    {
        if (_presenter == null)
            return;

        _presenter.SetAutomaticScale(AutomaticScaleCheckBox.Checked);
        _forceLayout = true;
    }

    /// <summary>
    /// Renders immediately. If the diagram is frozen, the raised force flag keeps the timer running
    /// until a Rendered update clears it.
    /// </summary>
    private void ShowValueLabelsCheckBox_CheckedChanged(object? sender, EventArgs e)
    {
        if (_presenter == null)
            return;
        _presenter.SetShowValueLabels(ShowValueLabelsCheckBox.Checked);
        _forceLayout = true;
        TryUpdatePresentation(DateTimeOffset.UtcNow);
    }

    /// <summary>
    /// Switching modes raises CheckedChanged on both buttons. The button being unchecked maps to
    /// null and is ignored, so each switch is handled once.
    /// </summary>
    private void ViewModeRadioButton_CheckedChanged(object? sender, EventArgs e)
    {
        if (_synchronizingViewMode || _presenter == null)
            return;

        SankeyViewMode? requestedMode = sender switch
        {
            _ when ReferenceEquals(sender, ThermalModeRadioButton) && ThermalModeRadioButton.Checked => SankeyViewMode.ThermalDistribution,
            _ when ReferenceEquals(sender, EnthalpyModeRadioButton) && EnthalpyModeRadioButton.Checked => SankeyViewMode.SteamWaterEnthalpy,
            _ => null,
        };
        if (requestedMode is not SankeyViewMode viewMode)
            return;

        // If the presenter refuses the mode, the radios are reset to the presenter's current mode
        // (guarded by `_synchronizingViewMode`) and the reason is shown.
        if (!_presenter.TrySetViewMode(viewMode, out string unavailableReason))
        {
            SynchronizeViewModeButtons();
            RenderStatusLabel.Text = unavailableReason;
            return;
        }

        _forceLayout = true;
        TryUpdatePresentation(DateTimeOffset.UtcNow);
    }

    /// <summary>
    /// Forcing layout and re-checking the timer restarts polling even when frozen, until one forced
    /// render has completed.
    /// </summary>
    private void SankeyView_RenderRequested(object? sender, EventArgs e)
    {
        _forceLayout = true;
        UpdateRefreshTimerState();
    }

    /// <summary>
    /// A click during an export only cancels that export. Otherwise it runs the options dialog and
    /// then the save dialog, exports, and reports the outcome. The form can close during the await,
    /// so every UI update afterward checks IsDisposed.
    /// </summary>
    private async void ExportButton_Click(object? sender, EventArgs e)
    {
        if (_activeExportCancellation != null)
        {
            _activeExportCancellation.Cancel();
            return;
        }

        SankeyPresentationCapture? capture = _presenter?.CaptureLastRendered();
        if (capture == null)
        {
            MessageBox.Show(
                this,
                "No accepted Sankey frame is available for export yet.",
                "Export Sankey",
                MessageBoxButtons.OK,
                MessageBoxIcon.Information);
            return;
        }

        using var options = new SankeyExportOptionsForm(
            SankeyView.ClientSize.Width,
            SankeyView.ClientSize.Height);
        if (options.ShowDialog(this) != DialogResult.OK)
            return;

        // Value labels always follow the on-screen checkbox, whatever the options dialog produced.
        SankeyExportSettings settings = options.CreateSettings() with
        {
            ShowValueLabels = ShowValueLabelsCheckBox.Checked
        };
        ConfigureSaveDialog(settings.Format, capture.Frame);
        if (SankeySaveFileDialog.ShowDialog(this) != DialogResult.OK)
            return;

        // The dialog's path is corrected so its extension matches the chosen format.
        string destinationPath = EnsureMatchingExtension(SankeySaveFileDialog.FileName, settings.Format);
        using var activeExportCancellation = new CancellationTokenSource();
        // Publishing the source turns the Export button into a cancel button and lets
        // DisposePresentation cancel this export.
        _activeExportCancellation = activeExportCancellation;
        ExportButton.Text = "Cancel";
        RenderStatusLabel.Text = "Exporting image…";
        RenderStatusLabel.ForeColor = Color.DarkBlue;

        try
        {
            // ConfigureAwait(true) resumes on the UI thread, which the label and MessageBox
            // updates below require.
            SankeyExportResult result = await ExportCaptureAsync(
                    capture,
                    destinationPath,
                    settings,
                    DateTimeOffset.UtcNow,
                    activeExportCancellation.Token)
                .ConfigureAwait(true);

            if (IsDisposed)
                return;

            RenderStatusLabel.Text =
                $"Exported {result.WidthPixels}×{result.HeightPixels} {FormatLabel(result.Format)} · {ViewModeText(result.ViewMode)} · sequence {result.SnapshotSequence?.ToString(CultureInfo.CurrentCulture) ?? "N/A"}";
            RenderStatusLabel.ForeColor = Color.DarkGreen;
            SankeyToolTip.SetToolTip(ExportButton, result.DestinationPath);
            MessageBox.Show(
                this,
                BuildSuccessMessage(result),
                "Sankey Export Completed",
                MessageBoxButtons.OK,
                MessageBoxIcon.Information);
        }
        catch (OperationCanceledException)
        {
            if (!IsDisposed)
            {
                RenderStatusLabel.Text = "Export canceled; no partial file was created.";
                RenderStatusLabel.ForeColor = Color.DarkGoldenrod;
            }
        }
        catch (Exception exception)
        {
            if (!IsDisposed)
            {
                RenderStatusLabel.Text = $"Export failed: {exception.Message}";
                RenderStatusLabel.ForeColor = Color.DarkRed;
                MessageBox.Show(
                    this,
                    exception.Message,
                    "The Sankey diagram could not be exported",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
        }
        finally
        {
            // Clears the field only if it still holds this export's source; the using declaration
            // disposes the source when the method exits.
            if (ReferenceEquals(_activeExportCancellation, activeExportCancellation))
                _activeExportCancellation = null;
            if (!IsDisposed)
                ExportButton.Text = "Export…";
        }
    }

    /// <summary>
    /// Asks the presenter for a new frame and applies the result. Visibility is passed in rather
    /// than checked up front, so the presenter can answer Suspended. The update is disposed when
    /// this method returns.
    /// </summary>
    private void TryUpdatePresentation(DateTimeOffset nowUtc)
    {
        SankeyPresenter? presenter = _presenter;
        if (presenter == null || _presentationDisposed)
            return;

        // Uses the same visibility conditions as UpdateRefreshTimerState, except the disposed
        // check, which is already done above.
        bool visibilityAllowsProcessing = Visible
                                          && WindowState != FormWindowState.Minimized
                                          && SankeyView.Visible;
        double dpiScale = Math.Max(1.0, DeviceDpi / 96.0);
        using SankeyPresentationUpdate update = presenter.TryRender(
            nowUtc,
            visibilityAllowsProcessing,
            SankeyView.ClientSize.Width,
            SankeyView.ClientSize.Height,
            dpiScale,
            _forceLayout,
            CultureInfo.CurrentCulture);

        // Suspended updates leave the mode controls untouched during visibility transitions.
        if (update.Status != SankeyPresentationStatus.Suspended)
            UpdateModePresentation();

        // Any other status leaves the labels as they are.
        switch (update.Status)
        {
            case SankeyPresentationStatus.Rendered:
                PublishUpdate(update);
                // The force flag is cleared only after a successful render, so Failed and
                // ViewportTooSmall results retry with layout on the next tick.
                _forceLayout = false;
                break;

            case SankeyPresentationStatus.Failed:
                RenderStatusLabel.Text = update.Message;
                RenderStatusLabel.ForeColor = Color.DarkRed;
                break;

            case SankeyPresentationStatus.ViewportTooSmall:
                RenderStatusLabel.Text = update.Message;
                RenderStatusLabel.ForeColor = Color.DarkGoldenrod;
                break;

            case SankeyPresentationStatus.Suspended:
                LiveStateLabel.Text = "Suspended";
                LiveStateLabel.ForeColor = Color.DimGray;
                break;
        }

        // Checked again because the force flag may have changed; for example, finishing a forced
        // render while frozen stops the timer here.
        UpdateRefreshTimerState();
    }

    /// <summary>
    /// The timer runs only if the form is not disposed, is visible and not minimized, SankeyView is
    /// visible, and the diagram is live or frozen with a forced layout still pending.
    /// </summary>
    private void UpdateRefreshTimerState()
    {
        bool visibilityAllowsProcessing = !_presentationDisposed
                                          && Visible
                                          && WindowState != FormWindowState.Minimized
                                          && SankeyView.Visible;
        bool forcedFrozenLayout = _presenter?.IsFrozen == true && _forceLayout;
        bool shouldRun = visibilityAllowsProcessing
                         && (_presenter?.IsFrozen != true || forcedFrozenLayout);
        if (shouldRun)
            RefreshTimer.Start();
        else
            RefreshTimer.Stop();
    }

    /// <summary>
    /// A Rendered update must carry both a bitmap and a frame, otherwise this throws. The render
    /// time is read before the bitmap is handed to SankeyView.
    /// </summary>
    private void PublishUpdate(SankeyPresentationUpdate update)
    {
        SankeyRenderedBitmap renderedBitmap = update.RenderedBitmap
                                               ?? throw new InvalidOperationException("A Rendered update must contain a bitmap.");
        double renderMilliseconds = renderedBitmap.RenderDuration.TotalMilliseconds;
        SankeyView.Publish(renderedBitmap);

        SankeyFrame frame = update.Frame
                            ?? throw new InvalidOperationException("A Rendered update must contain a frame.");

        SnapshotStatusLabel.Text =
            $"Sequence {frame.SnapshotSequence?.ToString(CultureInfo.CurrentCulture) ?? "N/A"} · t={frame.SimulationTimeSeconds?.ToString("0.00", CultureInfo.CurrentCulture) ?? "N/A"} s";
        BalanceStatusLabel.Text = $"Balance: {DiagnosticText(frame.Diagnostic.State)}";
        BalanceStatusLabel.BackColor = DiagnosticColor(frame.Diagnostic.State);
        if (_activeExportCancellation == null)
        {
            RenderStatusLabel.Text =
                $"Render {renderMilliseconds:0.0} ms · {SankeyView.RenderedImageSize.Width}×{SankeyView.RenderedImageSize.Height}";
            RenderStatusLabel.ForeColor = SystemColors.ControlText;
        }
        // The reference power is in kW and is shown in MW: 250000 kW is shown as "Scale 250.00
        // MW". A missing layout shows N/A.
        ScaleStatusLabel.Text = update.Layout?.Scale.ReferencePowerKw is { } referencePower
            ? $"Scale {referencePower / 1000.0:0.00} MW"
            : "Scale N/A";
        UpdateModePresentation();
    }

    /// <summary>
    /// Updates the Freeze button text, the live label and which controls are enabled from the
    /// frozen state, then realigns the radios with the presenter's mode.
    /// </summary>
    private void UpdateModePresentation()
    {
        bool frozen = _presenter?.IsFrozen ?? false;
        FreezeButton.Text = frozen ? "Resume" : "Freeze";
        LiveStateLabel.Text = frozen ? "Frozen" : "Live";
        LiveStateLabel.ForeColor = frozen ? Color.DarkGoldenrod : Color.DarkGreen;

        // Scaling and view mode are locked while the diagram is frozen.
        AutomaticScaleCheckBox.Enabled = !frozen;
        ThermalModeRadioButton.Enabled = !frozen;
        // The enthalpy radio also needs the presenter to report that mode as available for the
        // current snapshot.
        EnthalpyModeRadioButton.Enabled = !frozen && IsSteamWaterEnthalpyModeAvailable;
        SynchronizeViewModeButtons();
    }

    /// <summary>
    /// Sets both radios explicitly so they always match the presenter's mode, with a null presenter
    /// showing thermal.
    /// </summary>
    private void SynchronizeViewModeButtons()
    {
        _synchronizingViewMode = true;
        try
        {
            bool enthalpy = _presenter?.ViewMode == SankeyViewMode.SteamWaterEnthalpy;
            ThermalModeRadioButton.Checked = !enthalpy;
            EnthalpyModeRadioButton.Checked = enthalpy;
        }
        finally
        {
            _synchronizingViewMode = false;
        }
    }

    /// <summary>
    /// Unrecognized states read "N/A", matching the status strip's initial text.
    /// </summary>
    private static string DiagnosticText(SankeyDiagnosticState state)
    {
        return state switch
        {
            SankeyDiagnosticState.Closed => "closed",
            SankeyDiagnosticState.Warning => "warning",
            SankeyDiagnosticState.Invalid => "invalid",
            _ => "N/A",
        };
    }

    /// <summary>
    /// Unrecognized states fall back to the default control color.
    /// </summary>
    private static Color DiagnosticColor(SankeyDiagnosticState state)
    {
        return state switch
        {
            SankeyDiagnosticState.Closed => Color.Honeydew,
            SankeyDiagnosticState.Warning => Color.LemonChiffon,
            SankeyDiagnosticState.Invalid => Color.MistyRose,
            _ => SystemColors.Control,
        };
    }

    /// <summary>
    /// Builds the export request from the frozen capture, so the output does not depend on the live
    /// view or its controls.
    /// </summary>
    private Task<SankeyExportResult> ExportCaptureAsync(
        SankeyPresentationCapture capture,
        string destinationPath,
        SankeyExportSettings settings,
        DateTimeOffset exportedAtUtc,
        CancellationToken cancellationToken)
    {
        return _imageExporter.ExportAsync(
            new SankeyExportRequest
            {
                DestinationPath = destinationPath,
                Source = capture,
                Settings = settings,
                ExportedAtUtc = exportedAtUtc,
            },
            cancellationToken);
    }

    /// <summary>
    /// Sets the filter and default extension, and proposes a file name in invariant format.
    /// Sequence 42 at 12.5 s in thermal mode as PNG gives
    /// "Sollania-Sankey-thermal-seq-42-t-12-50.png"; the '.' is replaced so the only dot is the
    /// extension's.
    /// </summary>
    private void ConfigureSaveDialog(SankeyExportImageFormat format, SankeyFrame frame)
    {
        string extension;
        if (format == SankeyExportImageFormat.Jpeg)
        {
            SankeySaveFileDialog.Filter = "JPEG Image (*.jpg)|*.jpg";
            SankeySaveFileDialog.DefaultExt = "jpg";
            extension = ".jpg";
        }
        else
        {
            SankeySaveFileDialog.Filter = "PNG Image (*.png)|*.png";
            SankeySaveFileDialog.DefaultExt = "png";
            extension = ".png";
        }

        string sequence = frame.SnapshotSequence?.ToString(CultureInfo.InvariantCulture) ?? "ND";
        string simulationTime = frame.SimulationTimeSeconds?
                                   .ToString("0.00", CultureInfo.InvariantCulture)
                                   .Replace('.', '-')
                               ?? "ND";
        SankeySaveFileDialog.FileName =
            $"Sollania-Sankey-{ViewModeFileToken(frame.ViewMode)}-seq-{sequence}-t-{simulationTime}{extension}";
    }

    /// <summary>
    /// Accepts .png for PNG, or .jpg/.jpeg for JPEG, in any letter case; any other extension is
    /// replaced. For example, "plot.bmp" with PNG becomes "plot.png", and "plot" becomes
    /// "plot.png".
    /// </summary>
    private static string EnsureMatchingExtension(string path, SankeyExportImageFormat format)
    {
        string extension = Path.GetExtension(path);
        bool matches = format switch
        {
            SankeyExportImageFormat.Png => extension.Equals(".png", StringComparison.OrdinalIgnoreCase),
            SankeyExportImageFormat.Jpeg => extension.Equals(".jpg", StringComparison.OrdinalIgnoreCase)
                                           || extension.Equals(".jpeg", StringComparison.OrdinalIgnoreCase),
            _ => false,
        };
        return matches
            ? path
            : Path.ChangeExtension(path, format == SankeyExportImageFormat.Jpeg ? ".jpg" : ".png");
    }

    /// <summary>
    /// One field per line, shown in the dialog after a successful export.
    /// </summary>
    private static string BuildSuccessMessage(SankeyExportResult result)
    {
        return
            $"File: {result.DestinationPath}{Environment.NewLine}" +
            $"Format: {FormatLabel(result.Format)}{Environment.NewLine}" +
            $"Dimensions: {result.WidthPixels} × {result.HeightPixels}{Environment.NewLine}" +
            $"Mode: {ViewModeText(result.ViewMode)}{Environment.NewLine}" +
            $"Boundary: {result.BoundaryIdentity}{Environment.NewLine}" +
            $"Reference: {result.ReferenceIdentity}{Environment.NewLine}" +
            $"Sequence: {result.SnapshotSequence?.ToString(CultureInfo.CurrentCulture) ?? "N/A"}{Environment.NewLine}" +
            $"Simulated time: {result.SimulationTimeSeconds?.ToString("0.00", CultureInfo.CurrentCulture) ?? "N/A"} s";
    }

    private static string FormatLabel(SankeyExportImageFormat format)
    {
        return format switch
        {
            SankeyExportImageFormat.Png => "PNG",
            SankeyExportImageFormat.Jpeg => "JPG",
            _ => "N/A",
        };
    }

    private static string ViewModeText(SankeyViewMode viewMode)
    {
        return viewMode switch
        {
            SankeyViewMode.ThermalDistribution => "Thermal Distribution",
            SankeyViewMode.SteamWaterEnthalpy => "Longitudinal Steam-Water Enthalpy",
            _ => "N/A",
        };
    }

    /// <summary>
    /// Any mode other than steam-water enthalpy maps to "thermal".
    /// </summary>
    private static string ViewModeFileToken(SankeyViewMode viewMode)
        => viewMode == SankeyViewMode.SteamWaterEnthalpy ? "steam-water-enthalpy" : "thermal";

    /// <summary>
    /// Sets the flag first, so a repeated call and any later timer tick or layout pass do nothing.
    /// </summary>
    private void DisposePresentation()
    {
        if (_presentationDisposed)
            return;

        _presentationDisposed = true;

        // Cancellation happens first so an in-flight encoder can observe it while
        // the diagnostic timer and native controls are becoming inactive.
        _activeExportCancellation?.Cancel();
        RefreshTimer.Stop();
        SankeyView.RenderRequested -= SankeyView_RenderRequested;
        _presenter?.Dispose();
        // Clearing the reference makes handlers return early and the public properties report
        // their defaults.
        _presenter = null;
    }

    /// <summary>
    /// The SaveFileDialog is not added to `components`, so it is disposed here explicitly.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            DisposePresentation();
            SankeySaveFileDialog?.Dispose();
            components?.Dispose();
        }

        base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    private IContainer? components = null;

    private Panel TopCommandPanel = null!;
    private RadioButton EnthalpyModeRadioButton = null!;
    private RadioButton ThermalModeRadioButton = null!;
    private Label ViewModeLabel = null!;
    private Label ExportHintLabel = null!;
    private Button ExportButton = null!;
    private CheckBox ShowValueLabelsCheckBox = null!;
    private CheckBox AutomaticScaleCheckBox = null!;
    private Button FreezeButton = null!;
    private Label LiveStateLabel = null!;
    private SankeyViewControl SankeyView = null!;
    private StatusStrip SankeyStatusStrip = null!;
    private ToolStripStatusLabel SnapshotStatusLabel = null!;
    private ToolStripStatusLabel BalanceStatusLabel = null!;
    private ToolStripStatusLabel ScaleStatusLabel = null!;
    private ToolStripStatusLabel RenderStatusLabel = null!;
    /// <summary>
    /// Created with `components`, so it is disposed along with that container.
    /// </summary>
    private System.Windows.Forms.Timer RefreshTimer = null!;
    private ToolTip SankeyToolTip = null!;
    private SaveFileDialog SankeySaveFileDialog = null!;

    /// <summary>
    /// Checked states are set before the CheckedChanged handlers are attached. The MinimumSize set
    /// here is later replaced by OnLayout's DPI-based value.
    /// </summary>
    private void InitializeComponent()
    {
        components = new Container();
        ComponentResourceManager resources = new ComponentResourceManager(typeof(SankeyForm));
        TopCommandPanel = new Panel();
        EnthalpyModeRadioButton = new RadioButton();
        ThermalModeRadioButton = new RadioButton();
        ViewModeLabel = new Label();
        ExportHintLabel = new Label();
        ExportButton = new Button();
        ShowValueLabelsCheckBox = new CheckBox();
        AutomaticScaleCheckBox = new CheckBox();
        FreezeButton = new Button();
        LiveStateLabel = new Label();
        SankeyView = new SankeyViewControl();
        SankeyStatusStrip = new StatusStrip();
        SnapshotStatusLabel = new ToolStripStatusLabel();
        BalanceStatusLabel = new ToolStripStatusLabel();
        ScaleStatusLabel = new ToolStripStatusLabel();
        RenderStatusLabel = new ToolStripStatusLabel();
        RefreshTimer = new System.Windows.Forms.Timer(components);
        SankeyToolTip = new ToolTip(components);
        SankeySaveFileDialog = new SaveFileDialog();
        TopCommandPanel.SuspendLayout();
        SankeyStatusStrip.SuspendLayout();
        SuspendLayout();
        //
        // TopCommandPanel
        //
        TopCommandPanel.BackColor = Color.FromArgb(235, 238, 241);
        TopCommandPanel.Controls.Add(EnthalpyModeRadioButton);
        TopCommandPanel.Controls.Add(ThermalModeRadioButton);
        TopCommandPanel.Controls.Add(ViewModeLabel);
        TopCommandPanel.Controls.Add(ExportHintLabel);
        TopCommandPanel.Controls.Add(ExportButton);
        TopCommandPanel.Controls.Add(ShowValueLabelsCheckBox);
        TopCommandPanel.Controls.Add(AutomaticScaleCheckBox);
        TopCommandPanel.Controls.Add(FreezeButton);
        TopCommandPanel.Controls.Add(LiveStateLabel);
        TopCommandPanel.Dock = DockStyle.Top;
        TopCommandPanel.Location = new Point(0, 0);
        TopCommandPanel.Margin = new Padding(4);
        TopCommandPanel.Name = "TopCommandPanel";
        TopCommandPanel.Size = new Size(1475, 90);
        TopCommandPanel.TabIndex = 0;
        //
        // EnthalpyModeRadioButton
        //
        EnthalpyModeRadioButton.AutoSize = true;
        EnthalpyModeRadioButton.Enabled = false;
        EnthalpyModeRadioButton.Location = new Point(337, 53);
        EnthalpyModeRadioButton.Margin = new Padding(4);
        EnthalpyModeRadioButton.Name = "EnthalpyModeRadioButton";
        EnthalpyModeRadioButton.Size = new Size(249, 24);
        EnthalpyModeRadioButton.TabIndex = 10;
        EnthalpyModeRadioButton.Text = "Longitudinal steam-water enthalpy";
        SankeyToolTip.SetToolTip(EnthalpyModeRadioButton, "Shows the energy transported by water and steam along the circuit.");
        EnthalpyModeRadioButton.UseVisualStyleBackColor = true;
        EnthalpyModeRadioButton.CheckedChanged += ViewModeRadioButton_CheckedChanged;
        //
        // ThermalModeRadioButton
        //
        ThermalModeRadioButton.AutoSize = true;
        ThermalModeRadioButton.Checked = true;
        ThermalModeRadioButton.Location = new Point(117, 53);
        ThermalModeRadioButton.Margin = new Padding(4);
        ThermalModeRadioButton.Name = "ThermalModeRadioButton";
        ThermalModeRadioButton.Size = new Size(208, 24);
        ThermalModeRadioButton.TabIndex = 9;
        ThermalModeRadioButton.TabStop = true;
        ThermalModeRadioButton.Text = "Current thermal distribution";
        ThermalModeRadioButton.UseVisualStyleBackColor = true;
        ThermalModeRadioButton.CheckedChanged += ViewModeRadioButton_CheckedChanged;
        //
        // ViewModeLabel
        //
        ViewModeLabel.AutoSize = true;
        ViewModeLabel.Location = new Point(15, 55);
        ViewModeLabel.Margin = new Padding(4, 0, 4, 0);
        ViewModeLabel.Name = "ViewModeLabel";
        ViewModeLabel.Size = new Size(94, 20);
        ViewModeLabel.TabIndex = 8;
        ViewModeLabel.Text = "Sankey View:";
        //
        // ExportHintLabel
        //
        ExportHintLabel.AutoSize = true;
        ExportHintLabel.ForeColor = Color.DimGray;
        ExportHintLabel.Location = new Point(792, 20);
        ExportHintLabel.Margin = new Padding(4, 0, 4, 0);
        ExportHintLabel.Name = "ExportHintLabel";
        ExportHintLabel.Size = new Size(124, 20);
        ExportHintLabel.TabIndex = 7;
        ExportHintLabel.Text = "Safe PNG / JPG";
        //
        // ExportButton
        //
        ExportButton.Location = new Point(652, 10);
        ExportButton.Margin = new Padding(4);
        ExportButton.Name = "ExportButton";
        ExportButton.Size = new Size(125, 38);
        ExportButton.TabIndex = 6;
        ExportButton.Text = "Export…";
        SankeyToolTip.SetToolTip(ExportButton, "Exports the last accepted frame without capturing controls.");
        ExportButton.UseVisualStyleBackColor = true;
        ExportButton.Click += ExportButton_Click;
        //
        // ShowValueLabelsCheckBox
        //
        ShowValueLabelsCheckBox.AutoSize = true;
        ShowValueLabelsCheckBox.Checked = true;
        ShowValueLabelsCheckBox.CheckState = CheckState.Checked;
        ShowValueLabelsCheckBox.Location = new Point(446, 18);
        ShowValueLabelsCheckBox.Margin = new Padding(4);
        ShowValueLabelsCheckBox.Name = "ShowValueLabelsCheckBox";
        ShowValueLabelsCheckBox.Size = new Size(133, 24);
        ShowValueLabelsCheckBox.TabIndex = 3;
        ShowValueLabelsCheckBox.Text = "Show Values";
        SankeyToolTip.SetToolTip(ShowValueLabelsCheckBox, "Shows or hides power and percentage labels without hiding connections.");
        ShowValueLabelsCheckBox.UseVisualStyleBackColor = true;
        ShowValueLabelsCheckBox.CheckedChanged += ShowValueLabelsCheckBox_CheckedChanged;
        //
        // AutomaticScaleCheckBox
        //
        AutomaticScaleCheckBox.AutoSize = true;
        AutomaticScaleCheckBox.Checked = true;
        AutomaticScaleCheckBox.CheckState = CheckState.Checked;
        AutomaticScaleCheckBox.Location = new Point(277, 18);
        AutomaticScaleCheckBox.Margin = new Padding(4);
        AutomaticScaleCheckBox.Name = "AutomaticScaleCheckBox";
        AutomaticScaleCheckBox.Size = new Size(151, 24);
        AutomaticScaleCheckBox.TabIndex = 2;
        AutomaticScaleCheckBox.Text = "Automatic Scale";
        AutomaticScaleCheckBox.UseVisualStyleBackColor = true;
        AutomaticScaleCheckBox.CheckedChanged += AutomaticScaleCheckBox_CheckedChanged;
        //
        // FreezeButton
        //
        FreezeButton.Location = new Point(128, 10);
        FreezeButton.Margin = new Padding(4);
        FreezeButton.Name = "FreezeButton";
        FreezeButton.Size = new Size(125, 38);
        FreezeButton.TabIndex = 1;
        FreezeButton.Text = "Freeze";
        FreezeButton.UseVisualStyleBackColor = true;
        FreezeButton.Click += FreezeButton_Click;
        //
        // LiveStateLabel
        //
        LiveStateLabel.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
        LiveStateLabel.ForeColor = Color.DarkGreen;
        LiveStateLabel.Location = new Point(15, 20);
        LiveStateLabel.Margin = new Padding(4, 0, 4, 0);
        LiveStateLabel.Name = "LiveStateLabel";
        LiveStateLabel.Size = new Size(102, 20);
        LiveStateLabel.TabIndex = 0;
        LiveStateLabel.Text = "Live";
        LiveStateLabel.TextAlign = ContentAlignment.MiddleLeft;
        //
        // SankeyView
        //
        SankeyView.AccessibleDescription = "Waiting for an accepted energy snapshot…";
        SankeyView.AccessibleName = "Energy-balance Sankey diagram";
        SankeyView.AccessibleRole = AccessibleRole.Graphic;
        SankeyView.BackColor = Color.FromArgb(247, 249, 251);
        SankeyView.Dock = DockStyle.Fill;
        SankeyView.EmptyMessage = "Waiting for an accepted energy snapshot…";
        SankeyView.ForeColor = Color.FromArgb(35, 42, 48);
        SankeyView.Location = new Point(0, 90);
        SankeyView.Margin = new Padding(4);
        SankeyView.Name = "SankeyView";
        SankeyView.Size = new Size(1475, 755);
        SankeyView.TabIndex = 1;
        //
        // SankeyStatusStrip
        //
        SankeyStatusStrip.ImageScalingSize = new Size(20, 20);
        SankeyStatusStrip.Items.AddRange(new ToolStripItem[] { SnapshotStatusLabel, BalanceStatusLabel, ScaleStatusLabel, RenderStatusLabel });
        SankeyStatusStrip.Location = new Point(0, 845);
        SankeyStatusStrip.Name = "SankeyStatusStrip";
        SankeyStatusStrip.Padding = new Padding(1, 0, 18, 0);
        SankeyStatusStrip.Size = new Size(1475, 30);
        SankeyStatusStrip.TabIndex = 2;
        //
        // SnapshotStatusLabel
        //
        SnapshotStatusLabel.Name = "SnapshotStatusLabel";
        SnapshotStatusLabel.Size = new Size(171, 24);
        SnapshotStatusLabel.Text = "Sequence N/A · t=N/A s";
        //
        // BalanceStatusLabel
        //
        BalanceStatusLabel.BorderSides = ToolStripStatusLabelBorderSides.Left;
        BalanceStatusLabel.Name = "BalanceStatusLabel";
        BalanceStatusLabel.Size = new Size(100, 24);
        BalanceStatusLabel.Text = "Balance: N/A";
        //
        // ScaleStatusLabel
        //
        ScaleStatusLabel.BorderSides = ToolStripStatusLabelBorderSides.Left;
        ScaleStatusLabel.Name = "ScaleStatusLabel";
        ScaleStatusLabel.Size = new Size(86, 24);
        ScaleStatusLabel.Text = "Scale N/A";
        //
        // RenderStatusLabel
        //
        RenderStatusLabel.BorderSides = ToolStripStatusLabelBorderSides.Left;
        RenderStatusLabel.Name = "RenderStatusLabel";
        RenderStatusLabel.Size = new Size(1099, 24);
        RenderStatusLabel.Spring = true;
        RenderStatusLabel.Text = "Waiting for update";
        RenderStatusLabel.TextAlign = ContentAlignment.MiddleRight;
        //
        // RefreshTimer
        //
        RefreshTimer.Interval = 200;
        RefreshTimer.Tick += RefreshTimer_Tick;
        //
        // SankeySaveFileDialog
        //
        SankeySaveFileDialog.RestoreDirectory = true;
        SankeySaveFileDialog.Title = "Save Sankey Diagram";
        //
        // SankeyForm
        //
        AutoScaleDimensions = new SizeF(8F, 20F);
        AutoScaleMode = AutoScaleMode.Font;
        ClientSize = new Size(1475, 875);
        Controls.Add(SankeyView);
        Controls.Add(TopCommandPanel);
        Controls.Add(SankeyStatusStrip);
        DoubleBuffered = true;
        Icon = (Icon?)resources.GetObject("$this.Icon");
        Margin = new Padding(4);
        MinimumSize = new Size(1276, 838);
        Name = "SankeyForm";
        Text = "Sankey Energy Balance";
        FormClosed += SankeyForm_FormClosed;
        Shown += SankeyForm_Shown;
        VisibleChanged += SankeyForm_VisibleChanged;
        Resize += SankeyForm_Resize;
        TopCommandPanel.ResumeLayout(false);
        TopCommandPanel.PerformLayout();
        SankeyStatusStrip.ResumeLayout(false);
        SankeyStatusStrip.PerformLayout();
        ResumeLayout(false);
        PerformLayout();
    }

    #endregion
}
