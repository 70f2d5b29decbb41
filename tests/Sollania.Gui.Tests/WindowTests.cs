/*
 * Shares one main-window session and drives it through option buttons, menu items, clicks and
 * drags. The tests cover panel visibility and locked or free movement, the read-only configuration
 * viewer, the telemetry and air/gas network windows, Sankey export to a file, the About box, and
 * the demo messages on gated features. Every read or change of control state goes through the
 * session's Ui calls. Open waits for a child form to appear. The tests close or lock back what
 * they open or unlock, so the next test finds the shared window as before.
 */
using System.Reflection;

namespace Sollania.Gui.Tests;

[Collection("Main window")]
public class WindowTests(SharedWindow window)
{
    private readonly MainFormSession _session = window.Session;

    /// <summary>
    /// The form is assigned inside the wait predicate, so the value returned is the one found by
    /// the check that ended the wait. LastOrDefault picks the newest visible form of type T when
    /// several are open.
    /// </summary>
    private T Open<T>() where T : Form
    {
        T? form = null;
        _session.Wait(() => (form = _session.Ui(_ => Application.OpenForms.OfType<T>().LastOrDefault(f => f.Visible))) is not null, 120);
        return form!;
    }

    /// <summary>
    /// Searches all nested controls and takes the first match; an unknown name throws, because the
    /// result array is empty.
    /// </summary>
    private static Control Find(Form form, string name) => form.Controls.Find(name, true)[0];

    [Fact]
    public void PanelsShowHideMoveAndLockFromTheVisibilityMenu()
    {
        var panel = _session.Control<Panel>("EconomizerPanel");
        _session.PanelMenu("Economizer");
        Assert.False(_session.Ui(_ => panel.Visible));
        _session.PanelMenu("Economizer");
        Assert.True(_session.Ui(_ => panel.Visible));

        // Movement is locked at start; unlocked, a drag by the header moves the panel on its 10 px grid.
        var level = _session.Control<Panel>("WaterLevelPanel");
        var home = _session.Ui(_ => level.Location);
        _session.Drag("WaterLevelPanelLabel", 200, 100);
        // This first drag happens while movement is locked, so the panel must not leave home.
        Assert.Equal(home, _session.Ui(_ => level.Location));
        _session.PanelMenu("Lock movement of all panels");
        _session.Drag("WaterLevelPanelLabel", 200, 100);
        // Once unlocked, the 200 by 100 offset is a multiple of the 10 px grid, so the panel lands
        // exactly on home plus the offset.
        Assert.Equal(new System.Drawing.Point(home.X + 200, home.Y + 100), _session.Ui(_ => level.Location));
        // Dragging back and locking again returns the shared window to locked movement, with the
        // panel at home, as the last assertion confirms.
        _session.Drag("WaterLevelPanelLabel", -200, -100);
        _session.PanelMenu("Lock movement of all panels");
        Assert.Equal(home, _session.Ui(_ => level.Location));
    }

    [Fact]
    public void ConfigurationViewerFiltersSectionsAndValidatesButCannotApply()
    {
        _session.Option("ShowConfigBt");
        var config = Open<ZonalConfigForm>();
        var grid = (DataGridView)Find(config, "ConfigurationGrid");
        // The viewer opens read-only, with at least one row, and with Apply disabled.
        Assert.True(_session.Ui(_ => grid.ReadOnly && grid.Rows.Count > 0 && !Find(config, "ApplyButton").Enabled));

        _session.Ui(_ => ((ComboBox)Find(config, "SectionFilterComboBox")).SelectedIndex = 1);
        var shown = _session.Ui(_ => grid.Rows.Cast<DataGridViewRow>().Count(row => row.Visible));
        // Choosing the second section must hide some rows but not all: at least one row stays
        // visible, and fewer than the total.
        Assert.InRange(shown, 1, _session.Ui(_ => grid.Rows.Count) - 1);

        _session.Ui(_ => ((Button)Find(config, "ValidateButton")).PerformClick());
        _session.Wait(() => _session.Ui(_ => Find(config, "StatusTextBox").Text) == "Configuration is valid.");
        _session.Ui(_ => ((Button)Find(config, "CloseButton")).PerformClick());
    }

