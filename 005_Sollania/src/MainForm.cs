/*
 * Fan and air/gas network presentation logic for the main simulator window, declared alongside its
 * timing constants, indicator thresholds, presentation state and designer controls. On each engine
 * snapshot, RefreshAirFan and RefreshDraftFan move the fan knobs to the engine's commanded or
 * effective speed and fill in the pressure-rise labels and tooltips from the zonal air/gas
 * network. While the knobs are moved from a snapshot, _synchronizingUiControls is raised, so the
 * knob and device-click handlers do not send those moves back to the engine as commands. A knob
 * moved by the user goes through SubmitFanSpeedAsync, which turns the knob position into a speed
 * ratio limited by the configured fan range and then submits it as an actuator command. The fan
 * automatic-mode toggle and the separate air/gas network window both read from GetEngineSnapshot()
 * at the moment they are used.
 */
using Sollania.Contracts.Commands;
using Sollania.Contracts.Lifecycle;

namespace Sollania;

public partial class MainForm : Form
{
	// ================= Simulation =================
	private const int SimIntervalMs = 20;     // ms  (simulation tick)
	private const int GuiIntervalMs = 50;     // ms  (~20 Hz GUI update)
	private const double FlameIndicatorMinimumReleasedPowerKw = 10d;
	private const double GenerationIndicatorMinimumEvaporationMassFlowKgPerSecond = 0.05;
	/// <summary>
	/// The supply indicator thresholds differ: the on value is 0.01 kg/s and the off value is 0.005
	/// kg/s, leaving a 0.005 kg/s band between them.
	/// </summary>
	private const double SupplyIndicatorOnMassFlowKgPerSecond = 0.01;
	private const double SupplyIndicatorOffMassFlowKgPerSecond = 0.005;

	/// <summary>
	/// Created on first use by ShowAirGasNetwork and created again once the previous window has
	/// been disposed, so it may refer to a closed window until then.
	/// </summary>
	private AirGasNetworkForm? _airGasNetworkForm;
	private bool _attemperatorCommandPending;
	private bool _attemperatorSprayVisible;
	private bool? _lastAttemperatorEnabledCommand;
	private string _attemperatorStatusMessage;
	/// <summary>
	/// The 1000.0 divisor forces floating-point division: 20 / 1000.0 gives 0.02 s, while integer
	/// division would give 0.
	/// </summary>
	private readonly double simDt = SimIntervalMs / 1000.0;     // s
	private bool _mimicAlarmVisualStateDirty = true;

	private int _guiTickCounter;
	private readonly string csvPath;
	private bool headerWritten;
	private readonly System.Windows.Forms.Timer guiTimer;

	// ================= Panel management =================
	private readonly PanelManagerClass _panelManager;

	private bool _updatingStatusStripLayout;

	// ================= Designer-generated fields (declared manually) =================

	private Button StartBt;
	private Button PauseResumeBt;
	private Label QToWaterLabel;
	private Label TotalMassLabel;
	private Label label15;
	private Label QualityGlobalLabel;
	private StatusStrip StatusStrip;
	private ToolStripStatusLabel StatusLabel;
	private Label SteamFlowLabel;
	private CheckBox SaveDataCheck;
	private Label WaterFeedLabel;
	private CustomProgressBar QualityGlobalBar;
	private Label label25;
	private CheckBox AutoConsumptionCheck;
	private Label PidTargetPressure;
	private Label WaterPurgeLabel;
	private Label ProdRateLabel;
	private Label label31;
	private ToolStripStatusLabel RunTimeLabel;
	private ToolStripStatusLabel SimTimeLabel;
	private Button ShowConfigBt;
	private Button McpServerBt;
	private CustomProgressBar QtoWaterBar;
	private Label FuelFlowBaseLabel;
	private CustomProgressBar QCombBar;
	private CustomProgressBar QualityOutletBar;
	private Label EffOutBaseLabel;
	private Label EtaCombLabel;
	private Label label2;
	private Label QCombLabel;
	private CustomProgressBar ProdRateBar;
	private Label label3;
	private Label label4;
	private Label label5;
	private Label label6;
	private Label QualityOutletLabel;
	private Label label7;
	private Label FuelPowerLabel;
	private Label SteamRecondLabel;
	private Label label11;
	private Label SteamDeliverableLabel;
	private Label label16;
	private Label SteamDeliveredLabel;
	private Label label19;
	private Label SteamShortfallLabel;
	private Label label21;
	private Label CarryoverLabel;
	private Label label18;
	private ToolTip ToolTip;

