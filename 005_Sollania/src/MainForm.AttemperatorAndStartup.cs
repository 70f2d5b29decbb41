/*
 * Connects the attemperator panel, gauges and operator knobs to the simulation engine. Engine
 * snapshots flow one way into the controls through the presentation helpers. Operator actions flow
 * back as engine commands, and while an attemperator command is pending the panel is disabled so
 * only one is in flight. The constructor prepares controls and the GUI timer. Shown applies the
 * reference profile and starts the engine, and FormClosing cancels the shared token, awaits
 * service shutdown and then closes the form a second time. Every handler checks
 * _synchronizingUiControls or the token so that programmatic updates never echo back as commands.
 */
using System;
using System.Drawing;
using System.Text.Json;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.ComponentModel;
using LicenseManager;
using Sollania.Contracts.Commands;
using Sollania.Contracts.Lifecycle;
using Sollania.Contracts.Snapshots;
using Contracts = Sollania.Contracts;
using Sollania.Contracts.Zonal;
using Engine = Sollania.Engine;
using Mcp = Sollania.Mcp;

namespace Sollania;

/// <summary>
/// Main WinForms surface hosting synchronized physical mimics alongside the traditional instrument console.
/// </summary>
public partial class MainForm : Form
{
    /// <summary>
    /// Called from the constructor after InitializeComponent. It hooks the attemperator handlers,
    /// gives the valve knob a 0–100 % display and shows the configured setpoint before any snapshot
    /// has a value. It then projects the current snapshot so the panel starts consistent with the
    /// engine.
    /// </summary>
    private void ConfigureAttemperatorControls()
    {
        AttemperatorValveKnob.ValueChanged += AttemperatorValveKnob_ValueChanged;
        AttemperatorDevice.DeviceClick += AttemperatorDevice_DeviceClick;
        AttemperatorPidDevice.DeviceClick += AttemperatorPidDevice_DeviceClick;
        AttemperatorValveKnob.DisplayMinimum = 0d;
        AttemperatorValveKnob.DisplayMaximum = 100d;
        AttemperatorValveKnob.ValueFormat = "0.0'%'";
        AttemperatorTemperatureSetpoint.Text = AttemperatorPresentation.TemperatureSetpoint(
            GetActiveZonalConfiguration().Attemperator.TemperatureSetpointKelvin);
        ToolTip.SetToolTip(AttemperatorSprayFlowLabel,
            "Admitted spray water flow [kg/s].");
        ToolTip.SetToolTip(AttemperatorOutletTemperatureLabel,
            "Mixed steam leaving the attemperator [°C].");
        ToolTip.SetToolTip(AttemperatorTemperatureSetpoint,
            "Click to set final steam temperature [°C]. Empty input keeps the configured setpoint.");
        ProjectAttemperator(GetEngineSnapshot());
    }

    /// <summary>
    /// Projects one snapshot onto the attemperator controls. It does nothing once the form is
    /// disposed or shutdown has cancelled the token, so late callbacks cannot touch disposed
    /// controls.
    /// </summary>
    private void ProjectAttemperator(EngineSnapshot snapshot)
    {
        if (IsDisposed || cts.IsCancellationRequested) return;
        // The previous spray visibility is passed back in, so FromSnapshot can decide the new
        // visibility from the prior state as well as from the snapshot.
        AttemperatorPresentation view = AttemperatorPresentation.FromSnapshot(
            snapshot, _attemperatorSprayVisible);
        // Stored for the next projection, and for the spray overlay below.
        _attemperatorSprayVisible = view.SprayVisible;

        AttemperatorDevice.IsOn = view.EnabledCommand;
        AttemperatorPidDevice.IsOn = view.PidEnabled;
        // The ON/OFF device, the PID device and the setpoint share one enabled state. They stay
        // disabled while a command is pending, so the operator cannot queue a second attemperator
        // command.
        AttemperatorDevice.Enabled
            = AttemperatorPidDevice.Enabled
            = AttemperatorTemperatureSetpoint.Enabled
            = view.CanChangeCommand && !_attemperatorCommandPending;
        ProjectKnob(AttemperatorValveKnob,
            ToKnobValue(view.OpeningFraction, 1d, AttemperatorValveKnob),
            view.CanChangeManualOpening && !_attemperatorCommandPending);
        // When the snapshot carries no setpoint, the configured setpoint is shown so the field
        // never goes blank.
        AttemperatorTemperatureSetpoint.Text = AttemperatorPresentation.TemperatureSetpoint(
            view.SetpointKelvin ?? GetActiveZonalConfiguration().Attemperator.TemperatureSetpointKelvin);
        UpdateAttemperatorOverlays(view);

        // Announces a change only when a previous value exists, so the first projection is silent.
        // The status strip must also be empty or still show this panel's last message, so
        // unrelated messages are never overwritten. Example: previous false, now true, strip empty
        // → "Attemperator: ON.".
        if (_lastAttemperatorEnabledCommand.HasValue
            && _lastAttemperatorEnabledCommand.Value != view.EnabledCommand
            && view.CanChangeCommand
            && (string.IsNullOrEmpty(StatusLabel.Text)
                || StatusLabel.Text == _attemperatorStatusMessage))
        {
            _attemperatorStatusMessage = view.EnabledCommand
                ? "Attemperator: ON."
                : "Attemperator: OFF.";
            SetStatusStrip(_attemperatorStatusMessage);
        }
        // Recorded after the comparison so the next projection detects the next transition.
        _lastAttemperatorEnabledCommand = view.EnabledCommand;
    }

