/*
 * Coordinates the lock-step exchange between the simulation engine and one remote plant peer. The
 * peer supplies a boundary pressure, and optionally a condensate return, for a step. The engine
 * takes that boundary through Resolve, and the committed result must be acknowledged before the
 * next boundary is accepted. One instance holds at most one session, and every public method that
 * reads or changes session state takes the same lock, so those changes happen one at a time. The
 * per-step order is Resolve, the CommitReturn callback, RecordCommittedStep or
 * AbortUncommittedStep, AcceptCommitApplied, then AcceptBoundary for the following step. Connect,
 * resume and detach check the peer's step indices and return continuity against what was recorded
 * here, and a completed detach is kept so that repeated requests get the same answer.
 */
using Sollania.RemotePlant.Contracts.Protocol;
using Sollania.RemotePlant.Contracts.Validation;
using Sollania.Contracts.Snapshots;
using Sollania.Contracts.Zonal;
using Sollania.Engine.Simulation.Zonal.Feedwater;

namespace Sollania.Engine.Hosting.RemotePlant;

/// <summary>
/// Serves as the engine's boundary pressure provider; with no session it answers with the
/// configured pressure, so the engine runs standalone.
/// </summary>
public sealed class RemotePlantBoundaryCoordinator : IFactoryBoundaryPressureProvider
{
    /// <summary>
    /// Guards every mutable field below; the Require helpers and the methods suffixed Unsafe are
    /// only called while it is held.
    /// </summary>
    private readonly object _gate = new();
    /// <summary>
    /// Sent in every connect acceptance; a new one is generated when the constructor receives null.
    /// </summary>
    private readonly Guid _sollaniaInstanceId;
    /// <summary>
    /// A gauge pressure above this turns the positive-pressure flag on; half of it is the level at
    /// which the flag turns off again.
    /// </summary>
    private readonly double _positivePressureThresholdKpa;

    /// <summary>
    /// Standalone after ClearSession, Active while the pipe is up, and Stale after an unexpected
    /// disconnect until a resume succeeds.
    /// </summary>
    private RemotePlantSessionPhase _phase;
    private Guid? _sessionId;
    private Guid? _clientInstanceId;
    private string? _plantName;
    /// <summary>
    /// Step the peer's next boundary should apply to; it is set on connect, on each accepted
    /// boundary and to committed step + 1 on each commit, and is reported in connect acceptances.
    /// </summary>
    private long _expectedBoundaryStepIndex;
    /// <summary>
    /// Step the held boundary applies to; -1 means none, and Resolve proceeds only when it equals
    /// the requested step.
    /// </summary>
    private long _boundaryReceivedStepIndex = -1;
    /// <summary>
    /// Last step whose delivery the peer acknowledged as applied; -1 until the first ACK.
    /// </summary>
    private long _deliveryConfirmedStepIndex = -1;
    private double _activeBoundaryPressureKpaAbsolute;
    /// <summary>
    /// True while a received boundary has not yet been handed to the engine; cleared by Resolve and
    /// by a stale disconnect.
    /// </summary>
    private bool _boundaryAvailable;
    /// <summary>
    /// Step that Resolve handed the boundary to, not yet committed or aborted; while set it blocks
    /// another Resolve, completion of a detach and an idle fresh connect.
    /// </summary>
    private long? _boundaryInUseStepIndex;
    /// <summary>
    /// The single delivery sent to the peer that still awaits an ACK and the next boundary; at most
    /// one exists, which is why the state reports a count of 0 or 1.
    /// </summary>
    private SollaniaStepCommitted? _pendingCommit;
    /// <summary>
    /// Set by the ACK for the pending commit; AcceptBoundary requires it, which forces the order
    /// ACK first, then boundary.
    /// </summary>
    private bool _pendingCommitApplied;
    private bool _detachRequested;
    private bool _pipeConnected;
    /// <summary>
    /// Counts repeated messages that were answered without any state change; it resets with the
    /// session.
    /// </summary>
    private long _duplicateCount;
    private string? _lastVisibleError;
    /// <summary>
    /// Last accepted boundary, kept to recognise an exact repeat and to reject a repeat for the
    /// same step whose return changed.
    /// </summary>
    private PlantBoundaryReady? _lastBoundaryMessage;
    /// <summary>
    /// Return limits offered to the peer for the next step; recomputed on a fresh connect, on each
    /// commit and when the closing disposition is built.
    /// </summary>
    private FeedwaterReturnAcceptance? _returnAcceptance;
    /// <summary>
    /// Condensate return that arrived with the current boundary and has not yet been committed into
    /// a step; RecordCommittedStep clears it.
    /// </summary>
    private CondensateReturnTransfer? _returnBatch;
    /// <summary>
    /// Batch behind the latest physically confirmed receipt; a resuming peer may present this
    /// already-consumed batch again without revalidation.
    /// </summary>
    private CondensateReturnTransfer? _lastReturnBatch;
    /// <summary>
    /// Latest receipt whose return the engine confirmed through CommitReturn.
    /// </summary>
    private CondensateReturnReceipt? _lastReturnReceipt;
    /// <summary>
    /// Receipt that was current when the last ACK arrived; together with the latest receipt it
    /// forms the two receipts a resuming peer may report.
    /// </summary>
    private CondensateReturnReceipt? _confirmedReturnReceipt;
    private RemotePlantCommitApplied? _lastCommitAppliedMessage;
    /// <summary>
    /// Built by Resolve from the held batch; it is copied to the committed receipt only when the
    /// engine calls CommitReturn during that step.
    /// </summary>
    private CondensateReturnReceipt? _preparedReturnReceipt;
    private CondensateReturnReceipt? _committedReturnReceipt;
    /// <summary>
    /// Return sequence confirmed by the peer's latest ACK; a closing ACK must repeat it exactly.
    /// </summary>
    private long? _confirmedReturnSequence;
    /// <summary>
    /// Return inventory the peer holds back at the interface (mass, transported enthalpy, solids),
    /// imported on a fresh connect; the next return must match it exactly, after which it is
    /// zeroed.
    /// </summary>
    private double _isolatedReturnMass, _isolatedReturnH, _isolatedReturnSolids;
    /// <summary>
    /// Final return state, frozen once a requested detach can complete; while set,
    /// CreateStateChanged publishes nothing and the peer is shown this continuity.
    /// </summary>
    private CondensateReturnContinuity? _closingContinuity;
    /// <summary>
    /// Answer to the last acknowledged detach; ClearSession leaves it alone, so a repeated connect
    /// or closing ACK is answered the same way.
    /// </summary>
    private CompletedDetach? _completedDetach;
    /// <summary>
    /// Last lifecycle published, so that only changes are sent.
    /// </summary>
    private StateSignature? _lastPublishedState;
    /// <summary>
    /// Hysteresis flag that only ProjectSnapshot recalculates; its previous value selects which
    /// threshold applies.
    /// </summary>
    private bool _positivePressureAvailable;

