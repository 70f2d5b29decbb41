/*
 * Event handlers that turn knob, checkbox, button and device input on the main form into
 * simulation engine commands, actuator values and control-mode changes, and that write CSV and
 * JSON captures, build the panel layout manager and show or hide the options panel. Most handlers
 * first check _synchronizingUiControls and return while it is set, so values pushed into controls
 * from engine state are not sent back as commands. The feedwater pump and attemperator handlers
 * also check their own pending flags, so a second command cannot start while one is still awaited.
 * The async void handlers await with ConfigureAwait(true), so the code after each await runs on
 * the UI thread and can touch controls.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;

using Sollania.Engine.Hosting;

namespace Sollania;

public partial class MainForm : Form
{
    /// <summary>
    /// Maps the knob position linearly onto the configured maximum feedwater command. For example,
    /// Value 50 of Maximum 100 with a 2.0 kg/s maximum sends 1.0 kg/s.
    /// </summary>
    private async void WaterFeedKnob_Scroll(object sender, EventArgs e)
    {
        if (_synchronizingUiControls)
        {
            return;
        }

        // A read-only knob only displays a value, so moving it sends nothing.
        if (WaterFeedKnob.ReadOnly)
        {
            return;
        }

        var active = GetActiveZonalConfiguration();
        // The cast to double matters: integer division would give 0 for every position below
        // Maximum.
        var value = (WaterFeedKnob.Value / (double)WaterFeedKnob.Maximum)
            * active.Operational.Feedwater.MaximumCommandMassFlowKgPerSecond;
        await SubmitActuatorAsync(Contracts.Lifecycle.EngineActuatorId.WaterFeed, value)
            .ConfigureAwait(true);
    }

    /// <summary>
    /// Works like the feed knob, but scales by the blowdown valve's maximum mass flow and drives
    /// the purge actuator.
    /// </summary>
    private async void WaterPurgeKnob_Scroll(object sender, EventArgs e)
    {
        if (_synchronizingUiControls)
        {
            return;
        }

        if (WaterPurgeKnob.ReadOnly)
        {
            return;
        }

        var active = GetActiveZonalConfiguration();
        var value = (WaterPurgeKnob.Value / (double)WaterPurgeKnob.Maximum)
            * active.AuxiliaryEquipment.BlowdownValveMaximumMassFlowKgPerSecond;
        await SubmitActuatorAsync(Contracts.Lifecycle.EngineActuatorId.WaterPurge, value)
            .ConfigureAwait(true);
    }

    private async void StartBt_Click(object sender, EventArgs e)
    {
        await HandleStartStopFromUiAsync().ConfigureAwait(true);
    }

    /// <summary>
    /// Toggles the simulation: Running or Paused leads to a stop, and any other state leads to a
    /// start. The status strip changes only when the command succeeds.
    /// </summary>
    private async Task HandleStartStopFromUiAsync()
    {
        HideOptionsPanel();
        // DoEvents handles pending messages, such as the repaint after hiding the options panel,
        // before the command is awaited.
        Application.DoEvents();
        // The choice rests on this one snapshot, read before any command is sent.
        var lifecycle = GetEngineSnapshot().Lifecycle;
        if (lifecycle is Contracts.Lifecycle.EngineLifecycleState.Running or Contracts.Lifecycle.EngineLifecycleState.Paused)
        {
            var stopped = await ExecuteUiCommandAsync(new Contracts.Commands.StopSimulationCommand())
                .ConfigureAwait(true);
            if (stopped.Succeeded)
            {
                SetStatusStrip("Simulation stopped", false);
            }
            return;
        }

        var started = await ExecuteUiCommandAsync(new Contracts.Commands.StartSimulationCommand())
            .ConfigureAwait(true);
        if (started.Succeeded)
        {
            SetStatusStrip("Simulation started", false);
        }
    }

    private async void PauseResumeBt_Click(object sender, EventArgs e)
    {
        HideOptionsPanel();
        Application.DoEvents();
        var lifecycle = GetEngineSnapshot().Lifecycle;
        // Running maps to pause and Paused maps to resume. Any other state gives null, and the
        // click does nothing.
        Contracts.Commands.EngineCommand? command = lifecycle switch
        {
            Contracts.Lifecycle.EngineLifecycleState.Running => new Contracts.Commands.PauseSimulationCommand(),
            Contracts.Lifecycle.EngineLifecycleState.Paused => new Contracts.Commands.ResumeSimulationCommand(),
            _ => null
        };
        if (command is null)
        {
            return;
        }

        var result = await ExecuteUiCommandAsync(command).ConfigureAwait(true);
        if (result.Succeeded)
        {
            // The message follows the lifecycle reported in the result, not the command that was
            // sent.
            SetStatusStrip(
                result.Lifecycle == Contracts.Lifecycle.EngineLifecycleState.Paused
                    ? "Simulation paused"
                    : "Simulation resumed",
                false);
        }
    }

    /// <summary>
    /// Only shows the demo message; the checkbox state is not read.
    /// </summary>
    private void SaveDataCheck_CheckedChanged(object sender, EventArgs e)
    {
        GuiSupportClass.DemoMessage();
    }

    private async void AutoConsumptionCheck_CheckedChanged(object sender, EventArgs e)
    {
        if (_synchronizingUiControls)
        {
            return;
        }

        await SubmitControlModeAsync(
                Contracts.Lifecycle.EngineControlModeId.AutomaticConsumption,
                AutoConsumptionCheck.Checked)
            .ConfigureAwait(true);
    }

    private async void AutoMoistureCheck_CheckedChanged(object sender, EventArgs e)
    {
        if (_synchronizingUiControls)
        {
            return;
        }

        await SubmitControlModeAsync(
                Contracts.Lifecycle.EngineControlModeId.AutomaticMoisture,
                AutoMoistureCheck.Checked)
            .ConfigureAwait(true);
    }

    /// <summary>
    /// The enabled value sent is the opposite of IsOn as read inside this handler. The PID, purge
    /// and level device handlers all follow this pattern.
    /// </summary>
    private async void PressPidDevice_CheckedChanged(object sender, EventArgs e)
    {
        if (_synchronizingUiControls)
        {
            return;
        }

        await SubmitControlModeAsync(
                Contracts.Lifecycle.EngineControlModeId.PressurePid,
                !PressPidDevice.IsOn)
            .ConfigureAwait(true);
    }

    private async void LevelPidDevice_CheckedChanged(object sender, EventArgs e)
    {
        if (_synchronizingUiControls)
        {
            return;
        }

        await SubmitControlModeAsync(
                Contracts.Lifecycle.EngineControlModeId.WaterLevelPid,
                !LevelPidDevice.IsOn)
            .ConfigureAwait(true);
    }

    /// <summary>
    /// Toggles the feedwater pump command. The pending flag drops repeat clicks while the command
    /// is awaited, and CanChangeCommand from the presentation gates whether a change is allowed at
    /// all.
    /// </summary>
    private async void FeedwaterPumpDevice_DeviceClick(object? sender, EventArgs e)
    {
        if (_synchronizingUiControls || _feedwaterPumpCommandPending)
        {
            return;
        }

        var snapshot = GetEngineSnapshot();
        var presentation = FeedwaterPumpingPresentation.FromSnapshot(snapshot);
        if (!presentation.CanChangeCommand)
        {
            return;
        }

        _feedwaterPumpCommandPending = true;
        // Redraws the pump from the same snapshot once the pending flag is set.
        ProjectFeedwaterPump(snapshot);
        try
        {
            // Requests the inverse of the current EnabledCommand. The snapshot's ActuatorRevision
            // is passed as a precondition, tying the command to the state the decision was based
            // on.
            await ExecuteUiCommandWithPreconditionAsync(
                    new Contracts.Commands.SetFeedwaterPumpEnabledCommand(
                        !snapshot.FeedwaterPumping.EnabledCommand),
                    snapshot.ActuatorRevision)
                .ConfigureAwait(true);
        }
        finally
        {
            // The finally block clears the flag even if the command throws. It redraws from a
            // fresh snapshot only if the form was not disposed while the command was awaited.
            _feedwaterPumpCommandPending = false;
            if (!IsDisposed)
            {
                ProjectFeedwaterPump(GetEngineSnapshot());
            }
        }
    }

    /// <summary>
    /// Edits the pressure PID setpoint, but only while the lifecycle is Ready, Running or Paused
    /// and cancellation has not been requested. The user works in gauge bar, while the engine takes
    /// absolute bar.
    /// </summary>
    private async void PidTargetPressure_Click(object sender, EventArgs e)
    {
        var snapshot = GetEngineSnapshot();
        if (_synchronizingUiControls
            || cts.IsCancellationRequested
            || snapshot.Lifecycle is not (Contracts.Lifecycle.EngineLifecycleState.Ready
                or Contracts.Lifecycle.EngineLifecycleState.Running
                or Contracts.Lifecycle.EngineLifecycleState.Paused))
        {
            return;
        }
        // With the pressure PID disabled, the pressure marker is cleared and the user is asked to
        // switch the controller on; no command is sent.
        if (!snapshot.ControlModes.PressurePidEnabled)
        {
            UpdateMarker("Pressure", null);
            MessageBox.Show(
                "Please activate the pressure PID controller.",
                "Pressure controller",
                MessageBoxButtons.OK,
                MessageBoxIcon.Information);
            return;
        }

        // Falls back to a normalized default configuration when there is no engine host.
        var active = _simulationEngineHost?.GetActiveConfigurationCopy() ?? Configuration.Normalize(null);
        var atmosphericPressure = active.Atmosphere.Pressure;
        // Converts absolute to gauge for display, with a floor at 0. For example, an 11.013 bar
        // setpoint with 1.013 bar atmosphere shows as "10.000".
        var currentGaugePressure = Math.Max(0d, snapshot.ControlModes.PressureSetpointAbsoluteBar - atmosphericPressure);
        var targetText = $"{currentGaugePressure:F3}";

        var result = GuiSupportClass.InputBox(
            "Pressure controller",
            "Please enter the target pressure in bar",
            false,
            false,
            ref targetText);
        if (result != DialogResult.OK)
        {
            return;
        }

        // double.TryParse without a format provider uses the current culture. NaN and infinities
        // are rejected here.
        if (!double.TryParse(targetText, out var targetGaugePressure)
            || !double.IsFinite(targetGaugePressure))
        {
            SetStatusStrip("Pressure setpoint must be a finite number.", true);
            return;
        }
        // Negative entries clamp to 0 gauge. Entering 8 with 1.013 bar atmosphere sends 9.013 bar
        // absolute; entering -2 sends 1.013.
        targetGaugePressure = Math.Max(targetGaugePressure, 0d);
        var targetAbsolutePressure = targetGaugePressure + atmosphericPressure;
        await ExecuteUiCommandAsync(
                new Contracts.Commands.SetControllerSetpointCommand(
                    Contracts.Lifecycle.EngineControllerSetpointId.PressureAbsoluteBar,
                    targetAbsolutePressure))
            .ConfigureAwait(true);
    }

    /// <summary>
    /// Edits the attemperator steam temperature setpoint. The prompt is skipped while another
    /// attemperator command is pending, after cancellation, or when the presentation disallows
    /// changes.
    /// </summary>
    private async void AttemperatorTemperatureSetpoint_Click(object sender, EventArgs e)
    {
        var snapshot = GetEngineSnapshot();
        if (_synchronizingUiControls
            || _attemperatorCommandPending
            || cts.IsCancellationRequested
            || !AttemperatorPresentation.FromSnapshot(snapshot, false).CanChangeCommand)
        {
            return;
        }

        // The setpoint is stored in kelvin and shown in Celsius. For example, 723.15 K is
        // displayed as "450.0" in the current culture.
        var currentCelsius = snapshot.Attemperator.Control.TemperatureSetpointKelvin - 273.15d;
        var targetText = currentCelsius.ToString("F1", System.Globalization.CultureInfo.CurrentCulture);
        var result = GuiSupportClass.InputBox(
            "Steam temperature controller",
            "Please enter the final steam temperature in °C",
            false,
            false,
            ref targetText);
        if (result != DialogResult.OK)
        {
            return;
        }

        // Parsing the text and sending the command are left to ApplyAttemperatorSetpointTextAsync.
        await ApplyAttemperatorSetpointTextAsync(targetText).ConfigureAwait(true);
    }

    /// <summary>
    /// Appends one runtime row to csvPath, writing the header only on the first row.
    /// </summary>
    private void WriteCsvLine()
    {
        try
        {
            var fileIsNew = !headerWritten;
            var snapshot = CapturePublicSnapshot(out var zonalConfiguration);
            SimulationFilePersistence.AppendRuntimeCapture(
                csvPath,
                snapshot,
                fileIsNew,
                System.Globalization.CultureInfo.CurrentCulture);
            // headerWritten is set only after a successful append, so if the first write throws,
            // the next call tries the header again.
            if (fileIsNew)
            {
                headerWritten = true;
            }
        }
        catch (Exception ex)
        {
            // Errors are shown on the status strip and not rethrown.
            SetStatusStrip("Error writing CSV file: " + ex.Message, false);
        }
    }

    /// <summary>Saves a JSON snapshot.</summary>
    public void SaveSimulationSnapshot()
    {
        // Called from a non-UI thread, the method re-invokes itself on the UI thread and returns,
        // so the body runs once, on the UI thread.
        if (InvokeRequired)
        {
            Invoke(new Action(SaveSimulationSnapshot));
            return;
        }
        try
        {
            var snapshot = CapturePublicSnapshot(out var zonalConfiguration);
            var text = SimulationFilePersistence.SerializeSnapshot(snapshot, zonalConfiguration);
            // The file is named from local time to the second in the application base directory.
            // Two saves within the same second produce the same path.
            var path = Path.Combine(
                AppContext.BaseDirectory,
                $"Snapshot_{DateTime.Now:yyyyMMddHHmmss}.json");
            SupportClass.WriteUtf8BomCrLfText(path, text);
            SetStatusStrip("Simulation snapshot saved.", false);
        }
        catch (Exception ex)
        {
            SetStatusStrip("Error saving snapshot: " + ex.Message, false);
        }
    }

    private void SnapshotBt_Click(object sender, EventArgs e)
    {
        GuiSupportClass.DemoMessage();
    }

    /// <summary>
    /// Maps each panel's key to its control for the panel manager. The layout file Panels.json is
    /// resolved against the current working directory, not the base directory used for snapshots.
    /// </summary>
    private PanelManagerClass CreatePanelManager()
    {
        var panels = new Dictionary<string, Control>
        {
            ["TemperatureGaugePanel"] = TemperatureGaugePanel,
            ["ThermalDutiesPanel"] = ThermalDutiesPanel,
            ["EconomizerPanel"] = EconomizerPanel,
            ["QualityPanel"] = QualityPanel,
            ["CombustionPanel"] = CombustionPanel,
            ["PowerPanel"] = PowerPanel,
            ["BoilerEnergyLossesPanel"] = BoilerEnergyLossesPanel,
            ["ProductionPanel"] = ProductionPanel,
            ["DirectBoilerEfficiencyPanel"] = DirectBoilerEfficiencyPanel,
            ["TransientPanel"] = TransientPanel,
            ["WaterLevelPanel"] = WaterLevelPanel,
            ["ConsumptionPanel"] = ConsumptionPanel,
            ["SteamOutflowGaugePanel"] = SteamOutflowGaugePanel,
            ["ClampsPanel"] = ClampsPanel,
            ["FuelFlowGaugePanel"] = FuelFlowGaugePanel,
            ["FuelFlowGaugeAssistPanel"] = FuelFlowGaugeAssistPanel,
            ["PressureGaugePanel"] = PressureGaugePanel,
            ["AlarmsPanel"] = AlarmsPanel,
            ["AirPreheaterPanel"] = AirPreheaterPanel,
            ["HeatRecoveryPanel"] = HeatRecoveryPanel,
            ["TdsPanel"] = TdsPanel,
            ["FuelMoisturePanel"] = FuelMoisturePanel,
            ["WaterFeedValvePanel"] = WaterFeedValvePanel,
            ["AttemperatorPanel"] = AttemperatorPanel,
            ["WaterPurgeValvePanel"] = WaterPurgeValvePanel,
            ["ConsumptionValvePanel"] = ConsumptionValvePanel,
            ["FuelValvePanel"] = FuelValvePanel,
            ["FuelValveAssistPanel"] = FuelValveAssistPanel,
            ["AirValvePanel"] = AirValvePanel,
            ["AirValveAssistPanel"] = AirValveAssistPanel,
            ["AirFanPanel"] = AirFanPanel,
            ["DraftFanPanel"] = DraftFanPanel,
            ["IndicatorsPanel"] = IndicatorsPanel,
            ["ControlsPanel"] = ControlsPanel,
            ["MimicPanel"] = MimicPanel
        };
        const string configFile = "Panels.json";
        var configPath = Path.Combine(Environment.CurrentDirectory, configFile);
        return new PanelManagerClass(
            this,
            panels,
            VisibilityMenu,
            configPath,
            "MimicPanel",
            true);
    }

    private void PanelVisibilityBt_Click(object sender, EventArgs e)
    {
        _panelManager.ShowVisibilityMenu(PanelVisibilityBt);
    }

    private void PanelLabel_DoubleClick(object? sender, EventArgs e)
    {
        // Ignores senders that are not Labels.
        var label = sender as Label;
        if (label == null)
        {
            return;
        }

        _panelManager.HandlePanelHeaderDoubleClick(label);
    }

    /// <summary>
    /// Toggles the options panel and brings it to the front when shown, so it draws above the other
    /// panels.
    /// </summary>
    private void OptionsBt_Click(object sender, EventArgs e)
    {
        OptionsPanel.Visible = !OptionsPanel.Visible;
        if (OptionsPanel.Visible)
        {
            OptionsPanel.BringToFront();
        }
    }

    private void MainForm_Click(object sender, EventArgs e)
    {
        HideOptionsPanel();
    }

    private void OptionsPanel_Click(object? sender, EventArgs e)
    {
        OptionsPanel.BringToFront();
    }

    /// <summary>
    /// Called before start, stop and pause commands, and on clicks on the form, so the options
    /// panel closes on other interaction.
    /// </summary>
    private void HideOptionsPanel()
    {
        if (OptionsPanel.Visible)
        {
            OptionsPanel.Visible = false;
        }
    }

    private async void PurgePidDevice_CheckedChanged(object sender, EventArgs e)
    {
        if (_synchronizingUiControls)
        {
            return;
        }

        await SubmitControlModeAsync(
                Contracts.Lifecycle.EngineControlModeId.TdsPid,
                !PurgePidDevice.IsOn)
            .ConfigureAwait(true);
    }

    /// <summary>
    /// Sets fuel moisture as the configured wet-basis moisture raised by up to 10%, scaled by the
    /// knob position. With 0.30 configured, a half-turned knob sends 0.315, full sends 0.33, and
    /// zero sends 0.30.
    /// </summary>
    private async void MoistureKnob_ValueChanged(object? sender, EventArgs e)
    {
        if (_synchronizingUiControls || MoistureKnob.ReadOnly)
        {
            return;
        }

        var active = _simulationEngineHost?.GetActiveConfigurationCopy() ?? Configuration.Normalize(null);
        var normalized = MoistureKnob.Value / (double)MoistureKnob.Maximum;
        var moisture = active.Fuel.Moisture_wb * (1.0 + normalized * 0.10);
        await SubmitActuatorAsync(Contracts.Lifecycle.EngineActuatorId.FuelMoistureFraction, moisture)
            .ConfigureAwait(true);
    }

    /// <summary>
    /// When disposing, closes the Sankey window and releases the designer components before base
    /// disposal.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            DisposeSankeyWindow();
            components?.Dispose();
        }
        base.Dispose(disposing);
    }
}