    /// <summary>
    /// Refreshes only the two numeric labels, and is skipped while the panel is hidden. It passes
    /// false as the prior spray state and discards the view's spray flag, so it never disturbs
    /// _attemperatorSprayVisible.
    /// </summary>
    private void RefreshAttemperatorLabels(EngineSnapshot snapshot)
    {
        if (!AttemperatorPanel.Visible) return;
        AttemperatorPresentation view = AttemperatorPresentation.FromSnapshot(
            snapshot, false);
        AttemperatorSprayFlowLabel.Text = view.SprayFlow;
        AttemperatorOutletTemperatureLabel.Text = view.OutletTemperature;
    }

    private void UpdateAttemperatorOverlays(AttemperatorPresentation view)
    {
        // The non-short-circuit |= runs both overlay updates even when the first already reported
        // a change. The canvas is then invalidated at most once.
        bool changed = false;
        changed |= UpdateTransparentPngVisible("ATTEMP_CONN", view.ConnectionVisible);
        changed |= UpdateTransparentPngVisible("ATTEMP_SPRAY", view.SprayVisible);
        if (changed) MimicCanvas.Invalidate();
    }

    /// <summary>
    /// Sends the knob position as a fraction of the knob Maximum. For example, Value 90 with
    /// Maximum 200 gives 0.45. It is ignored during programmatic synchronization, while read-only,
    /// and after shutdown has begun.
    /// </summary>
    private async void AttemperatorValveKnob_ValueChanged(object? sender, EventArgs e)
    {
        if (_synchronizingUiControls || AttemperatorValveKnob.ReadOnly || cts.IsCancellationRequested) return;
        await ExecuteUiCommandAsync(new SetAttemperatorManualOpeningCommand(
            AttemperatorValveKnob.Value
            / AttemperatorValveKnob.Maximum)).ConfigureAwait(true);
    }

    /// <summary>
    /// Toggles from the engine's commanded state rather than the button's own state. A snapshot
    /// without attemperator data counts as OFF, so that click requests ON.
    /// </summary>
    private async void AttemperatorDevice_DeviceClick(object? sender, EventArgs e)
    {
        EngineSnapshot snapshot = GetEngineSnapshot();
        await SubmitAttemperatorCommandAsync(new SetAttemperatorEnabledCommand(
            !(snapshot.Attemperator?.EnabledCommand ?? false)), null).ConfigureAwait(true);
    }

    /// <summary>
    /// Same toggle rule for the PID: a missing control block counts as disabled, so the click
    /// requests enabling.
    /// </summary>
    private async void AttemperatorPidDevice_DeviceClick(object? sender, EventArgs e)
    {
        EngineSnapshot snapshot = GetEngineSnapshot();
        await SubmitAttemperatorCommandAsync(new SetAttemperatorPidEnabledCommand(
            !(snapshot.Attemperator?.Control?.PidEnabledCommand ?? false)), null).ConfigureAwait(true);
    }

    /// <summary>
    /// Single path for attemperator commands. Every caller in this file passes a null revision to
    /// the precondition executor. The guards re-read a fresh snapshot, so a command is dropped if
    /// the engine no longer allows changes or another command is still pending.
    /// </summary>
    private async Task SubmitAttemperatorCommandAsync(EngineCommand command, long? revision)
    {
        if (_synchronizingUiControls
            || _attemperatorCommandPending
            || cts.IsCancellationRequested
            || IsDisposed
            || !AttemperatorPresentation.FromSnapshot(GetEngineSnapshot(), false).CanChangeCommand)
        {
            return;
        }

        // The flag is set and projected before awaiting, so the controls disable at once instead
        // of after the engine round trip.
        _attemperatorCommandPending = true;
        ProjectAttemperator(GetEngineSnapshot());
        try
        {
            await ExecuteUiCommandWithPreconditionAsync(command, revision).ConfigureAwait(true);
        }
        finally
        {
            // Cleared in finally so a failed or cancelled command cannot leave the panel disabled.
            // The re-projection is skipped once the form is going away.
            _attemperatorCommandPending = false;
            if (!IsDisposed && !cts.IsCancellationRequested)
                ProjectAttemperator(GetEngineSnapshot());
        }
    }