    /// <summary>
    /// The threshold must be finite and not negative; with zero, any positive gauge pressure counts
    /// and the flag turns off at zero.
    /// </summary>
    public RemotePlantBoundaryCoordinator(Guid? sollaniaInstanceId = null, double positivePressureThresholdKpa = 1e-6)
    {
        if (!double.IsFinite(positivePressureThresholdKpa) || positivePressureThresholdKpa < 0)
        {
            throw new ArgumentOutOfRangeException(nameof(positivePressureThresholdKpa));
        }

        _sollaniaInstanceId = sollaniaInstanceId ?? Guid.NewGuid();
        _positivePressureThresholdKpa = positivePressureThresholdKpa;
    }

    /// <summary>
    /// Reads every field under the lock, so the returned values belong to one consistent moment.
    /// </summary>
    public RemotePlantSessionState GetState()
    {
        lock (_gate)
        {
            return new RemotePlantSessionState
            {
                Phase = _phase,
                SessionId = _sessionId,
                ClientInstanceId = _clientInstanceId,
                PlantName = _plantName,
                ExpectedBoundaryStepIndex = _expectedBoundaryStepIndex,
                BoundaryReceivedStepIndex = _boundaryReceivedStepIndex,
                DeliveryConfirmedStepIndex = _deliveryConfirmedStepIndex,
                ActiveBoundaryPressureKpaAbsolute = _activeBoundaryPressureKpaAbsolute,
                OutstandingRemoteCommitCount = _pendingCommit is null ? 0 : 1,
                DetachRequested = _detachRequested,
                IdempotentDuplicateCount = _duplicateCount,
                LastVisibleError = _lastVisibleError
            };
        }
    }

    /// <summary>
    /// Tries, in order, a replay of a completed detach, the pressure limit, a resume of an
    /// unresolved session, rejection of an unmatched resume, and then a fresh session. Returns true
    /// with accepted set or false with rejected set; contract violations throw instead.
    /// </summary>
    public bool TryConnect(
        RemotePlantConnectRequest request,
        EngineSnapshot snapshot,
        double maximumPressureKpaAbsolute,
        out SollaniaConnectAccepted? accepted,
        out SollaniaConnectRejected? rejected)
    {
        ArgumentNullException.ThrowIfNull(request);
        ArgumentNullException.ThrowIfNull(snapshot);
        // The envelope is validated before the lock is taken; a malformed request throws before
        // any state is read or changed.
        var envelope = RemotePlantPipeEnvelope.Create(request);
        RemotePlantContractValidator.Validate(envelope);
        accepted = null;
        rejected = null;
        lock (_gate)
        {
            // A peer reconnecting with the session, client and last-applied step of the last
            // acknowledged detach gets the stored acceptance again, not a new session.
            if (request.ResumeSessionId is { } replaySession &&
                _completedDetach is { } replay &&
                replay.Final.SessionId == replaySession &&
                request.ClientInstanceId == replay.Client &&
                request.LastAppliedStepIndex == replay.Ack.LastAppliedStepIndex)
            {
                // The replay is refused once a newer session exists, or when the peer's return
                // continuity differs from the closing one that was acknowledged.
                if (_sessionId is not null || request.ReturnContinuity != replay.Final.ReturnContinuity)
                {
                    rejected = Reject(ConnectRejectionReasonCode.RecoveryRequired,
                        "Closing continuity changed during replay.");
                    return false;
                }

                accepted = replay.Accepted;
                return true;
            }

            // Checked after the replay path but before the resume path, so a resume with an
            // out-of-range initial pressure is rejected as well.
            if (request.InitialBoundaryPressureKpaAbsolute > maximumPressureKpaAbsolute)
            {
                rejected = Reject(ConnectRejectionReasonCode.InvalidPhysicalState,
                    "Initial boundary pressure exceeds the configured IF97 domain.");
                return false;
            }

            // Resume applies only while something is unresolved: the session went stale, a detach
            // is in progress, a batch is held, a delivery awaits ACK or a boundary is in use. An
            // attached session with none of these falls through, and a fresh request replaces it
            // below.
            if (_sessionId is not null && (_phase == RemotePlantSessionPhase.Stale ||
                _detachRequested || _returnBatch is not null || _pendingCommit is not null ||
                _boundaryInUseStepIndex is not null))
            {
                if (request.ResumeSessionId != _sessionId || _clientInstanceId != request.ClientInstanceId)
                {
                    rejected = Reject(ConnectRejectionReasonCode.RecoveryRequired,
                        "An unresolved delivery can only be resumed by its original client and session.");
                    return false;
                }

                var confirmedStep = _deliveryConfirmedStepIndex;
                var pendingStep = _pendingCommit?.StepIndex ?? -1;
                // The peer may or may not have applied the pending delivery; for example, with
                // step 41 confirmed and 42 pending, it may report 41 or 42 and nothing else.
                if (request.LastAppliedStepIndex != confirmedStep &&
                    request.LastAppliedStepIndex != pendingStep)
                {
                    rejected = Reject(ConnectRejectionReasonCode.RecoveryRequired,
                        $"Remote last-applied step {request.LastAppliedStepIndex} does not match confirmed step {confirmedStep} or pending step {pendingStep}.");
                    return false;
                }

                // A continuity mismatch throws rather than producing a rejection.
                ValidateContinuityUnsafe(request.ReturnContinuity);

                _pipeConnected = true;
                _phase = RemotePlantSessionPhase.Active;
                // The boundary is offered again only when nothing is in flight and the held
                // boundary is for the engine's current step; otherwise the peer must first finish
                // the ACK and boundary exchange.
                _boundaryAvailable = _pendingCommit is null &&
                    _boundaryInUseStepIndex is null &&
                    _boundaryReceivedStepIndex == snapshot.StepIndex;
                _lastVisibleError = null;
                accepted = CreateAcceptedUnsafe(snapshot, resumedSession: true);
                return true;
            }

            // A resume that matched neither a replay nor an unresolved session is refused; the
            // message tells the peer to reset and connect fresh.
            if (request.ResumeSessionId is not null)
            {
                rejected = Reject(ConnectRejectionReasonCode.RecoveryRequired,
                    "Sollania has no matching in-memory session to resume; explicitly reset the remote plant before starting a fresh session.");
                return false;
            }

            // A fresh session starts with no transfer sequence, receipt or disposition; only
            // isolated inventory may be carried in.
            if (request.ReturnContinuity.PendingTransfer is not null ||
                request.ReturnContinuity.LastReceipt is not null ||
                request.ReturnContinuity.LastAppliedTransferSequence is not null ||
                request.ReturnContinuity.LastConfirmedTransferSequence is not null ||
                request.ReturnContinuity.DetachDisposition != ReturnDetachDisposition.None)
                throw new RemotePlantContractException("A fresh session cannot import a transfer identity or receipt.");
            // Resets the previous session's state, but not the completed-detach record, before the
            // new session is built.
            ClearSession(clearVisibleError: true);
            _isolatedReturnMass = request.ReturnContinuity.IsolatedInterfaceMassKg;
            _isolatedReturnH = request.ReturnContinuity.IsolatedInterfaceTransportedEnthalpyKj;
            _isolatedReturnSolids = request.ReturnContinuity.IsolatedInterfaceSolidsMassKg;
            // This must be set before CreateReturnAcceptance and CreateAcceptedUnsafe run, because
            // both read _sessionId.Value.
            _sessionId = Guid.NewGuid();
            _clientInstanceId = request.ClientInstanceId;
            _plantName = request.PlantName;
            _expectedBoundaryStepIndex = snapshot.StepIndex;
            // Marking the current step as received lets the engine advance at once, using the
            // initial pressure from the request.
            _boundaryReceivedStepIndex = snapshot.StepIndex;
            _activeBoundaryPressureKpaAbsolute = request.InitialBoundaryPressureKpaAbsolute;
            _boundaryAvailable = true;
            _pipeConnected = true;
            _phase = RemotePlantSessionPhase.Active;
            _returnAcceptance = CreateReturnAcceptance(snapshot, snapshot.StepIndex);
            accepted = CreateAcceptedUnsafe(snapshot, resumedSession: false);
            return true;
        }
    }

