// Stand-in for the remote plant program at the other end of Sollania's named pipe (not in this code):
// a small back-pressure turbine with an atmospheric hotwell, speaking the protocol of
// Sollania.RemotePlant.Contracts; the remote-plant example and the tests drive it as a library.
using System.IO.Pipes;
using Sollania.RemotePlant.Contracts.Protocol;

namespace Sollania.RemotePlant.StandIn;

/// <summary>
/// Carries the fault or connect rejection with which Sollania refused this client.
/// </summary>
public sealed class RemotePlantRefusedException(IRemotePlantMessage refusal) : IOException(refusal switch
{
    SollaniaRemotePlantFault fault => $"Fault {fault.ReasonCode}: {fault.Message}",
    SollaniaConnectRejected rejected => $"Rejected {rejected.ReasonCode}: {rejected.Message}",
    _ => refusal.GetType().Name,
})
{
    public IRemotePlantMessage Refusal { get; } = refusal;
}

public sealed class RemotePlantClient(string plantName = "Stand-in plant") : IAsyncDisposable
{
    private const double ExhaustPressureKpa = 101.325, SwallowingKgPerSecondPerKpa = 0.01, ReceiverSeconds = 2;
    private const double ExhaustLiquidEnthalpyKjPerKg = 419.1, AmbientEnthalpyKjPerKg = 104.9, CoolerSeconds = 600;
    private const double EjectorSeconds = 30, HotwellSetpointKg = 1000, WaterCpKjPerKgK = 4.186, LoadFraction = 0.8;

    private NamedPipeClientStream? _pipe;
    private RemotePlantFrameWriter? _writer;
    private RemotePlantFrameReader? _reader;
    private CondensateReturnTransfer? _pending;
    private CondensateReturnReceipt? _lastReceipt;
    private PlantBoundaryReady? _lastBoundary;
    private double _waterEnthalpyKj = 1020 * 167.5;
    private bool _detaching;

    private Guid ClientInstanceId { get; } = Guid.NewGuid();
    public Guid? SessionId { get; private set; }
    private long LastAppliedStepIndex { get; set; } = -1;
    public double PressureKpaAbsolute { get; private set; } = ExhaustPressureKpa;
    public double WaterKg { get; private set; } = 1020;
    public double DryAirKg { get; private set; }
    private double SolidsKg { get; set; }
    public double TemperatureKelvin => 273.15 + _waterEnthalpyKj / WaterKg / WaterCpKjPerKgK;

