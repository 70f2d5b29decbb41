/*
 * Runs the operator actions of the shared main window against its plant: lifecycle buttons and
 * status texts, the fuel knob and arrow keys, automatic mode switches, setpoints typed into the
 * input box, and the attemperator and feed pump switches. Each test acts through Driver helpers on
 * the UI thread, then polls GetEngineSnapshot until the engine reports the change, because
 * commands take effect on later engine steps. Toggles and knobs are put back afterwards since the
 * collection fixture shares one window and plant across these tests.
 */
using Sollania.Contracts.Lifecycle;

namespace Sollania.Gui.Tests;

/// <summary>The main window's jobs on one running plant; each test leaves the controls it touched as it found them.</summary>
[Collection("Main window")]
public class OperationTests(SharedWindow window)
{
    private readonly MainFormSession _session = window.Session;

    [Fact]
    public void StartPauseResumeAndStopDriveTheEngineAndTheStatusStrip()
    {
        // Alarms may write the status strip right after a message, so every text it shows is kept.
        var shown = new List<string>();
        // The handler runs on the UI thread, so the list is also read back through Ui to stay on
        // that thread.
        _session.Ui(form => ((StatusStrip)form.Controls.Find("StatusStrip", true)[0]).Items["StatusLabel"]!.TextChanged
            += (sender, _) => shown.Add(((ToolStripItem)sender!).Text));
        _session.Running();
        Assert.Equal("Stop", _session.Text("StartBt"));
        // The run clock moving off zero shows the timer counts while the plant runs.
        _session.Wait(() => _session.StatusItem("RunTimeLabel") != "RUN  00:00:00");

        _session.Option("PauseResumeBt");
        _session.Wait(() => _session.Snapshot().Lifecycle == EngineLifecycleState.Paused && _session.Text("PauseResumeBt") == "Resume");
        var pausedAt = _session.Snapshot().SimulationTimeSeconds;
        // Half a second of pause must leave simulation time unchanged.
        Thread.Sleep(500);
        Assert.Equal(pausedAt, _session.Snapshot().SimulationTimeSeconds);

        _session.Option("PauseResumeBt");
        _session.Wait(() => _session.Snapshot().Lifecycle == EngineLifecycleState.Running && _session.Text("PauseResumeBt") == "Pause");

        _session.Option("StartBt");
        // After Stop the lifecycle is neither running nor paused, and Pause is disabled.
        _session.Wait(() => _session.Snapshot().Lifecycle is not (EngineLifecycleState.Running or EngineLifecycleState.Paused) && _session.Text("StartBt") == "Start");
        Assert.False(_session.Control<Button>("PauseResumeBt").Enabled);

        _session.Option("StartBt");
        _session.Wait(() => _session.Snapshot().Lifecycle == EngineLifecycleState.Running);
        _session.Wait(() => _session.Ui(_ => shown.Contains("Simulation started")));
        // Only the last four texts starting with "Simulation " are compared, so alarm texts in
        // between and earlier tests do not matter.
        Assert.Equal(["Simulation paused", "Simulation resumed", "Simulation stopped", "Simulation started"],
            _session.Ui(_ => shown.Where(text => text.StartsWith("Simulation ")).TakeLast(4).ToList()));
        Assert.StartsWith("SIM", _session.StatusItem("SimTimeLabel"));
    }

    [Fact]
    public void FuelKnobFiresTheBurnerAndTheArrowKeysStepTheValves()
    {
        _session.Running();
        // The limit comes from the engine; the test expects a turn to 300 to leave the command
        // exactly at that limit.
        var maximum = _session.Snapshot().OperatingLimits.MaximumBaseFuelFlowKgPerSecond;
        _session.Turn("FuelFlowBaseKnob", 300);
        _session.Wait(() => _session.Snapshot().Actuators.BaseFuelFlowCommandKgPerSecond == maximum);
        _session.Wait(() => _session.Control<CautionLight>("FlmLight").Active);
        // Boiling, and with it any pressure, takes about a minute at full fire; the drum heats and
        // starts to generate steam within seconds.
        var before = _session.Snapshot().ZonalPlant!.SteamWaterSystem;
        _session.Wait(() => _session.Snapshot().ZonalPlant!.SteamWaterSystem is var now
            && now.TemperatureKelvin > before.TemperatureKelvin + 2
            && now.InternalEvaporationMassFlowKgPerSecond > before.InternalEvaporationMassFlowKgPerSecond, 30);
        Assert.True(_session.Control<RadialGauge>("FuelFlowGauge").Value > 0);
        Assert.NotEqual("0.000[kg/s]", _session.Text("ProdRateLabel"));

        // Up/Down step the base fuel and Left/Right the steam valve by 0.1 % of their travel.
        _session.Key(Keys.Down);
        // One Down press from full fire is one 0.1 % step: 1.0 × maximum becomes 0.999 × maximum,
        // compared within 1e-9.
        _session.Wait(() => Math.Abs(_session.Snapshot().Actuators.BaseFuelFlowCommandKgPerSecond - 0.999 * maximum) < 1e-9);
        var valve = _session.Snapshot().Actuators.SteamValveCommand;
        _session.Key(Keys.Right);
        // Right adds 0.001 to the valve command and Left takes it back, so the valve ends where it
        // started.
        _session.Wait(() => Math.Abs(_session.Snapshot().Actuators.SteamValveCommand - valve - 0.001) < 1e-9);
        _session.Key(Keys.Left);
        _session.Wait(() => Math.Abs(_session.Snapshot().Actuators.SteamValveCommand - valve) < 1e-9);

        _session.Turn("FuelFlowBaseKnob", 0);
        _session.Wait(() => _session.Snapshot().Actuators.BaseFuelFlowCommandKgPerSecond == 0);
    }

