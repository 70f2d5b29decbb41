/*
 * Mirrors each engine snapshot into the main form's knobs, lamps, mode switches, buttons and
 * status strip, and sends operator commands back to the engine.
 * SynchronizeUiControlsFromEngineSnapshot is the per-frame entry point. It raises a reentrancy
 * flag and derives the display values. It asks UiHasActuatorAuthority which knobs the operator may
 * edit and passes each value to ProjectKnob, then hands feedwater, mode availability and
 * configuration to helpers. While the flag is set, SubmitActuatorAsync and SubmitControlModeAsync
 * drop any command. Fields keep feedwater status and the configuration revision between frames, so
 * messages and reconfiguration happen only on changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Sollania.Contracts.Commands;
using Sollania.Contracts.Lifecycle;
using Sollania.Contracts.Thermal;

namespace Sollania;

public partial class MainForm : Form
{
    /// <summary>
    /// Refreshes only controls whose committed SetValueSilently setters guarantee
    /// idempotency; configuration and message-pump work must remain in the
    /// dedicated configuration and Form.Load initialization boundaries.
    /// </summary>
    private void SynchronizeUiControlsFromEngineSnapshot(
        Sollania.Contracts.Snapshots.EngineSnapshot snapshot)
    {
        // A nested call made while a projection is already under way returns at once, so one frame
        // is never applied inside another.
        if (IsDisposed || _synchronizingUiControls)
        {
            return;
        }

        // While this flag is set, SubmitActuatorAsync and SubmitControlModeAsync return without
        // sending anything, so control values written below do not go back to the engine as
        // commands.
        _synchronizingUiControls = true;
        try
        {
            // Engine mass flow is authoritatively normalized in kg/s. The indicator is
            // a hysteretic background supply pump, not the fignum 31 header status cell.
            var factoryWaterFlow = snapshot.ZonalPlant?.SteamPath.Process.FactoryWaterMassFlowKgPerSecond
                ?? snapshot.Process.FactorySteamFlowKgPerSecond;
            // Hysteresis: a lit lamp stays on while flow is above the off threshold, and a dark
            // lamp lights only at or above the on threshold, so a flow between the two keeps the
            // current state. A NaN or infinite flow always turns the lamp off.
            SupLight.Active = double.IsFinite(factoryWaterFlow)
                && (SupLight.Active
                    ? factoryWaterFlow > SupplyIndicatorOffMassFlowKgPerSecond
                    : factoryWaterFlow >= SupplyIndicatorOnMassFlowKgPerSecond);
            LtpLight.Active = snapshot.AlarmsAndInterlocks.LowTemperature;
            RefreshFlameoutAlarm(snapshot);
            SynchronizeConfigurationPresentationIfNeeded(snapshot);

            // Each knob is written after its authority is known, because ProjectKnob sets ReadOnly
            // first and then decides whether the value may overwrite a drag in progress.
            ProjectKnob(
                FuelFlowBaseKnob,
                ToKnobValue(
                    snapshot.Actuators.BaseFuelFlowCommandKgPerSecond,
                    snapshot.OperatingLimits.MaximumBaseFuelFlowKgPerSecond,
                    FuelFlowBaseKnob),
                UiHasActuatorAuthority(snapshot, EngineActuatorId.FuelFlowBase));
            ProjectKnob(
                FuelFlowAssistKnob,
                ToKnobValue(
                    snapshot.Actuators.AssistFuelFlowCommandKgPerSecond,
                    snapshot.OperatingLimits.MaximumAssistFuelFlowKgPerSecond,
                    FuelFlowAssistKnob),
                UiHasActuatorAuthority(snapshot, EngineActuatorId.FuelFlowAssist));

            // In automatic air/gas mode the knobs show the damper position the engine applies
            // instead of the stored operator command.
            var displayedBagasseAirDamper = snapshot.ControlModes.AirGasAutomaticEnabled
                ? snapshot.Actuators.BagasseAirDamperEffective
                : snapshot.Actuators.BagasseAirDamperCommand;
            var displayedGasAirDamper = snapshot.ControlModes.AirGasAutomaticEnabled
                ? snapshot.Actuators.GasAirDamperEffective
                : snapshot.Actuators.GasAirDamperCommand;
            ProjectKnob(
                AirFlowKnob,
                ToKnobValue(displayedBagasseAirDamper, maximumValue: 1d, AirFlowKnob),
                UiHasActuatorAuthority(snapshot, EngineActuatorId.BagasseAirDamperOpening));
            ProjectKnob(
                AirFlowAssistKnob,
                ToKnobValue(displayedGasAirDamper, maximumValue: 1d, AirFlowAssistKnob),
                UiHasActuatorAuthority(snapshot, EngineActuatorId.GasAirDamperOpening));
            // The steam valve command is a fraction of full opening, so it scales straight onto
            // the knob. For example, 0.4 on a knob with a maximum of 100 gives 40, clamped to the
            // knob range.
            ProjectKnob(
                SteamValveKnob,
                Math.Clamp(snapshot.Actuators.SteamValveCommand * SteamValveKnob.Maximum,
                    SteamValveKnob.Minimum,
                    SteamValveKnob.Maximum),
                UiHasActuatorAuthority(snapshot, EngineActuatorId.SteamValveOpening));
            ProjectKnob(
                WaterFeedKnob,
                ToKnobValue(
                    snapshot.Actuators.WaterFeedCommand,
                    snapshot.OperatingLimits.MaximumWaterFeedKgPerSecond,
                    WaterFeedKnob),
                UiHasActuatorAuthority(snapshot, EngineActuatorId.WaterFeed));
            ProjectKnob(
                WaterPurgeKnob,
                ToKnobValue(
                    snapshot.Actuators.WaterPurgeCommand,
                    snapshot.OperatingLimits.MaximumWaterPurgeKgPerSecond,
                    WaterPurgeKnob),
                UiHasActuatorAuthority(snapshot, EngineActuatorId.WaterPurge));

            var configuredMoistureFraction =
                snapshot.OperatingLimits.BaseFuelConfiguredMoistureFraction;
            // Moisture is shown as a relative offset from the configured fraction, where a 10%
            // offset fills the knob. For example, configured 0.5 and actual 0.55 give (1.1 − 1) /
            // 0.1 = 1.0, which is the knob maximum. A configured fraction of zero or less shows 0
            // and avoids a division by zero.
            var moistureOffsetRatioToKnob = configuredMoistureFraction > 0.0d
                ? (snapshot.Actuators.FuelMoistureFraction / configuredMoistureFraction - 1.0d)
                    / 0.1d
                : 0.0d;
            ProjectKnob(
                MoistureKnob,
                Math.Clamp(
                    moistureOffsetRatioToKnob * MoistureKnob.Maximum,
                    MoistureKnob.Minimum,
                    MoistureKnob.Maximum),
                UiHasActuatorAuthority(snapshot, EngineActuatorId.FuelMoistureFraction));

            AirCtrDevice.IsOn = snapshot.ControlModes.AirGasAutomaticEnabled;
            AutoSpeedFansDevice.IsOn = snapshot.ControlModes.FanSpeedAutomaticEnabled;
            // Availability is applied between the mode switches, after air/gas and fan modes and
            // before the PID switches are set.
            ProjectControlModeAvailability(snapshot);
            PressPidDevice.IsOn = snapshot.ControlModes.PressurePidEnabled;
            LevelPidDevice.IsOn = snapshot.ControlModes.WaterPidEnabled;
            PurgePidDevice.IsOn = snapshot.ControlModes.TdsPidEnabled;

            ProjectFeedwaterPump(snapshot);
            ProjectAttemperator(snapshot);
            UpdateAirDraftFanLeds(snapshot);

            AutoConsumptionCheck.Checked = snapshot.ControlModes.AutomaticConsumptionEnabled;
            AutoMoistureCheck.Checked = snapshot.ControlModes.AutomaticMoistureEnabled;

            // The setpoint is tracked as an absolute pressure but shown as gauge pressure, never
            // below zero. For example, 11.01325 bar(a) with 1.01325 bar atmosphere displays "10.00
            // bar". With the pressure PID off, 0.00 is shown and the marker is removed.
            var displayedPressureSetpointBar = snapshot.ControlModes.PressurePidEnabled
                ? Math.Max(
                    0.0d,
                    snapshot.ControlModes.PressureSetpointTrackedAbsoluteBar
                    - snapshot.OperatingLimits.AtmospherePressureBar)
                : 0.0d;
            PidTargetPressure.Text = $"{displayedPressureSetpointBar:F2} bar";
            // The pressure setpoint marker tracks PressurePidState.AbsoluteSetpointBar, not the
            // physical effective blower or control valve commands.
            UpdateMarker(
                "Pressure",
                snapshot.ControlModes.PressurePidEnabled
                    ? displayedPressureSetpointBar
                    : (double?)null);

            // Paused counts as running for the buttons, so a paused engine offers Stop and Resume.
            var running = snapshot.Lifecycle is EngineLifecycleState.Running
                or EngineLifecycleState.Paused;
            StartBt.Text = running ? "Stop" : "Start";
            PauseResumeBt.Text = snapshot.Lifecycle == EngineLifecycleState.Paused
                ? "Resume"
                : "Pause";
            PauseResumeBt.Enabled = running;
            // Flames are drawn only while Running. Paused and every other state put out both the
            // gas and bagasse flames.
            if (snapshot.Lifecycle == EngineLifecycleState.Running)
            {
                EnableConfiguredMimicFlames();
            }
            else
            {
                MimicCanvas.Gas_FlameEnabled = false;
                MimicCanvas.Bag_FlameEnabled = false;
            }
        }
        finally
        {
            // The flag is cleared in finally so that an exception in any projection step cannot
            // leave command submission blocked.
            _synchronizingUiControls = false;
        }
    }

    /// <summary>
    /// Publishes feedwater-pump refusals exactly once per broker edge. Committed restrictions
    /// replace a stale status label on clear, while ordinary toggle status remains unowned.
    /// </summary>
    private void UpdateFeedwaterPumpStatus(
        Sollania.Contracts.Snapshots.EngineSnapshot snapshot,
        FeedwaterPumpingPresentation presentation)
    {
        // Edge detection compares the values stored from the previous frame with this snapshot. A
        // change counts only when both the old and the new value exist, so the first frame only
        // records a baseline.
        var feedwater = snapshot.FeedwaterPumping;
        var hasPreviousCommand = _feedwaterPumpEnabled.HasValue;
        var commandChanged = hasPreviousCommand && feedwater is not null
            && _feedwaterPumpEnabled.Value != feedwater.EnabledCommand;
        var operatingStateChanged = _feedwaterPumpOperatingState is not null
            && feedwater is not null
            && _feedwaterPumpOperatingState != feedwater.OperatingState;
        // The remembered state is updated before any message is built, so each change is reported
        // in exactly one frame.
        _feedwaterPumpEnabled = feedwater?.EnabledCommand;
        _feedwaterPumpOperatingState = feedwater?.OperatingState;

        // A restriction exists only while the pump is operational and the presentation reports it
        // blocked. Its text is kept so a repeat of the same restriction is not published again.
        var committedRestriction = feedwater?.IsOperational == true
            && presentation.IsBlocked
            ? $"Feedwater: {presentation.StatusText}."
            : null;
        var previousRestriction = _feedwaterPumpRestrictionMessage;
        _feedwaterPumpRestrictionMessage = committedRestriction;

        var sourceKind = snapshot.FeedwaterSource?.Kind.ToString();
        string? sourceMessage = null;
        // A source message is raised only when a previously seen source kind changes. The first
        // observed source is recorded without a message.
        if (_feedwaterSourceKind is not null && sourceKind != _feedwaterSourceKind)
        {
            sourceMessage = $"Feedwater source: {sourceKind}.";
        }
        _feedwaterSourceKind = sourceKind;

        string? transitionMessage = null;
        if (feedwater is not null && presentation.CanChangeCommand)
        {
            // Pressure recovery due to a source transition is not an operator command
            // transition. Report it independently so source disclosure cannot erase the
            // feedback that the selected hot-well pump actually started.
            if (commandChanged)
            {
                transitionMessage = feedwater.EnabledCommand
                    ? "Feedwater pump: enabled."
                    : "Feedwater pump: disabled.";
            }

            // When the command and the operating state both change in the same frame, the
            // operating-state text wins. An unrecognized state keeps the command text.
            if (operatingStateChanged && feedwater.IsOperational)
            {
                transitionMessage = feedwater.OperatingState switch
                {
                    "Starting" =>
                        "Feedwater pump: starting.",
                    "Running" =>
                        "Feedwater pump: running.",
                    "Stopping" =>
                        "Feedwater pump: stopping.",
                    "Off" =>
                        "Feedwater pump: stopped.",
                    _ => transitionMessage
                };
            }
        }

        // Order of precedence: a new or changed restriction, then a source change combined with a
        // restriction that is still in force, then a source change alone, then a pump transition.
        var message = committedRestriction is not null && committedRestriction != previousRestriction
            ? committedRestriction
            : sourceMessage is not null && committedRestriction is not null
                ? $"{sourceMessage} {presentation.StatusText}."
                : sourceMessage ?? transitionMessage;

        if (message is not null)
        {
            _feedwaterPumpStatusMessage = message;
            // The text is remembered so that a later clear removes only a label this method wrote.
            SetStatusStrip(message, false);
        }
        else if (committedRestriction is null && previousRestriction is not null
            && StatusLabel.Text == _feedwaterPumpStatusMessage)
        {
            // Clears the label only when a restriction has just lifted and the label still shows
            // this method's last message, so text written by other code is left in place.
            ClearStatusLabel();
            _feedwaterPumpStatusMessage = null;
        }
    }

    /// <summary>
    /// Applies engine-owned mode availability. Lifecycle can make all PID modes
    /// unavailable, while process interlocks such as a CO-firing trip can remove
    /// only the valve authority backing a PID mode and leave its sibling editable.
    /// </summary>
    private void ProjectControlModeAvailability(
        Sollania.Contracts.Snapshots.EngineSnapshot snapshot)
    {
        // Ready, Running and Paused are the only lifecycle states in which mode controls are
        // available.
        var lifecycleAvailable = snapshot.Lifecycle is EngineLifecycleState.Ready
            or EngineLifecycleState.Running or EngineLifecycleState.Paused;
        // Commission the zonal PID loops explicitly. The legacy band regulators
        // remain operator-driven until a zonal water/purge/combustion controller
        // supplies setpoint authority.
        LevelPidDevice.Enabled = lifecycleAvailable && _levelPidConfigured;
        // The level, purge and pressure PID switches also need their configured flags, so a PID
        // that is not configured stays disabled in every lifecycle state.
        PurgePidDevice.Enabled = lifecycleAvailable && _purgePidConfigured;
        AirCtrDevice.Enabled = lifecycleAvailable;
        AutoSpeedFansDevice.Enabled = lifecycleAvailable;
        ProjectFanSpeedAccess(
            snapshot,
            VtfSpeedKnob,
            snapshot.OperatingLimits.MaximumForcedDraftSpeedRatio);
        ProjectFanSpeedAccess(
            snapshot,
            VtiSpeedKnob,
            snapshot.OperatingLimits.MaximumInducedDraftSpeedRatio);
        ProjectOxygenTrim(snapshot);
        PressPidDevice.Enabled = lifecycleAvailable && _pressurePidConfigured;
        PidTargetPressure.Enabled = lifecycleAvailable;
        PidTargetPressure.Cursor = lifecycleAvailable
            ? Cursors.Hand
            : Cursors.Default;
    }

    private void ProjectFeedwaterPump(
        Sollania.Contracts.Snapshots.EngineSnapshot snapshot)
    {
        var presentation = FeedwaterPumpingPresentation.FromSnapshot(snapshot);
        FeedwaterPumpDevice.IsOn = presentation.EnabledCommand;
        // The switch is locked while an earlier pump command is still pending, so a second toggle
        // cannot overlap it.
        FeedwaterPumpDevice.Enabled = presentation.CanChangeCommand
            && !_feedwaterPumpCommandPending;
        FeedwaterPumpDischargePressure.Text = presentation.DischargePressure;
        var source = snapshot.FeedwaterSource;
        if (source is not null)
        {
            // Temperature is converted from kelvin to Celsius. For example, 353.15 K shows as 80.0
            // °C. The tooltip is left unchanged when the snapshot has no source.
            SetDynamicToolTip(
                FeedwaterPumpDevice,
                $"Source: {source.Kind}\r\n" +
                $"Mixture: {source.MixtureTemperatureKelvin - 273.15:F1} °C; " +
                $"{source.MixtureSolidsPpm:F1} ppm\r\n" +
                $"Static supply: {source.SupplyPressureKpaAbsolute:F1} kPa(a). " +
                "See telemetry for suction and economizer inlet.");
        }
        // Status runs after the controls are set and uses the same presentation object, so message
        // and display come from one evaluation.
        UpdateFeedwaterPumpStatus(snapshot, presentation);
        UpdateFeedwaterPumpConnectionOverlay(presentation.PressureSufficient);
    }

    /// <summary>
    /// Submits an actuator command through the asynchronous engine boundary. The caller owns
    /// presentation rollback after an unsuccessful awaited completion, including cancellation.
    /// </summary>
    private async System.Threading.Tasks.Task SubmitActuatorAsync(
        EngineActuatorId actuatorId,
        double value)
    {
        // Commands raised while a snapshot is being projected are dropped, so echoes of engine
        // values are not sent back as operator commands.
        if (_synchronizingUiControls)
        {
            return;
        }

        // ConfigureAwait(true) resumes on the UI thread, where the caller performs any rollback of
        // the control.
        await ExecuteUiCommandAsync(
            new SetActuatorCommand(actuatorId, value)).ConfigureAwait(true);
    }

    /// <summary>
    /// Submits a control-mode command through the asynchronous engine boundary. The caller owns
    /// presentation rollback after an unsuccessful awaited completion, including cancellation.
    /// </summary>
    private async System.Threading.Tasks.Task SubmitControlModeAsync(
        EngineControlModeId modeId,
        bool enabled)
    {
        if (_synchronizingUiControls)
        {
            return;
        }

        await ExecuteUiCommandAsync(
            new SetControlModeCommand(modeId, enabled)).ConfigureAwait(true);
    }

    private static Sollania.Contracts.Commands.EngineCommandResult CancelledUiResult(
        EngineCommand command)
    {
        // Built locally with an empty command id, so it reports a cancellation and a stopped
        // lifecycle without any engine involvement.
        return new Sollania.Contracts.Commands.EngineCommandResult
        {
            CommandId = Guid.Empty,
            Status = EngineCommandStatus.CancelledBeforeApply,
            ErrorCode = EngineCommandErrorCode.Cancelled,
            Message = "UI command cancelled while the application was closing.",
            Lifecycle = EngineLifecycleState.Stopped
        };
    }

    private static Sollania.Contracts.Commands.EngineCommandResult FaultedUiResult(
        EngineCommand command,
        Exception exception)
    {
        // The exception message fills both Message and the single Errors entry, and the lifecycle
        // is reported as Faulted.
        return new Sollania.Contracts.Commands.EngineCommandResult
        {
            CommandId = Guid.Empty,
            Status = EngineCommandStatus.Faulted,
            ErrorCode = EngineCommandErrorCode.InternalFault,
            Message = exception.Message,
            Errors = [exception.Message],
            Lifecycle = EngineLifecycleState.Faulted
        };
    }

    private static double ToKnobValue(
        double value,
        double maximumValue,
        CircularKnob knob)
    {
        // Values that are not finite, and maximums that are not finite or are zero or less, fall
        // back to the knob minimum instead of producing NaN or a division by zero.
        if (!double.IsFinite(value) || !double.IsFinite(maximumValue) || maximumValue <= 0.0d)
        {
            return knob.Minimum;
        }

        // Scales proportionally and clamps. For example, 2 kg/s against a maximum of 8 kg/s on a
        // knob with a maximum of 100 gives 25.
        return Math.Clamp(
            value / maximumValue * knob.Maximum,
            knob.Minimum,
            knob.Maximum);
    }

    private static string FormatEngineFault(Sollania.Contracts.Snapshots.EngineFaultSnapshot fault)
    {
        ArgumentNullException.ThrowIfNull(fault);
        // Keeps only the last dot-separated segment of the type name. For example,
        // "System.InvalidOperationException" becomes "InvalidOperationException".
        var exceptionName = fault.Type.Split('.').LastOrDefault() ?? fault.Type;
        return $"ENGINE FAULT @ t={fault.SimulationTimeSeconds:F2}s, " +
            $"step {fault.StepIndex}: {exceptionName}: {fault.Message}";
    }

    /// <summary>
    /// Projects engine authority onto a known-context operator knob. A frame
    /// latched before the active knob is returned must not snap its drag value
    /// back during the subsequent SetValueSilently transition.
    /// </summary>
    private static void ProjectKnob(
        CircularKnob knob,
        double value,
        bool uiHasAuthority)
    {
        // ReadOnly is set before the interaction test, so a knob the engine owns is overwritten
        // even during a drag, while an editable knob being dragged keeps the user's value.
        knob.ReadOnly = !uiHasAuthority;
        if (!knob.ReadOnly && knob.IsUserInteracting)
        {
            return;
        }
        knob.SetValueSilently(value);
    }

    /// <summary>
    /// Resolves which UI principal has write authority for an actuator using a
    /// mutually exclusive rule chain. The overlapping CO-firing authority states
    /// deliberately give priority to base fuel, while trip, recovery, automatic,
    /// and interlock conditions release the corresponding knobs.
    /// </summary>
    private static bool UiHasActuatorAuthority(
        Sollania.Contracts.Snapshots.EngineSnapshot snapshot,
        EngineActuatorId actuatorId)
    {
        // FuelFlowAssist requires co-firing. With co-firing true, the inner test reduces to the
        // pressure PID being off. Base fuel, by contrast, stays editable under the pressure PID
        // whenever co-firing is enabled. Any actuator not listed is editable.
        return actuatorId switch
        {
            EngineActuatorId.FuelFlowBase => !snapshot.AlarmsAndInterlocks.AirGasRecoveryPaused
                && (!snapshot.ControlModes.PressurePidEnabled
                    || snapshot.OperatingLimits.CoFiringEnabled),
            EngineActuatorId.FuelFlowAssist => !snapshot.AlarmsAndInterlocks.AirGasRecoveryPaused
                && snapshot.OperatingLimits.CoFiringEnabled
                && (!snapshot.ControlModes.PressurePidEnabled
                    || !snapshot.OperatingLimits.CoFiringEnabled),
            EngineActuatorId.BagasseAirDamperOpening or EngineActuatorId.GasAirDamperOpening =>
                !snapshot.ControlModes.AirGasAutomaticEnabled,
            EngineActuatorId.SteamValveOpening => !snapshot.ControlModes.AutomaticConsumptionEnabled,
            EngineActuatorId.WaterFeed => !snapshot.ControlModes.WaterPidEnabled,
            EngineActuatorId.WaterPurge =>
                !snapshot.ControlModes.TdsPidEnabled
                && !snapshot.AlarmsAndInterlocks.LowWaterPurgeInterlock,
            EngineActuatorId.FuelMoistureFraction =>
                !snapshot.ControlModes.AutomaticMoistureEnabled,
            _ => true
        };
    }

    /// <summary>
    /// Reconciles any engine-committed zonal-order authority with the forms whose
    /// setup depends on it. The revision comparison makes every frame O(1) until
    /// an accepted configuration transaction changes a presentation input.
    /// </summary>
    private void SynchronizeConfigurationPresentationIfNeeded(
        Sollania.Contracts.Snapshots.EngineSnapshot snapshot)
    {
        // An unchanged revision returns at once, which keeps the per-frame cost constant.
        if (_presentedConfigurationRevision == snapshot.ConfigurationRevision)
        {
            return;
        }

        var committedConfiguration = GetActiveConfigurationCopy();
        // The revision is read again after the configuration copy is taken, to detect a commit
        // that happened during the capture.
        var revisionAfterCapture = GetEngineSnapshot();
        if (_simulationEngineHost is not null
            && revisionAfterCapture.ConfigurationRevision != snapshot.ConfigurationRevision)
        {
            // A second revision means the captured bus is already retired. Its cloned
            // configuration cannot certify which fuel-order slots belong to snapshot.
            return;
        }
        ApplyConfigurationToPresentation(
            committedConfiguration,
            GetActiveZonalConfiguration());
        // The revision is recorded only after a successful apply, so a failed or skipped apply is
        // retried.
        _presentedConfigurationRevision = snapshot.ConfigurationRevision;
    }

    private void ZonalTelemetryBt_Click(object? sender, EventArgs e)
    {
        HideOptionsPanel();
        Application.DoEvents();

        // The window is created on first use and again after it has been closed and disposed.
        if (_zonalTelemetryForm is null || _zonalTelemetryForm.IsDisposed)
        {
            _zonalTelemetryForm = new ZonalTelemetryForm();
        }

        var snapshot = GetEngineSnapshot();
        // The window is filled with current data before it is shown, but only when the snapshot
        // has a zonal plant.
        if (snapshot.ZonalPlant is not null)
        {
            _zonalTelemetryForm.UpdateSnapshot(
                snapshot,
                snapshot.OperatingLimits.AtmospherePressureBar);
        }

        _zonalTelemetryForm.Show(this);
        _zonalTelemetryForm.BringToFront();
    }

    private void UpdateZonalTelemetryWindow(
        Sollania.Contracts.Snapshots.EngineSnapshot snapshot,
        double atmosphericPressureBar)
    {
        // Per-frame updates go only to a window that exists, is not disposed and is visible.
        if (snapshot.ZonalPlant is not null
            && _zonalTelemetryForm is { IsDisposed: false, Visible: true })
        {
            _zonalTelemetryForm.UpdateSnapshot(snapshot, atmosphericPressureBar);
        }
    }

    private bool UpdateOverlayVisible(string id, bool visible)
    {
        // Returns true only when the visibility actually changed. A missing id, a null image or an
        // image already in the requested state returns false.
        if (!MimicCanvas.TryGetOverlayImage(id, out var image) || image is null || image.Visible == visible)
        {
            return false;
        }
        image.Visible = visible;
        return true;
    }

    private bool UpdateTransparentPngVisible(string id, bool visible)
    {
        if (!MimicCanvas.TryGetOverlayImage(id, out var image) || image is null || image.Visible == visible)
        {
            return false;
        }
        image.Visible = visible;
        return true;
    }

    /// <summary>
    /// Routes a sample to its open scope window. Non-finite values are charted
    /// as zero, and windows found disposed are dropped from the routing table.
    /// </summary>
    private void RouteSample(string key, double value)
    {
        // A key with no registered window, or one registered as null, is ignored.
        if (!_scopeForms.TryGetValue(key, out var form) || form is null)
            return;

        if (form.IsDisposed || form.Disposing)
        {
            // A disposed window is removed from the table so later samples skip the lookup.
            _scopeForms.Remove(key);
            return;
        }

        // A window without a handle yet is kept registered, but this sample is discarded.
        if (!form.IsHandleCreated)
            return;

        // NaN and infinities are charted as zero so the trace stays drawable.
        if (double.IsNaN(value) || double.IsInfinity(value))
            value = 0;

        try
        {
            form.AddSample(value);
        }
        catch (ObjectDisposedException)
        {
            // A window disposed between the checks and the call is removed, like one found
            // disposed earlier.
            _scopeForms.Remove(key);
        }
        catch (InvalidOperationException)
        {
        }
    }

    /// <summary>
    /// Appends a diagnostic label only when its flag is set in the classification.
    /// </summary>
    private static void AppendClampCauseIfSet(ThermalClampReason flag, string text, ref ThermalClampClassification classification)
    {
        // The flag is tested bitwise against the combined reason mask. For example, a mask holding
        // two flags adds text for either flag, and nothing for a flag it lacks.
        if ((classification.reason & flag) != 0)
        {
            classification.parts.Add(text);
        }
    }

    /// <summary>
    /// Groups a bitmask of clamp reasons with the labels collected for it. Auto layout lets the
    /// runtime choose the field order.
    /// </summary>
    [StructLayout(LayoutKind.Auto)]
    private struct ThermalClampClassification
    {
        /// <summary>
        /// Bitwise combination of every clamp reason that applies.
        /// </summary>
        public ThermalClampReason reason;
        /// <summary>
        /// Labels appended by AppendClampCauseIfSet, one for each flag found set.
        /// </summary>
        public List<string> parts;
    }
}