    /// <summary>
    /// Blank input returns silently, which keeps the configured setpoint as the tooltip promises.
    /// Text is parsed in the current culture into kelvin, and a parse failure leaves a persistent
    /// status message instead of sending a command.
    /// </summary>
    private async Task ApplyAttemperatorSetpointTextAsync(string text)
    {
        if (IsDisposed || cts.IsCancellationRequested || string.IsNullOrWhiteSpace(text)) return;
        if (!AttemperatorPresentation.TryParseSetpoint(text, CultureInfo.CurrentCulture, out double kelvin))
        {
            SetStatusStrip("Steam temperature setpoint must be a finite number between 0 and 800 °C.",
                persistent: true);
            return;
        }
        await SubmitAttemperatorCommandAsync(
            new SetAttemperatorTemperatureSetpointCommand(kelvin), null).ConfigureAwait(true);
    }

    /// <summary>
    /// Synchronizes visible labels, analogue scales and fuel units with the coherent configuration accepted
    /// by the simulation engine. Internal geometry is deliberately left untouched because a user edit may be
    /// cancelled or the candidate may fail deterministic validation.
    /// </summary>
    private void ApplyConfigurationToPresentation(Configuration configuration, ZonalPlantConfiguration zonalConfiguration)
    {
        ArgumentNullException.ThrowIfNull(configuration);
        ArgumentNullException.ThrowIfNull(zonalConfiguration);

        AttemperatorTemperatureSetpoint.Text = AttemperatorPresentation.TemperatureSetpoint(
            zonalConfiguration.Attemperator.TemperatureSetpointKelvin);
        UpdateInformationDisplay(configuration.Information);
        // These fuel settings feed PresentBaseFuelFlow, PresentAssistFuelFlow and the unit texts.
        // They must be stored before the fuel gauges below are scaled.
        _presentedBaseFuelConfiguration = configuration.Fuel.Clone();
        _presentedAssistFuelConfiguration = configuration.FuelAssist.Clone();
        // kg/s × 3.6 gives t/h, so 10 kg/s shows as 36 t/h. The maximum goes through GaugeMaximum
        // so a zero or invalid limit still yields a usable scale.
        GaugeAutoScaler.Apply(
            SteamOutflowGauge,
            zonalConfiguration.Instrumentation.SteamFlowMinimumKgPerSecond * 3.6,
            GaugeMaximum(zonalConfiguration.Instrumentation.SteamFlowMaximumKgPerSecond * 3.6),
            desiredMajorTicks: 11,
            clampSmallOverflow: true,
            unitText: "t/h");
        GaugeAutoScaler.Apply(
            FuelFlowGauge,
            GaugeMaximum(PresentBaseFuelFlow(zonalConfiguration.Combustion.BaseFuel.MaximumMassFlowKgPerSecond)),
            desiredMajorTicks: 11,
            clampSmallOverflow: true,
            unitText: FuelFlowPresentation.UnitText(_presentedBaseFuelConfiguration),
            forceDecimals: 1);
        GaugeAutoScaler.Apply(
            FuelFlowAssistGauge,
            GaugeMaximum(PresentAssistFuelFlow(zonalConfiguration.Combustion.AssistFuel.MaximumMassFlowKgPerSecond)),
            desiredMajorTicks: 11,
            clampSmallOverflow: true,
            unitText: FuelFlowPresentation.UnitText(_presentedAssistFuelConfiguration),
            forceDecimals: 1);
        ApplyPressureGaugeConfiguration(zonalConfiguration.Instrumentation);
        ApplySteamTemperatureGaugeConfiguration(zonalConfiguration);

        // Pressure control counts as configured when the fuel path it drives can flow: the assist
        // fuel when co-firing, otherwise the base fuel. For example, co-firing with an assist
        // maximum of 0 marks it unconfigured.
        _pressurePidConfigured = (configuration.Burner.CoFiringEnabled
            ? zonalConfiguration.Combustion.AssistFuel.MaximumMassFlowKgPerSecond
            : zonalConfiguration.Combustion.BaseFuel.MaximumMassFlowKgPerSecond) > 0.0;
        _levelPidConfigured = zonalConfiguration.Operational.Feedwater.MaximumCommandMassFlowKgPerSecond > 0.0;
        _purgePidConfigured = zonalConfiguration.AuxiliaryEquipment.BlowdownValveMaximumMassFlowKgPerSecond > 0.0;
        // Runs after the three flags are updated, so mode availability reflects the new
        // configuration; the mimic is then rebuilt.
        ProjectControlModeAvailability(GetEngineSnapshot());
        ConfigureMimic();
    }