	private Label WaterTrueLevelLabel;
	private Label label20;
	private Label LastO2DryLabel;
	private Label label23;
	private Label LastCO2DryLabel;
	private Label label32;
	private Label SuperheaterDutyLabel;
	private Label Evaporator2DutyLabel;
	private Label label36;
	private Label BlowdownHeatLossLabel;
	private Label label34;
	private Label ZoneEnvelopeLossLabel;
	private Label label33;
	private Label label22;
	private Label label35;
	private Label Zone1EnvelopeStorageRateLabel;
	private Label label37;
	private Label TotalBoilerEnergyLossLabel;
	private Label label40;
	private Label TotalWorkingFluidDutyLabel;
	private Label DrumMetalEnvironmentLossCaptionLabel;
	private Label DrumMetalEnvironmentLossLabel;
	private Label label39;
	private Label EconRecoveredDutyLabel;
	private Label label46;
	private Label EconHotInTemperatureLabel;
	private Label label48;
	private Label EconHotOutTemperatureLabel;
	private Label ClampEconLabel;
	private Label ClampStackLabel;
	private Label ClampWallLabel;
	private Label ClampEvapLabel;
	private Label label49;
	private Label label47;
	private Label label45;
	private Label label41;
	private Label EconEffectivenessLabel;
	private Label label51;
	private Label label57;
	private Label label53;
	private Label ChEffLabel;
	private Label MdotFuelLabel;
	private Label MdotAirLabel;
	private Label label50;
	private Label LambdaEffLabel;
	private Label label52;
	private Label SteamAccumRateLabel;
	private RadialGauge PressureGauge;
	private RadialGauge FuelFlowGauge;
	private ToolStripStatusLabel GuitimeLabel;
	private ToolStripStatusLabel StatusStripSpacerLabel;
	private Label label58;
	private Label ClampFlameLabel;
	private Label label60;
	private Label EconColdOutTemperatureLabel;
	private Label label61;
	private LevelTube WaterLevelTube;
	private Label label8;
	private Label LiquidMassLabel;
	private Label label26;
	private Label WaterIndicLevelLabel;
	private Label Evaporator1DutyLabel;
	private Label label62;
	private Label SHxoutLabel;
	private Label label66;
	private Label ClampSuperLabel;
	private Label label63;
	private Panel PressureGaugePanel;
	private Label PressureGaugePanelLabel;
	private Panel OptionsPanel;
	private Panel FuelFlowGaugePanel;
	private Label FuelFlowGaugePanelLabel;
	private Panel CombustionPanel;
	private Label CombustionPanelLabel;
	private Panel PowerPanel;
	private Label PowerPanelLabel;
	private Panel QualityPanel;
	private Label QualityPanelLabel;
	private Panel ConsumptionPanel;
	private Label ConsumptionPanelLabel;
	private Label RemotePlantConnectionLabel;
	private Label FactoryBoundaryPressureLabel;
	private Label FactoryBoundaryAuthorityLabel;
	private Panel ProductionPanel;
	private Label ProductionPanelLabel;
	private Panel DirectBoilerEfficiencyPanel;
	private Label DirectBoilerEfficiencyPanelLabel;
	private Panel EconomizerPanel;
	private Label EconomizerPanelLabel;
	private Panel ClampsPanel;
	private Label ClampsPanelLabel;
	private Panel BoilerEnergyLossesPanel;
	private Label BoilerEnergyLossesPanelLabel;
	private Panel ThermalDutiesPanel;
	private Label ThermalDutiesPanelLabel;
	private Panel WaterLevelPanel;
	private Label WaterLevelPanelLabel;
	private Panel TransientPanel;
	private Label TransientPanelLabel;
	private Label label59;
	private Label Zone2EnvelopeStorageRateLabel;
	private Label label56;
	private Label AirPreheaterLineStorageRateLabel;
	private RadialGauge DirectBoilerEfficiencyGauge;
	private Panel SteamOutflowGaugePanel;
	private RadialGauge SteamOutflowGauge;
	private Label SteamOutflowGaugePanelLabel;
	private Button PanelVisibilityBt;
	private ContextMenuStrip VisibilityMenu;
	private Panel TemperatureGaugePanel;
	private RadialGauge TemperatureGauge;
	private Label TemperatureGaugePanelLabel;
	private CautionLight PressureAlarm;
	private Panel AlarmsPanel;
	private CautionLight LevelAlarm;
	private Label AlarmsPanelLabel;
	private CautionLight SafetyValveAlarm;
	private CautionLight GenLight;
	private Label label10;
	private Label HeaderLineDeltaPLabel;
	private Label HeaderBackPressureLabel;
	private Label label67;
	private Label label55;
	private Label label68;
	private Label label69;
	private Label HeaderMdotOutText;
	private Label HeaderMdotInText;
	private Button OptionsBt;
	private Panel AirPreheaterPanel;
	private Label AphColdOutTemperatureLabel;
	private Label AirPreheaterPanelLabel;
	private Label label72;
	private Label label73;
	private Label AphRecoveredDutyLabel;
	private Label AphHotOutTemperatureLabel;
	private Label label76;
	private Label label77;
	private Label label79;
	private Label AphHotInTemperatureLabel;
	private Label AphColdInTemperatureLabel;
	private Label label70;
	private Label ClampAirPreLabel;
	private Label RecoveryFeedbackStorageRateLabel;
	private Label label75;
	private Label label78;
	private Label RecoveryChemicalInputFractionLabel;
	private Label label86;
	private Label label83;
	private Label StackExhaustSensiblePowerLabel;
	private Label AppliedRecoveredHeatPowerLabel;
	private Label label71;
	private Label EconomizerLineStorageRateLabel;
	private Label AirPreheaterRecoveryShareLabel;
	private Label HeatRecoveryPanelLabel;
	private Panel HeatRecoveryPanel;
	private Label label82;
	private Label label85;
	private Label HeatRecoveryInletPowerLabel;
	private Label HeatRecoveryInletFractionLabel;
	private Label label89;
	private Label label90;
	private Label label91;
	private Label TotalRecoveredHeatPowerLabel;
	private Label EconomizerRecoveryShareLabel;
	private CautionLight FlmLight;
	private CircularKnob FuelFlowBaseKnob;
	private CircularKnob SteamValveKnob;
	private Label SteamFlowTHLabel;
	private CircularKnob WaterFeedKnob;
	private CircularKnob WaterPurgeKnob;
	private Panel TdsPanel;
	private Label label27;
	private Label TdsQblowEffLabel;
	private Label TdsPanelLabel;
	private Label label81;
	private Label TdsPpmLabel;
	private Label label88;
	private Label TdsQaLabel;
	private Label label93;
	private Label label95;
	private Label TdsQblowSSLabel;
	private Label TdsCondLabel;
	private Label label28;
	private Label TdsCarryoverLiqLabel;
	private CautionLight TdsLight;
	private Label label17;
	private Label StackExhaustLossLabel;
	private Button SnapshotBt;
	private Button SankeyBt;
	private Label label74;
	private Label SteamWaterInventoryStorageRateLabel;
	private Label DrumMetalStorageCaptionLabel;
	private Label DrumMetalStorageRateLabel;
	private Label label29;
	private Label Zone1WaterwallsMetalStorageRateLabel;
	private Label LastFgMdotLabel;
	private Label label80;
	private Label LastFgVdotLabel;
	private Label label84;
	private CircularKnob MoistureKnob;
	private Panel FuelMoisturePanel;
	private Label MoistureValueLabel;
	private Label FuelMoisturePanelLabel;
	private Panel MimicPanel;
	private Label MimicPanelLabel;
	private MimicCanvas MimicCanvas;
	private Button ZonalTelemetryBt;
	private ZonalTelemetryForm? _zonalTelemetryForm;
	private CheckBox MimicAreasCheck;
	private CheckBox AutoMoistureCheck;
	private Panel WaterFeedValvePanel;
	private Label WaterFeedValvePanelLabel;
	private Panel WaterPurgeValvePanel;
	private Label WaterPurgeValvePanelLabel;
	private Panel ConsumptionValvePanel;
	private Label ConsumptionValvePanelLabel;
	private Panel FuelValvePanel;
	private Label FuelValvePanelLabel;
	private Panel IndicatorsPanel;
	private Label IndicatorsPanelLabel;
	private Button AboutBt;
	private CautionLight FshLight;
	private CautionLight QualityAlarm;
	private Panel AirValvePanel;
	private Label AirFlowLabel;
	private Label AirValvePanelLabel;
	private CircularKnob AirFlowKnob;


