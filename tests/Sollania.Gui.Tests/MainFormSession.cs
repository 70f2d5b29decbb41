using System.Reflection;

namespace Sollania.Gui.Tests;

/// <summary>
/// Runs the program's main window on its own UI thread, as Program.Main does, and answers the
/// licence-warning dialog with OK the way a user does; tests then act through the window's own
/// controls and handlers on that thread.
/// </summary>
public sealed class MainFormSession : IDisposable
{
    private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
    private readonly Thread _thread;
    private MainForm? _form;

    public MainFormSession() : this(true) { }

    /// <summary>With acceptLicence false the dialog is answered with Cancel, as a user who declines.</summary>
    internal MainFormSession(bool acceptLicence)
    {
        var licenceAccepted = new ManualResetEventSlim();
        _thread = new Thread(() =>
        {
            Application.EnableVisualStyles();
            _form = new MainForm();
            WindowsFormsSynchronizationContext.AutoInstall = false;
            SynchronizationContext.SetSynchronizationContext(new FormContext(_form));
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (_, _) =>
            {
                if (Application.OpenForms.OfType<LicenseWarningForm>().FirstOrDefault() is not { } dialog) return;
                timer.Stop();
                (acceptLicence ? dialog.AcceptButton! : dialog.CancelButton!).PerformClick();
                licenceAccepted.Set();
            };
            timer.Start();
            Application.Run(_form);
        });
        _thread.SetApartmentState(ApartmentState.STA);
        _thread.IsBackground = true;
        _thread.Start();
        if (!licenceAccepted.Wait(TimeSpan.FromSeconds(120))) throw new TimeoutException("The licence-warning dialog did not appear.");
        if (acceptLicence) WaitUntil(() => Field("_simulationEngineHost") is not null, TimeSpan.FromSeconds(120));
    }

    public MainForm Form => _form!;

    /// <summary>Runs the action on the UI thread and returns its result.</summary>
    public T Ui<T>(Func<MainForm, T> action) => (T)Form.Invoke(new Func<T>(() => action(Form)));

    public void Ui(Action<MainForm> action) => Form.Invoke(new Action(() => action(Form)));

    /// <summary>A control of the main window by its designer name.</summary>
    public T Control<T>(string name) where T : Control
        => Ui(form => form.Controls.Find(name, true).OfType<T>().First());

    /// <summary>Calls one of the window's own (private) methods on the UI thread.</summary>
    public object? Call(string method, params object?[] arguments)
        => Ui(form => typeof(MainForm).GetMethod(method, Members)!.Invoke(form, arguments));

    public object? Field(string name) => Ui(form => typeof(MainForm).GetField(name, Members)!.GetValue(form));

    public void WaitUntil(Func<bool> condition, TimeSpan timeout)
    {
        var deadline = DateTime.UtcNow + timeout;
        while (!condition())
        {
            if (DateTime.UtcNow > deadline) throw new TimeoutException("The condition was not met in time.");
            Thread.Sleep(50);
        }
    }

    /// <summary>
    /// Mono's WindowsFormsSynchronizationContext posts to the first UI thread of the process, so
    /// each session's awaits resume through its own window instead.
    /// </summary>
    private sealed class FormContext(Control form) : SynchronizationContext
    {
        public override void Post(SendOrPostCallback d, object? state) => form.BeginInvoke(d, state);
        public override void Send(SendOrPostCallback d, object? state) => form.Invoke(d, state);
    }

    public void Dispose()
    {
        if (_form is { IsDisposed: false }) Ui(form => form.Close());
        _thread.Join(TimeSpan.FromSeconds(30));
    }
}