    /// <summary>
    /// Checks only the session id, not the connection, so the pending delivery can be fetched for
    /// resending after a resume; it is null when nothing awaits an ACK.
    /// </summary>
    public SollaniaStepCommitted? GetPendingCommitForReplay(Guid sessionId)
    {
        lock (_gate)
        {
            RequireSession(sessionId);
            return _pendingCommit;
        }
    }

    /// <summary>
    /// Records the peer's ACK that the pending delivery was applied. Returns true on the first ACK
    /// and false on a recognised duplicate; an out-of-step ACK or a wrong return confirmation
    /// throws.
    /// </summary>
    public bool AcceptCommitApplied(RemotePlantCommitApplied applied)
    {
        ArgumentNullException.ThrowIfNull(applied);
        var envelope = RemotePlantPipeEnvelope.Create(applied);
        RemotePlantContractValidator.Validate(envelope);

        lock (_gate)
        {
            RequireConnectedSession(applied.SessionId);
            // An ACK for the same step as the last one is a repeat; it must equal the stored ACK,
            // or the peer has changed its return confirmation.
            if (_lastCommitAppliedMessage?.StepIndex == applied.StepIndex)
            {
                if (_lastCommitAppliedMessage != applied)
                    throw new RemotePlantContractException("Repeated ACK changed its return confirmation.");
                _duplicateCount++;
                return false;
            }

            if (_pendingCommit is null)
            {
                // After the next boundary has cleared the pending commit, a late ACK for the
                // confirmed step is still counted as a duplicate.
                if (applied.StepIndex == _deliveryConfirmedStepIndex)
                {
                    _duplicateCount++;
                    return false;
                }

                throw new RemotePlantSynchronizationException(
                    RemotePlantFaultReasonCode.StepIndexMismatch,
                    "No remote delivery is awaiting an application acknowledgement.");
            }

            if (applied.StepIndex != _pendingCommit.StepIndex)
            {
                throw new RemotePlantSynchronizationException(
                    RemotePlantFaultReasonCode.StepIndexMismatch,
                    $"Expected commit ACK {_pendingCommit.StepIndex}, received {applied.StepIndex}.");
            }

            if (_pendingCommitApplied)
            {
                _duplicateCount++;
                return false;
            }

            // The ACK must confirm exactly the receipt carried by the delivery: both null when no
            // return was committed, otherwise the same transfer sequence.
            if (applied.ConfirmedReturnTransferSequence != _pendingCommit.CondensateReturnReceipt?.TransferSequence)
                throw new RemotePlantContractException("ACK did not confirm the receiving commit's exact return receipt.");
            if (applied.ConfirmedReturnTransferSequence is { } confirmedReturn)
                _confirmedReturnSequence = confirmedReturn;
            _lastCommitAppliedMessage = applied;
            // The receipt current at this ACK becomes the older of the two receipts a resuming
            // peer may still report.
            _confirmedReturnReceipt = _lastReturnReceipt;

            _pendingCommitApplied = true;
            // Only the confirmed step moves here; the delivery stays pending until the following
            // boundary arrives.
            _deliveryConfirmedStepIndex = applied.StepIndex;
            _lastVisibleError = null;
            return true;
        }
    }

