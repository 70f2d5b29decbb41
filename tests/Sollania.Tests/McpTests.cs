/*
 * Tests the MCP control server and the control service behind it against a real engine host. The
 * host runs with a 0.02 s fixed step and the remote plant off, and saved configurations are only
 * recorded in memory. One test goes end to end over streamable HTTP; the others call the service
 * or the lease manager directly. Every change needs a lease: control is acquired first, and its ID
 * is passed to each command. The service refuses inputs out of range, inputs a PID owns, and
 * configurations with a stale revision or needing a reset while running.
 */
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.Json;
using ModelContextProtocol.Client;
using ModelContextProtocol.Protocol;
using Sollania.Contracts.Zonal;
using Sollania.Engine.Hosting;
using Sollania.Engine.Hosting.RemotePlant;
using Sollania.Mcp;

namespace Sollania.Tests;

public class McpTests
{
    /// <summary>
    /// The same 0.02 s step is given to both the host options and the engine; callers dispose the
    /// host with await using.
    /// </summary>
    private static async Task<SimulationEngineHost> StartEngineAsync()
    {
        var host = new SimulationEngineHost(
            new SimulationEngineHostOptions { FixedStepSeconds = 0.02, RemotePlant = new RemotePlantHostOptions { Enabled = false } },
            new SimulationEngine(fixedStepSeconds: 0.02));
        await host.StartHostAsync();
        return host;
    }

    /// <summary>
    /// Keeps every configuration passed to SaveAsync, in call order, so tests can see each save,
    /// including a rollback.
    /// </summary>
    private sealed class RecordingPersistence : ISimulationConfigurationPersistence
    {
        public List<ZonalPlantConfiguration> Saved { get; } = [];

