using System.Drawing;
using System.Reflection;
using Sollania.Contracts.Lifecycle;
using Sollania.Contracts.Snapshots;

namespace Sollania.Gui.Tests;

/// <summary>What a user does on the main window, through the controls' own handlers.</summary>
internal static class Driver
{
    private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

    public static EngineSnapshot Snapshot(this MainFormSession session) => (EngineSnapshot)session.Call("GetEngineSnapshot")!;

    public static void Wait(this MainFormSession session, Func<bool> condition, int seconds = 120)
        => session.WaitUntil(condition, TimeSpan.FromSeconds(seconds));

    /// <summary>A mouse click on an enabled control: its own OnClick.</summary>
    public static void Click(this MainFormSession session, string name, bool wait = true)
    {
        Action click = () =>
        {
            var control = session.Form.Controls.Find(name, true)[0];
            Assert.True(control.Enabled, name + " is disabled.");
            Invoke(control, "OnClick", EventArgs.Empty);
        };
        if (wait) session.Form.Invoke(click); else session.Form.BeginInvoke(click);
    }

    /// <summary>Starts or resumes the plant as the user does, unless it runs already.</summary>
    public static void Running(this MainFormSession session)
    {
        var lifecycle = session.Snapshot().Lifecycle;
        if (lifecycle != EngineLifecycleState.Running) session.Option(lifecycle == EngineLifecycleState.Paused ? "PauseResumeBt" : "StartBt");
        session.Wait(() => session.Snapshot().Lifecycle == EngineLifecycleState.Running);
    }

    /// <summary>A key pressed on the focused control, as the message loop hands it over.</summary>
    public static void Key(this MainFormSession session, Keys key) => session.Ui(form =>
    {
        Control target = form;
        while ((target as ContainerControl)?.ActiveControl is { } active) target = active;
        var message = Message.Create(target.Handle, 0x100, (IntPtr)key, IntPtr.Zero);
        target.PreProcessMessage(ref message);
    });

    /// <summary>Drags a panel by its header label with the pointer.</summary>
    public static void Drag(this MainFormSession session, string header, int dx, int dy) => session.Ui(form =>
    {
        var label = form.Controls.Find(header, true)[0];
        var start = label.PointToScreen(new Point(5, 5));
        Cursor.Position = start;
        Invoke(label, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
        Cursor.Position = new Point(start.X + dx, start.Y + dy);
        Invoke(label, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, 5 + dx, 5 + dy, 0));
        Invoke(label, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 5 + dx, 5 + dy, 0));
    });

    /// <summary>Clicks an item of the panel visibility menu, opened from the options launcher.</summary>
    public static void PanelMenu(this MainFormSession session, string item)
    {
        session.Option("PanelVisibilityBt");
        session.Ui(form =>
        {
            var menu = (ContextMenuStrip)typeof(MainForm).GetField("VisibilityMenu", Members)!.GetValue(form)!;
            menu.Items.OfType<ToolStripMenuItem>().First(i => i.Text == item).PerformClick();
            menu.Close();
        });
    }

    public static string StatusItem(this MainFormSession session, string item)
        => session.Ui(form => ((StatusStrip)form.Controls.Find("StatusStrip", true)[0]).Items[item]!.Text);

    /// <summary>A button on the options launcher, opened first as the user does.</summary>
    public static void Option(this MainFormSession session, string button, bool wait = true)
    {
        Action click = () =>
        {
            if (!session.Form.Controls.Find("OptionsPanel", true)[0].Visible) session.Control<Button>("OptionsBt").PerformClick();
            ((Button)session.Form.Controls.Find(button, true)[0]).PerformClick();
        };
        if (wait) session.Form.Invoke(click); else session.Form.BeginInvoke(click);
    }

    /// <summary>Turns a knob to a value as the pointer does, raising its ValueChanged.</summary>
    public static void Turn(this MainFormSession session, string knob, double value)
        => session.Ui(form => Invoke(form.Controls.Find(knob, true)[0], "SetUserValue", value, false));

    public static string Text(this MainFormSession session, string name) => session.Ui(form => form.Controls.Find(name, true)[0].Text);

    public static string Status(this MainFormSession session) => session.StatusItem("StatusLabel");

    /// <summary>Clicks inside a mimic area, at its centre.</summary>
    public static void ClickArea(this MainFormSession session, string id, bool wait = true)
    {
        Action click = () =>
        {
            var canvas = session.Form.Controls.Find("MimicCanvas", true).OfType<MimicCanvas>().First();
            var area = ((Area[])typeof(MimicCanvas).GetField("_areas", Members)!.GetValue(canvas)).First(a => a.Id == id);
            var canvasSize = (Size)typeof(MimicCanvas).GetField("_canvasSize", Members)!.GetValue(canvas);
            var point = new Point(
                (int)(area.Points.Average(p => p[0]) * canvas.ClientSize.Width / canvasSize.Width),
                (int)(area.Points.Average(p => p[1]) * canvas.ClientSize.Height / canvasSize.Height));
            Invoke(canvas, "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, point.X, point.Y, 0));
        };
        if (wait) session.Form.Invoke(click); else session.Form.BeginInvoke(click);
    }

    /// <summary>Waits for a modal window the main window opened, then acts on it on the UI thread.</summary>
    public static T Answer<T>(this MainFormSession session, Func<Form, bool> match, Func<Form, T> act)
    {
        Form? dialog = null;
        session.Wait(() => (dialog = session.Ui(_ => Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && match(f)))) is not null);
        return session.Ui(_ => act(dialog!));
    }

    /// <summary>Types into the input box and presses OK.</summary>
    public static void Enter(this MainFormSession session, string text) => session.Answer(
        f => f.AcceptButton is not null && f.Controls.OfType<TextBox>().Any(),
        f => { f.Controls.OfType<TextBox>().First().Text = text; f.AcceptButton!.PerformClick(); return 0; });

    /// <summary>Closes a message box with this caption, as its OK does.</summary>
    public static void Acknowledge(this MainFormSession session, string caption) => session.Answer(
        f => f.Text == caption,
        f => { f.Close(); return 0; });

    public static object? Invoke(object target, string method, params object[] arguments)
        => target.GetType().GetMethod(method, Members, null, arguments.Select(a => a.GetType()).ToArray(), null)!.Invoke(target, arguments);
}

/// <summary>One main window shared by the tests that leave the plant as they found it; Panels.json is removed first so it starts with the designer layout.</summary>
public sealed class SharedWindow : IDisposable
{
    public SharedWindow()
    {
        File.Delete(Path.Combine(Environment.CurrentDirectory, "Panels.json"));
        Session = new MainFormSession();
    }

    public MainFormSession Session { get; }

    public void Dispose() => Session.Dispose();
}

[CollectionDefinition("Main window")]
public sealed class MainWindowCollection : ICollectionFixture<SharedWindow>;