    /// <summary>
    /// Connects, runs the given number of steps in lock-step, then detaches cleanly, or with
    /// detach false just drops the pipe so the session stays resumable.
    /// </summary>
    public async Task<SollaniaStateChanged?> RunAsync(string pipeName, int steps, bool detach = true, CancellationToken cancellationToken = default)
    {
        await ConnectAsync(pipeName, cancellationToken).ConfigureAwait(false);
        try
        {
            for (var i = 0; i < steps; i++) await StepAsync(cancellationToken).ConfigureAwait(false);
            return detach ? await DetachAsync(cancellationToken).ConfigureAwait(false) : null;
        }
        finally
        {
            await CloseAsync().ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Opens the pipe and sends a fresh connect, or a resume while a session is held.
    /// </summary>
    public async Task<SollaniaConnectAccepted> ConnectAsync(string pipeName, CancellationToken cancellationToken = default)
    {
        await CloseAsync().ConfigureAwait(false);
        _pipe = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut, PipeOptions.Asynchronous | PipeOptions.CurrentUserOnly);
        await _pipe.ConnectAsync(cancellationToken).ConfigureAwait(false);
        _writer = new RemotePlantFrameWriter(_pipe);
        _reader = new RemotePlantFrameReader(_pipe);
        _detaching = false;
        await SendAsync(new RemotePlantConnectRequest
        {
            ReturnContinuity = SessionId is null ? CondensateReturnContinuity.Empty : Continuity(),
            ClientInstanceId = ClientInstanceId,
            PlantName = plantName,
            InitialBoundaryPressureKpaAbsolute = PressureKpaAbsolute,
            ResumeSessionId = SessionId,
            LastAppliedStepIndex = SessionId is null ? -1 : LastAppliedStepIndex,
        }, cancellationToken).ConfigureAwait(false);
        var accepted = await ReceiveAsync<SollaniaConnectAccepted>(cancellationToken).ConfigureAwait(false);
        SessionId = accepted.SessionId;
        return accepted;
    }

    /// <summary>
    /// Waits for the next committed step and answers it with its ACK and the next boundary.
    /// </summary>
    public async Task<SollaniaStepCommitted> StepAsync(CancellationToken cancellationToken = default)
    {
        var commit = await ReceiveAsync<SollaniaStepCommitted>(cancellationToken).ConfigureAwait(false);
        var (ack, boundary) = Answer(commit);
        await SendAsync(ack, cancellationToken).ConfigureAwait(false);
        await SendAsync(boundary, cancellationToken).ConfigureAwait(false);
        return commit;
    }

    /// <summary>
    /// Asks to detach, answers any step still in flight, confirms the closing state and returns
    /// Sollania's final state.
    /// </summary>
    public async Task<SollaniaStateChanged> DetachAsync(CancellationToken cancellationToken = default)
    {
        var session = SessionId ?? throw new InvalidOperationException("No session to detach.");
        _detaching = true;
        await SendAsync(new RemotePlantDisconnectRequest { ReturnContinuity = Continuity(), SessionId = session, LastAppliedStepIndex = LastAppliedStepIndex, Reason = "Stand-in plant run finished." }, cancellationToken).ConfigureAwait(false);
        while (true)
        {
            var message = await ReceiveAsync<IRemotePlantMessage>(cancellationToken).ConfigureAwait(false);
            if (message is SollaniaStepCommitted commit)
            {
                var (ack, boundary) = Answer(commit);
                await SendAsync(ack, cancellationToken).ConfigureAwait(false);
                await SendAsync(boundary, cancellationToken).ConfigureAwait(false);
            }
            else if (message is SollaniaStateChanged { RemoteBoundaryAttached: true, ReturnAcceptance: { BlockingReason: ReturnBlockingReason.Isolated, MaximumMassKg: 0 } } closing)
            {
                // Sollania has closed the return for the detach: confirm its closing state.
                var retained = closing.ReturnContinuity;
                await SendAsync(new RemotePlantDetachApplied
                {
                    SessionId = session,
                    LastAppliedStepIndex = LastAppliedStepIndex,
                    ConfirmedReturnTransferSequence = _lastReceipt?.TransferSequence,
                    RetainedTransferSequence = retained.PendingTransfer?.TransferSequence,
                    RetainedMassKg = retained.IsolatedInterfaceMassKg,
                    RetainedTransportedEnthalpyKj = retained.IsolatedInterfaceTransportedEnthalpyKj,
                    RetainedSolidsMassKg = retained.IsolatedInterfaceSolidsMassKg,
                }, cancellationToken).ConfigureAwait(false);
            }
            else if (message is SollaniaStateChanged { RemoteBoundaryAttached: false } final)
            {
                SessionId = null;
                LastAppliedStepIndex = -1;
                _pending = null;
                _lastReceipt = null;
                _lastBoundary = null;
                return final;
            }
        }
    }

    /// <summary>
    /// Applies a committed step to the plant once (a replayed commit is not applied again) and
    /// builds its ACK and the boundary for the following step.
    /// </summary>
    public (RemotePlantCommitApplied Ack, PlantBoundaryReady Boundary) Answer(SollaniaStepCommitted commit)
    {
        var session = SessionId ?? throw new InvalidOperationException("Not connected.");
        if (commit.StepIndex > LastAppliedStepIndex)
        {
            Apply(commit);
            LastAppliedStepIndex = commit.StepIndex;
        }
        var ack = new RemotePlantCommitApplied { ConfirmedReturnTransferSequence = commit.CondensateReturnReceipt?.TransferSequence, SessionId = session, StepIndex = commit.StepIndex };
        if (_lastBoundary?.AppliesToStepIndex != commit.StepIndex + 1)
        {
            _pending = Return(session, commit.StepIndex, commit.NextReturnAcceptance);
            _lastBoundary = new PlantBoundaryReady
            {
                CondensateReturn = _pending!,
                SessionId = session,
                AppliesToStepIndex = commit.StepIndex + 1,
                PlantPressureKpaAbsolute = PressureKpaAbsolute,
                PlantTemperatureKelvin = TemperatureKelvin,
                PlantWaterMassKg = WaterKg,
                PlantDryAirMassKg = DryAirKg,
                RequestedElectricalLoadFraction = LoadFraction,
                EffectiveAdmissionOpeningFraction = LoadFraction,
            };
        }
        return (ack, _lastBoundary);
    }

    private void Apply(SollaniaStepCommitted commit)
    {
        var dt = commit.MacroStepSeconds;
        // The host's receipt takes the returned condensate out of the hotwell; a transfer left
        // without a receipt stays here.
        if (commit.CondensateReturnReceipt is { } receipt)
        {
            WaterKg -= receipt.AppliedMassKg;
            _waterEnthalpyKj -= receipt.AppliedTransportedEnthalpyKj;
            SolidsKg -= receipt.AppliedSolidsMassKg;
            _lastReceipt = receipt;
        }
        _pending = null;
        // Steam passes the turbine and condenses into the hotwell as liquid at exhaust pressure;
        // air is drawn off by an ejector and the hotwell cooler relaxes toward ambient.
        var steamKg = commit.DeliveredWaterMassFlowKgPerSecond * dt;
        WaterKg += steamKg;
        _waterEnthalpyKj += steamKg * Math.Min(commit.DeliveredWaterSpecificEnthalpyKjPerKg, ExhaustLiquidEnthalpyKjPerKg);
        _waterEnthalpyKj = WaterKg * (AmbientEnthalpyKjPerKg + (_waterEnthalpyKj / WaterKg - AmbientEnthalpyKjPerKg) * Math.Exp(-dt / CoolerSeconds));
        DryAirKg = DryAirKg * Math.Exp(-dt / EjectorSeconds) + commit.DeliveredDryAirMassFlowKgPerSecond * dt;
        SolidsKg += commit.DeliveredSolidsMassFlowKgPerSecond * dt;
        // The turbine swallows in proportion to admission pressure and opening, so the receiver
        // settles where that equals the delivered steam flow.
        var settled = ExhaustPressureKpa + commit.DeliveredWaterMassFlowKgPerSecond / (SwallowingKgPerSecondPerKpa * LoadFraction);
        PressureKpaAbsolute = settled + (PressureKpaAbsolute - settled) * Math.Exp(-dt / ReceiverSeconds);
    }

    /// <summary>
    /// The level-controlled condensate pump offers back the hotwell water above its setpoint,
    /// within the permit, or null when nothing may go back.
    /// </summary>
    private CondensateReturnTransfer? Return(Guid session, long step, FeedwaterReturnAcceptance permit)
    {
        var mass = Math.Min(permit.MaximumMassKg, WaterKg - HotwellSetpointKg);
        double low = permit.MinimumSpecificEnthalpyKjPerKg * (1 + 1e-9), high = permit.MaximumSpecificEnthalpyKjPerKg * (1 - 1e-9);
        if (_detaching || permit.BlockingReason != ReturnBlockingReason.None || mass < 1e-6 || low >= high) return null;
        var enthalpy = mass * Math.Clamp(_waterEnthalpyKj / WaterKg, low, high);
        var solids = mass * Math.Min(SolidsKg / WaterKg, permit.MaximumSolidsMassFraction) * (1 - 1e-9);
        return new CondensateReturnTransfer(session, (_lastReceipt?.TransferSequence ?? -1) + 1, step, step + 1, step + 1,
            mass, enthalpy, solids, permit.MinimumOutletPressureKpaAbsolute, CondensateQualityStatus.Accepted);
    }

    private CondensateReturnContinuity Continuity() => new(
        _lastReceipt?.TransferSequence, _lastReceipt?.TransferSequence, _pending, _lastReceipt, 0, 0, 0, ReturnDetachDisposition.None);

    /// <summary>
    /// Reads until a message of type T, keeping plain state changes out of the way; a fault or
    /// rejection throws.
    /// </summary>
    public async Task<T> ReceiveAsync<T>(CancellationToken cancellationToken = default)
        where T : IRemotePlantMessage
    {
        var reader = _reader ?? throw new InvalidOperationException("Not connected.");
        while (true)
        {
            var message = (await reader.ReadEnvelopeAsync(cancellationToken).ConfigureAwait(false)).Message;
            if (message is SollaniaRemotePlantFault or SollaniaConnectRejected) throw new RemotePlantRefusedException(message);
            if (message is T wanted) return wanted;
            if (message is not SollaniaStateChanged) throw new InvalidDataException($"Unexpected {message.GetType().Name}.");
        }
    }

    public Task SendAsync(IRemotePlantMessage message, CancellationToken cancellationToken = default)
        => SendFrameAsync(RemotePlantContractSerializer.Serialize(RemotePlantPipeEnvelope.Create(message)), cancellationToken);

    public async Task SendFrameAsync(ReadOnlyMemory<byte> payload, CancellationToken cancellationToken = default)
        => await (_writer ?? throw new InvalidOperationException("Not connected.")).WriteAsync(payload, cancellationToken).ConfigureAwait(false);

    /// <summary>
    /// Drops the pipe without a detach; a held session stays resumable.
    /// </summary>
    private async Task CloseAsync()
    {
        if (_writer is not null) await _writer.DisposeAsync().ConfigureAwait(false);
        if (_pipe is not null) await _pipe.DisposeAsync().ConfigureAwait(false);
        _writer = null;
        _reader = null;
        _pipe = null;
    }

    public ValueTask DisposeAsync() => new(CloseAsync());
}
