using Sollania.Contracts.Commands;
using Sollania.Contracts.Snapshots;
using Sollania.Engine.Hosting;
using Sollania.Engine.Hosting.RemotePlant;
using Sollania.RemotePlant.Contracts.Protocol;
using Sollania.RemotePlant.StandIn;

// The engine host serves the remote plant on a named pipe; the stand-in plant runs as its peer
// in-process, and the remote-plant state is printed from the host's snapshots while it runs.
var pipeName = args.Length > 0 ? args[0] : RemotePlantTransportDefaults.PipeName;
var steps = args.Length > 1 ? int.Parse(args[1]) : 150;
await using var host = new SimulationEngineHost(new SimulationEngineHostOptions { RemotePlant = new RemotePlantHostOptions { Enabled = true, PipeName = pipeName } });
await host.StartHostAsync();
// The simulation is started before any plant connects.
var started = await host.SendCommandAsync(EngineCommandEnvelope.Create(new StartSimulationCommand()));
Console.WriteLine($"start: {started.Status}, lifecycle {started.Lifecycle}");
Print(host.GetSnapshot());

await using var plant = new RemotePlantClient("Stand-in turbine");
// Not awaited here, so the loop below can print while the plant runs.
var run = plant.RunAsync(pipeName, steps);
// WhenAny returns the 500 ms delay while the run is still going, giving one print per half second
// until the run task finishes.
while (await Task.WhenAny(run, Task.Delay(500)) != run)
{
    Print(host.GetSnapshot());
    Console.WriteLine($"             plant p {plant.PressureKpaAbsolute:F2} kPa, T {plant.TemperatureKelvin:F2} K, water {plant.WaterKg:F3} kg, air {plant.DryAirKg:F6} kg");
}
// RunAsync returns null only when detach is false; the default detach is true here, hence the
// non-null assertion.
var final = (await run)!;
Console.WriteLine($"detached: session {final.SessionId}, attached {final.RemoteBoundaryAttached}, step {final.CurrentStepIndex}; plant p {plant.PressureKpaAbsolute:F2} kPa, T {plant.TemperatureKelvin:F2} K, water {plant.WaterKg:F3} kg, air {plant.DryAirKg:F6} kg");
// Waits up to 5 s for a snapshot whose step index is past the last step the plant saw in its final
// state.
Print(await host.WaitForSnapshotAsync(s => s.StepIndex > final.CurrentStepIndex, TimeSpan.FromSeconds(5)));
await host.StopHostAsync();

static void Print(EngineSnapshot s)
{
    var r = s.RemotePlant;
    // Fixed-width columns keep successive lines aligned; the last visible error is appended only
    // when it is not null.
    Console.WriteLine($"step {s.StepIndex,5}: {r.ConnectionState,-10} authority {r.BoundaryAuthority,-20} boundary step {r.BoundaryReceivedStepIndex,5}, confirmed {r.DeliveryConfirmedStepIndex,5}, boundary {r.ActiveBoundaryPressureKpaAbsolute,8:F2} kPa, differential {r.PressureDifferentialKpa,8:F2} kPa, duplicates {r.IdempotentDuplicateCount}{(r.LastVisibleError is null ? "" : ", " + r.LastVisibleError)}");
}
