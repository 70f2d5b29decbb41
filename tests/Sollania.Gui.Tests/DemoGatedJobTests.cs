/*
 * Exercises three MainForm jobs by calling its private methods through MainFormSession reflection:
 * runtime CSV capture, saving a JSON snapshot, and routing samples into a channel scope window.
 * The two file tests rebuild the expected text with SimulationFilePersistence from a snapshot
 * taken through CapturePublicSnapshot, so the file and the expectation come from the same
 * formatter. RunningPlant supplies a session whose engine has already stepped, and every file a
 * test writes is deleted in its finally block.
 */
using System.Collections;
using System.Globalization;
using System.Text;
using System.Text.Json.Nodes;
using Sollania.Contracts.Lifecycle;
using Sollania.Contracts.Zonal;
using Sollania.Mcp;

namespace Sollania.Gui.Tests;

/// <summary>
/// The jobs behind the demo gates (trend scopes, runtime capture, JSON snapshot), called past the
/// gate the way MainForm's own code calls them; the gates themselves stay shut.
/// </summary>
public class DemoGatedJobTests
{
    /// <summary>
    /// The leading bytes every written file must start with; the tests skip these three bytes
    /// before decoding the rest as UTF-8.
    /// </summary>
    private static readonly byte[] Bom = [0xEF, 0xBB, 0xBF];

    [Fact]
    public void RuntimeCaptureWritesTheHeaderOnceAndOneLinePerSample()
    {
        using var session = RunningPlant();
        // The path is read from the form's own field, so the test checks exactly the file the form
        // writes to.
        var path = (string)session.Field("csvPath")!;
        try
        {
            // This first line is written while the plant runs, so its values cannot be reproduced
            // later; only the second line, written after the pause, is compared with a fresh
            // capture.
            session.Call("WriteCsvLine");
            session.Option("PauseResumeBt");
            session.Wait(() => session.Snapshot().Lifecycle == EngineLifecycleState.Paused);
            session.Call("WriteCsvLine");
            var snapshot = Capture(session, out _);
            var culture = session.Ui(_ => CultureInfo.CurrentCulture);

            var bytes = File.ReadAllBytes(path);
            Assert.Equal(Bom, bytes.Take(3));
            // Splitting on CRLF with StringSplitOptions.None keeps an empty last entry after the
            // final line break, which is why the expected array ends with "".
            var lines = Encoding.UTF8.GetString(bytes, 3, bytes.Length - 3).Split(["\r\n"], StringSplitOptions.None);
            var expected = SimulationFilePersistence.CreateRuntimeCaptureLine(snapshot, culture);
            // The header must appear once, at the top; lines[1] is taken as it stands, and the
            // paused line must match the formatter exactly.
            Assert.Equal(new[] { SimulationFilePersistence.CreateRuntimeCaptureHeader(), lines[1], expected, "" }, lines);
            // The time column is found by its header name, so the check does not depend on column
            // order.
            var time = Array.IndexOf(lines[0].Split(';'), "SimulationTime[s]");
            Assert.Equal(snapshot.SimulationTimeSeconds.ToString("F3", culture), lines[2].Split(';')[time]);
            // The first sample was written before the pause, so its simulation time must be
            // strictly earlier than the paused one.
            Assert.True(double.Parse(lines[1].Split(';')[time], culture) < snapshot.SimulationTimeSeconds);
        }
        finally
        {
            File.Delete(path);
        }
    }

