/*
 * Each test builds its own main-window session. The first deletes the licence text files and then
 * checks that they are written again once the window is up, with a ready engine and the default
 * plant. The second declines the licence and checks that the form is disposed and no engine host
 * was ever assigned. The third checks that disposing the session completes the engine host without
 * a fault and leaves it unavailable.
 */
using System.Reflection;
using Sollania.Contracts.Lifecycle;
using Sollania.Engine.Hosting;

namespace Sollania.Gui.Tests;

/// <summary>Jobs that need a fresh start of the program.</summary>
public class StartupTests
{
    private static readonly string[] LicenceFiles =
        [Path.Combine(AppContext.BaseDirectory, "UsageLicense.txt"), Path.Combine(AppContext.BaseDirectory, "ThirdPartyLicenses.txt")];

    [Fact]
    public void MainWindowStartsTheEngineBehindTheLicenceDialog()
    {
        foreach (var file in LicenceFiles) File.Delete(file);
        using var session = new MainFormSession();
        Assert.True(session.Ui(form => form.Visible));
        Assert.All(LicenceFiles, file => Assert.True(File.Exists(file)));
        Assert.Equal(EngineLifecycleState.Ready, session.Snapshot().Lifecycle);
        // The window shows the default plant: its mimic, and its gauges scaled to its configuration.
        Assert.True(session.Control<Panel>("MimicPanel").Visible);
        // Polled, because the mimic label text appears only after the window is already visible.
        session.Wait(() => session.Ui(form => form.Controls.Find("MimicCanvas", true).OfType<MimicCanvas>().First().TryGetLabel("WATER_TDS", out var label) && label!.Text == "TDS 1000 ppm"));
        Assert.Equal(60d, session.Control<RadialGauge>("PressureGauge").DisplayMaximum);
    }

    [Fact]
    public void CancelOnTheLicenceDialogClosesTheProgram()
    {
        using var session = new MainFormSession(acceptLicence: false);
        // Declining leaves the form to dispose itself; up to 120 seconds are allowed for that.
        session.WaitUntil(() => session.Form.IsDisposed, TimeSpan.FromSeconds(120));
        Assert.Null(typeof(MainForm).GetField("_simulationEngineHost", BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(session.Form));
    }

    [Fact]
    public void ClosingTheWindowStopsTheEngine()
    {
        var session = new MainFormSession();
        session.Running();
        // The host is read from the form's private field while the window is still running, so
        // that its completion can be checked after the window is gone.
        var host = (SimulationEngineHost)session.Field("_simulationEngineHost")!;
        session.Dispose();
        Assert.True(session.Form.IsDisposed);
        Assert.True(host.Completion.IsCompleted);
        Assert.False(host.Completion.IsFaulted);
        Assert.False(host.IsAvailable);
    }
}
