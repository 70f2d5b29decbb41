/*
 * Runs the host's engine loop. It waits for work, then, under the step-boundary lock, drains
 * queued commands, applies them, advances the plant when a step is due and the remote-plant
 * boundary allows it, and publishes one snapshot that completes every command of that boundary.
 * Commands arrive through a priority channel, a normal channel and a per-actuator mailbox that
 * keeps only the newest value per actuator. All three are drained together and sorted by rank,
 * then by acceptance sequence. Interlocked counters feed the pipe metrics taken at each publish,
 * and on shutdown every queued command and manual step request gets a final snapshot.
 */
using System.Diagnostics;
using System.Linq;
using System.Threading.Channels;
using Sollania.Contracts.Commands;
using Sollania.Contracts.Lifecycle;
using Sollania.Contracts.Snapshots;
using Sollania.Contracts.Zonal;
using Sollania.Engine.Hosting.RemotePlant;
using Sollania.RemotePlant.Contracts.Protocol;

namespace Sollania.Engine.Hosting;

public sealed partial class SimulationEngineHost
{
    /// <summary>
    /// Everything from draining to publishing happens inside one hold of _stepBoundaryGate. The
    /// constructor shares that lock with the remote-plant server when one exists, so any code the
    /// server runs under the same lock cannot interleave with a half-finished boundary.
    /// </summary>
    private async Task RunAsync(CancellationToken cancellationToken)
    {
        try
        {
            while(!cancellationToken.IsCancellationRequested)
            {
                // shouldRun only says whether this pass may take a step. Commands are still
                // drained and applied when it is false, because WaitForWorkAsync returns without
                // waiting whenever commands are queued.
                var shouldRun=await WaitForWorkAsync(cancellationToken).ConfigureAwait(false);
                IReadOnlyList<PendingEngineCommand> pending;
                IReadOnlyList<(PendingEngineCommand Pending,EngineCommandApplication Application)> applications;
                bool remoteStateDirty;
                lock(_stepBoundaryGate)
                {
                    pending=DrainPendingCommands();
                    applications=ApplyPendingCommands(pending);
                    // Consumes the flag set by NotifyRemoteStateChanged, so a remote change forces
                    // one publish even when no command was applied and no step was taken.
                    remoteStateDirty=Interlocked.Exchange(ref _remoteStateDirty,0)!=0;
                    var productionReady=shouldRun && _engine.Lifecycle==EngineLifecycleState.Running && IsCurrentStepReady();
                    // Outside Running, shouldRun alone requests a step. The plant is not advanced,
                    // but a snapshot is published and one queued manual step request, if any, is
                    // answered with it.
                    var stepRequested=shouldRun && (_engine.Lifecycle!=EngineLifecycleState.Running || productionReady);
                    var committedRemoteStep=false;
                    if(productionReady)
                    {
                        var completedStepIndex=_engine.Clock.StepIndex;
                        _engine.AdvancePlant(!_options.ManualClock);
                        // The remote step counts as committed only when the clock moved by exactly
                        // one step and the coordinator held a boundary for the step just finished,
                        // for example StepIndex 41 before, 42 after and a boundary for 41.
                        // Otherwise any half-open remote step is aborted and a state-change
                        // publish is forced.
                        committedRemoteStep=_engine.Clock.StepIndex==completedStepIndex+1L && _remotePlantCoordinator?.HasBoundaryInUseForStep(completedStepIndex)==true;
                        if(_remotePlantCoordinator!=null && !committedRemoteStep)
                        {
                            _remotePlantCoordinator.AbortUncommittedStep();
                            remoteStateDirty=true;
                        }
                    }
                    // Metrics are updated before publishing, so the snapshot's pipe metrics
                    // already include this boundary's outcomes. Commands are applied before the
                    // advance but complete with the snapshot taken after it, so AppliedAtStepIndex
                    // is the index after this boundary.
                    if(applications.Count>0 || productionReady || remoteStateDirty)
                    {
                        UpdateOutcomeMetrics(applications);
                        var snapshot=PublishSnapshot(committedRemoteStep);
                        CompleteApplications(applications,snapshot);
                        CompleteOneManualStep(snapshot,stepRequested);
                    }
                    else if(stepRequested)
                    {
                        // Only reached for a step request outside Running with nothing else to
                        // publish; the manual request receives a snapshot of the unchanged state.
                        var snapshot=PublishSnapshot(committedRemoteStep:false);
                        CompleteOneManualStep(snapshot,true);
                    }
                }
            }
        }
        catch(OperationCanceledException)when(cancellationToken.IsCancellationRequested)
        {
        }
        finally
        {
            // Shutdown holds the same lock as a boundary, so it cannot overlap one from the remote
            // server. The final snapshot is what every rejected command and every outstanding
            // manual step request receives, and availability is cleared last.
            lock(_stepBoundaryGate)
            {
                _engine.EnterHostShutdown();
                var snapshot=PublishSnapshot(committedRemoteStep:false);
                RejectAllPending(snapshot);
                while(_manualStepRequests.TryDequeue(out var request))request.TrySetResult(snapshot);
                Volatile.Write(ref _isAvailable,0);
            }
        }
    }