    /// <summary>
    /// Accepts the peer's boundary for the step after the pending delivery, with an optional
    /// condensate return, and makes it available to Resolve. Returns true when accepted and false
    /// for an exact repeat; anything out of order throws.
    /// </summary>
    public bool AcceptBoundary(PlantBoundaryReady boundary, double maximumPressureKpaAbsolute)
    {
        ArgumentNullException.ThrowIfNull(boundary);
        var envelope = RemotePlantPipeEnvelope.Create(boundary);
        RemotePlantContractValidator.Validate(envelope);

        lock (_gate)
        {
            RequireConnectedSession(boundary.SessionId);
            if (boundary.PlantPressureKpaAbsolute > maximumPressureKpaAbsolute)
            {
                throw new RemotePlantSynchronizationException(
                    RemotePlantFaultReasonCode.PhysicalStateInvalid,
                    "Boundary pressure exceeds the configured IF97 domain.");
            }

            // This runs before the duplicate test, so a same-step repeat with a changed return is
            // reported as a contract breach rather than as a step mismatch.
            if (_lastBoundaryMessage?.AppliesToStepIndex == boundary.AppliesToStepIndex &&
                !Equals(_lastBoundaryMessage.CondensateReturn, boundary.CondensateReturn))
                throw new RemotePlantContractException("A repeated boundary changed its return transfer.");
            if (_lastBoundaryMessage == boundary)
            {
                _duplicateCount++;
                return false;
            }

            if (_pendingCommit is null)
            {
                throw new RemotePlantSynchronizationException(
                    RemotePlantFaultReasonCode.StepIndexMismatch,
                    "No remote delivery is awaiting a boundary acknowledgement.");
            }

            if (!_pendingCommitApplied)
            {
                throw new RemotePlantSynchronizationException(
                    RemotePlantFaultReasonCode.StepIndexMismatch,
                    "The remote commit must be ACKed as applied before its next boundary is accepted.");
            }

            // For example, once the pending delivery for step 41 is ACKed, only a boundary for
            // step 42 is accepted.
            var expectedStep = _pendingCommit.StepIndex + 1;
            if (boundary.AppliesToStepIndex != expectedStep)
            {
                throw new RemotePlantSynchronizationException(
                    RemotePlantFaultReasonCode.StepIndexMismatch,
                    $"Expected boundary acknowledgement {expectedStep}, received {boundary.AppliesToStepIndex}.");
            }

            // A return must fit the last offered limits and continue the sequence: the first
            // transfer of a session is 0, and each later one is the last receipt's sequence + 1.
            if (boundary.CondensateReturn is not null)
            {
                RemotePlantContractValidator.Validate(boundary.CondensateReturn, _returnAcceptance);
                if (boundary.CondensateReturn.TransferSequence !=
                    (_lastReturnReceipt?.TransferSequence ?? -1) + 1)
                    throw new RemotePlantContractException("Return material sequence is not consecutive.");
            }

            // Inventory held back at the interface must come back unchanged, field by field, in
            // the next return; a boundary without a return leaves it held.
            if (_isolatedReturnMass > 0 && boundary.CondensateReturn is { } rediscovered
                && (rediscovered.MassKg != _isolatedReturnMass
                || rediscovered.TransportedEnthalpyKj != _isolatedReturnH
                || rediscovered.SolidsMassKg != _isolatedReturnSolids))
                throw new RemotePlantContractException("Redispatch changed isolated inventory.");
            _returnBatch = boundary.CondensateReturn;
            // Once a batch carries the held inventory, the inventory is no longer counted
            // separately, so it is not reported twice.
            if (_returnBatch is not null) _isolatedReturnMass = _isolatedReturnH = _isolatedReturnSolids = 0;
            // Clearing the pending commit ends this step's exchange, which lets the engine resolve
            // the next step.
            _pendingCommit = null;
            _pendingCommitApplied = false;
            _boundaryAvailable = true;
            _boundaryReceivedStepIndex = boundary.AppliesToStepIndex;
            _expectedBoundaryStepIndex = boundary.AppliesToStepIndex;
            _activeBoundaryPressureKpaAbsolute = boundary.PlantPressureKpaAbsolute;
            _lastBoundaryMessage = boundary;
            _lastVisibleError = null;
            return true;
        }
    }

    /// <summary>
    /// With no session, returns the configured pressure. Otherwise hands out the peer's boundary
    /// for the requested step and marks it in use until RecordCommittedStep or
    /// AbortUncommittedStep; it throws when the session is stale or the boundary is not for that
    /// step.
    /// </summary>
    public FactoryBoundaryPressureCondition Resolve(FactoryBoundaryPressureRequest request)
    {
        lock (_gate)
        {
            if (_sessionId is null)
                return Standalone(request);

            if (!_pipeConnected)
            {
                throw new RemotePlantSynchronizationException(
                    RemotePlantFaultReasonCode.UnexpectedDisconnect,
                    "The remote session is stale and must be resumed before advancing.");
            }

            if (!CanAdvanceStepUnsafe(request.StepIndex))
            {
                throw new RemotePlantSynchronizationException(
                    RemotePlantFaultReasonCode.StepIndexMismatch,
                    $"Remote boundary for step {request.StepIndex} is not prepared.");
            }

            // A receipt left from an earlier attempt is dropped, so only a CommitReturn call
            // during this step can produce one.
            _committedReturnReceipt = null;
            _preparedReturnReceipt = _returnBatch is null ? null
                : RemotePlantContractValidator.Receipt(_returnBatch);
            _boundaryInUseStepIndex = request.StepIndex;
            _boundaryAvailable = false;
            // CommitReturn lets the engine confirm that the return was physically taken in;
            // TankBoundary passes the batch and the free reserved volume.
            return new FactoryBoundaryPressureCondition(
                request.StepIndex,
                request.SimulationTimeSeconds,
                _activeBoundaryPressureKpaAbsolute,
                FactoryBoundaryPressureAuthority.HeadlessRemote)
            { TankBoundary = ReturnBoundaryUnsafe(), CommitReturn = ConfirmPhysicalReturn };
        }
    }

    /// <summary>
    /// Standalone always advances; an attached session also needs a live pipe and a ready boundary
    /// for this step. A negative index throws before the lock is taken.
    /// </summary>
    public bool CanAdvanceStep(long stepIndex)
    {
        if (stepIndex < 0)
            throw new ArgumentOutOfRangeException(nameof(stepIndex));

        lock (_gate)
        {
            if (_sessionId is null)
                return true;

            return _pipeConnected && CanAdvanceStepUnsafe(stepIndex);
        }
    }

    /// <summary>
    /// True only while attached and while the boundary handed out by Resolve is for this step.
    /// </summary>
    public bool HasBoundaryInUseForStep(long stepIndex)
    {
        lock (_gate)
        {
            return _boundaryInUseStepIndex == stepIndex && _sessionId is not null;
        }
    }