    [Fact]
    public void AutomaticModesSwitchOnAndOffAndTheEngineReportsThem()
    {
        _session.Running();
        (string Control, Func<Contracts.Snapshots.EngineControlModeSnapshot, bool> Mode)[] modes =
        [
            ("AutoConsumptionCheck", m => m.AutomaticConsumptionEnabled),
            ("OxygenTrimDevice", m => m.OxygenTrimEnabled),
            ("AirCtrDevice", m => m.AirGasAutomaticEnabled),
        ];
        foreach (var (control, mode) in modes)
        {
            bool initial = mode(_session.Snapshot().ControlModes);
            // Each mode is switched away and back, so it ends as found; each wait needs both the
            // engine and the control's display to agree.
            foreach (bool wanted in new[] { !initial, initial })
            {
                _session.Click(control);
                _session.Wait(() => mode(_session.Snapshot().ControlModes) == wanted && Shown(control) == wanted);
            }
        }
    }

    /// <summary>Clicks a device until the engine reports what the click asks for.</summary>
    private void Toggle(string device, Func<bool> done)
    {
        // A command carrying the actuator revision is refused when the engine moved on meanwhile,
        // as it does in the first steps after a start; the user then clicks again.
        for (int attempt = 0; attempt < 5 && !done(); attempt++)
        {
            _session.Click(device);
            // A timed-out wait is swallowed so the loop clicks again; after five attempts the
            // assert names the device that never switched.
            try { _session.Wait(done, 20); } catch (TimeoutException) { }
        }
        Assert.True(done(), device);
    }

    [Fact]
    public void SetpointsAreEnteredThroughTheInputBox()
    {
        _session.Running();
        var atmosphere = _session.Snapshot().OperatingLimits.AtmospherePressureBar;
        Toggle("PressPidDevice", () => _session.Snapshot().ControlModes.PressurePidEnabled);
        // The click opens a modal input box, so it must not block; Enter then finds and answers
        // that box.
        _session.Click("PidTargetPressure", wait: false);
        // The value is formatted in the current culture so the input box parses it as the form
        // would; the engine keeps it as absolute pressure, 12.5 plus atmosphere.
        _session.Enter((12.5).ToString(System.Globalization.CultureInfo.CurrentCulture));
        _session.Wait(() => Math.Abs(_session.Snapshot().ControlModes.PressureSetpointAbsoluteBar - 12.5 - atmosphere) < 1e-9);
        Toggle("PressPidDevice", () => !_session.Snapshot().ControlModes.PressurePidEnabled);

        _session.Click("AttemperatorTemperatureSetpoint", wait: false);
        _session.Enter("420");
        // 420 ºC entered becomes 693.15 K (420 + 273.15), and the setpoint label shows it with one
        // decimal.
        _session.Wait(() => Math.Abs(_session.Snapshot().Attemperator.Control.TemperatureSetpointKelvin - 693.15) < 1e-9
            && _session.Text("AttemperatorTemperatureSetpoint") == "420.0 ºC");
    }

    [Fact]
    public void AttemperatorAndTheFeedPumpSwitchOnAndOff()
    {
        _session.Running();
        var switches = new (string Device, Func<bool> On)[]
        {
            ("AttemperatorDevice", () => _session.Snapshot().Attemperator.EnabledCommand),
            ("FeedwaterPumpDevice", () => _session.Snapshot().FeedwaterPumping!.EnabledCommand),
        };
        foreach (var (device, on) in switches)
        {
            bool initial = on();
            // Switching on needs both the engine command and the DeviceLight to change; switching
            // back checks the engine only.
            Toggle(device, () => on() != initial && _session.Ui(_ => ((DeviceLight)_session.Form.Controls.Find(device, true)[0]).IsOn) != initial);
            Toggle(device, () => on() == initial);
        }
    }

    /// <summary>
    /// The on/off state is read according to the control's type; any other type throws so the test
    /// fails on an unexpected control.
    /// </summary>
    private bool Shown(string control) => _session.Ui(form => form.Controls.Find(control, true)[0] switch
    {
        DeviceLight device => device.IsOn,
        CheckBox check => check.Checked,
        _ => throw new ArgumentException(control),
    });
}