	private DeviceLight PressPidDevice;
	private DeviceLight PurgePidDevice;
	private DeviceLight LevelPidDevice;
	private Label label9;
	private Label label1;
	private Panel ControlsPanel;
	private Label ControlsPanelLabel;
	private Label label12;
	private DeviceLight AirCtrDevice;
	private Label EconColdInTemperatureLabel;
	private Label label14;
	private Button OpenScopesBt;
	private Panel FuelValveAssistPanel;
	private Label EffOutAssistLabel;
	private Label FuelFlowAssistLabel;
	private Label FuelValveAssistPanelLabel;
	private CircularKnob FuelFlowAssistKnob;
	private Panel AirValveAssistPanel;
	private Label AirFlowAssistLabel;
	private Label AirValveAssistPanelLabel;
	private CircularKnob AirFlowAssistKnob;
	private Panel FuelFlowGaugeAssistPanel;
	private Label FuelFlowGaugeAssistPanelLabel;
	private RadialGauge FuelFlowAssistGauge;
	private CheckBox LossesUnitCheckBox;
	private Label UnreleasedChemicalEnergyLabel;
	private Label label13;
	private Label label30;
	private Label StackShellStorageRateLabel;
	private Label SteamToFuelRatioLabel;
	private Label label38;
	private Label EconMinimumApproachLabel;
	private Label label43;
	private Label EconRecoveryShareLabel;
	private Label label54;
	private Label AphRecoveryShareLabel;
	private Label label44;
	private Label AphEffectivenessLabel;
	private Label label65;
	private Label label87;
	private Label AphMinimumApproachLabel;
	private Label label24;
	private Label Evaporator2MetalStorageRateLabel;
	private Label FeedwaterPumpDischargePressure;
	private DeviceLight FeedwaterPumpDevice;
	private Label label42;
	private Panel AttemperatorPanel;
	private Label AttemperatorOutletTemperatureLabel;
	private Label AttemperatorSprayFlowLabel;
	private CircularKnob AttemperatorValveKnob;
	private Label AttemperatorPanelLabel;
	private Label label94;
	private Label AttemperatorTemperatureSetpoint;
	private DeviceLight AttemperatorPidDevice;
	private Label label64;
	private DeviceLight AttemperatorDevice;
	private CautionLight LtpLight;
	private Panel DraftFanPanel;
	private Label VtiSpeedLabel;
	private Label DraftFanPanelLabel;
	private CircularKnob VtiSpeedKnob;
	private Button AirGasPressurePanelBt;
	private Label label92;
	private DeviceLight OxygenTrimDevice;
	private Panel AirFanPanel;
	private Label VtfSpeedLabel;
	private Label AirFanPanelLabel;
	private CircularKnob VtfSpeedKnob;
	private Label label96;
	private Label EconHotInPressureLabel;
	private Label label98;
	private Label EconHotOutPressureLabel;
	private Label AphHotOutPressureLabel;
	private Label label100;
	private Label label97;
	private Label AphHotInPressureLabel;
	private CautionLight FlameoutAlarm;
	private Label label99;
	private DeviceLight AutoSpeedFansDevice;
	private CautionLight SupLight;
	/// <summary>
	/// Hides the options panel first, then opens or raises the air/gas network window.
	/// </summary>
	private void AirGasPressurePanelBt_Click(object? sender, EventArgs e)
	{
		HideOptionsPanel();
		ShowAirGasNetwork();
	}