    /// <summary>
    /// Turns the step the engine just committed into the delivery for the peer. The snapshot is
    /// taken after the commit, so its StepIndex is one past the committed step: a boundary used for
    /// 41 with a snapshot at 42 gives a delivery for 41. Throws if no matching boundary is in use
    /// or a delivery is still pending.
    /// </summary>
    public SollaniaStepCommitted RecordCommittedStep(EngineSnapshot snapshot)
    {
        ArgumentNullException.ThrowIfNull(snapshot);
        lock (_gate)
        {
            var committedStep = snapshot.StepIndex - 1;
            if (_sessionId is null || _boundaryInUseStepIndex != committedStep)
                throw new InvalidOperationException("No remote boundary is active for this commit.");
            if (_pendingCommit is not null)
            {
                throw new InvalidOperationException(
                    "A remote delivery is already awaiting acknowledgement.");
            }

            CondensateReturnReceipt? returnReceipt = null;
            // A receipt is attached only when a batch was held and CommitReturn ran; in either
            // case the batch is consumed.
            if (_returnBatch is not null)
            {
                returnReceipt = _committedReturnReceipt;
                _returnBatch = null;
            }

            // Limits for the next return come from the tank state after this commit.
            _returnAcceptance = CreateReturnAcceptance(snapshot, committedStep + 1);
            _expectedBoundaryStepIndex = committedStep + 1;
            _boundaryInUseStepIndex = null;
            // The delivered flows are read from the zonal steam path of the committed snapshot.
            var zonal = snapshot.ZonalPlant ?? throw new InvalidOperationException("A committed engine snapshot must contain zonal state.");
            _pendingCommit = new SollaniaStepCommitted
            {
                SessionId = _sessionId.Value,
                StepIndex = committedStep,
                SimulationTimeSeconds = snapshot.SimulationTimeSeconds,
                MacroStepSeconds = snapshot.FixedStepSeconds,
                LifecycleState = MapLifecycle(snapshot.Lifecycle),
                DeliveredWaterMassFlowKgPerSecond = zonal.SteamPath.Process
                    .FactoryWaterMassFlowKgPerSecond,
                DeliveredDryAirMassFlowKgPerSecond = zonal.SteamPath.Process
                    .FactoryDryAirMassFlowKgPerSecond,
                DeliveredWaterSpecificEnthalpyKjPerKg = zonal.SteamPath.Process
                    .FactoryWaterSpecificEnthalpyKjPerKg,
                DeliveredDryAirSpecificEnthalpyKjPerKg = zonal.SteamPath.Process
                    .FactoryDryAirSpecificEnthalpyKjPerKg,
                DeliveredSolidsMassFlowKgPerSecond = snapshot.SteamDeliverySolids
                    .FactoryExportKgPerSecond,
                NextReturnAcceptance = _returnAcceptance,
                CondensateReturnReceipt = returnReceipt
            };
            // Reset so that the new delivery needs its own ACK.
            _pendingCommitApplied = false;
            return _pendingCommit;
        }
    }

    /// <summary>
    /// Releases a boundary that Resolve handed out for a step that was not committed. The received
    /// step index is kept, so the same step can be resolved again when the session is still
    /// connected and nothing is pending.
    /// </summary>
    public void AbortUncommittedStep()
    {
        lock (_gate)
        {
            if (_boundaryInUseStepIndex is null)
                return;

            _boundaryInUseStepIndex = null;
            _boundaryAvailable = _sessionId is not null && _pipeConnected && _pendingCommit is null;
        }
    }

    /// <summary>
    /// Handles the peer's detach request: checks it against the delivery state, marks the session
    /// as detaching and tries to build the closing disposition. Returns null while something is
    /// still in flight; TryCompleteRequestedDetach or CreateStateChanged finishes the detach later.
    /// </summary>
    public SollaniaStateChanged? DetachRequested(RemotePlantDisconnectRequest request, EngineSnapshot snapshot)
    {
        ArgumentNullException.ThrowIfNull(request);
        var envelope = RemotePlantPipeEnvelope.Create(request);
        RemotePlantContractValidator.Validate(envelope);

        lock (_gate)
        {
            RequireSession(request.SessionId);
            // A repeated request only counts a duplicate and retries completion; once the closing
            // disposition exists that returns null, and GetClosingDisposition supplies it again.
            if (_detachRequested)
            {
                _duplicateCount++;
                return CompleteRequestedDetachUnsafe(snapshot);
            }

            // Without a pending delivery, both checks compare against the confirmed step.
            var pendingStep = _pendingCommit?.StepIndex ?? _deliveryConfirmedStepIndex;
            if (request.LastAppliedStepIndex != _deliveryConfirmedStepIndex &&
                request.LastAppliedStepIndex != pendingStep)
            {
                throw new RemotePlantSynchronizationException(
                    RemotePlantFaultReasonCode.StepIndexMismatch,
                    $"Detach reports applied step {request.LastAppliedStepIndex}, but Sollania confirmed {_deliveryConfirmedStepIndex} and has pending step {pendingStep}.");
            }

            ValidateContinuityUnsafe(request.ReturnContinuity);
            // From here on CanAdvanceStepUnsafe is false, so no new step is resolved while
            // detaching.
            _detachRequested = true;
            _lastVisibleError = null;
            return CompleteRequestedDetachUnsafe(snapshot);
        }
    }

    public SollaniaStateChanged? TryCompleteRequestedDetach(EngineSnapshot snapshot)
    {
        ArgumentNullException.ThrowIfNull(snapshot);
        lock (_gate)
        {
            return CompleteRequestedDetachUnsafe(snapshot);
        }
    }

    /// <summary>
    /// Messages for any other session are ignored. All delivery state is kept so TryConnect can
    /// resume it; until then the phase is Stale and Resolve throws.
    /// </summary>
    public void MarkUnexpectedDisconnect(Guid sessionId, string message)
    {
        lock (_gate)
        {
            if (_sessionId != sessionId)
                return;

            _pipeConnected = false;
            _phase = RemotePlantSessionPhase.Stale;
            _boundaryAvailable = false;
            _lastVisibleError = message;
        }
    }

    /// <summary>
    /// Succeeds only when no session exists; success leaves detached and error null, otherwise the
    /// peer must close first.
    /// </summary>
    public bool TryDetachForTimelineReset(
        EngineSnapshot snapshot,
        out SollaniaStateChanged? detached,
        out string error)
    {
        ArgumentNullException.ThrowIfNull(snapshot);
        lock (_gate)
        {
            detached = null;
            error = null!;
            if (_sessionId is null)
                return true;

            error = "Close and confirm the remote session before resetting its timeline or tank configuration.";
            return false;
        }
    }