    /// <summary>
    /// The gauge draws its colour bands in its internal units (Minimum..Maximum) while its labels
    /// show bar gauge. Band limits are therefore mapped linearly. Example: display 0–20 bar with
    /// Maximum 300 gives 15 units per bar, and a green band of 8–12 bar becomes 120–180.
    /// </summary>
    private void ApplyPressureGaugeConfiguration(ZonalInstrumentationConfiguration instrumentation)
    {
        double display_minimum = instrumentation.PressureGaugeDisplayMinimumBarGauge;
        double display_maximum = instrumentation.PressureGaugeDisplayMaximumBarGauge;
        PressureGauge.DisplayMinimum = display_minimum;
        PressureGauge.DisplayMaximum = display_maximum;
        PressureGauge.MajorTicks = instrumentation.PressureGaugeMajorTickCount;
        PressureGauge.MinorTicksPerMajor = instrumentation.PressureGaugeMinorTicksPerMajor;
        PressureGauge.ShowColorRanges = true;
        // Epsilon keeps the division finite when the configured display range is zero or inverted.
        double range_width = Math.Max(Epsilon, display_maximum - display_minimum);
        double scale_per_bar = PressureGauge.Maximum / range_width;
        PressureGauge.GreenRangeStart = (instrumentation.PressureGaugeGreenRangeStartBarGauge - display_minimum) * scale_per_bar;
        PressureGauge.GreenRangeEnd = (instrumentation.PressureGaugeGreenRangeEndBarGauge - display_minimum) * scale_per_bar;
        // The yellow band is collapsed to zero width, so only green and red are drawn.
        PressureGauge.YellowRangeStart = 0d;
        PressureGauge.YellowRangeEnd = 0d;
        PressureGauge.RedRangeStart = (instrumentation.PressureGaugeRedRangeStartBarGauge - display_minimum) * scale_per_bar;
        PressureGauge.RedRangeEnd = (instrumentation.PressureGaugeRedRangeEndBarGauge - display_minimum) * scale_per_bar;
    }

    private void ApplySteamTemperatureGaugeConfiguration(ZonalPlantConfiguration zonalConfiguration)
    {
        // Configuration stores kelvin; the gauge displays °C, so 273.15 is subtracted.
        TemperatureGauge.DisplayMinimum = zonalConfiguration.Instrumentation.SteamTemperatureMinimumKelvin - 273.15;
        TemperatureGauge.DisplayMaximum = zonalConfiguration.Instrumentation.SteamTemperatureMaximumKelvin - 273.15;
    }

    /// <summary>
    /// Presents the configuration identity without fabricating drum, steam or fuel quantities in the visual
    /// mimic. Those values are exclusively supplied by authoritative simulation snapshots.
    /// </summary>
    private void UpdateInformationDisplay(Configuration.InformationConfig information)
    {
        string customer = information.CustomerName.Trim();
        string boilerIdentifier = information.BoilerId.Trim();
        // Trimmed names pick the title. Both present gives "customer - boiler"; only one gives
        // that one; neither gives "Synoptic Diagram". The creation date in the current culture's
        // "G" format is always appended.
        string title = customer.Length > 0 && boilerIdentifier.Length > 0
            ? $"{customer} - {boilerIdentifier}"
            : customer.Length > 0
                ? customer
                : boilerIdentifier.Length > 0 ? boilerIdentifier : "Synoptic Diagram";
        string created = information.CreationDate.ToString("G", CultureInfo.CurrentCulture);
        MimicPanelLabel.Text = $"{title} - {created}";
    }

    /// <summary>
    /// Keeps the wide burner graphics disabled unless the configured primary or co-fired fuel calls for them.
    /// </summary>
    private void EnableConfiguredMimicFlames()
    {
        // Reads a configuration copy so both fuel kinds come from one consistent configuration.
        Configuration configuration = GetActiveConfigurationCopy();
        FuelKind primary = configuration.Fuel.Kind;
        FuelKind assist = configuration.FuelAssist.Kind;
        // The gas burner flame is enabled if either fuel is natural gas or biogas. The bagasse
        // flame is enabled if either fuel is bagasse.
        MimicCanvas.Gas_FlameEnabled = primary == FuelKind.NaturalGas
            || primary == FuelKind.Biogas
            || assist == FuelKind.NaturalGas
            || assist == FuelKind.Biogas;
        MimicCanvas.Bag_FlameEnabled = primary == FuelKind.Bagasse
            || assist == FuelKind.Bagasse;
    }

    /// <summary>
    /// NaN, infinities, zero and negatives all become 1.0, so a gauge never receives an empty or
    /// inverted scale.
    /// </summary>
    private static double GaugeMaximum(double value) => double.IsFinite(value) && value > 0.0 ? value : 1.0;

    private double PresentBaseFuelFlow(double massFlowKgPerSecond) =>
        FuelFlowPresentation.FromMassFlowKgPerSecond(massFlowKgPerSecond, _presentedBaseFuelConfiguration);

    private double PresentAssistFuelFlow(double massFlowKgPerSecond) =>
        FuelFlowPresentation.FromMassFlowKgPerSecond(massFlowKgPerSecond, _presentedAssistFuelConfiguration);