	/// <summary>
	/// The window is reused while it is still alive, and a new one is built only when it is null or
	/// disposed. The current snapshot is pushed before Show, so the window already has data when it
	/// first appears. Show(this) makes the main form its owner. When the window is already visible,
	/// only BringToFront runs.
	/// </summary>
	private void ShowAirGasNetwork()
	{
		if (_airGasNetworkForm is null || _airGasNetworkForm.IsDisposed) _airGasNetworkForm = new AirGasNetworkForm();
		_airGasNetworkForm.UpdateSnapshot(GetEngineSnapshot());
		if (!_airGasNetworkForm.Visible) _airGasNetworkForm.Show(this);
		_airGasNetworkForm.BringToFront();
	}

	/// <summary>
	/// Toggles fan automatic mode by sending the negation of the flag in the current snapshot. The
	/// click is ignored while controls are being synchronized from engine state.
	/// ConfigureAwait(true) brings the continuation back to the UI thread.
	/// </summary>
	private async void AutoSpeedFansDevice_DeviceClick(object? sender, EventArgs e)
	{
		if (_synchronizingUiControls) return;
		await ExecuteUiCommandAsync(new SetControlModeCommand(
			EngineControlModeId.FanSpeedAutomatic,
			!GetEngineSnapshot().ControlModes.FanSpeedAutomaticEnabled)).ConfigureAwait(true);
	}