    /// <summary>
    /// Builds the display snapshot and updates the positive-pressure flag with hysteresis. With a
    /// threshold of 1 kPa, the flag turns on above 1 kPa gauge and turns off only at 0.5 kPa or
    /// below, so its value depends on earlier calls.
    /// </summary>
    public EngineRemotePlantSnapshot ProjectSnapshot(
        EngineSnapshot snapshot,
        double configuredBoundaryPressureKpaAbsolute,
        double atmosphericPressureKpaAbsolute)
    {
        lock (_gate)
        {
            var attached = _sessionId is not null;
            // An attached session shows the peer's pressure; standalone shows the configured one.
            var activeBoundary = attached ? _activeBoundaryPressureKpaAbsolute : configuredBoundaryPressureKpaAbsolute;
            var headerPressure = HeaderPressure(snapshot);
            var differential = headerPressure - activeBoundary;
            var gaugePressure = headerPressure - atmosphericPressureKpaAbsolute;
            _positivePressureAvailable = _positivePressureAvailable
                ? gaugePressure > _positivePressureThresholdKpa / 2
                : gaugePressure > _positivePressureThresholdKpa;
            return new EngineRemotePlantSnapshot
            {
                BoundaryAuthority = attached
                    ? EngineFactoryBoundaryAuthority.RemotePlant
                    : EngineFactoryBoundaryAuthority.StandaloneConfigured,
                ConnectionState = _phase switch
                {
                    RemotePlantSessionPhase.Active => EngineRemotePlantConnectionState.Active,
                    RemotePlantSessionPhase.Stale => EngineRemotePlantConnectionState.Stale,
                    _ => EngineRemotePlantConnectionState.Standalone
                },
                SessionId = _sessionId,
                BoundaryReceivedStepIndex = _boundaryReceivedStepIndex,
                DeliveryConfirmedStepIndex = _deliveryConfirmedStepIndex,
                ActiveBoundaryPressureKpaAbsolute = activeBoundary,
                PressureDifferentialKpa = differential,
                PositivePressureAvailable = _positivePressureAvailable,
                IdempotentDuplicateCount = _duplicateCount,
                LastVisibleError = _lastVisibleError
            };
        }
    }

    /// <summary>
    /// Publishes the closing disposition once a detach can complete, or else a lifecycle change of
    /// a connected session. Returns null when nothing changed, when a closing disposition already
    /// exists or when no connected session exists.
    /// </summary>
    public SollaniaStateChanged? CreateStateChanged(EngineSnapshot snapshot)
    {
        lock (_gate)
        {
            if (_closingContinuity is not null) return null;
            var completed = CompleteRequestedDetachUnsafe(snapshot);
            if (completed is not null) return completed;
            if (_sessionId is null || !_pipeConnected)
                return null;

            // Attached is always true here, so the signature changes only with the lifecycle.
            var signature = new StateSignature(snapshot.Lifecycle, Attached: true);
            if (_lastPublishedState == signature)
                return null;

            _lastPublishedState = signature;
            return CreateStateChangedUnsafe(snapshot, attached: true);
        }
    }

    /// <summary>
    /// Needs a session; during a detach it reports the frozen closing continuity, otherwise the
    /// live bookkeeping.
    /// </summary>
    private SollaniaStateChanged CreateStateChangedUnsafe(EngineSnapshot snapshot, bool attached) => new()
    {
        SessionId = _sessionId!.Value,
        CurrentStepIndex = snapshot.StepIndex,
        SimulationTimeSeconds = snapshot.SimulationTimeSeconds,
        LifecycleState = MapLifecycle(snapshot.Lifecycle),
        RemoteBoundaryAttached = attached,
        ReturnContinuity = _closingContinuity ?? ContinuityUnsafe(),
        ReturnAcceptance = _returnAcceptance
    };

    private static FactoryBoundaryPressureCondition Standalone(FactoryBoundaryPressureRequest request)
        => new(
            request.StepIndex,
            request.SimulationTimeSeconds,
            request.ConfiguredPressureKpaAbsolute,
            FactoryBoundaryPressureAuthority.StandaloneConfigured);

    /// <summary>
    /// Every condition must hold: active and connected, not detaching, a boundary held and not
    /// handed out, no delivery awaiting ACK, and the held boundary for exactly this step.
    /// </summary>
    private bool CanAdvanceStepUnsafe(long stepIndex)
        => _phase == RemotePlantSessionPhase.Active &&
           _pipeConnected &&
           !_detachRequested &&
           _boundaryAvailable &&
           _boundaryInUseStepIndex is null &&
           _pendingCommit is null &&
           _boundaryReceivedStepIndex == stepIndex;

    /// <summary>
    /// Throws SessionMismatch first, then UnexpectedDisconnect if the session is stale or
    /// disconnected.
    /// </summary>
    private void RequireConnectedSession(Guid sessionId)
    {
        RequireSession(sessionId);
        if (!_pipeConnected || _phase != RemotePlantSessionPhase.Active)
        {
            throw new RemotePlantSynchronizationException(
                RemotePlantFaultReasonCode.UnexpectedDisconnect,
                "The remote connection is no longer active.");
        }
    }

    private void RequireSession(Guid sessionId)
    {
        if (_sessionId is null || _sessionId.Value != sessionId)
        {
            throw new RemotePlantSynchronizationException(
                RemotePlantFaultReasonCode.SessionMismatch,
                "The message SessionId does not match the active remote plant.");
        }
    }

    /// <summary>
    /// Resets all per-session state to standalone defaults; _completedDetach, the instance id and
    /// the threshold are untouched, so a completed detach can still be replayed.
    /// </summary>
    private void ClearSession(bool clearVisibleError)
    {
        _closingContinuity = null;
        _isolatedReturnMass = _isolatedReturnH = _isolatedReturnSolids = 0;
        _lastReturnReceipt = null;
        _preparedReturnReceipt = null;
        _committedReturnReceipt = null;
        _confirmedReturnReceipt = null;
        _lastCommitAppliedMessage = null;
        _confirmedReturnSequence = null;
        _returnBatch = null;
        _lastReturnBatch = null;
        _returnAcceptance = null;
        _phase = RemotePlantSessionPhase.Standalone;
        _sessionId = null;
        _clientInstanceId = null;
        _plantName = null;
        _expectedBoundaryStepIndex = 0;
        _boundaryReceivedStepIndex = -1;
        _deliveryConfirmedStepIndex = -1;
        _activeBoundaryPressureKpaAbsolute = 0;
        _boundaryAvailable = false;
        _boundaryInUseStepIndex = null;
        _pendingCommit = null;
        _pendingCommitApplied = false;
        _detachRequested = false;
        _pipeConnected = false;
        _duplicateCount = 0;
        if (clearVisibleError)
            _lastVisibleError = null;
        _lastBoundaryMessage = null;
        _lastPublishedState = null;
        _positivePressureAvailable = false;
    }