    readonly AirDraftFanRegimeIndicator _vtfRegime = new AirDraftFanRegimeIndicator();
    readonly AirDraftFanRegimeIndicator _vtiRegime = new AirDraftFanRegimeIndicator();
    /// <summary>
    /// Start as true and are recomputed from the limits in ApplyConfigurationToPresentation.
    /// </summary>
    bool _pressurePidConfigured = true;
    bool _levelPidConfigured = true;
    bool _purgePidConfigured = true;
    /// <summary>
    /// Cancelled once in FormClosing. Handlers and projections test it to stop issuing commands
    /// during shutdown, and it is passed to engine startup.
    /// </summary>
    readonly CancellationTokenSource cts = new CancellationTokenSource();
    bool PressureAlarmOn = false, LevelAlarmOn = false, SafetyValveAlarmOn = false;
    bool SuperheaterSafetyValveAlarmOn = false;
    bool QualityAlarmOn = false, AirPreheaterOutletTemperatureAlarmOn = false;
    bool CombustionAirTemperatureAlarmOn = false;
    bool EconomizerTemperatureAlarmOn = false;
    bool SuperheaterTemperatureAlarmOn = false;
    readonly Dictionary<string, Color> _mimicLabelNormalBackColors
        = new Dictionary<string, Color>(StringComparer.Ordinal);
    bool GenLightOn = false, FlmLightOn = false, TdsLightOn = false, FshLightOn = false;
    readonly Queue<double> guiTimeBuffer = new Queue<double>(10);
    readonly Dictionary<string, ChannelScopeForm> _scopeForms = new Dictionary<string, ChannelScopeForm>();
    /// <summary>
    /// Placeholders until MainForm_Shown replaces them with the educational reference profile and
    /// its projection.
    /// </summary>
    Configuration _startupConfiguration = Configuration.Normalize(null);
    ZonalPlantConfiguration _startupZonalConfiguration
        = ZonalEducationalReferenceProfile.CreateDefault();
    Configuration.FuelConfig _presentedBaseFuelConfiguration = Configuration.FuelConfig.CreateBaseDefaults();
    Configuration.FuelConfig _presentedAssistFuelConfiguration = Configuration.FuelConfig.CreateAssistDefaults();
    long _presentedConfigurationRevision = -1L;
    System.Threading.Timer? statusTimer = null;
    /// <summary>
    /// Smallest range width allowed when converting gauge display units.
    /// </summary>
    readonly double Epsilon = 1e-9;
    System.ComponentModel.IContainer? components = null;
    /// <summary>
    /// Both semaphores have a count of one, so each lets a single holder in at a time.
    /// </summary>
    readonly System.Threading.SemaphoreSlim _engineCompositionGate = new System.Threading.SemaphoreSlim(1, 1);
    readonly System.Threading.SemaphoreSlim _configurationTransactionGate = new System.Threading.SemaphoreSlim(1, 1);
    readonly Dictionary<Control, string> _dynamicToolTipText = new Dictionary<Control, string>();
    readonly Queue<Keys> _operationalShortcutQueue = new Queue<Keys>();
    Task _operationalShortcutDrainTask = Task.CompletedTask;