        public Task SaveAsync(ZonalPlantConfiguration configuration, CancellationToken cancellationToken = default)
        {
            Saved.Add(configuration);
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Fails the test on a tool error, then parses the first content block, which must be text, as
    /// JSON.
    /// </summary>
    private static async Task<JsonElement> CallAsync(McpClient client, string tool, Dictionary<string, object?> arguments)
    {
        var result = await client.CallToolAsync(tool, arguments);
        Assert.NotEqual(true, result.IsError);
        return JsonDocument.Parse(Assert.IsType<TextContentBlock>(result.Content[0]).Text).RootElement;
    }

    [Fact]
    public async Task ServerListsToolsAndStartsTheSimulationUnderALease()
    {
        await using var engineHost = await StartEngineAsync();
        // Port 0 makes the system pick a free loopback port. The listener is stopped right after
        // the port is read, so the server can bind to it.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        await using var server = new McpServerHost(new EngineSimulationControlService(engineHost, new RecordingPersistence()), new McpServerSettings { Port = port });
        Assert.True(await server.StartAsync(), server.LastError);

        await using var client = await McpClient.CreateAsync(new HttpClientTransport(new HttpClientTransportOptions
        {
            Endpoint = new Uri(server.Endpoint),
            TransportMode = HttpTransportMode.StreamableHttp,
        }));
        var tools = await client.ListToolsAsync();
        Assert.Contains(tools, tool => tool.Name == "set_simulation_lifecycle");
        Assert.Contains(tools, tool => tool.Name == "get_simulation_snapshot");

        // The lease ID from acquiring control goes into each lifecycle call, and Initialize is
        // sent before Start.
        var leaseId = (await CallAsync(client, "acquire_simulation_control", new() { ["owner"] = "test" })).GetProperty("leaseId").GetString();
        foreach (var action in new[] { "Initialize", "Start" })
        {
            var result = await CallAsync(client, "set_simulation_lifecycle", new() { ["leaseId"] = leaseId, ["action"] = action });
            Assert.True(result.GetProperty("success").GetBoolean(), result.GetProperty("message").GetString());
        }

        var snapshot = await CallAsync(client, "get_simulation_snapshot", new());
        // The state is compared as text, because the tool returns it as a JSON value.
        Assert.Equal(nameof(SimulationLifecycleState.Running), snapshot.GetProperty("state").ToString());
    }

    [Fact]
    public void LeaseBelongsToOneControllerUntilReleasedOrLapsed()
    {
        var leases = new SimulationControlLeaseManager();
        var first = leases.Acquire("first", 60);
        Assert.True(first.Success);
        // While the first lease is live, a second owner is refused with a message naming the
        // holder.
        Assert.StartsWith("Control is already leased to 'first'", leases.Acquire("second", 60).Message);
        Assert.False(leases.ValidateAndRenew("someone-else", out var error));
        Assert.Equal("The lease identifier is invalid or belongs to another controller.", error);
        Assert.Equal("The lease identifier is not valid.", leases.Release("someone-else").Message);

        // Setting the private expiry one second in the past makes the lease lapse without waiting
        // out its 60 s.
        typeof(SimulationControlLeaseManager).GetField("_expiresAtUtc", BindingFlags.Instance | BindingFlags.NonPublic)!
            .SetValue(leases, DateTime.UtcNow.AddSeconds(-1));
        Assert.False(leases.ValidateAndRenew(first.LeaseId, out error));
        Assert.Equal("No active control lease. Call acquire_simulation_control first.", error);
        // Once the lease has lapsed, another owner can take control.
        Assert.True(leases.Acquire("second", 60).Success);
    }

    [Fact]
    public async Task OperatingInputsAreRefusedOutOfRangeOrWhenAControllerOwnsThem()
    {
        await using var engineHost = await StartEngineAsync();
        var service = new EngineSimulationControlService(engineHost, new RecordingPersistence());
        var leaseId = service.AcquireControl("test").LeaseId!;
        var outOfRange = await service.SetOperatingInputsAsync(leaseId, new OperatingInputPatch { SteamValveOpening = 1.5, FuelMoistureFraction = double.NaN });
        Assert.False(outOfRange.Success);
        // Both bad fields are reported together, in this order: 1.5 is above the 0 to 1 range, and
        // NaN is not finite.
        Assert.Equal(["SteamValveOpening must be finite and between 0 and 1.", "FuelMoistureFraction must be finite and between 0 and 0.95."], outOfRange.Errors);

        Assert.True((await service.SetControlModesAsync(leaseId, new ControlModePatch { WaterLevelPidEnabled = true })).Success);
        var owned = await service.SetOperatingInputsAsync(leaseId, new OperatingInputPatch { WaterFeedKgPerSecond = 0.1 });
        // With the level PID on, a manual water feed is refused, and the message names the flag to
        // clear.
        Assert.Equal(["Water feed is controlled by the level PID. Disable WaterLevelPidEnabled first."], owned.Errors);
    }

    [Fact]
    public async Task ConfigurationReplacementRefusesAStaleRevisionAndRollsBackARejectedCandidate()
    {
        await using var engineHost = await StartEngineAsync();
        var persistence = new RecordingPersistence();
        var service = new EngineSimulationControlService(engineHost, persistence);
        var leaseId = service.AcquireControl("test").LeaseId!;
        var active = engineHost.GetActiveZonalConfiguration();
        var revision = service.GetConfiguration().Revision;

        // Revision plus one cannot match the current revision, so the precondition fails and
        // nothing is saved.
        var stale = await service.ReplaceConfigurationAsync(leaseId, active, revision + 1);
        Assert.Equal("Command precondition failed; no changes were applied.", stale.Message);
        Assert.Empty(persistence.Saved);

        await service.SetLifecycleAsync(leaseId, SimulationLifecycleAction.Initialize);
        Assert.True((await service.SetLifecycleAsync(leaseId, SimulationLifecycleAction.Start)).Success);
        // Scaling the shell heat capacity by 1.1 is a change that needs a reset, which a running
        // simulation refuses.
        var resetRequired = active with { Stack = active.Stack with { ShellHeatCapacityKjPerKelvin = active.Stack.ShellHeatCapacityKjPerKelvin * 1.1 } };
        var rejected = await service.ReplaceConfigurationAsync(leaseId, resetRequired, service.GetConfiguration().Revision);
        Assert.Equal("The running simulation accepts only hot-mutable configuration changes.", rejected.Message);
        // The candidate is saved first and the active configuration second, so persistence ends on
        // the configuration that is still running.
        Assert.Equal([resetRequired, active], persistence.Saved);
    }

    [Fact]
    public async Task WaitForConditionTimesOutWithTheLastObservedValue()
    {
        await using var engineHost = await StartEngineAsync();
        var service = new EngineSimulationControlService(engineHost, new RecordingPersistence());
        // The host was started but the simulation was not, so lifecycle_running stays 0 and the
        // wait times out, reporting that value.
        var result = await service.WaitForConditionAsync("lifecycle_running", WaitComparison.Equal, 1, null, 0, 300);
        Assert.True(result.TimedOut);
        Assert.False(result.Satisfied);
        Assert.Equal(0, result.ObservedValue);
    }
}