    /// <summary>
    /// Builds the closing disposition only once, and only when a detach was requested, no delivery
    /// is pending, no boundary is in use and no disposition exists yet; otherwise it returns null.
    /// </summary>
    private SollaniaStateChanged? CompleteRequestedDetachUnsafe(EngineSnapshot snapshot)
    {
        if (!_detachRequested || _pendingCommit is not null || _boundaryInUseStepIndex is not null ||
            _closingContinuity is not null)
            return null;
        if (_closingContinuity is null)
        {
            // A batch that is still held but was never committed stays with the peer: the
            // disposition becomes RetainedAtRemote and its amounts become the isolated inventory.
            // With no batch, the earlier isolated inventory is carried over.
            _closingContinuity = ContinuityUnsafe() with
            {
                DetachDisposition = _returnBatch is null
                    ? ReturnDetachDisposition.None : ReturnDetachDisposition.RetainedAtRemote,
                IsolatedInterfaceMassKg = _returnBatch?.MassKg ?? _isolatedReturnMass,
                IsolatedInterfaceTransportedEnthalpyKj = _returnBatch?.TransportedEnthalpyKj ?? _isolatedReturnH,
                IsolatedInterfaceSolidsMassKg = _returnBatch?.SolidsMassKg ?? _isolatedReturnSolids
            };
            // Recomputed with _detachRequested set, so the offered limits are zero mass, zero
            // volume and reason Isolated.
            _returnAcceptance = CreateReturnAcceptance(snapshot, _expectedBoundaryStepIndex);
        }
        return CreateStateChangedUnsafe(snapshot, attached: true);
    }

    /// <summary>
    /// Completes a detach when the peer acknowledges the closing disposition. An identical repeat
    /// returns the stored final message, even after the session was cleared. The ACK must repeat
    /// the confirmed step, the confirmed return sequence and the retained inventory exactly; then
    /// the result is stored for replay and the session is cleared.
    /// </summary>
    public SollaniaStateChanged? AcceptDetachApplied(RemotePlantDetachApplied ack, EngineSnapshot snapshot)
    {
        var envelope = RemotePlantPipeEnvelope.Create(ack);
        RemotePlantContractValidator.Validate(envelope);
        lock (_gate)
        {
            if (_completedDetach?.Final.SessionId == ack.SessionId && _completedDetach.Ack == ack)
                return _completedDetach.Final;
            RequireConnectedSession(ack.SessionId);
            var closing = _closingContinuity ??
                throw new InvalidOperationException("No closing disposition is awaiting acknowledgement.");
            // A retained disposition always carries the held batch as its pending transfer, so
            // that batch's sequence is expected; otherwise no retained sequence is expected.
            var expectedRetained = closing.DetachDisposition == ReturnDetachDisposition.RetainedAtRemote
                ? (long?)closing.PendingTransfer!.TransferSequence : null;
            if (ack.LastAppliedStepIndex != _deliveryConfirmedStepIndex ||
                ack.ConfirmedReturnTransferSequence != _confirmedReturnSequence ||
                ack.RetainedTransferSequence != expectedRetained ||
                ack.RetainedMassKg != closing.IsolatedInterfaceMassKg ||
                ack.RetainedTransportedEnthalpyKj != closing.IsolatedInterfaceTransportedEnthalpyKj ||
                ack.RetainedSolidsMassKg != closing.IsolatedInterfaceSolidsMassKg)
                throw new RemotePlantContractException("Closing ACK changed the retained or applied inventory.");
            // Built before ClearSession because it reads _sessionId; attached false tells the peer
            // it is detached.
            var final = CreateStateChangedUnsafe(snapshot, attached: false);
            // The acceptance is stored as a resumed-session answer for a later replayed connect.
            _completedDetach = new CompletedDetach(
                _clientInstanceId!.Value, CreateAcceptedUnsafe(snapshot, true), final, ack);
            ClearSession(clearVisibleError: true);
            return final;
        }
    }

    /// <summary>
    /// Returns the frozen closing disposition for resending, or null before it exists.
    /// </summary>
    public SollaniaStateChanged? GetClosingDisposition(EngineSnapshot snapshot)
    {
        lock (_gate)
            return _closingContinuity is null ? null : CreateStateChangedUnsafe(snapshot, true);
    }
    /// <summary>
    /// Returns null when the last completed detach belongs to another session.
    /// </summary>
    public SollaniaStateChanged? GetCompletedDetach(Guid session)
    {
        lock (_gate)
            return _completedDetach?.Final.SessionId == session ? _completedDetach.Final : null;
    }
    /// <summary>
    /// Current return bookkeeping, with no detach disposition set.
    /// </summary>
    private CondensateReturnContinuity ContinuityUnsafe() => new(
        _lastReturnReceipt?.TransferSequence, _confirmedReturnSequence,
        _returnBatch, _lastReturnReceipt, _isolatedReturnMass, _isolatedReturnH,
        _isolatedReturnSolids, ReturnDetachDisposition.None);

    /// <summary>
    /// Checks the continuity reported by a resuming or detaching peer against the local bookkeeping
    /// and throws on any mismatch.
    /// </summary>
    private void ValidateContinuityUnsafe(CondensateReturnContinuity remote)
    {
        // During closing, a peer that reports a disposition must report the identical one, and
        // nothing else is checked.
        if (_closingContinuity is not null &&
            remote.DetachDisposition != ReturnDetachDisposition.None)
        {
            if (remote != _closingContinuity)
                throw new RemotePlantContractException("Closing disposition changed.");
            return;
        }
        // The peer's last receipt must come from this session and be either the latest receipt or
        // the one current at the last ACK; older receipts fall outside that two-receipt window.
        if (remote.LastReceipt is { } receipt && (receipt.SessionId != _sessionId ||
            (receipt != _lastReturnReceipt && receipt != _confirmedReturnReceipt)))
            throw new RemotePlantContractException("Resume changed a return receipt or exceeds the bounded replay window.");
        if (remote.PendingTransfer is { } pending)
        {
            if (pending.SessionId != _sessionId)
                throw new RemotePlantContractException("Pending return belongs to another session.");
            if (_returnBatch is not null && pending != _returnBatch)
                throw new RemotePlantContractException("Resume changed an accepted batch.");
            // A pending transfer that is neither the held batch nor the last consumed one counts
            // as new and is checked against the current limits.
            if (_returnBatch is null && pending != _lastReturnBatch)
                RemotePlantContractValidator.Validate(pending, _returnAcceptance);
        }
        else if (_returnBatch is not null)
            throw new RemotePlantContractException("Resume lost the pending interface transfer.");
        // The peer cannot have confirmed a sequence beyond the latest receipt issued here.
        if (remote.LastConfirmedTransferSequence is { } confirmed &&
            confirmed > (_lastReturnReceipt?.TransferSequence ?? -1))
            throw new RemotePlantContractException("Peer confirms an unknown return receipt.");
    }