    /// <summary>
    /// Returns whether this pass should advance the plant or answer a manual step. Queued commands
    /// skip all waiting so they are applied at the next boundary rather than after the next timer
    /// tick.
    /// </summary>
    private async Task<bool> WaitForWorkAsync(CancellationToken cancellationToken)
    {
        var manualStepPending=!_manualStepRequests.IsEmpty;
        if(HasPendingCommandWork())
        {
            // Under ManualClock a step happens only for a queued AdvanceOneStepAsync request;
            // outside Running that request is answered without the remote readiness check.
            if(_options.ManualClock)return manualStepPending && (_engine.Lifecycle!=EngineLifecycleState.Running || IsCurrentStepReady());
            return _engine.Lifecycle==EngineLifecycleState.Running && _engine.Clock.GetDelayUntilNextStep()<=TimeSpan.Zero && IsCurrentStepReady();
        }
        if(_options.ManualClock)
        {
            if(manualStepPending && (_engine.Lifecycle!=EngineLifecycleState.Running || IsCurrentStepReady()))return true;
            // _signal holds at most one release, so several Signal calls before this wait wake it
            // once. The conditions are re-read afterwards because the wake may come from a
            // command, a manual request or a remote change.
            await _signal.WaitAsync(cancellationToken).ConfigureAwait(false);
            return !_manualStepRequests.IsEmpty && (_engine.Lifecycle!=EngineLifecycleState.Running || IsCurrentStepReady());
        }
        if(_engine.Lifecycle!=EngineLifecycleState.Running)
        {
            // With a running clock absent there is no step to time; the loop only wakes to process
            // commands.
            await _signal.WaitAsync(cancellationToken).ConfigureAwait(false);
            return false;
        }
        var delay=_engine.Clock.GetDelayUntilNextStep();
        if(delay<=TimeSpan.Zero)
        {
            if(IsCurrentStepReady())return true;
            // The step is overdue but the remote boundary is not ready, so this waits for
            // NotifyRemoteStateChanged or a command to signal instead of spinning.
            await _signal.WaitAsync(cancellationToken).ConfigureAwait(false);
            return _engine.Lifecycle==EngineLifecycleState.Running && IsCurrentStepReady();
        }
        // Races the signal against the time left until the next step, then cancels the loser
        // through the linked source so neither the timer nor the semaphore wait stays pending. The
        // final check re-reads the clock, so a command wakes the loop without waiting for the
        // timer.
        using var raceCancellation=CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        Task signalTask;
        Task delayTask;
        signalTask=_signal.WaitAsync(raceCancellation.Token);
        delayTask=Task.Delay(delay,raceCancellation.Token);
        await Task.WhenAny(signalTask,delayTask).ConfigureAwait(false);
        raceCancellation.Cancel();
        try
        {
            Task[] settleWork=[signalTask,delayTask];
            await Task.WhenAll(settleWork).ConfigureAwait(false);
        }
        catch(OperationCanceledException)when(!cancellationToken.IsCancellationRequested) { /* A losing timer may finish after the winner is observed. */ }
        // Host cancellation propagates so RunAsync's catch filter ends the loop; cancellations
        // caused only by the race source were swallowed above.
        cancellationToken.ThrowIfCancellationRequested();
        return _engine.Clock.GetDelayUntilNextStep()<=TimeSpan.Zero && IsCurrentStepReady();
    }

    private bool HasPendingCommandWork()
    {
        // Peeks without reading, leaving the commands for DrainPendingCommands to take inside the
        // boundary lock.
        if(_priorityCommands.Reader.TryPeek(out _) || _commands.Reader.TryPeek(out _))return true;
        lock(_mailboxGate)return _actuatorMailbox.Count>0;
    }