	/// <summary>
	/// A knob becomes read-only in any of three cases: the fan maximum is NaN, infinite or not
	/// above zero; the lifecycle is neither Running nor Paused; or fan speeds are under automatic
	/// control. For example, a maximum of 0 makes the knob read-only whatever the lifecycle.
	/// </summary>
	private static void ProjectFanSpeedAccess(Contracts.Snapshots.EngineSnapshot snapshot, CircularKnob knob, double maximum)
	{
		knob.ReadOnly = !double.IsFinite(maximum) || maximum <= 0d ||
			snapshot.Lifecycle is not (EngineLifecycleState.Running or EngineLifecycleState.Paused) ||
			snapshot.ControlModes.FanSpeedAutomaticEnabled;
	}


	/// <summary>
	/// Projects the fan whose telemetry is keyed as "ForcedDraftFan" (shown as "VTF") onto
	/// VtfSpeedKnob, using the forced-draft limit, command and effective speed.
	/// </summary>
	private void RefreshAirFan(Contracts.Snapshots.EngineSnapshot snapshot)
	{
		RefreshFanSpeed(snapshot, VtfSpeedKnob, snapshot.OperatingLimits.MaximumForcedDraftSpeedRatio,
			snapshot.Actuators.ForcedDraftSpeedCommand, snapshot.Actuators.ForcedDraftSpeedEffective);
        RefreshFanTelemetry(snapshot, VtfSpeedKnob, VtfSpeedLabel, "ForcedDraftFan", "VTF");
	}
	/// <summary>
	/// Same path as RefreshAirFan, but for the induced-draft fan ("InducedDraftFan", shown as
	/// "VTI") on VtiSpeedKnob.
	/// </summary>
	private void RefreshDraftFan(Contracts.Snapshots.EngineSnapshot snapshot)
	{
		RefreshFanSpeed(snapshot, VtiSpeedKnob, snapshot.OperatingLimits.MaximumInducedDraftSpeedRatio,
			snapshot.Actuators.InducedDraftSpeedCommand, snapshot.Actuators.InducedDraftSpeedEffective);
        RefreshFanTelemetry(snapshot, VtiSpeedKnob, VtiSpeedLabel, "InducedDraftFan", "VTI");
	}

