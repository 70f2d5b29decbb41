/*
 * Public face of the engine host: it validates construction options, starts and stops the
 * background engine loop, and turns SendCommandAsync calls into pending commands whose results
 * arrive when the loop completes them. Callers may also request single manual steps or wait for a
 * snapshot matching a predicate, woken by the pulse each publish raises. Start succeeds once. Stop
 * completes the command channels, stops any remote-plant server, then cancels and awaits the loop,
 * whose shutdown path rejects whatever is still queued.
 */
using System.Collections.Concurrent;
using System.Threading.Channels;
using Sollania.Contracts.Commands;
using Sollania.Contracts.Hosting;
using Sollania.Contracts.Lifecycle;
using Sollania.Contracts.Snapshots;
using Sollania.Contracts.Zonal;
using Sollania.Engine.Hosting.RemotePlant;

namespace Sollania.Engine.Hosting;

public sealed partial class SimulationEngineHost : ISimulationEngineClient, ISimulationEngineHost, IAsyncDisposable
{
    private readonly SimulationEngineHostOptions _options;
    private readonly SimulationEngine _engine;
    /// <summary>
    /// When a remote-plant server exists, this is the server's own StepBoundaryGate, so engine
    /// boundaries and server work contend on one lock.
    /// </summary>
    private readonly object _stepBoundaryGate;
    private readonly RemotePlantBoundaryCoordinator? _remotePlantCoordinator;
    private readonly RemotePlantNamedPipeServer? _remotePlantServer;
    private readonly Channel<PendingEngineCommand> _priorityCommands;
    private readonly Channel<PendingEngineCommand> _commands;
    private readonly object _mailboxGate = new();
    /// <summary>
    /// At most one pending command per non-emergency actuator, guarded by _mailboxGate.
    /// </summary>
    private readonly Dictionary<EngineActuatorId, PendingEngineCommand> _actuatorMailbox = [];
    /// <summary>
    /// Queued AdvanceOneStepAsync completions; the loop completes one per boundary and all
    /// remaining ones at shutdown.
    /// </summary>
    private readonly ConcurrentQueue<TaskCompletionSource<EngineSnapshot>> _manualStepRequests = new();
    /// <summary>
    /// Envelope receive times keyed by acceptance sequence, read for the oldest-pending age metric.
    /// </summary>
    private readonly ConcurrentDictionary<long, DateTimeOffset> _acceptedTimes = new();
    /// <summary>
    /// Holds each CommandId that passed the availability check; a repeat is refused even when the
    /// first submission was cancelled before acceptance.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, byte> _commandIds = new();
    /// <summary>
    /// Initial count 0 and maximum 1, giving the loop a single pending wakeup.
    /// </summary>
    private readonly SemaphoreSlim _signal = new(0, 1);
    private readonly object _snapshotSignalGate = new();
    /// <summary>
    /// Created lazily by a snapshot waiter and taken by each publish; guarded by
    /// _snapshotSignalGate.
    /// </summary>
    private TaskCompletionSource<bool>? _snapshotSignal;
    private Task _completion = Task.CompletedTask;
    private CancellationTokenSource? _hostCancellation;
    /// <summary>
    /// Last assigned acceptance sequence; the first accepted command gets 1.
    /// </summary>
    private long _acceptedSequence;
    private long _acceptedCount;
    private long _appliedCount;
    private long _rejectedCount;
    private long _supersededCount;
    private long _cancelledCount;
    private long _lastCommandLatencyTicks;
    private long _totalCommandLatencyTicks;
    private long _completedCommandCount;
    private int _maximumObservedBacklog;
    /// <summary>
    /// Kept as an int so Volatile and Interlocked can read and flip it; it gates new commands.
    /// </summary>
    private int _isAvailable;
    private int _started;
    private int _disposed;
    private int _remoteStateDirty;