    /// <summary>
    /// Without a remote-plant coordinator every step is ready.
    /// </summary>
    private bool IsCurrentStepReady()
        => _remotePlantCoordinator?.CanAdvanceStep(_engine.Clock.StepIndex)?? true;

    /// <summary>
    /// The projection callback, passed only when a coordinator exists, records the committed step
    /// when asked and projects the snapshot with the active zonal configuration's factory-line sink
    /// pressure and atmospheric pressure. A committed-step message replaces the state-change
    /// message, so at most one of them goes to the remote server per publish.
    /// </summary>
    private EngineSnapshot PublishSnapshot(bool committedRemoteStep)
    {
        SollaniaStepCommitted? committed=null;
        var snapshot=_engine.PublishSnapshot(CapturePipeMetrics(),_remotePlantCoordinator==null?null:current=>{
            if(committedRemoteStep)committed=_remotePlantCoordinator.RecordCommittedStep(current);
            var zonal=GetActiveZonalConfiguration();
            var factorySinkPressureKpa=zonal.SteamOutletSystem.FactoryLine.SinkPressureKpaAbsolute;
            return _remotePlantCoordinator.ProjectSnapshot(current,factorySinkPressureKpa,zonal.Environment.AtmosphericPressureKpaAbsolute);
        });
        if(committed!=null)_remotePlantServer?.TryPublish(committed);
        else
        {
            var change=_remotePlantCoordinator?.CreateStateChanged(snapshot);
            if(change!=null)_remotePlantServer?.TryPublish(change);
        }
        PulseSnapshotSignal();
        return snapshot;
    }

    /// <summary>
    /// Takes the current waiter source under the lock and completes it outside, so the next
    /// WaitForSnapshotAsync caller creates a fresh one; nothing happens when no one is waiting.
    /// </summary>
    private void PulseSnapshotSignal()
    {
        TaskCompletionSource<bool>? signal;
        lock(_snapshotSignalGate){ signal=_snapshotSignal; _snapshotSignal=null; }
        signal?.TrySetResult(true);
    }

    /// <summary>
    /// Continuations run asynchronously so snapshot waiters do not resume on the engine loop while
    /// it still holds the step-boundary lock.
    /// </summary>
    private static TaskCompletionSource<bool> CreateSnapshotSignal()=>new(TaskCreationOptions.RunContinuationsAsynchronously);

    private void NotifyRemoteStateChanged()
    {
        Interlocked.Exchange(ref _remoteStateDirty,1);
        Signal();
    }

    /// <summary>
    /// Both channels share one budget of MaxTransactionalCommandsPerBoundary, and the priority
    /// channel is read first. With a budget of 4, 3 priority and 5 normal commands yield all 3
    /// priority commands and 1 normal one, leaving 4 normal commands for later boundaries. The
    /// actuator mailbox is emptied completely, outside the budget.
    /// </summary>
    private IReadOnlyList<PendingEngineCommand> DrainPendingCommands()
    {
        List<PendingEngineCommand>? drained=null;
        var count=0;
        while(count<_options.MaxTransactionalCommandsPerBoundary && _priorityCommands.Reader.TryRead(out var pending))
        {
            drained??=new(_options.MaxTransactionalCommandsPerBoundary+8);
            drained.Add(pending);
            count++;
        }
        while(count<_options.MaxTransactionalCommandsPerBoundary && _commands.Reader.TryRead(out var pending))
        {
            drained??=new(_options.MaxTransactionalCommandsPerBoundary+8);
            drained.Add(pending);
            count++;
        }
        lock(_mailboxGate)
        {
            if(_actuatorMailbox.Count>0)
            {
                drained??=new(_options.MaxTransactionalCommandsPerBoundary+8);
                drained.AddRange(_actuatorMailbox.Values);
            }
            _actuatorMailbox.Clear();
        }
        if(drained==null)return Array.Empty<PendingEngineCommand>();
        // Ties are broken by acceptance sequence, which is unique per command, so the order is
        // deterministic even though List.Sort is not stable. For example, Start (sequence 9),
        // SetActuatorsBatch (2) and a mailbox SetActuator (5) apply as Start, batch, actuator.
        drained.Sort((left,right)=>{
            var priority=CommandPriority(left).CompareTo(CommandPriority(right));
            return priority!=0?priority:left.AcceptedSequence.CompareTo(right.AcceptedSequence);
        });
        return drained;
    }