    /// <summary>
    /// Builds the ΔPt label text and a multi-line tooltip for one fan from the snapshot's zonal
    /// air/gas network. When ZonalPlant, the network, the fan or its inlet port is missing, the
    /// affected readings fall back to "N/A" through FormatFanReading rather than failing.
    /// </summary>
    private void RefreshFanTelemetry(Contracts.Snapshots.EngineSnapshot snapshot, CircularKnob knob, Label label, string componentId, string name)
    {
        var network = snapshot.ZonalPlant?.AirGasNetwork;
        // A component counts only when its Id matches and IsFan is true. A non-fan component with
        // the same Id is skipped, which leaves the fan null and every fan reading as "N/A".
        var fan = network?.Components.FirstOrDefault(c => c.Id == componentId && c.IsFan);
        // The inlet port is looked up only once a fan has been found. Its volume flow is the only
        // reading in the tooltip that comes from the port and not from the fan component.
        var inlet = fan == null ? null : network?.Ports.FirstOrDefault(p => p.Id == fan.InletPortId);
        string pressure = FormatFanReading(fan?.TotalDifferentialPa, "F0", "Pa");
        string value = $"ΔPt {pressure}";
        // The label is assigned only when its text actually differs, so repeated GUI ticks with an
        // unchanged reading leave it alone.
        if (label.Text != value) label.Text = value;
        // Initial state is checked before held values, so a network flagged as both is reported as
        // "Initial state.".
        string retention = network?.IsInitialState == true ? "Initial state." : network?.IsRetained == true ? "Held values." : "";
        string tip =
            $"{name} · Total pressure rise (outlet − inlet): {pressure}\n" +
            $"Mass flow: {FormatFanReading(fan?.MassFlowKgPerSecond, "F2", "kg/s")}\n" +
            $"Inlet volume flow (actual conditions): {FormatFanReading(inlet?.VolumeFlowCubicMetresPerSecond, "F2", "m³/s")}\n" +
            $"Electrical power: {FormatFanReading(fan?.FanElectricalPowerKw, "F2", "kW")}" +
            (retention.Length == 0 ? "" : "\n" + retention);
        // The label and the knob get the same tooltip text, so hovering over either shows
        // identical readings.
        SetDynamicToolTip(label, tip); SetDynamicToolTip(knob, tip);
    }

    /// <summary>
    /// Returns "N/A" for null, NaN or infinite values. The "F0" format rounds to 0 decimals, and
    /// every other format rounds to 2. The rounded == 0 test replaces negative zero with 0, so
    /// -0.004 with "F2" prints "0.00 kW" and not a signed zero. The number is formatted with the
    /// current culture.
    /// </summary>
    private static string FormatFanReading(double? value, string format, string unit)
    {
        if (!value.HasValue || !double.IsFinite(value.Value)) return "N/A";
        double rounded = Math.Round(value.Value, format == "F0" ? 0 : 2);
        return (rounded == 0 ? 0 : rounded).ToString(format) + " " + unit;
    }

	/// <summary>
	/// Moves the knob to the engine's speed without raising a new command. The previous
	/// synchronization flag is saved and restored in finally, so a call nested inside another
	/// synchronization does not clear the outer flag, and the flag is also restored after the early
	/// return.
	/// </summary>
	private void RefreshFanSpeed(Contracts.Snapshots.EngineSnapshot snapshot, CircularKnob knob, double maximum,
		double command, double effective)
	{
		bool wasSynchronizing = _synchronizingUiControls;
		_synchronizingUiControls = true;
		try
		{
			bool available = double.IsFinite(maximum) && maximum > 0d;
			ProjectFanSpeedAccess(snapshot, knob, maximum);
			// With no usable maximum, the knob is parked silently at its minimum and its
			// DisplayMaximum is left unchanged.
			if (!available) { knob.SetValueSilently(knob.Minimum); return; }
			// The display scale is a percentage of rated speed. For example, a maximum ratio of
			// 1.1 gives a DisplayMaximum of 110.
			double displayMaximum = 100d * maximum;
			if (knob.DisplayMaximum != displayMaximum) knob.DisplayMaximum = displayMaximum;
			// In automatic mode the knob follows the effective speed, and otherwise the commanded
			// speed. The result is clamped to 0–1. For example, a command of 0.55 with a maximum
			// of 1.1 gives 0.5, which on a knob from 0 to 100 is a target of 50.
			double fraction = Math.Clamp((snapshot.ControlModes.FanSpeedAutomaticEnabled ? effective : command) / maximum, 0d, 1d);
			double targetValue = knob.Minimum + fraction * (knob.Maximum - knob.Minimum);
			// A read-only knob always follows the engine. An editable knob is left alone while the
			// user is dragging or animating it, so a snapshot cannot pull it away from the user's
			// hand.
			if (knob.ReadOnly || (!knob.IsUserInteracting && !knob.IsUserAnimating)) knob.SetValueSilently(targetValue, animate: true);
		}
		finally { _synchronizingUiControls = wasSynchronizing; }
	}