    /// <summary>
    /// Builds the return limits for a step from the tank snapshot; it needs a session and throws
    /// when the snapshot has no feedwater tank.
    /// </summary>
    private FeedwaterReturnAcceptance CreateReturnAcceptance(EngineSnapshot snapshot, long step)
    {
        var capacity = snapshot.FeedwaterTank?.ReturnCapacity ??
            throw new InvalidOperationException("A return reservation requires the physical feedwater tank snapshot.");
        // While detaching, the mass and volume are zeroed so the remote sends no new return. A
        // zero maximum mass is reported as Full.
        return new(
            _sessionId!.Value, step,
            _detachRequested ? 0 : capacity.MaximumMassKg,
            _detachRequested ? 0 : capacity.ReservedVolumeCubicMetres,
            capacity.ReservationSpecificVolumeCubicMetresPerKg,
            capacity.ReceiverPressureKpaAbsolute,
            capacity.MinimumOutletPressureKpaAbsolute, capacity.MaximumOutletPressureKpaAbsolute,
            capacity.MinimumSpecificEnthalpyKjPerKg, capacity.MaximumSpecificEnthalpyKjPerKg,
            capacity.MaximumSolidsMassFraction,
            _detachRequested ? ReturnBlockingReason.Isolated
                : capacity.MaximumMassKg == 0 ? ReturnBlockingReason.Full : ReturnBlockingReason.None);
    }

    /// <summary>
    /// The free volume shrinks by the batch's reserved volume and never goes below zero: 0.5 m³
    /// reserved with 200 kg at 0.001 m³/kg leaves 0.3 m³. With no batch, the transfer is default
    /// and the outlet pressure is zero.
    /// </summary>
    private FeedwaterTankBoundary ReturnBoundaryUnsafe()
    {
        var batch = _returnBatch;
        var accepted = _returnAcceptance!;
        var accepted_m3 = (batch?.MassKg ?? 0) * accepted.ReservationSpecificVolumeCubicMetresPerKg;
        return new FeedwaterTankBoundary(
            batch is null ? default : new FeedwaterTransfer(
                batch.MassKg, batch.TransportedEnthalpyKj, batch.SolidsMassKg),
            batch?.OutletPressureKpaAbsolute ?? 0,
            Math.Max(0, accepted.ReservedVolumeCubicMetres - accepted_m3),
            false);
    }
    /// <summary>
    /// Handed to the engine as CommitReturn, so it takes _gate itself. It copies the receipt that
    /// Resolve prepared; when that receipt is not null, it becomes the latest receipt and the batch
    /// is remembered as the last one consumed.
    /// </summary>
    private void ConfirmPhysicalReturn()
    {
        lock (_gate)
        {
            _committedReturnReceipt = _preparedReturnReceipt;
            if (_committedReturnReceipt is not null)
            {
                _lastReturnReceipt = _committedReturnReceipt;
                _lastReturnBatch = _returnBatch;
            }
        }
    }

    /// <summary>
    /// The pending step is reported only for resumed sessions; a fresh acceptance always leaves it
    /// null.
    /// </summary>
    private SollaniaConnectAccepted CreateAcceptedUnsafe(EngineSnapshot snapshot, bool resumedSession)
    {
        return new SollaniaConnectAccepted
        {
            SessionId = _sessionId!.Value,
            ReturnContinuity = _closingContinuity ?? ContinuityUnsafe(),
            SollaniaInstanceId = _sollaniaInstanceId,
            FixedStepSeconds = snapshot.FixedStepSeconds,
            CurrentStepIndex = snapshot.StepIndex,
            SimulationTimeSeconds = snapshot.SimulationTimeSeconds,
            LifecycleState = MapLifecycle(snapshot.Lifecycle),
            ExpectedBoundaryStepIndex = _expectedBoundaryStepIndex,
            PendingCommitStepIndex = resumedSession ? _pendingCommit?.StepIndex : null,
            ResumedSession = resumedSession,
            InitialReturnAcceptance = _returnAcceptance
        };
    }

    private static SollaniaConnectRejected Reject(ConnectRejectionReasonCode reasonCode, string message) => new()
    {
        ReasonCode = reasonCode,
        Message = message
    };

    /// <summary>
    /// Maps each engine lifecycle value to the wire value; any other value throws.
    /// </summary>
    internal static SollaniaLifecycleState MapLifecycle(Sollania.Contracts.Lifecycle.EngineLifecycleState lifecycle)
        => lifecycle switch
        {
            Sollania.Contracts.Lifecycle.EngineLifecycleState.Stopped => SollaniaLifecycleState.Stopped,
            Sollania.Contracts.Lifecycle.EngineLifecycleState.Ready => SollaniaLifecycleState.Ready,
            Sollania.Contracts.Lifecycle.EngineLifecycleState.Running => SollaniaLifecycleState.Running,
            Sollania.Contracts.Lifecycle.EngineLifecycleState.Paused => SollaniaLifecycleState.Paused,
            Sollania.Contracts.Lifecycle.EngineLifecycleState.Faulted => SollaniaLifecycleState.Faulted,
            _ => throw new ArgumentOutOfRangeException(nameof(lifecycle))
        };

    /// <summary>
    /// Prefers the zonal header pressure in kPa; otherwise converts the bar value at 100 kPa per
    /// bar.
    /// </summary>
    private static double HeaderPressure(EngineSnapshot snapshot)
        => snapshot.ZonalPlant?.SteamPath.Process.HeaderPressureKpaAbsolute ?? snapshot.Process.HeaderPressureBar * 100;

    /// <summary>
    /// Compared by value in CreateStateChanged to suppress repeated publications.
    /// </summary>
    private readonly record struct StateSignature(
        Sollania.Contracts.Lifecycle.EngineLifecycleState Lifecycle,
        bool Attached);
    /// <summary>
    /// Holds the client, the acceptance, the final message and the ACK needed to answer a replayed
    /// connect or closing ACK.
    /// </summary>
    private sealed record CompletedDetach(
        Guid Client, SollaniaConnectAccepted Accepted,
        SollaniaStateChanged Final, RemotePlantDetachApplied Ack);
}
