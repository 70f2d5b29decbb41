/*
 * Serves a named pipe to a remote plant, with one accepted connection active at a time. An accept
 * loop creates a new pipe instance per client and starts a handler for each. The first message
 * from a client must be a connect request, and the coordinator accepts or rejects it. An accepted
 * connection replaces and supersedes the previous one. Each connection drains an outbound channel,
 * which TryPublish feeds, through a pump. At the same time, its read loop passes detach, commit,
 * boundary and disconnect messages to the coordinator. _connectionGate guards the active
 * connection. StartAsync may run once, and StopAsync cancels all work and waits for every handler.
 */
using System.Collections.Concurrent;
using System.IO.Pipes;
using System.Threading.Channels;
using Sollania.Contracts.Snapshots;
using Sollania.RemotePlant.Contracts.Protocol;

namespace Sollania.Engine.Hosting.RemotePlant;

/// <summary>
/// Hosts the single-client pipe and bridges reader, writer, service and published runtime.
/// </summary>
public sealed class RemotePlantNamedPipeServer : IAsyncDisposable
{
    private readonly RemotePlantHostOptions _options;
    private readonly RemotePlantBoundaryCoordinator _coordinator;
    private readonly Func<EngineSnapshot> _snapshotProvider;
    private readonly Func<double> _maximumPressureProvider;
    private readonly Action _stateChanged;
    /// <summary>
    /// This lock guards _activeConnection and the coordinator calls that must agree with it.
    /// StepBoundaryGate exposes the same object.
    /// </summary>
    private readonly object _connectionGate = new();
    /// <summary>
    /// Holds each running connection handler under a sequence id, so StopAsync can await them all.
    /// Each entry removes itself when its handler completes.
    /// </summary>
    private readonly ConcurrentDictionary<int, Task> _handlers = new();
    private CancellationTokenSource? _cancellation;
    private Task _acceptLoop = Task.CompletedTask;
    /// <summary>
    /// Only this connection receives TryPublish messages. A newly accepted connection replaces it,
    /// and a timeline reset clears it.
    /// </summary>
    private ConnectionContext? _activeConnection;
    private int _handlerSequence;
    /// <summary>
    /// _started and _disposed are 0/1 flags set with Interlocked, so StartAsync and DisposeAsync
    /// each take effect only once.
    /// </summary>
    private int _started;
    private int _disposed;

    public RemotePlantNamedPipeServer(RemotePlantHostOptions options, RemotePlantBoundaryCoordinator coordinator, Func<EngineSnapshot> snapshotProvider, Func<double> maximumPressureProvider, Action stateChanged)
    {
        _options = options ?? throw new ArgumentNullException(nameof(options));
        // Options are validated here, so bad settings throw before any pipe exists.
        _options.Validate();
        _coordinator = coordinator ?? throw new ArgumentNullException(nameof(coordinator));
        _snapshotProvider = snapshotProvider ?? throw new ArgumentNullException(nameof(snapshotProvider));
        _maximumPressureProvider = maximumPressureProvider ?? throw new ArgumentNullException(nameof(maximumPressureProvider));
        _stateChanged = stateChanged ?? throw new ArgumentNullException(nameof(stateChanged));
    }

    /// <summary>
    /// Returns the lock that guards connection state, so code holding it cannot interleave with
    /// connection swaps or with the coordinator calls made under it.
    /// </summary>
    internal object StepBoundaryGate => _connectionGate;