    [Fact]
    public void TelemetryAndAirGasNetworkWindowsShowThePlant()
    {
        _session.Option("ZonalTelemetryBt");
        var telemetry = Open<ZonalTelemetryForm>();
        Assert.True(_session.Ui(_ => ((DataGridView)Find(telemetry, "TelemetryGrid")).Rows.Count) > 0);
        _session.Ui(_ => telemetry.Close());

        _session.Running();
        _session.Option("AirGasPressurePanelBt");
        var network = Open<AirGasNetworkForm>();
        var grid = _session.Ui(_ => network.Controls.OfType<DataGridView>().Single());
        var summary = _session.Ui(_ => network.Controls.OfType<Label>().Single());
        // Ctrl+End takes the user to the last row, below the fans and dampers; snapshots refresh
        // the grid without moving the view or the selection back to the top.
        var scrolled = _session.Ui(_ =>
        {
            // Ctrl+End is passed by reflection to the grid's ProcessDataGridViewKey method, as if
            // it were pressed. The current row and scroll offset are then captured in the same UI
            // call.
            Driver.Invoke(grid, "ProcessDataGridViewKey", new KeyEventArgs(Keys.Control | Keys.End));
            return (grid.CurrentCell!.RowIndex, grid.VerticalScrollingOffset);
        });
        // Each pass reads the summary text and waits until it differs, so at least two refreshes
        // happen before the view is checked.
        for (var refresh = 0; refresh < 2; refresh++)
        {
            var shown = _session.Ui(_ => summary.Text);
            _session.Wait(() => _session.Ui(_ => summary.Text) != shown);
        }
        Assert.True(scrolled.VerticalScrollingOffset > 0);
        Assert.Equal(_session.Ui(_ => grid.Rows.Count) - 1, scrolled.RowIndex);
        // The row and offset after the refreshes must still equal those captured right after
        // Ctrl+End.
        Assert.Equal(scrolled, _session.Ui(_ => (grid.CurrentCell!.RowIndex, grid.VerticalScrollingOffset)));
        _session.Ui(_ => network.Close());
    }

    [Fact]
    public void SankeyViewRendersAndExportsPng()
    {
        _session.Option("SankeyBt");
        var sankey = Open<SankeyForm>();
        _session.Wait(() => _session.Ui(_ => sankey.SuccessfulRenderCount) > 0);
        // The save dialog is read from the form's private field, so the chosen file name can be
        // found after the export.
        var dialog = (SaveFileDialog)typeof(SankeyForm).GetField("SankeySaveFileDialog", BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(sankey)!;
        // BeginInvoke queues the click, so this Ui call returns before the modal dialogs open.
        // Answer can then handle the options dialog and then the save dialog, in that order.
        _session.Ui(_ => sankey.BeginInvoke(new Action(() => ((Button)Find(sankey, "ExportButton")).PerformClick())));
        // The first format in the list is chosen before the options are accepted.
        _session.Answer(f => f is SankeyExportOptionsForm, f =>
        {
            ((ComboBox)Find(f, "FormatComboBox")).SelectedIndex = 0;
            f.AcceptButton!.PerformClick();
            return 0;
        });
        _session.Answer(f => f.Text == "Save Sankey Diagram", f => { f.AcceptButton!.PerformClick(); return 0; });
        _session.Acknowledge("Sankey Export Completed");
        var path = _session.Ui(_ => dialog.FileName);
        // ReadAllBytes loads the whole file, but only its first four bytes are compared with the
        // expected header.
        Assert.Equal(new byte[] { 0x89, 0x50, 0x4E, 0x47 }, File.ReadAllBytes(path).Take(4));
        File.Delete(path);
        _session.Ui(_ => sankey.Close());
    }

    [Fact]
    public void AboutShowsTheLicenceLinks()
    {
        _session.Option("AboutBt", wait: false);
        _session.Answer(f => f is AboutForm, about =>
        {
            Assert.True(Find(about, "UsageLabel").Visible && Find(about, "ThirdLabel").Visible);
            about.Close();
            return 0;
        });
    }

    [Fact]
    public void DemoGatesShowTheDemoMessage()
    {
        // Each gated option raises a message titled Demo, which is acknowledged before the next
        // option is pressed.
        foreach (var gate in new[] { "SnapshotBt", "McpServerBt" })
        {
            _session.Option(gate, wait: false);
            _session.Acknowledge("Demo");
        }
        _session.Click("SaveDataCheck", wait: false);
        _session.Acknowledge("Demo");
        // The scopes menu is built when the button is pressed; each of its channels is gated.
        _session.Option("OpenScopesBt");
        _session.Ui(_ =>
        {
            // The scopes context menu cannot be found by name. It is taken from ToolStripManager's
            // private list of weak references, as the last visible menu whose first item is the
            // base fuel flow channel.
            var strips = (List<WeakReference>)typeof(ToolStripManager).GetField("toolstrips", BindingFlags.Static | BindingFlags.NonPublic)!.GetValue(null)!;
            var menu = strips.Select(w => w.Target).OfType<ContextMenuStrip>().Last(m => m.Visible && m.Items.Count > 1 && m.Items[0].Text == "Fuel flow (base)");
            // The channel click is queued, so the Ui call returns and the demo message it raises
            // can be acknowledged.
            menu.BeginInvoke(new Action(() => menu.Items[0].PerformClick()));
            return 0;
        });
        _session.Acknowledge("Demo");
    }
}