    /// <summary>
    /// With RemotePlant enabled, a supplied engine must come with the coordinator it was built
    /// with, and a coordinator without the option is refused. The engine's fixed step must match
    /// the options within 1e-12 seconds. The server receives callbacks for snapshots, the active
    /// maximum steam-water pressure and remote state changes.
    /// </summary>
    public SimulationEngineHost(SimulationEngineHostOptions? options=null, SimulationEngine? engine=null, RemotePlantBoundaryCoordinator? remotePlantCoordinator=null)
    {
        _options=options??new SimulationEngineHostOptions();
        _options.Validate();
        if(_options.RemotePlant.Enabled)
        {
            _remotePlantCoordinator=remotePlantCoordinator??new RemotePlantBoundaryCoordinator(null,_options.RemotePlant.PositivePressureThresholdKpa);
            if(engine!=null && remotePlantCoordinator==null)throw new ArgumentException("An externally constructed engine requires its matching remote-plant coordinator.",nameof(remotePlantCoordinator));
        }
        else if(remotePlantCoordinator!=null)throw new ArgumentException("A remote-plant coordinator requires RemotePlant.Enabled.",nameof(remotePlantCoordinator));
        _engine=engine??new SimulationEngine(null,_options.FixedStepSeconds,null,_remotePlantCoordinator);
        if(Math.Abs(_engine.Clock.FixedStepSeconds-_options.FixedStepSeconds)>1e-12)throw new ArgumentException("Host and engine fixed steps must match.",nameof(engine));
        _priorityCommands=CreateChannel(_options.PriorityCommandCapacity);
        _commands=CreateChannel(_options.CommandCapacity);
        if(_remotePlantCoordinator!=null)
        {
            _remotePlantServer=new RemotePlantNamedPipeServer(_options.RemotePlant,_remotePlantCoordinator,GetSnapshot,()=>GetActiveZonalConfiguration().SteamWaterSystem.MaximumPressureKpaAbsolute,NotifyRemoteStateChanged);
        }
        _stepBoundaryGate=_remotePlantServer?.StepBoundaryGate??new object();
    }

    public bool IsAvailable=>Volatile.Read(ref _isAvailable)!=0;
    public Task Completion=>_completion;
    internal SimulationEngine Engine=>_engine;
    public EngineSnapshot GetSnapshot()=>_engine.GetSnapshot();

    /// <summary>
    /// The predicate is checked without the lock, then again under _snapshotSignalGate before
    /// taking the pulse task. PulseSnapshotSignal swaps the task under that same lock, so a publish
    /// between check and wait is either seen by the second check or completes the task. The timeout
    /// must be positive; timeout or cancellation ends the wait with a cancellation exception.
    /// </summary>
    public async Task<EngineSnapshot> WaitForSnapshotAsync(Func<EngineSnapshot,bool> predicate,TimeSpan timeout,CancellationToken cancellationToken=default)
    {
        ArgumentNullException.ThrowIfNull(predicate);
        if(timeout<=TimeSpan.Zero)throw new ArgumentOutOfRangeException(nameof(timeout));
        using var timeoutCancellation=CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        timeoutCancellation.CancelAfter(timeout);
        while(true)
        {
            var snapshot=GetSnapshot();
            if(predicate(snapshot))return snapshot;
            Task signal;
            lock(_snapshotSignalGate)
            {
                snapshot=GetSnapshot();
                if(predicate(snapshot))return snapshot;
                signal=(_snapshotSignal??=CreateSnapshotSignal()).Task;
            }
            await signal.WaitAsync(timeoutCancellation.Token).ConfigureAwait(false);
        }
    }

    public Configuration GetActiveConfigurationCopy() => _engine.GetActiveConfigurationCopy();

    public ZonalPlantConfiguration GetActiveZonalConfiguration() => _engine.GetActiveZonalConfiguration();

    /// <summary>
    /// A call while running returns at once, and only the first call can set _started, so a later
    /// start throws. Availability is set before the loop starts so commands are accepted
    /// immediately. If the remote server fails to start, the loop is cancelled, woken and awaited
    /// so its shutdown path rejects anything queued, then the exception is rethrown.
    /// </summary>
    public async Task StartHostAsync(CancellationToken cancellationToken=default)
    {
        ObjectDisposedException.ThrowIf(Volatile.Read(ref _disposed)!=0,this);
        cancellationToken.ThrowIfCancellationRequested();
        if(IsAvailable)return;
        if(Interlocked.CompareExchange(ref _started,1,0)!=0)throw new InvalidOperationException("A stopped SimulationEngineHost cannot be restarted.");
        Volatile.Write(ref _isAvailable,1);
        _hostCancellation=new CancellationTokenSource();
        _completion=Task.Run(()=>RunAsync(_hostCancellation.Token),CancellationToken.None);
        try
        {
            if(_remotePlantServer!=null)await _remotePlantServer.StartAsync(cancellationToken).ConfigureAwait(false);
        }
        catch
        {
            _hostCancellation.Cancel();
            Signal();
            await _completion.ConfigureAwait(false);
            throw;
        }
    }