    public Task StartAsync(CancellationToken cancellationToken = default)
    {
        ObjectDisposedException.ThrowIf(Volatile.Read(ref _disposed) != 0, this);
        cancellationToken.ThrowIfCancellationRequested();
        // A second call throws even if the first start was cancelled or the server has since been
        // stopped.
        if (Interlocked.CompareExchange(ref _started, 1, 0) != 0) throw new InvalidOperationException("The named-pipe server can only be started once.");
        // Either the caller's token or StopAsync can now cancel the accept loop and every handler,
        // since they all share this token.
        _cancellation = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        // StartAsync returns without waiting for a client. The loop observes cancellation itself.
        _acceptLoop = Task.Run(() => AcceptLoopAsync(_cancellation.Token), CancellationToken.None);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Called by the runtime writer after it has advanced state.
    /// </summary>
    public bool TryPublish(IRemotePlantMessage message)
    {
        ArgumentNullException.ThrowIfNull(message);
        ConnectionContext? connection;
        // The connection is read under the lock, but the write happens outside it. The channel is
        // unbounded, so TryWrite does not block.
        lock (_connectionGate) connection = _activeConnection;
        // Returns false when no client is active or its channel is already completed. In that case
        // the message is dropped, not kept for a later client.
        return connection?.Outbound.Writer.TryWrite(RemotePlantPipeEnvelope.Create(message)) == true;
    }

    public bool TryDetachForTimelineReset(Sollania.Contracts.Snapshots.EngineSnapshot snapshot, out string? error)
    {
        ArgumentNullException.ThrowIfNull(snapshot);
        lock (_connectionGate)
        {
            // If the coordinator refuses, its error is returned and the active connection is left
            // as it is.
            if (!_coordinator.TryDetachForTimelineReset(snapshot, out var closing, out error)) return false;
            // The closing message is queued to the current client, and the connection stops
            // receiving publishes. Its handler keeps running, and because the connection is no
            // longer active, its finally block does not report an unexpected disconnect.
            if (closing is not null && _activeConnection is not null)
            {
                _activeConnection.Outbound.Writer.TryWrite(RemotePlantPipeEnvelope.Create(closing));
                _activeConnection = null;
            }
            return true;
        }
    }

    public async Task StopAsync(CancellationToken cancellationToken = default)
    {
        _cancellation?.Cancel();
        try { await _acceptLoop.WaitAsync(cancellationToken).ConfigureAwait(false); }
        catch (OperationCanceledException) when (_cancellation?.IsCancellationRequested == true) { }
        // Copies the handlers that are still registered and waits for them, bounded by the
        // caller's token, so their pipes are released before StopAsync returns.
        var handlers = _handlers.Values.ToArray();
        if (handlers.Length > 0) await Task.WhenAll(handlers).WaitAsync(cancellationToken).ConfigureAwait(false);
    }

    public async ValueTask DisposeAsync()
    {
        if (Interlocked.Exchange(ref _disposed, 1) != 0) return;
        // No token is passed, so disposal waits for every handler to finish.
        await StopAsync().ConfigureAwait(false);
        _cancellation?.Dispose();
    }

    private async Task AcceptLoopAsync(CancellationToken cancellationToken)
    {
        while (!cancellationToken.IsCancellationRequested)
        {
            // A new instance is created on each pass. MaxAllowedServerInstances lets a
            // reconnecting client connect while an older connection is still being served, which
            // is what makes supersede possible. CurrentUserOnly limits clients to the same user
            // account.
            var pipe = new NamedPipeServerStream(_options.PipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.CurrentUserOnly | PipeOptions.Asynchronous);
            try { await pipe.WaitForConnectionAsync(cancellationToken).ConfigureAwait(false); }
            catch (IOException) { await pipe.DisposeAsync().ConfigureAwait(false); continue; }
            catch { await pipe.DisposeAsync().ConfigureAwait(false); throw; }

            var id = Interlocked.Increment(ref _handlerSequence);
            var handler = HandleConnectionAsync(pipe, cancellationToken);
            // The entry is added before the continuation is attached, so even a handler that has
            // already finished gets removed.
            _handlers[id] = handler;
            _ = handler.ContinueWith(_ => _handlers.TryRemove(id, out _), CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
        }
    }

    private async Task HandleConnectionAsync(NamedPipeServerStream pipe, CancellationToken cancellationToken)
    {
        // connection stays null until acceptance, so the outer finally only acts for accepted
        // sessions. gracefulDetach suppresses the unexpected-disconnect report.
        ConnectionContext? connection = null;
        var gracefulDetach = false;
        // Declared before the writer, so the writer is disposed first and the pipe after it when
        // the handler exits.
        using var _ = pipe;
        await using var writer = new RemotePlantFrameWriter(pipe, _options.MaximumPayloadBytes);
        var reader = new RemotePlantFrameReader(pipe, _options.MaximumPayloadBytes);
        try
        {
            var initial = await ReadEnvelopeAsync(reader, cancellationToken).ConfigureAwait(false);
            // Any other first message gets a rejection, and returning closes the pipe.
            if (initial.Message is not RemotePlantConnectRequest request)
            {
                await WriteEnvelopeAsync(writer, RemotePlantPipeEnvelope.Create(new SollaniaConnectRejected { ReasonCode = ConnectRejectionReasonCode.ContractRejected, Message = "The first message must be RemotePlantConnectRequest." }), cancellationToken).ConfigureAwait(false);
                return;
            }

            ConnectionContext? superseded = null;
            SollaniaConnectAccepted accepted;
            SollaniaConnectRejected? rejected;
            bool connectionAccepted;
            // Taking the snapshot, making the coordinator decision and swapping the active
            // connection happen together under the lock.
            lock (_connectionGate)
            {
                var snapshot = _snapshotProvider();
                connectionAccepted = _coordinator.TryConnect(request, snapshot, _maximumPressureProvider(), out accepted, out rejected);
                if (connectionAccepted)
                {
                    connection = new ConnectionContext(accepted.SessionId, pipe);
                    superseded = _activeConnection;
                    _activeConnection = connection;
                }
            }
            // A rejected client receives the coordinator's rejection, and the active connection is
            // not touched.
            if (!connectionAccepted)
            {
                await WriteEnvelopeAsync(writer, RemotePlantPipeEnvelope.Create(rejected!), cancellationToken).ConfigureAwait(false);
                return;
            }
            var acceptedMessage = accepted;
            var activeConnection = connection!;
            // Supersede completes the old channel and disposes the old pipe, which makes the old
            // handler's read fail. That handler is no longer active, so it skips the
            // unexpected-disconnect report.
            superseded?.Supersede();
            // The acceptance is written directly before the pump starts, so it is the first frame
            // the client receives.
            await WriteEnvelopeAsync(writer, RemotePlantPipeEnvelope.Create(acceptedMessage), cancellationToken).ConfigureAwait(false);
            // A detach already finished for this session is sent again, and the session ends as
            // graceful without entering the read loop.
            var completedClose = _coordinator.GetCompletedDetach(acceptedMessage.SessionId);
            if (completedClose is not null)
            {
                await WriteEnvelopeAsync(writer, RemotePlantPipeEnvelope.Create(completedClose), cancellationToken).ConfigureAwait(false);
                gracefulDetach = true;
                return;
            }
            // The replay only waits in the channel until the pump starts below, so any recovered
            // detach written directly further down reaches the client before it.
            if (acceptedMessage.PendingCommitStepIndex is not null)
            {
                var replay = _coordinator.GetPendingCommitForReplay(acceptedMessage.SessionId)
                    ?? throw new InvalidOperationException("The accepted recovery session has no durable commit to replay.");
                activeConnection.Outbound.Writer.TryWrite(RemotePlantPipeEnvelope.Create(replay));
            }
            _stateChanged();
            // Tries first to finish a detach requested earlier, and otherwise asks for a closing
            // disposition. Either result is written, and the session stays open for the plant's
            // acknowledgement.
            var recoveredDetach = _coordinator.TryCompleteRequestedDetach(_snapshotProvider())
                ?? _coordinator.GetClosingDisposition(_snapshotProvider());
            if (recoveredDetach is not null)
            {
                await WriteEnvelopeAsync(writer, RemotePlantPipeEnvelope.Create(recoveredDetach), cancellationToken).ConfigureAwait(false);
                _stateChanged();
            }

            // From here the pump drains the channel while the read loop below runs.
            var outbound = WriteOutboundAsync(writer, activeConnection.Outbound.Reader, cancellationToken);
            try
            {
                while (!cancellationToken.IsCancellationRequested)
                {
                    var envelope = await ReadEnvelopeAsync(reader, cancellationToken).ConfigureAwait(false);
                    switch (envelope.Message)
                    {
                        // The coordinator builds the final state change under the lock, and it is
                        // sent to the client. The handler then returns as a graceful detach.
                        case RemotePlantDetachApplied closeAck:
                            SollaniaStateChanged finalClose;
                            lock (_connectionGate) finalClose = _coordinator.AcceptDetachApplied(closeAck, _snapshotProvider());
                            _stateChanged();
                            await WriteEnvelopeAsync(writer, RemotePlantPipeEnvelope.Create(finalClose), cancellationToken).ConfigureAwait(false);
                            gracefulDetach = true;
                            return;
                        case RemotePlantCommitApplied applied:
                            _coordinator.AcceptCommitApplied(applied);
                            _stateChanged();
                            break;
                        // A boundary report can complete a detach that was waiting for it, and the
                        // completed message is sent before reading continues.
                        case PlantBoundaryReady boundary:
                            _coordinator.AcceptBoundary(boundary, _maximumPressureProvider());
                            var completedDetach = _coordinator.TryCompleteRequestedDetach(_snapshotProvider());
                            if (completedDetach is not null)
                            {
                                await WriteEnvelopeAsync(writer, RemotePlantPipeEnvelope.Create(completedDetach), cancellationToken).ConfigureAwait(false);
                                _stateChanged();
                            }
                            _stateChanged();
                            break;
                        // The coordinator evaluates the disconnect request under the lock. If it
                        // returns a detach message, that message is sent, and the session stays
                        // open until RemotePlantDetachApplied arrives.
                        case RemotePlantDisconnectRequest disconnect:
                            SollaniaStateChanged? detached;
                            lock (_connectionGate) detached = _coordinator.DetachRequested(disconnect, _snapshotProvider());
                            _stateChanged();
                            if (detached is not null)
                            {
                                await WriteEnvelopeAsync(writer, RemotePlantPipeEnvelope.Create(detached), cancellationToken).ConfigureAwait(false);
                                _stateChanged();
                            }
                            break;
                        // Any other message type becomes a contract fault, which the handlers
                        // below report.
                        default: throw new RemotePlantSynchronizationException(RemotePlantFaultReasonCode.ContractRejected, $"Message {envelope.MessageType} is not valid from the remote plant.");
                    }
                }
            }
            catch (RemotePlantSynchronizationException exception)
            {
                // Protocol, framing and contract errors are reported to the client as a fault
                // carrying the session id. The session is not graceful, so the outer finally
                // reports an unexpected disconnect.
                await TryWriteFaultAsync(writer, activeConnection.SessionId, exception.ReasonCode, exception.Message, cancellationToken).ConfigureAwait(false);
            }
            catch (RemotePlantFramingException exception)
            {
                await TryWriteFaultAsync(writer, activeConnection.SessionId, RemotePlantFaultReasonCode.FramingInvalid, exception.Message, cancellationToken).ConfigureAwait(false);
            }
            catch (Sollania.RemotePlant.Contracts.Validation.RemotePlantContractException exception)
            {
                await TryWriteFaultAsync(writer, activeConnection.SessionId, RemotePlantFaultReasonCode.ContractRejected, exception.Message, cancellationToken).ConfigureAwait(false);
            }
            finally
            {
                // Completing the channel lets the pump finish after it drains the queued
                // envelopes. Its IO and dispose errors are ignored because the pipe may already be
                // gone.
                activeConnection.Outbound.Writer.TryComplete();
                try { await outbound.ConfigureAwait(false); }
                catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested) { }
                catch (IOException) { }
                catch (ObjectDisposedException) { }
            }
        }
        catch (Sollania.RemotePlant.Contracts.Validation.RemotePlantContractException)
        {
            // Contract errors that reach this point, outside the inner session handler, are
            // answered with a connect rejection and not with a fault.
            await TryWriteRejectedContractAsync(writer, cancellationToken).ConfigureAwait(false);
        }
        catch (RemotePlantFramingException) { }
        catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested) { }
        catch (IOException) { }
        catch (ObjectDisposedException) { }
        finally
        {
            // Only a connection that is still active is cleared. A superseded or reset connection
            // has already been replaced.
            if (connection is not null)
            {
                bool wasActive;
                lock (_connectionGate)
                {
                    wasActive = ReferenceEquals(_activeConnection, connection);
                    if (wasActive) _activeConnection = null;
                }
                // Unless the detach handshake completed, losing the active client is reported to
                // the coordinator and signalled through _stateChanged.
                if (!gracefulDetach && wasActive)
                {
                    _coordinator.MarkUnexpectedDisconnect(connection.SessionId, "Remote plant disconnected; an in-flight delivery remains Stale until the original client resumes and ACKs it.");
                    _stateChanged();
                }
            }
        }
    }