    /// <summary>
    /// Sets up layout, controls and scales, then starts the GUI timer last. Ticks therefore only
    /// arrive once the rest of construction has completed.
    /// </summary>
    public MainForm()
    {
        // This project establishes its "natural" design environment in 96 dpi.
        // Do not let WinForms infer an arbitrary design DPI from an unrelated
        // constructor font, because that can amplify every subsequent scale
        // event: 96 dpi → 120 dpi multiplies an established 425 px field to
        // 531 px, and 120 dpi → 144 dpi multiplies it to 638 px.
        AutoScaleMode = AutoScaleMode.Dpi;
        Font = SystemFonts.MessageBoxFont;

        InitializeComponent();

        // Recomputes the status split whenever the strip lays itself out, and once now for the
        // initial size.
        StatusStrip.Layout += StatusStrip_Layout;
        UpdateStatusStripLayout();
        ConfigureOperationalKeyboardShortcuts();
        ConfigureAttemperatorControls();

        ToolTip.SetToolTip(AutoSpeedFansDevice,
            "SPD: automatic VTF/VTI speed when ON; manual speed knobs when OFF.");
        ToolTip.SetToolTip(AirCtrDevice,
            "AFR: automatic burner air dampers and air/fuel coordination. Fan speed mode is selected with SPD.");
        ToolTip.SetToolTip(VtfSpeedKnob,
            "VTF speed (% of reference). Manual: command; automatic: effective speed.");
        ToolTip.SetToolTip(VtiSpeedKnob,
            "VTI speed (% of reference). Manual: command; automatic: effective speed.");
        ToolTip.SetToolTip(VtfSpeedLabel, "VTF effective speed (% of reference).");
        ToolTip.SetToolTip(VtiSpeedLabel, "VTI effective speed (% of reference).");
        ProjectControlModeAvailability(GetEngineSnapshot());
        PidTargetPressure.Text = $"{0.0:F2} bar";
        FeedwaterPumpDischargePressure.Text = $"{0.0:F2} bar";

        LoadAreaClicked();
        GuiSupportClass.NormalizeButtons(this, StatusStrip);
        // Convert.ToChar requires the culture's decimal separator to be exactly one character,
        // otherwise it throws.
        GuiSupportClass.DecimalSeparator = Convert.ToChar(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator, CultureInfo.CurrentCulture);

        Text = new Base64DecoderX(SupportClass.xSName).Get() + " - " + new Base64DecoderX(SupportClass.xLName).Get() + " - " + new Base64DecoderX(LicensesClass.xDemo).Get();

        // Gauges and bars get a 0–300 internal scale and a zero reading until configuration and
        // snapshots arrive. Pressure colour bands are computed against this Maximum.
        FuelFlowGauge.Minimum = 0;
        FuelFlowGauge.Maximum = 300;
        FuelFlowGauge.Value = 0;
        FuelFlowAssistGauge.Minimum = 0;
        FuelFlowAssistGauge.Maximum = 300;
        FuelFlowAssistGauge.Value = 0;
        PressureGauge.Minimum = 0;
        PressureGauge.Maximum = 300;
        PressureGauge.Value = 0;
        TemperatureGauge.Minimum = 0;
        TemperatureGauge.Maximum = 300;
        TemperatureGauge.Value = 0;

        QualityGlobalBar.Minimum = 0;
        QualityGlobalBar.Maximum = 300;
        QualityGlobalBar.Value = 0;
        QualityOutletBar.Minimum = 0;
        QualityOutletBar.Maximum = 300;
        QualityOutletBar.Value = 0;

        // The tube's false limits are kept equal to its real limits.
        WaterLevelTube.Maximum = 100;
        WaterLevelTube.Minimum = -100;
        WaterLevelTube.FalseMaximum = WaterLevelTube.Maximum;
        WaterLevelTube.FalseMinimum = WaterLevelTube.Minimum;
        WaterLevelTube.Value = -200;

        QtoWaterBar.Minimum = 0;
        QtoWaterBar.Maximum = 300;
        QtoWaterBar.Value = 0;
        QCombBar.Minimum = 0;
        QCombBar.Maximum = 300;
        QCombBar.Value = 0;
        ProdRateBar.Minimum = 0;
        ProdRateBar.Maximum = 300;
        ProdRateBar.Value = 0;

        DirectBoilerEfficiencyGauge.Minimum = 0;
        DirectBoilerEfficiencyGauge.Maximum = 300;
        DirectBoilerEfficiencyGauge.Value = 0;

        SteamOutflowGauge.Minimum = 0;
        SteamOutflowGauge.Maximum = 300;
        SteamOutflowGauge.Value = 0;

        simDt = 0.02;
        // One CSV path per session, stamped with local start time in the working directory.
        csvPath = Path.Combine(Environment.CurrentDirectory, $"SteamSimulation_{DateTime.Now:yyyyMMdd_HHmmss}.csv");

        // The panel manager must exist before MainForm_Load calls LoadLayout and FormClosing calls
        // SaveLayout.
        _panelManager = CreatePanelManager();
        _panelManager.InitializeMovablePanels();

        guiTimer = new System.Windows.Forms.Timer();
        guiTimer.Interval = GuiIntervalMs;
        guiTimer.Tick += GuiTimer_Tick;
        guiTimer.Start();
    }

    /// <summary>
    /// Scales explicitly after base loading, then redistributes the status strip, since scaling
    /// changes the fixed label widths.
    /// </summary>
    protected override void OnLoad(EventArgs e)
    {
        base.OnLoad(e);
        PerformAutoScale();
        UpdateStatusStripLayout();
    }

    private void StatusStrip_Layout(object? sender, LayoutEventArgs e) => UpdateStatusStripLayout();

    /// <summary>
    /// Distributes the central status-strip band between its two label fields after the parent has
    /// established the real StatusStrip width. ToolStripStatusLabel margins consume horizontal space,
    /// so they are subtracted before the remaining width is split.
    /// </summary>
    private void UpdateStatusStripLayout()
    {
        // Setting the label widths raises StatusStrip.Layout, which calls back here. The flag
        // stops that recursion, and a zero width before layout is ignored.
        if (_updatingStatusStripLayout || StatusStrip.IsDisposed) return;

        var displayRectangle = StatusStrip.DisplayRectangle;
        if (displayRectangle.Width <= 0) return;

        int externalFixedWidth =
            RunTimeLabel.Width + RunTimeLabel.Margin.Horizontal
            + SimTimeLabel.Width + SimTimeLabel.Margin.Horizontal
            + GuitimeLabel.Width + GuitimeLabel.Margin.Horizontal;
        int internalWidth = Math.Max(0,
            displayRectangle.Width - externalFixedWidth
            - StatusLabel.Margin.Horizontal - StatusStripSpacerLabel.Margin.Horizontal);
        // Integer halving gives any odd pixel to the right field. For example, width 1000, fixed
        // labels 300 and margins 12 leave 688, split 344/344; 689 would give 344/345.
        int leftWidth = internalWidth / 2;
        int rightWidth = internalWidth - leftWidth;

        _updatingStatusStripLayout = true;
        try
        {
            if (StatusLabel.Width != leftWidth) StatusLabel.Width = leftWidth;
            if (StatusStripSpacerLabel.Width != rightWidth) StatusStripSpacerLabel.Width = rightWidth;
        }
        finally
        {
            _updatingStatusStripLayout = false;
        }
    }

