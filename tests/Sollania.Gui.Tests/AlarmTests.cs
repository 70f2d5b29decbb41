using System.Drawing;
using System.Reflection;

namespace Sollania.Gui.Tests;

/// <summary>Alarms on a fresh plant, which ends faulted.</summary>
public class AlarmTests
{
    [Fact]
    public void LowWaterLightsItsLampAndAnEngineFaultWritesTheFaultLog()
    {
        foreach (var old in Directory.GetFiles(AppContext.BaseDirectory, "Sollania-Fault-*.log.json")) File.Delete(old);
        using var session = new MainFormSession();
        // The default plant starts with its drum below the low-water alarm limit.
        session.Running();
        session.Wait(() => session.Control<CautionLight>("LevelAlarm").Active);
        Assert.Equal(Color.LightCoral, session.Control<Label>("WaterTrueLevelLabel").BackColor);

        // The plant itself faults only after minutes (a dry drum); the fault is raised in the
        // engine as its own step would, and the user's next command finds it.
        const BindingFlags members = BindingFlags.Instance | BindingFlags.NonPublic;
        var host = session.Field("_simulationEngineHost")!;
        var engine = host.GetType().GetField("_engine", members)!.GetValue(host)!;
        lock (host.GetType().GetField("_stepBoundaryGate", members)!.GetValue(host)!)
            engine.GetType().GetMethod("EnterFault", members)!.Invoke(engine, [new InvalidOperationException("Test fault in the plant step")]);
        session.Option("PauseResumeBt");

        session.Wait(() => session.Status().StartsWith("ENGINE FAULT") && session.Status().Contains("| Fault log: Sollania-Fault-"));
        var log = Assert.Single(Directory.GetFiles(AppContext.BaseDirectory, "Sollania-Fault-*.log.json"));
        Assert.Contains("Test fault in the plant step", File.ReadAllText(log));
        File.Delete(log);
    }
}