    /// <summary>
    /// Commands are applied in drained order, each against the state left by the previous one. An
    /// already cancelled command skips the detach check and goes to the engine with the cancelled
    /// flag. When a command needs the remote server detached and the server refuses, the command is
    /// rejected with the server's reason or a default message and is not applied.
    /// </summary>
    private IReadOnlyList<(PendingEngineCommand Pending,EngineCommandApplication Application)> ApplyPendingCommands(IReadOnlyList<PendingEngineCommand> pending)
    {
        if(pending.Count==0)return [];
        var results=new List<(PendingEngineCommand Pending,EngineCommandApplication Application)>(pending.Count);
        for(var index=0;index<pending.Count;index++)
        {
            var command=pending[index];
            var cancelled=command.CancellationToken.IsCancellationRequested;
            EngineCommandApplication application;
            if(!cancelled && RequiresRemoteTimelineDetach(command.Envelope) && _remotePlantServer!=null && !_remotePlantServer.TryDetachForTimelineReset(_engine.GetSnapshot(),out var blockReason))
            {
                var message=blockReason??"Timeline reset is blocked by an unresolved remote delivery.";
                application=EngineCommandApplication.Rejected(command.Envelope,command.AcceptedSequence,EngineCommandErrorCode.InvalidValue,message,[message]);
            }
            else application=_engine.ApplyCommand(command.Envelope,command.AcceptedSequence,cancelled);
            results.Add((command,application));
        }
        return results;
    }

    /// <summary>
    /// Any stale expected snapshot, configuration or actuator revision returns false, so no detach
    /// is attempted. Otherwise a detach is needed in three cases: replacing the zonal configuration
    /// outside Running and Faulted, initializing or resetting outside Running, or starting from
    /// Ready after the clock has moved past step zero.
    /// </summary>
    private bool RequiresRemoteTimelineDetach(EngineCommandEnvelope envelope)
    {
        var current=_engine.GetSnapshot();
        var expectationsMatch=(envelope.ExpectedSnapshotSequence is null || envelope.ExpectedSnapshotSequence==current.SnapshotSequence)
                              && (envelope.ExpectedConfigurationRevision is null || envelope.ExpectedConfigurationRevision==current.ConfigurationRevision)
                              && (envelope.ExpectedActuatorRevision is null || envelope.ExpectedActuatorRevision==current.ActuatorRevision);
        if(!expectationsMatch) return false;
        if(envelope.Payload is ReplaceZonalConfigurationCommand)
        {
            var lifecycle=_engine.Lifecycle;
            return lifecycle!=EngineLifecycleState.Running && lifecycle!=EngineLifecycleState.Faulted;
        }
        if(envelope.Payload is InitializeSimulationCommand or ResetSimulationCommand)return _engine.Lifecycle!=EngineLifecycleState.Running;
        return envelope.Payload is StartSimulationCommand && _engine.Lifecycle==EngineLifecycleState.Ready && _engine.Clock.StepIndex>0;
    }

    /// <summary>
    /// Removing the accepted time stops the oldest-pending age metric from counting the command.
    /// Every result in the batch carries the same boundary snapshot's step, time, revisions and
    /// sequence.
    /// </summary>
    private void CompleteApplications(IReadOnlyList<(PendingEngineCommand Pending,EngineCommandApplication Application)> applications,EngineSnapshot snapshot)
    {
        for(var index=0;index<applications.Count;index++)
        {
            var (pending,application)=applications[index];
            _acceptedTimes.TryRemove(pending.AcceptedSequence,out _);
            pending.Completion.TrySetResult(new EngineCommandResult{
                CommandId=application.Envelope.CommandId,Status=application.Status,ErrorCode=application.ErrorCode,Message=application.Message,
                AppliedProperties=application.AppliedProperties,Errors=application.Errors,AcceptedCommandSequence=application.AcceptedSequence,
                AppliedAtStepIndex=snapshot.StepIndex,AppliedAtSimulationTimeSeconds=snapshot.SimulationTimeSeconds,
                ConfigurationRevision=snapshot.ConfigurationRevision,ActuatorRevision=snapshot.ActuatorRevision,
                Lifecycle=snapshot.Lifecycle,SnapshotSequence=snapshot.SnapshotSequence
            });
        }
    }