	/// <summary>
	/// Both knob events forward to SubmitFanSpeedAsync with their own actuator id. They are async
	/// void because they are event handlers.
	/// </summary>
	private async void VtfSpeedKnob_ValueChanged(object? sender, EventArgs e)
		=> await SubmitFanSpeedAsync(EngineActuatorId.ForcedDraftSpeed, VtfSpeedKnob);
	private async void VtiSpeedKnob_ValueChanged(object? sender, EventArgs e)
		=> await SubmitFanSpeedAsync(EngineActuatorId.InducedDraftSpeed, VtiSpeedKnob);

	/// <summary>
	/// Changes made during synchronization and changes on read-only knobs are dropped, so only user
	/// moves become commands. The fan limits come from the active zonal configuration, not from the
	/// snapshot.
	/// </summary>
	private async Task SubmitFanSpeedAsync(EngineActuatorId id, CircularKnob knob)
	{
		if (_synchronizingUiControls || knob.ReadOnly) return;
		var fans = GetActiveZonalConfiguration().AirGas;
		var fan = id == EngineActuatorId.ForcedDraftSpeed ? fans.ForcedDraft : fans.InducedDraft;
		// Converts the knob position into a 0–1 fraction of its travel, clamped at both ends.
		double fraction = Math.Clamp((knob.Value - knob.Minimum) / (knob.Maximum - knob.Minimum), 0d, 1d);
		double speed = fraction * fan.MaximumSpeedRatio;
		double minimum = fan.MinimumRunningSpeedRatio;
		// A nonzero request is raised to the minimum running speed, while zero stays zero. For
		// example, with a maximum of 1.0 and a minimum of 0.3, a fraction of 0.1 gives 0.1, which
		// is raised to 0.3, and a fraction of 0 sends 0.
		if (speed > 0d) speed = Math.Max(speed, minimum);
		await SubmitActuatorAsync(id, speed).ConfigureAwait(true);
	}

	/// <summary>
	/// Updates the two fan regime LEDs on the mimic. _vtfRegime is called with true and _vtiRegime
	/// with false.
	/// </summary>
	private void UpdateAirDraftFanLeds(Contracts.Snapshots.EngineSnapshot snapshot)
	{
		bool vtf = _vtfRegime.Update(snapshot, true), vti = _vtiRegime.Update(snapshot, false);
		// The single | evaluates both UpdateOverlayVisible calls, so the VTI overlay is still
		// updated when the VTF one has changed. The canvas is invalidated only when at least one
		// of them changed.
		bool changed = UpdateOverlayVisible("VTF_REGIME_LED", vtf) | UpdateOverlayVisible("VTI_REGIME_LED", vti);
		if (changed) MimicCanvas.Invalidate();
	}
private Sollania.Engine.Hosting.SimulationEngineHost _simulationEngineHost;
private string? _lastFaultLogIdentity;
private string? _lastFaultLogStatus;

// Chronology applies only to consecutive authoritative flameout transitions. A
// pause/restart between them seeds the baseline instead of introducing a reset.
private long _presentedFlameoutSequence;
private bool _presentedAirGasRecoveryPause;
// GUI timing readouts represent a stable process/presentation interval, not the
// instantaneous GC/scheduler-disturbed host interval. The controller/engine still
// receives and reports raw timing to its internal consumers.
private const double TimingDisplayTimeConstantSeconds = 2d;
private long? _lastTimingDisplayTimestamp;
private double _filteredSimTimeMicroseconds;
private double _filteredGuiTimeMicroseconds;
private bool _mcpShutdownStarted;
private bool _mcpShutdownCompleted;
private bool _oxygenTrimCommandPending;
        private SankeyForm? _sankeyForm;
        private bool _dynamicToolTipEventsAttached;
        /// <summary>
        /// 0.001 is one tenth of one percent of the valve range.
        /// </summary>
        private const double OperationalValveShortcutStepFraction = 0.001;
        /// <summary>
        /// Set by RefreshFanSpeed while knobs are moved from engine state. SubmitFanSpeedAsync and
        /// AutoSpeedFansDevice_DeviceClick return early while it is set, so those programmatic
        /// changes are not sent back to the engine as operator commands.
        /// </summary>
        private bool _synchronizingUiControls;
        private bool _feedwaterPumpCommandPending;
        private string? _feedwaterSourceKind;
        private string? _feedwaterPumpRestrictionMessage;
        private string? _feedwaterPumpOperatingState;
        private bool? _feedwaterPumpEnabled;
        private string? _feedwaterPumpStatusMessage;
}