    /// <summary>
    /// Only the caller that clears availability proceeds. Completing the writers makes later writes
    /// throw ChannelClosedException, which SendCommandAsync turns into HostStopping. The remote
    /// server stops before the loop is cancelled. Cancelling this token abandons the final wait but
    /// not the shutdown already begun.
    /// </summary>
    public async Task StopHostAsync(CancellationToken cancellationToken=default)
    {
        if(Interlocked.Exchange(ref _isAvailable,0)==0)return;
        _priorityCommands.Writer.TryComplete();
        _commands.Writer.TryComplete();
        if(_remotePlantServer!=null)await _remotePlantServer.StopAsync(cancellationToken).ConfigureAwait(false);
        _hostCancellation?.Cancel();
        Signal();
        await _completion.WaitAsync(cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Checks run in order: availability, duplicate CommandId, then cancellation before acceptance,
    /// each answered at once with sequence 0. After a sequence is assigned, non-emergency actuator
    /// commands go to the mailbox and others to a channel, where a full channel waits. Once
    /// accepted, the token no longer ends the await; the loop reads it at apply time and passes it
    /// to the engine as the cancelled flag.
    /// </summary>
    public async ValueTask<EngineCommandResult> SendCommandAsync(EngineCommandEnvelope envelope,CancellationToken cancellationToken=default)
    {
        ArgumentNullException.ThrowIfNull(envelope);
        ArgumentNullException.ThrowIfNull(envelope.Payload);
        if(envelope.CommandId==Guid.Empty)throw new ArgumentException("CommandId must not be empty.",nameof(envelope));
        if(!IsAvailable)return ImmediateResult(envelope,EngineCommandStatus.Disconnected,EngineCommandErrorCode.HostStopping,"Engine host is not running.");
        if(!_commandIds.TryAdd(envelope.CommandId,0))return ImmediateResult(envelope,EngineCommandStatus.Disconnected,EngineCommandErrorCode.InvalidValue,"CommandId was already submitted.");
        if(cancellationToken.IsCancellationRequested)
        {
            Interlocked.Increment(ref _cancelledCount);
            return ImmediateResult(envelope,EngineCommandStatus.CancelledBeforeApply,EngineCommandErrorCode.Cancelled,"Command was cancelled before acceptance.");
        }
        var sequence=Interlocked.Increment(ref _acceptedSequence);
        var pending=new PendingEngineCommand(envelope,sequence,cancellationToken);
        try
        {
            if(IsCoalescibleActuator(envelope.Payload,out var actuatorId))
            {
                if(!AcceptCoalesced(actuatorId,pending))return ImmediateResult(envelope,EngineCommandStatus.Disconnected,EngineCommandErrorCode.HostStopping,"Engine host is stopping.");
            }
            else
            {
                var channel=IsPriority(envelope.Payload)?_priorityCommands:_commands;
                await channel.Writer.WriteAsync(pending,cancellationToken).ConfigureAwait(false);
                // Registered only after the write succeeds, so a command cancelled while waiting
                // for space counts as cancelled, not accepted.
                RegisterAccepted(pending);
            }
        }
        catch(OperationCanceledException)
        {
            Interlocked.Increment(ref _cancelledCount);
            return ImmediateResult(envelope,EngineCommandStatus.CancelledBeforeApply,EngineCommandErrorCode.Cancelled,"Command was cancelled before acceptance.");
        }
        catch(ChannelClosedException)
        {
            return ImmediateResult(envelope,EngineCommandStatus.Disconnected,EngineCommandErrorCode.HostStopping,"Engine host is stopping.");
        }
        Signal();
        // Completed by the engine loop at a boundary, by supersession or by shutdown.
        return await pending.Completion.Task.ConfigureAwait(false);
    }

    // Manual stepping completes after the preceding snapshot barrier and command drain on the engine loop.
    public async Task<EngineSnapshot> AdvanceOneStepAsync(CancellationToken cancellationToken=default)
    {
        // Only a manual-clock host can step. The request stays queued even if this token cancels
        // the wait, and is still answered at a later boundary or at shutdown.
        if(!_options.ManualClock)throw new InvalidOperationException("Manual stepping is available only when ManualClock is enabled.");
        if(!IsAvailable)throw new InvalidOperationException("Engine host is not running.");
        var completion=new TaskCompletionSource<EngineSnapshot>(TaskCreationOptions.RunContinuationsAsynchronously);
        _manualStepRequests.Enqueue(completion);
        Signal();
        return await completion.Task.WaitAsync(cancellationToken).ConfigureAwait(false);
    }

    public async ValueTask DisposeAsync()
    {
        // A repeat call returns at once. The host is stopped before the server, the cancellation
        // source and the semaphore the loop waits on are disposed.
        if(Interlocked.Exchange(ref _disposed,1)!=0)return;
        await StopHostAsync().ConfigureAwait(false);
        if(_remotePlantServer!=null)await _remotePlantServer.DisposeAsync().ConfigureAwait(false);
        _hostCancellation?.Dispose();
        _signal.Dispose();
    }
}
