/*
 * Starts an engine host that listens on a pipe with a name unique to each test, starts the
 * simulation, and connects a RemotePlantClient. The host steps in lock step with the plant: after
 * each committed step, the plant sends an acknowledgement and then its boundary, and the host
 * waits for both before going on. The tests cover a normal attach, step and detach, and a dropped
 * link that leaves the session stale until the same client resumes it. They also cover bad
 * messages, which draw a fault and end the connection.
 */
using System.Text;
using Sollania.Contracts.Commands;
using Sollania.Contracts.Snapshots;
using Sollania.Engine.Hosting;
using Sollania.Engine.Hosting.RemotePlant;
using Sollania.RemotePlant.Contracts.Protocol;
using Sollania.RemotePlant.StandIn;

namespace Sollania.Tests;

public class RemotePlantTests
{
    /// <summary>
    /// Upper limit for each snapshot wait on the host.
    /// </summary>
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

    private static async Task<(SimulationEngineHost Host, string Pipe)> StartAsync()
    {
        // A new GUID in the pipe name keeps the hosts of different tests from sharing a pipe.
        var pipe = "Sollania.Tests." + Guid.NewGuid().ToString("N");
        var host = new SimulationEngineHost(new SimulationEngineHostOptions { RemotePlant = new RemotePlantHostOptions { Enabled = true, PipeName = pipe } });
        await host.StartHostAsync();
        await host.SendCommandAsync(EngineCommandEnvelope.Create(new StartSimulationCommand()));
        return (host, pipe);
    }

    /// <summary>
    /// Reads and discards messages until one is refused; that refusal must be a fault. Any other
    /// exception, such as a closed pipe, passes up to the caller.
    /// </summary>
    private static async Task<SollaniaRemotePlantFault> FaultAsync(RemotePlantClient client)
    {
        while (true)
        {
            try { await client.ReceiveAsync<IRemotePlantMessage>(); }
            catch (RemotePlantRefusedException refused) { return Assert.IsType<SollaniaRemotePlantFault>(refused.Refusal); }
        }
    }

    /// <summary>
    /// A connect that races the server's teardown of a dropped pipe can break before the request is
    /// read; the plant then connects again, as a real plant would.
    /// </summary>
    private static async Task<SollaniaConnectAccepted> ConnectAsync(RemotePlantClient client, string pipe)
    {
        // Up to three attempts: an IOException on attempt one or two waits 100 ms and retries, and
        // on the third it passes up. Refusals are never retried.
        for (var attempt = 1; ; attempt++)
        {
            try { return await client.ConnectAsync(pipe); }
            catch (IOException) when (attempt < 3) { await Task.Delay(100); }
        }
    }

    [Fact(Timeout = 30_000)]
    public async Task PlantConnectsStepsInLockStepAndDetaches()
    {
        var (host, pipe) = await StartAsync();
        await using var _ = host;
        await using var client = new RemotePlantClient();
        Assert.False((await client.ConnectAsync(pipe)).ResumedSession);

        // The engine waits at the step after a commit until the plant's boundary for it arrives.
        var commit = await client.ReceiveAsync<SollaniaStepCommitted>();
        // After 300 ms with no boundary sent, the host must still stand one step past the commit,
        // because it waits for the plant.
        await Task.Delay(300);
        Assert.Equal(commit.StepIndex + 1, host.GetSnapshot().StepIndex);
        // Answer builds both replies to the commit; the acknowledgement must be sent before the
        // boundary.
        var (ack, boundary) = client.Answer(commit);
        await client.SendAsync(ack);
        await client.SendAsync(boundary);
        var next = await client.StepAsync();
        Assert.Equal(commit.StepIndex + 1, next.StepIndex);
        // The next commit's receipt echoes the condensate transfer sequence the plant just sent.
        Assert.Equal(boundary.CondensateReturn!.TransferSequence, next.CondensateReturnReceipt.TransferSequence);
        await client.StepAsync();

        var final = await client.DetachAsync();
        Assert.False(final.RemoteBoundaryAttached);
        // After the detach, the host keeps stepping on its own; a snapshot past the detach step
        // shows it standalone.
        var after = await host.WaitForSnapshotAsync(s => s.StepIndex > final.CurrentStepIndex, Wait);
        Assert.Equal(EngineRemotePlantConnectionState.Standalone, after.RemotePlant.ConnectionState);
    }