    private async Task<RemotePlantPipeEnvelope> ReadEnvelopeAsync(RemotePlantFrameReader reader, CancellationToken cancellationToken)
        => await reader.ReadEnvelopeAsync(cancellationToken).ConfigureAwait(false);

    /// <summary>
    /// Writes the channel's envelopes to the pipe in order until the channel completes or
    /// cancellation stops it. This is the only reader, which matches SingleReader.
    /// </summary>
    private async Task WriteOutboundAsync(RemotePlantFrameWriter writer, ChannelReader<RemotePlantPipeEnvelope> reader, CancellationToken cancellationToken)
    {
        await foreach (var envelope in reader.ReadAllAsync(cancellationToken).ConfigureAwait(false))
            await WriteEnvelopeAsync(writer, envelope, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Every frame is serialized by the contracts serializer and then sent through the frame
    /// writer, which is capped by MaximumPayloadBytes.
    /// </summary>
    private static ValueTask WriteEnvelopeAsync(RemotePlantFrameWriter writer, RemotePlantPipeEnvelope envelope, CancellationToken cancellationToken)
        => writer.WriteAsync(RemotePlantContractSerializer.Serialize(envelope), cancellationToken);

    private async Task TryWriteFaultAsync(RemotePlantFrameWriter writer, Guid sessionId, RemotePlantFaultReasonCode reasonCode, string message, CancellationToken cancellationToken)
    {
        try
        {
            // The step index is clamped to at least 0. IO and cancellation errors are swallowed
            // because the pipe may already be broken.
            await WriteEnvelopeAsync(writer, RemotePlantPipeEnvelope.Create(new SollaniaRemotePlantFault
            {
                SessionId = sessionId,
                StepIndex = Math.Max(0, _snapshotProvider().StepIndex),
                ReasonCode = reasonCode,
                Message = message,
            }), cancellationToken).ConfigureAwait(false);
        }
        catch (Exception exception) when (exception is IOException or OperationCanceledException) { }
    }

    private static async Task TryWriteRejectedContractAsync(RemotePlantFrameWriter writer, CancellationToken cancellationToken)
    {
        try
        {
            await WriteEnvelopeAsync(writer, RemotePlantPipeEnvelope.Create(new SollaniaConnectRejected { ReasonCode = ConnectRejectionReasonCode.ContractRejected, Message = "The connection request does not satisfy the definitive contract." }), cancellationToken).ConfigureAwait(false);
        }
        catch (Exception exception) when (exception is IOException or OperationCanceledException) { }
    }

    /// <summary>
    /// Holds per-connection state: the session id, the outbound queue, and a supersede that runs
    /// once.
    /// </summary>
    private sealed class ConnectionContext(Guid sessionId, NamedPipeServerStream pipe)
    {
        private int _superseded;

        public Guid SessionId { get; } = sessionId;
        /// <summary>
        /// Publishers and the handler may write from several threads, and only the pump reads.
        /// Disabling synchronous continuations keeps a writer from running the pump inline.
        /// </summary>
        public Channel<RemotePlantPipeEnvelope> Outbound { get; } = Channel.CreateUnbounded<RemotePlantPipeEnvelope>(new UnboundedChannelOptions { SingleReader = true, SingleWriter = false, AllowSynchronousContinuations = false });

        public void Supersede()
        {
            // Exchange makes Supersede idempotent, so the channel is completed and the pipe
            // disposed only once.
            if (Interlocked.Exchange(ref _superseded, 1) != 0) return;
            Outbound.Writer.TryComplete();
            // Disposing the pipe breaks the superseded handler's pending read, which ends that
            // handler.
            pipe.Dispose();
        }
    }
}

/// <summary>
/// Forwards frame reads to the contracts library's framing helper, passing the payload cap through.
/// </summary>
internal static class RemotePlantPipeFraming
{
    public static ValueTask<byte[]> ReadAsync(Stream stream, int maximumPayloadBytes, CancellationToken cancellationToken) =>
        global::Sollania.RemotePlant.Contracts.Protocol.RemotePlantPipeFraming.ReadFrameAsync(stream, maximumPayloadBytes, cancellationToken);
}
