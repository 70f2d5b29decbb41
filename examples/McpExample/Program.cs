using System.Runtime.InteropServices;
using System.Text.Json;
using Sollania.Contracts.Zonal;
using Sollania.Engine.Hosting;
using Sollania.Engine.Hosting.RemotePlant;
using Sollania.Mcp;

// What the program's host would do behind its MCP gate: the engine and its host as MainForm builds
// them, the control service over it, and the MCP endpoint set by McpServer.json beside this program.
if (args.Length != 1)
{
    Console.Error.WriteLine("usage: McpExample <accepted-configuration.json>");
    return 2;
}

const double simDt = 0.02;
var engine = new SimulationEngine(plant: null, fixedStepSeconds: simDt, initialZonalConfiguration: ZonalEducationalReferenceProfile.CreateDefault());
await using var engineHost = new SimulationEngineHost(
    options: new SimulationEngineHostOptions { FixedStepSeconds = simDt, RemotePlant = new RemotePlantHostOptions { Enabled = false } },
    engine: engine);
await engineHost.StartHostAsync();

var control = new EngineSimulationControlService(engineHost, new JsonFileConfigurationPersistence(Path.GetFullPath(args[0])));
await using var server = new McpServerHost(control, McpServerSettings.Load());
if (!await server.StartAsync())
{
    Console.Error.WriteLine($"MCP server did not start: {server.LastError}");
    return 1;
}

Console.WriteLine($"MCP server at {server.Endpoint}; accepted configurations go to {Path.GetFullPath(args[0])}. Ctrl+C stops.");
var stopped = new TaskCompletionSource();
using var interrupt = PosixSignalRegistration.Create(PosixSignal.SIGINT, context => { context.Cancel = true; stopped.TrySetResult(); });
using var terminate = PosixSignalRegistration.Create(PosixSignal.SIGTERM, context => { context.Cancel = true; stopped.TrySetResult(); });
await stopped.Task;
await server.StopAsync();
await engineHost.StopHostAsync();
Console.WriteLine("Stopped.");
return 0;

/// <summary>Saves each accepted configuration as indented JSON, the form ZonalConfigurationLoader reads.</summary>
sealed class JsonFileConfigurationPersistence(string path) : ISimulationConfigurationPersistence
{
    public async Task SaveAsync(ZonalPlantConfiguration configuration, CancellationToken cancellationToken = default)
    {
        await using var file = File.Create(path);
        await JsonSerializer.SerializeAsync(file, configuration, new JsonSerializerOptions { WriteIndented = true }, cancellationToken);
    }
}
