/*
 * Drives a main-window session shared across the collection through its controls and checks two
 * things. When the input box gets text that is not a number, the pressure and steam temperature
 * setpoints stay as they were and a status message explains why. A click on the attemperator area
 * of the mimic shows that panel. PanelLayoutTests instead opens two sessions one after the other,
 * to check that a hidden panel and a moved panel come back from Panels.json.
 */
using System.Text.Json;

namespace Sollania.Gui.Tests;

/// <summary>The rules the window's jobs rest on.</summary>
[Collection("Main window")]
public class RuleTests(SharedWindow window)
{
    private readonly MainFormSession _session = window.Session;

    [Fact]
    public void InputBoxRefusesWhatIsNotASetpoint()
    {
        _session.Running();
        // Without the pressure PID there is no setpoint to enter.
        if (_session.Snapshot().ControlModes.PressurePidEnabled) _session.Click("PressPidDevice");
        _session.Wait(() => !_session.Snapshot().ControlModes.PressurePidEnabled);
        // With the pressure PID off, clicking the target pressure raises a message titled for the
        // pressure controller, not an input box, and that message is acknowledged.
        _session.Click("PidTargetPressure", wait: false);
        _session.Acknowledge("Pressure controller");

        _session.Click("PressPidDevice");
        _session.Wait(() => _session.Snapshot().ControlModes.PressurePidEnabled);
        // The value read here is the baseline: a refused entry must leave the setpoint exactly
        // equal to it.
        var setpoint = _session.Snapshot().ControlModes.PressureSetpointAbsoluteBar;
        _session.Click("PidTargetPressure", wait: false);
        _session.Enter("ten bar");
        _session.Wait(() => _session.Status() == "Pressure setpoint must be a finite number.");
        Assert.Equal(setpoint, _session.Snapshot().ControlModes.PressureSetpointAbsoluteBar);
        // Leaves the pressure PID off, the state the test put it in before its first click.
        _session.Click("PressPidDevice");
        _session.Wait(() => !_session.Snapshot().ControlModes.PressurePidEnabled);

        var kelvin = _session.Snapshot().Attemperator.Control.TemperatureSetpointKelvin;
        _session.Click("AttemperatorTemperatureSetpoint", wait: false);
        _session.Enter("hot");
        _session.Wait(() => _session.Status() == "Steam temperature setpoint must be a finite number between 0 and 800 °C.");
        Assert.Equal(kelvin, _session.Snapshot().Attemperator.Control.TemperatureSetpointKelvin);
    }

    [Fact]
    public void AttemperatorAreaOpensItsPanel()
    {
        // The panel is hidden first, so only the click on the mimic area can make it visible.
        _session.Ui(form => form.Controls.Find("AttemperatorPanel", true)[0].Visible = false);
        _session.ClickArea("ATTEMPERATOR");
        Assert.True(_session.Ui(form => form.Controls.Find("AttemperatorPanel", true)[0].Visible));
    }
}

/// <summary>The panel layout outlives the program: saved on close, restored on the next start.</summary>
public class PanelLayoutTests
{
    [Fact]
    public void PanelLayoutIsSavedOnCloseAndRestoredOnTheNextStart()
    {
        // Deleting the file first means the layout checked below can only have been written when
        // the first session closed.
        var file = Path.Combine(Environment.CurrentDirectory, "Panels.json");
        File.Delete(file);
        System.Drawing.Point moved;
        // The layout is written when the session is disposed, so the file is read only after this
        // using block ends.
        using (var first = new MainFormSession())
        {
            first.PanelMenu("Boiler water TDS");
            // Movement starts locked; this menu item unlocks it so that the drag moves the panel.
            first.PanelMenu("Lock movement of all panels");
            first.Drag("AlarmsPanelLabel", -300, 200);
            moved = first.Ui(form => form.Controls.Find("AlarmsPanel", true)[0].Location);
        }
        using (var layout = JsonDocument.Parse(File.ReadAllText(file)))
            Assert.Contains(layout.RootElement.GetProperty("Panels").EnumerateArray(),
                panel => panel.GetProperty("Name").GetString() == "TdsPanel" && !panel.GetProperty("IsVisible").GetBoolean());

        // A fresh session must read both the hidden TDS panel and the moved alarms panel back from
        // the file.
        using (var second = new MainFormSession())
        {
            Assert.False(second.Ui(form => form.Controls.Find("TdsPanel", true)[0].Visible));
            Assert.Equal(moved, second.Ui(form => form.Controls.Find("AlarmsPanel", true)[0].Location));
        }
        File.Delete(file);
    }
}
