/*
 * Drives the mimic canvas of the shared main window: with fuel applied it checks the flame and the
 * flow and pressure labels, opens and closes the first safety valve from its area while the steam
 * release overlay follows, opens the About window from the logo, and turns the fuel knob back to
 * zero so the shared plant is left as found.
 */
namespace Sollania.Gui.Tests;

[Collection("Main window")]
public class MimicTests(SharedWindow window)
{
    private readonly MainFormSession _session = window.Session;

    private MimicCanvas Canvas => _session.Ui(form => form.Controls.Find("MimicCanvas", true).OfType<MimicCanvas>().First());

    /// <summary>
    /// A missing label or null text yields "", so the StartsWith checks fail instead of throwing.
    /// </summary>
    private string Label(string id) => _session.Ui(_ => Canvas.TryGetLabel(id, out var label) ? label!.Text ?? "" : "");

    [Fact]
    public void MimicShowsTheRunningPlantAndItsAreasAct()
    {
        _session.Running();
        _session.Turn("FuelFlowBaseKnob", 150);
        _session.Wait(() => _session.Ui(_ => Canvas.Bag_FlameEnabled || Canvas.Gas_FlameEnabled) && !Label("FUEL_FLOW1").StartsWith("Fuel 0.0 "));
        Assert.StartsWith("Flow ", Label("STEAM_FLOW"));
        Assert.StartsWith("Pressure ", Label("DOME_PRESSURE"));

        // The first safety valve opens and closes from its area; the steam release overlay follows.
        foreach (bool open in new[] { true, false })
        {
            _session.ClickArea("SAFETYVALVE1");
            _session.Wait(() => _session.Snapshot().Actuators.SafetyValveOpenRequested == open
                && _session.Ui(_ => Canvas.TryGetOverlayImage("STEAM_RELEASE1", out var release) && release!.Visible == open));
        }
        Assert.Equal("Safety Valve CLOSED", _session.Status());

        // wait is false because the About window is modal; a blocking Invoke would not return
        // until it closed.
        _session.ClickArea("LOGO", wait: false);
        _session.Answer(f => f is AboutForm, f => { f.Close(); return 0; });

        _session.Turn("FuelFlowBaseKnob", 0);
        _session.Wait(() => _session.Snapshot().Actuators.BaseFuelFlowCommandKgPerSecond == 0);
    }
}