    /// <summary>
    /// Latency runs from PendingEngineCommand construction to this call in Stopwatch ticks, clamped
    /// at zero. Disconnected and Rejected share the rejected counter. Superseded commands leave the
    /// mailbox before draining, so CompleteSuperseded counts them instead.
    /// </summary>
    private void UpdateOutcomeMetrics(IReadOnlyList<(PendingEngineCommand Pending,EngineCommandApplication Application)> applications)
    {
        for(var index=0;index<applications.Count;index++)
        {
            var (pending,application)=applications[index];
            var elapsed=Math.Max(0L,Stopwatch.GetTimestamp()-pending.AcceptedTimestamp);
            Interlocked.Exchange(ref _lastCommandLatencyTicks,elapsed);
            Interlocked.Add(ref _totalCommandLatencyTicks,elapsed);
            Interlocked.Increment(ref _completedCommandCount);
            switch(application.Status)
            {
                case EngineCommandStatus.Applied:
                    Interlocked.Increment(ref _appliedCount);
                    break;
                case EngineCommandStatus.CancelledBeforeApply:
                    Interlocked.Increment(ref _cancelledCount);
                    break;
                case EngineCommandStatus.Disconnected:
                case EngineCommandStatus.Rejected:
                    Interlocked.Increment(ref _rejectedCount);
                    break;
            }
        }
    }

    /// <summary>
    /// Replaces any queued value for the same actuator under the mailbox lock, so only the newest
    /// command per actuator reaches the next boundary. The replaced command is completed as
    /// Superseded outside the lock. Returns false without queuing once the host is unavailable.
    /// </summary>
    private bool AcceptCoalesced(EngineActuatorId actuatorId,PendingEngineCommand pending)
    {
        PendingEngineCommand? previous=null;
        lock(_mailboxGate)
        {
            if(!IsAvailable)return false;
            if(_actuatorMailbox.TryGetValue(actuatorId,out var old))previous=old;
            _actuatorMailbox[actuatorId]=pending;
        }
        RegisterAccepted(pending);
        if(previous!=null)CompleteSuperseded(previous);
        return true;
    }

    /// <summary>
    /// Reports against the engine's current snapshot, since the command never reaches a boundary.
    /// </summary>
    private void CompleteSuperseded(PendingEngineCommand pending)
    {
        _acceptedTimes.TryRemove(pending.AcceptedSequence,out _);
        Interlocked.Increment(ref _supersededCount);
        var snapshot=_engine.GetSnapshot();
        pending.Completion.TrySetResult(new EngineCommandResult{
            CommandId=pending.Envelope.CommandId,Status=EngineCommandStatus.Superseded,ErrorCode=EngineCommandErrorCode.Superseded,
            Message="A newer command for the same actuator superseded this value before application.",AcceptedCommandSequence=pending.AcceptedSequence,
            AppliedAtStepIndex=snapshot.StepIndex,AppliedAtSimulationTimeSeconds=snapshot.SimulationTimeSeconds,
            ConfigurationRevision=snapshot.ConfigurationRevision,ActuatorRevision=snapshot.ActuatorRevision,
            Lifecycle=snapshot.Lifecycle,SnapshotSequence=snapshot.SnapshotSequence
        });
    }

    /// <summary>
    /// The age metric starts from the envelope's ReceivedAtUtc, not from acceptance. Backlog is the
    /// sum of both channel counts and the mailbox count, each read separately at this moment.
    /// </summary>
    private void RegisterAccepted(PendingEngineCommand pending)
    {
        _acceptedTimes[pending.AcceptedSequence]=pending.Envelope.ReceivedAtUtc;
        Interlocked.Increment(ref _acceptedCount);
        int mailboxCount;
        lock(_mailboxGate)mailboxCount=_actuatorMailbox.Count;
        var observed=_priorityCommands.Reader.Count+_commands.Reader.Count+mailboxCount;
        UpdateMaximum(ref _maximumObservedBacklog,observed);
    }

    /// <summary>
    /// Answers at most one manual request per boundary, in arrival order, so two
    /// AdvanceOneStepAsync calls need two boundaries.
    /// </summary>
    private void CompleteOneManualStep(EngineSnapshot snapshot,bool stepRequested)
    {
        if(stepRequested && _manualStepRequests.TryDequeue(out var request))request.TrySetResult(snapshot);
    }