    [Fact]
    public void SnapshotFileHoldsTheSnapshotAndTheZonalConfiguration()
    {
        using var session = RunningPlant();
        session.Option("PauseResumeBt");
        session.Wait(() => session.Snapshot().Lifecycle == EngineLifecycleState.Paused);
        // Snapshot files already present are listed first, so the new one is found by set
        // difference even when older files remain.
        var before = Directory.GetFiles(AppContext.BaseDirectory, "Snapshot_*.json");
        session.Call("SaveSimulationSnapshot");
        var path = Assert.Single(Directory.GetFiles(AppContext.BaseDirectory, "Snapshot_*.json").Except(before));
        try
        {
            var snapshot = Capture(session, out var configuration);
            var bytes = File.ReadAllBytes(path);
            Assert.Equal(Bom, bytes.Take(3));
            var text = Encoding.UTF8.GetString(bytes, 3, bytes.Length - 3);
            // With every CRLF pair removed no bare LF may remain, so any line break in the file
            // must be CRLF.
            Assert.DoesNotContain("\n", text.Replace("\r\n", ""));

            var file = JsonNode.Parse(text)!.AsObject();
            // Both sides are parsed into JsonNode trees, so the comparison ignores formatting and
            // checks only structure and values.
            var expected = JsonNode.Parse(SimulationFilePersistence.SerializeSnapshot(snapshot, configuration))!.AsObject();
            // The capture time is the only field that differs between two captures of a paused plant.
            file["Snapshot"]!.AsObject().Remove("CapturedAtUtc");
            expected["Snapshot"]!.AsObject().Remove("CapturedAtUtc");
            Assert.True(JsonNode.DeepEquals(expected, file));
            // Two fields are also read by their full path, which pins the property names the file
            // must carry beyond the deep comparison.
            Assert.Equal(snapshot.Sequence, (long)file["Snapshot"]!["Sequence"]!);
            Assert.Equal(
                configuration.Combustion.BaseFuel.MaximumMassFlowKgPerSecond,
                (double)file["ZonalConfiguration"]!["Combustion"]!["BaseFuel"]!["MaximumMassFlowKgPerSecond"]!);
        }
        finally
        {
            File.Delete(path);
        }
    }

    [Fact]
    public void ScopeShowsTheSamplesRoutedToItsChannel()
    {
        using var session = new MainFormSession();
        // The scope is opened and fed in one UI-thread call, so no GUI tick routes other samples
        // into it meanwhile.
        var (min, max, yMin, yMax) = session.Ui(form =>
        {
            // The scope type is created by reflection from MainForm's assembly, with its
            // constructor arguments passed by position.
            var scope = (Form)Activator.CreateInstance(
                typeof(MainForm).Assembly.GetType("Sollania.ChannelScopeForm")!,
                "Steam pressure", "bar", null, null, 1, "F2", 6.0)!;
            ((IDictionary)session.Field("_scopeForms")!)["Pressure"] = scope;
            scope.Show(form);
            foreach (var value in new[] { 2.0, 4.0, double.NaN, 8.0, 10.0 })
                session.Call("RouteSample", "Pressure", value);
            var plot = scope.Controls.Find("_plot", true).OfType<WavePlotControl>().Single();
            // TryGetDataMinMax gives the extremes of the charted data, while YMin and YMax give
            // the displayed range: data 0 to 10 spans 10, and 10 % of it pads each side by 1,
            // giving -1 and 11.
            plot.TryGetDataMinMax(out var dataMin, out var dataMax);
            scope.Close();
            return (dataMin, dataMax, plot.YMin, plot.YMax);
        });
        // NaN is charted as zero; after five samples the range fits the data with 10 % padding.
        Assert.Equal((0.0, 10.0, -1.0, 11.0), (min, max, yMin, yMax));
        // A sample routed after the scope was closed leaves no "Pressure" entry in _scopeForms.
        session.Ui(_ => session.Call("RouteSample", "Pressure", 1.0));
        Assert.False(((IDictionary)session.Field("_scopeForms")!).Contains("Pressure"));
    }

    private static MainFormSession RunningPlant()
    {
        var session = new MainFormSession();
        session.Running();
        // More than ten engine steps guarantee simulation time has advanced before a test starts
        // capturing.
        session.Wait(() => session.Snapshot().StepIndex > 10);
        return session;
    }

    private static SimulationSnapshot Capture(MainFormSession session, out ZonalPlantConfiguration configuration)
    {
        // CapturePublicSnapshot has an out parameter; reflection writes its value back into this
        // one-element array, which is read after the call.
        var arguments = new object?[1];
        var snapshot = (SimulationSnapshot)session.Call("CapturePublicSnapshot", arguments)!;
        configuration = (ZonalPlantConfiguration)arguments[0]!;
        return snapshot;
    }
}