    private void MainForm_Load(object sender, EventArgs e)
    {
        // Apply saved panel layout
        _panelManager.LoadLayout();
    }

    private async void MainForm_Shown(object? sender, EventArgs e)
    {
        ToolTip.SetToolTip(OptionsBt, "Show options panel...");

        // Present the educational reference profile before the engine starts.
        _startupZonalConfiguration = ZonalEducationalReferenceProfile.CreateDefault();
        _startupConfiguration = Engine.Hosting.OperationalConfigurationProjection.Create(_startupZonalConfiguration);
        ApplyConfigurationToPresentation(_startupConfiguration, _startupZonalConfiguration);

        OptionsPanel.BringToFront();

        LicensesClass.WriteLicenseFile(LicensesClass.UsageLicenseFileName, LicensesClass.xUsageLicense);
        LicensesClass.WriteLicenseFile(LicensesClass.ThirdLicenseFileName, LicensesClass.xThirdLicense);

        bool startTmr = false;

        // Animation/history updates are independent of simulation existence.
        startTmr = true;
        using (LicenseWarningForm licenseForm = new LicenseWarningForm())
        {
            if (licenseForm.ShowDialog() != DialogResult.OK) Close();

            if (startTmr)
            {
                try
                {
                    // Start the autonomous snapshot producer immediately after the window is shown.
                    await EnsureSimulationEngineAsync(cts.Token).ConfigureAwait(true);
                    // After startup the controls are synchronized from the first snapshot.
                    // Failures are shown in the status strip because an exception escaping this
                    // async void handler would not reach a caller.
                    SynchronizeUiControlsFromEngineSnapshot(GetEngineSnapshot());
                }
                catch (Exception exception)
                {
                    SetStatusStrip("Simulation engine could not start: " + exception.Message, persistent: true);
                }
            }
        }
    }

    private async void MainForm_FormClosing(object? sender, FormClosingEventArgs e)
    {
        // The first request is held back while the simulation services shut down;
        // once that has finished the form closes itself again.
        if (_mcpShutdownCompleted)
            return;

        // The close is cancelled while services shut down. Requests that arrive during shutdown
        // are cancelled and ignored, and the final Close() passes straight through once
        // _mcpShutdownCompleted is set.
        e.Cancel = true;
        if (_mcpShutdownStarted)
            return;

        _mcpShutdownStarted = true;
        // Cancelled first so pending handlers and projections stop before the services go away.
        cts.Cancel();
        DisposeSankeyWindow();
        await ShutdownSimulationServicesAsync();
        // Layout is saved and the panel manager disposed only after the services have stopped.
        _panelManager.SaveLayout();
        _panelManager.Dispose();
        _zonalTelemetryForm?.Dispose();
        _airGasNetworkForm?.Dispose();
        _mcpShutdownCompleted = true;
        Close();
    }

    private async void ShowConfigBt_Click(object? sender, EventArgs e)
    {
        // Close the small options launcher before presenting a large, independent configuration owner.
        HideOptionsPanel();
        // Let WinForms repaint the launcher removal before showing another top-level form.
        Application.DoEvents();

        try
        {
            // Makes sure an engine exists, then opens a modeless editor seeded with the active
            // configuration plus the snapshot's revision and lifecycle. Candidate validation goes
            // through ValidateZonalConfigurationFromEditorAsync. Any failure is reported in the
            // status strip.
            await EnsureSimulationEngineAsync(cts.Token).ConfigureAwait(true);
            EngineSnapshot snapshot = GetEngineSnapshot();
            var configForm = new ZonalConfigForm(
                GetActiveZonalConfiguration(), snapshot.ConfigurationRevision, snapshot.Lifecycle, false)
            {
                ValidateCandidateAsync = ValidateZonalConfigurationFromEditorAsync
            };
            configForm.Show(this);
        }
        catch (Exception exception)
        {
            SetStatusStrip("Zonal configuration editor could not open: " + exception.Message, persistent: true);
        }
    }

    private void AboutBt_Click(object? sender, EventArgs e)
    {
        // Show the independent modal over the live main surface rather than inside the launcher panel.
        HideOptionsPanel();
        // Same repaint step as the configuration button before the modal opens.
        Application.DoEvents();

        var aboutForm = new AboutForm();
        aboutForm.ShowDialog(this);
    }