    /// <summary>
    /// Every queued command, mailbox entries included, completes as Disconnected with HostStopping
    /// and the final snapshot.
    /// </summary>
    private void RejectAllPending(EngineSnapshot snapshot)
    {
        var pending=new List<PendingEngineCommand>();
        while(_priorityCommands.Reader.TryRead(out var command))pending.Add(command);
        while(_commands.Reader.TryRead(out var command))pending.Add(command);
        lock(_mailboxGate)
        {
            pending.AddRange(_actuatorMailbox.Values);
            _actuatorMailbox.Clear();
        }
        foreach(var item in pending)
        {
            _acceptedTimes.TryRemove(item.AcceptedSequence,out _);
            item.Completion.TrySetResult(new EngineCommandResult{
                CommandId=item.Envelope.CommandId,Status=EngineCommandStatus.Disconnected,ErrorCode=EngineCommandErrorCode.HostStopping,
                Message="Engine host stopped before the command was applied.",AcceptedCommandSequence=item.AcceptedSequence,
                AppliedAtStepIndex=snapshot.StepIndex,AppliedAtSimulationTimeSeconds=snapshot.SimulationTimeSeconds,
                ConfigurationRevision=snapshot.ConfigurationRevision,ActuatorRevision=snapshot.ActuatorRevision,
                Lifecycle=snapshot.Lifecycle,SnapshotSequence=snapshot.SnapshotSequence
            });
        }
    }

    /// <summary>
    /// Converts Stopwatch ticks to milliseconds as ticks*1000/Frequency. The average divides the
    /// total by the completed count: 50,000 ticks over 10 commands at a frequency of 10,000,000
    /// gives 0.5 ms, and it is 0 before any command completes. Oldest age is seconds since the
    /// earliest pending ReceivedAtUtc, floored at zero.
    /// </summary>
    private EnginePipeMetrics CapturePipeMetrics()
    {
        var now=DateTimeOffset.UtcNow;
        var oldest=_acceptedTimes.IsEmpty?0d:Math.Max(0d,(now-_acceptedTimes.Values.Min()).TotalSeconds);
        int mailboxCount;
        lock(_mailboxGate)mailboxCount=_actuatorMailbox.Count;
        var latencyTicks=Interlocked.Read(ref _lastCommandLatencyTicks);
        var total=Interlocked.Read(ref _totalCommandLatencyTicks);
        var completed=Interlocked.Read(ref _completedCommandCount);
        return new(_commands.Reader.Count,_priorityCommands.Reader.Count,mailboxCount,oldest,Interlocked.Read(ref _acceptedCount),
            Interlocked.Read(ref _appliedCount),Interlocked.Read(ref _rejectedCount),Interlocked.Read(ref _supersededCount),
            Interlocked.Read(ref _cancelledCount),Volatile.Read(ref _maximumObservedBacklog),latencyTicks*1000d/Stopwatch.Frequency,
            completed>0?total*1000d/Stopwatch.Frequency/completed:0d);
    }

    /// <summary>
    /// Used for commands that were never accepted. AcceptedCommandSequence 0 marks this, since
    /// Interlocked.Increment makes accepted sequences start at 1.
    /// </summary>
    private EngineCommandResult ImmediateResult(EngineCommandEnvelope envelope,EngineCommandStatus status,EngineCommandErrorCode code,string message)
    {
        var snapshot=_engine.GetSnapshot();
        return new EngineCommandResult{
            CommandId=envelope.CommandId,Status=status,ErrorCode=code,Message=message,AcceptedCommandSequence=0,
            AppliedAtStepIndex=snapshot.StepIndex,AppliedAtSimulationTimeSeconds=snapshot.SimulationTimeSeconds,
            ConfigurationRevision=snapshot.ConfigurationRevision,ActuatorRevision=snapshot.ActuatorRevision,
            Lifecycle=snapshot.Lifecycle,SnapshotSequence=snapshot.SnapshotSequence
        };
    }

    /// <summary>
    /// The semaphore's maximum count is 1, so a release while one is already pending throws
    /// SemaphoreFullException. Swallowing it collapses repeated signals into one wakeup.
    /// </summary>
    private void Signal()
    {
        try{_signal.Release();}catch(SemaphoreFullException){}
    }