    [Fact(Timeout = 30_000)]
    public async Task DroppedConnectionLeavesTheSessionStaleUntilTheSameClientResumes()
    {
        var (host, pipe) = await StartAsync();
        await using var _ = host;
        await using var client = new RemotePlantClient();
        // Two steps are run and the client does not detach, so the session ends without a clean
        // detach.
        await client.RunAsync(pipe, 2, detach: false);
        var session = client.SessionId;

        var stale = await host.WaitForSnapshotAsync(s => s.RemotePlant.ConnectionState == EngineRemotePlantConnectionState.Stale, Wait);
        // While the session is stale the host does not step, so 200 ms later the step index still
        // equals the one seen when it went stale.
        await Task.Delay(200);
        Assert.Equal(stale.StepIndex, host.GetSnapshot().StepIndex);
        await using (var stranger = new RemotePlantClient())
        {
            // A different client is refused with RecoveryRequired while the stale session waits
            // for its own client.
            var refused = await Assert.ThrowsAsync<RemotePlantRefusedException>(() => ConnectAsync(stranger, pipe));
            Assert.Equal(ConnectRejectionReasonCode.RecoveryRequired, Assert.IsType<SollaniaConnectRejected>(refused.Refusal).ReasonCode);
        }

        var accepted = await ConnectAsync(client, pipe);
        Assert.True(accepted.ResumedSession);
        Assert.Equal(session, accepted.SessionId);
        await client.StepAsync();
        // Steps after the resume continue from at least the step where the session went stale.
        Assert.True((await client.StepAsync()).StepIndex >= stale.StepIndex);
        Assert.False((await client.DetachAsync()).RemoteBoundaryAttached);
    }

    [Theory(Timeout = 30_000)]
    [InlineData("wrong session", RemotePlantFaultReasonCode.SessionMismatch, "SessionId does not match")]
    [InlineData("boundary before ACK", RemotePlantFaultReasonCode.StepIndexMismatch, "must be ACKed")]
    [InlineData("repeated step changed", RemotePlantFaultReasonCode.ContractRejected, "changed its return transfer")]
    [InlineData("condensate sequence gap", RemotePlantFaultReasonCode.ContractRejected, "not consecutive")]
    [InlineData("malformed", RemotePlantFaultReasonCode.ContractRejected, "does not satisfy")]
    public async Task BadMessageGetsAFaultAndEndsTheConnection(string kind, RemotePlantFaultReasonCode reason, string message)
    {
        var (host, pipe) = await StartAsync();
        await using var _ = host;
        await using var client = new RemotePlantClient();
        await client.ConnectAsync(pipe);
        var (ack, boundary) = client.Answer(await client.ReceiveAsync<SollaniaStepCommitted>());
        var transfer = boundary.CondensateReturn!;
        // Each case breaks one rule after the first commit: a new session ID on the
        // acknowledgement, a boundary with no acknowledgement, the boundary resent with half the
        // condensate mass, the transfer sequence raised by one, or a boundary message with an
        // empty body.
        switch (kind)
        {
            case "wrong session":
                await client.SendAsync(ack with { SessionId = Guid.NewGuid() });
                break;
            case "boundary before ACK":
                await client.SendAsync(boundary);
                break;
            case "repeated step changed":
                await client.SendAsync(ack);
                await client.SendAsync(boundary);
                await client.SendAsync(boundary with { CondensateReturn = transfer with { MassKg = transfer.MassKg / 2 } });
                break;
            case "condensate sequence gap":
                await client.SendAsync(ack);
                await client.SendAsync(boundary with { CondensateReturn = transfer with { TransferSequence = transfer.TransferSequence + 1 } });
                break;
            case "malformed":
                // Sent as raw UTF-8 bytes, so the empty message body reaches the host exactly as
                // written.
                await client.SendFrameAsync(Encoding.UTF8.GetBytes("{\"MessageType\":\"PlantBoundaryReady\",\"Message\":{}}"));
                break;
        }

        // The refusal must be a fault carrying the expected reason code and message text.
        var fault = await FaultAsync(client);
        Assert.Equal(reason, fault.ReasonCode);
        Assert.Contains(message, fault.Message);
        // A state change sent before the fault was written may still be in the pipe; the end follows.
        await Assert.ThrowsAnyAsync<IOException>(() => client.ReceiveAsync<SollaniaStepCommitted>());
    }
}