    private async void FuelFlowKnob_Scroll(object? sender, EventArgs e)
    {
        await SubmitBaseFuelFromUiAsync().ConfigureAwait(true);
    }

    /// <summary>
    /// Converts the external base-fuel knob into the internal actuator command and submits it
    /// asynchronously. Programmatic synchronization is deliberately non-recursive.
    /// </summary>
    private Task SubmitBaseFuelFromUiAsync()
    {
        if (_synchronizingUiControls || FuelFlowBaseKnob.ReadOnly) return Task.CompletedTask;
        // Reads limits from the current snapshot, so the knob always scales against the engine's
        // present maximum.
        EngineOperatingLimitsSnapshot limits = GetEngineSnapshot().OperatingLimits;
        double value = FuelCommandFromKnob(FuelFlowBaseKnob,
            limits.MaximumBaseFuelFlowKgPerSecond);
        return SubmitActuatorAsync(EngineActuatorId.FuelFlowBase, value);
    }

    private async void FuelFlowAssistKnob_ValueChanged(object? sender, EventArgs e)
    {
        // Mirrors the base-fuel path, but scales against the assist-fuel maximum.
        if (_synchronizingUiControls || FuelFlowAssistKnob.ReadOnly) return;
        EngineOperatingLimitsSnapshot limits = GetEngineSnapshot().OperatingLimits;
        double value = FuelCommandFromKnob(FuelFlowAssistKnob, limits.MaximumAssistFuelFlowKgPerSecond);
        await SubmitActuatorAsync(EngineActuatorId.FuelFlowAssist, value).ConfigureAwait(true);
    }

    /// <summary>
    /// Maps the knob's position within its own range onto the actuator limit. Example: knob range
    /// 0–100 at 25 with a 2 kg/s limit gives 0.25 × 2 = 0.5 kg/s. The clamp keeps readings outside
    /// the knob range between zero and the limit.
    /// </summary>
    private static double FuelCommandFromKnob(CircularKnob knob, double maximumMassFlowKgPerSecond)
    {
        ArgumentNullException.ThrowIfNull(knob);
        // Non-configured fuel path: the actuator limit is exactly zero, so the
        // operator knob stays inert.
        if (!double.IsFinite(maximumMassFlowKgPerSecond) || maximumMassFlowKgPerSecond <= 0.0) return 0.0;

        double normalized = Math.Clamp((knob.Value - knob.Minimum) / (knob.Maximum - knob.Minimum), 0.0, 1.0);
        return normalized * maximumMassFlowKgPerSecond;
    }

    private async void AirFlowKnob_ValueChanged(object? sender, EventArgs e)
    {
        if (_synchronizingUiControls || AirFlowKnob.ReadOnly) return;
        // The knob fraction of Maximum becomes the bagasse air damper opening, for example 150 of
        // 300 → 0.5.
        double value = AirFlowKnob.Value / AirFlowKnob.Maximum;
        await SubmitActuatorAsync(EngineActuatorId.BagasseAirDamperOpening, value).ConfigureAwait(true);
    }

    private async void AirFlowAssistKnob_ValueChanged(object? sender, EventArgs e)
    {
        if (_synchronizingUiControls || AirFlowAssistKnob.ReadOnly) return;
        // Same fraction rule, sent to the gas air damper opening.
        double value = AirFlowAssistKnob.Value / AirFlowAssistKnob.Maximum;
        await SubmitActuatorAsync(EngineActuatorId.GasAirDamperOpening, value).ConfigureAwait(true);
    }

    private async void AirCtrDevice_CheckedChanged(object? sender, EventArgs e)
    {
        if (_synchronizingUiControls) return;
        bool automatic = !AirCtrDevice.IsOn;
        // Sends either a single command enabling air/gas automatic, or one batch that disables
        // oxygen trim and air/gas automatic together in one command.
        EngineCommand command = automatic
            ? new SetControlModeCommand(EngineControlModeId.AirGasAutomatic, true)
            : new SetControlModesBatchCommand(
                new[]
                {
                    new EngineControlModeValue(EngineControlModeId.OxygenTrim, false),
                    new EngineControlModeValue(EngineControlModeId.AirGasAutomatic, false)
                });
        await ExecuteUiCommandAsync(command).ConfigureAwait(true);
    }

    private async void SteamValveKnob_Scroll(object? sender, EventArgs e)
    {
        if (_synchronizingUiControls || SteamValveKnob.ReadOnly) return;
        // Fraction of Maximum sent as the steam valve opening; ignored while synchronizing or
        // read-only.
        double value = SteamValveKnob.Value / SteamValveKnob.Maximum;
        await SubmitActuatorAsync(EngineActuatorId.SteamValveOpening, value).ConfigureAwait(true);
    }
}