    /// <summary>
    /// Lock-free maximum that retries the compare-exchange only while the new value is still
    /// larger. Example: target 5, value 7; if another thread set 9 first, the exchange returns 9
    /// and the loop stops without writing.
    /// </summary>
    private static void UpdateMaximum(ref int target,int value)
    {
        var current=Volatile.Read(ref target);
        while(value>current)
        {
            var previous=Interlocked.CompareExchange(ref target,value,current);
            if(previous==current)return;
            current=previous;
        }
    }

    /// <summary>
    /// A full channel makes WriteAsync wait, honouring the caller's token, instead of dropping.
    /// Only the engine loop reads while any number of callers write. Synchronous continuations are
    /// off, so a waiting writer does not resume inline when the loop reads.
    /// </summary>
    private static Channel<PendingEngineCommand> CreateChannel(int capacity)=>Channel.CreateBounded<PendingEngineCommand>(new BoundedChannelOptions(capacity){
        FullMode=BoundedChannelFullMode.Wait,SingleReader=true,SingleWriter=false,AllowSynchronousContinuations=false
    });

    /// <summary>
    /// Chooses the priority channel for lifecycle commands, fault acknowledgement, diagnostic
    /// snapshot requests and emergency stop. Channel and sort rank differ: a diagnostic snapshot
    /// request travels the priority channel but sorts last under CommandPriority.
    /// </summary>
    private static bool IsPriority(EngineCommand command)=>command is InitializeSimulationCommand or StartSimulationCommand or PauseSimulationCommand or ResumeSimulationCommand or StopSimulationCommand or ResetSimulationCommand or AcknowledgeFaultCommand or RequestDiagnosticSnapshotCommand or SetActuatorCommand { ActuatorId: EngineActuatorId.EmergencyStop };

    /// <summary>
    /// Every SetActuatorCommand except emergency stop goes through the mailbox, so emergency stop
    /// is always queued and can never be superseded.
    /// </summary>
    private static bool IsCoalescibleActuator(EngineCommand command,out EngineActuatorId actuatorId)
    {
        if(command is SetActuatorCommand actuator && actuator.ActuatorId!=EngineActuatorId.EmergencyStop)
        {
            actuatorId=actuator.ActuatorId;
            return true;
        }
        actuatorId=default;
        return false;
    }

    /// <summary>
    /// Lower rank applies first within a boundary: lifecycle 0, emergency stop 1, configuration and
    /// control changes 2, actuator batches 3, single actuators 4, anything else 5.
    /// </summary>
    private static int CommandPriority(PendingEngineCommand pending)=>pending.Envelope.Payload switch
    {
        InitializeSimulationCommand or StartSimulationCommand or PauseSimulationCommand or ResumeSimulationCommand or StopSimulationCommand or ResetSimulationCommand or AcknowledgeFaultCommand=>0,
        SetActuatorCommand { ActuatorId: EngineActuatorId.EmergencyStop }=>1,
        SetActuatorCommand=>4,
        ReplaceZonalConfigurationCommand or ValidateZonalConfigurationCommand or SetControlModeCommand or SetControlModesBatchCommand or SetControllerSetpointCommand=>2,
        SetActuatorsBatchCommand=>3,
        _=>5
    };

    /// <summary>
    /// Carries one accepted command through the pipeline. Its Completion is the task
    /// SendCommandAsync awaits; the first TrySetResult from CompleteApplications,
    /// CompleteSuperseded or RejectAllPending decides the result.
    /// </summary>
    private sealed class PendingEngineCommand
    {
        public PendingEngineCommand(EngineCommandEnvelope envelope,long acceptedSequence,CancellationToken cancellationToken)
        {
            Envelope=envelope;
            AcceptedSequence=acceptedSequence;
            CancellationToken=cancellationToken;
            // Captured before the channel write, so measured latency includes any wait for channel
            // space.
            AcceptedTimestamp=Stopwatch.GetTimestamp();
        }
        public EngineCommandEnvelope Envelope{get;}
        public long AcceptedSequence{get;}
        public CancellationToken CancellationToken{get;}
        public long AcceptedTimestamp{get;}
        /// <summary>
        /// Continuations run asynchronously so awaiting callers do not resume on the engine loop
        /// inside the boundary lock.
        /// </summary>
        public TaskCompletionSource<EngineCommandResult> Completion{get;}=new(TaskCreationOptions.RunContinuationsAsynchronously);
    }
}
