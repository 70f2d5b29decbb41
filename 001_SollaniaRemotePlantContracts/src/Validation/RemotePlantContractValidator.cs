/*
 * Checks decoded remote-plant messages and their condensate-return records against wire
 * invariants, throwing RemotePlantContractException at the first violation found. The envelope
 * entry point first matches the declared discriminator to the payload's runtime type. It then
 * dispatches on payload type, validating nested return records through the acceptance, transfer,
 * receipt and continuity overloads before the scalar fields. Return records are tied to one
 * session and step: an acceptance for step N admits a batch that originates at N-1 and applies at
 * N, and a receipt copies that batch. Every check uses the shared private guards for finiteness,
 * sign, range, text length and enum membership, and no state persists between calls.
 */
using Sollania.RemotePlant.Contracts.Protocol;

namespace Sollania.RemotePlant.Contracts.Validation;

/// <summary>Validates wire-contract coherence without interpreting plant physics.</summary>
public static class RemotePlantContractValidator
{
    /// <summary>
    /// Length ceilings in UTF-16 characters, as counted by string.Length in RequireText; plant
    /// names and diagnostic texts (rejection messages, fault messages, disconnect reasons) use
    /// different limits.
    /// </summary>
    private const int MaximumPlantNameLength = 128;
    private const int MaximumDiagnosticMessageLength = 2048;
    /// <summary>Validates a demand-only return acceptance selected before solving a coupled step.</summary>
    /// <exception cref="RemotePlantContractException">Raised when a contract invariant is violated.</exception>
    public static void Validate(FeedwaterReturnAcceptance value, Guid session, long step)
    {
        // A null permit is reported as a contract violation rather than an ArgumentNullException,
        // unlike the envelope entry point.
        if (value is null) throw new RemotePlantContractException("Return acceptance is required.");
        // Binds the permit to the caller's expected session and step, so a permit copied from
        // another step fails here even if its contents are coherent.
        Identity(value.SessionId, value.AppliesToStepIndex, session, step);
        RequireNonNegative(value.MaximumMassKg, nameof(value.MaximumMassKg));
        RequireNonNegative(value.ReservedVolumeCubicMetres, nameof(value.ReservedVolumeCubicMetres));
        RequirePositive(value.ReservationSpecificVolumeCubicMetresPerKg, nameof(value.ReservationSpecificVolumeCubicMetresPerKg));
        RequirePositive(value.ReceiverPressureKpaAbsolute, nameof(value.ReceiverPressureKpaAbsolute));
        RequirePositive(value.MinimumOutletPressureKpaAbsolute, nameof(value.MinimumOutletPressureKpaAbsolute));
        RequirePositive(value.MaximumOutletPressureKpaAbsolute, nameof(value.MaximumOutletPressureKpaAbsolute));
        RequirePositive(value.MinimumSpecificEnthalpyKjPerKg, nameof(value.MinimumSpecificEnthalpyKjPerKg));
        RequirePositive(value.MaximumSpecificEnthalpyKjPerKg, nameof(value.MaximumSpecificEnthalpyKjPerKg));
        RequireFraction(value.MaximumSolidsMassFraction, nameof(value.MaximumSolidsMassFraction));
        RequireDefined(value.BlockingReason, nameof(value.BlockingReason));
        // The checks run in order: reserved volume at most 0.003 m³; MaximumMassKg times specific
        // volume fits the reservation (e.g. 2 kg × 0.001 = 0.002 ≤ 0.0025 passes); zero mass, zero
        // volume and a non-None blocking reason occur together or not at all; receiver pressure ≤
        // minimum outlet ≤ maximum outlet; and minimum enthalpy ≤ maximum enthalpy.
        if (value.ReservedVolumeCubicMetres > 0.003
            || value.MaximumMassKg * value.ReservationSpecificVolumeCubicMetresPerKg > value.ReservedVolumeCubicMetres
            || (value.MaximumMassKg == 0d) != (value.ReservedVolumeCubicMetres == 0d)
            || (value.MaximumMassKg == 0d) != (value.BlockingReason != ReturnBlockingReason.None)
            || value.MinimumOutletPressureKpaAbsolute < value.ReceiverPressureKpaAbsolute
            || value.MaximumOutletPressureKpaAbsolute < value.MinimumOutletPressureKpaAbsolute
            || value.MaximumSpecificEnthalpyKjPerKg < value.MinimumSpecificEnthalpyKjPerKg)
            throw new RemotePlantContractException("Incoherent finite return reservation or quality domain.");
    }
    /// <summary>Validates an immutable feedwater-return batch.</summary>
    /// <exception cref="RemotePlantContractException">Raised when a contract invariant is violated.</exception>
    public static void Validate(CondensateReturnTransfer value, Guid session, long step)
    {
        // The expected step is the step the batch is applied at; the session and step must match
        // exactly.
        Identity(value.SessionId, value.AppliesToStepIndex, session, step);
        // Sequence and origin step are longs, so they use the overload that checks sign only.
        RequireNonNegative(value.TransferSequence, nameof(value.TransferSequence));
        RequireNonNegative(value.OriginStepIndex, nameof(value.OriginStepIndex));
        RequireDefined(value.QualityStatus, nameof(value.QualityStatus));
        RequirePositive(value.MassKg, nameof(value.MassKg));
        RequirePositive(value.TransportedEnthalpyKj, nameof(value.TransportedEnthalpyKj));
        RequireNonNegative(value.SolidsMassKg, nameof(value.SolidsMassKg));
        RequirePositive(value.OutletPressureKpaAbsolute, nameof(value.OutletPressureKpaAbsolute));
        // The origin must be exactly the preceding step and acceptance the given step. Because
        // OriginStepIndex must also be non-negative, no transfer can validate for step 0. The
        // ratio check catches overflow from two finite positives, e.g. 1e300 kJ over 1e-10 kg
        // gives infinity.
        if (value.OriginStepIndex != step - 1L || value.AcceptanceStepIndex != step || value.SolidsMassKg > value.MassKg
            || !double.IsFinite(value.TransportedEnthalpyKj / value.MassKg))
            throw new RemotePlantContractException("Incoherent return sequence or inventory.");
    }

    /// <summary>Validates a returned batch against the complete acceptance it commits.</summary>
    /// <exception cref="RemotePlantContractException">Raised when a contract invariant is violated.</exception>
    public static void Validate(CondensateReturnTransfer value, FeedwaterReturnAcceptance permit)
    {
        // The permit is checked against its own identity, and the batch is then checked against
        // the permit's session and step. A batch therefore passes only for the exact step the
        // permit was issued for.
        Validate(permit, permit.SessionId, permit.AppliesToStepIndex);
        Validate(value, permit.SessionId, permit.AppliesToStepIndex);
        RequireDefined(value.QualityStatus, nameof(value.QualityStatus));
        // Safe to divide here because the transfer validation above already required MassKg to be
        // finite and positive.
        var specificEnthalpy = value.TransportedEnthalpyKj / value.MassKg;
        // Every limit is checked on the whole batch, with no clipping. Example: a permit of 2 kg
        // at 0.001 m³/kg reserving 0.002 m³ with a 0.01 solids fraction admits a 1.5 kg batch with
        // at most 0.015 kg of solids; a 2.1 kg batch fails.
        if (value.MassKg > permit.MaximumMassKg
            || value.MassKg * permit.ReservationSpecificVolumeCubicMetresPerKg > permit.ReservedVolumeCubicMetres
            || value.OutletPressureKpaAbsolute < permit.MinimumOutletPressureKpaAbsolute
            || value.OutletPressureKpaAbsolute > permit.MaximumOutletPressureKpaAbsolute
            || specificEnthalpy < permit.MinimumSpecificEnthalpyKjPerKg
            || specificEnthalpy > permit.MaximumSpecificEnthalpyKjPerKg
            || value.SolidsMassKg > value.MassKg * permit.MaximumSolidsMassFraction)
            throw new RemotePlantContractException("Return batch exceeds its reserved capacity or quality domain; partial application is forbidden.");
    }
    /// <summary>Validates an application acknowledgement.</summary>
    /// <exception cref="RemotePlantContractException">Raised when a contract invariant is violated.</exception>
    public static void Validate(CondensateReturnReceipt value, Guid session, long step)
    {
        // A receipt is bound by its applied step, which Receipt copies from the batch's
        // AppliesToStepIndex.
        Identity(value.SessionId, value.AppliedStepIndex, session, step);
        RequireNonNegative(value.TransferSequence, nameof(value.TransferSequence));
        RequirePositive(value.AppliedMassKg, nameof(value.AppliedMassKg));
        RequirePositive(value.AppliedTransportedEnthalpyKj, nameof(value.AppliedTransportedEnthalpyKj));
        RequireNonNegative(value.AppliedSolidsMassKg, nameof(value.AppliedSolidsMassKg));
        // The only cross-field rule for receipts: solids cannot exceed the total applied mass.
        if (value.AppliedSolidsMassKg > value.AppliedMassKg)
            throw new RemotePlantContractException("Incoherent return receipt.");
    }

    /// <summary>Builds the acknowledgement that must accompany a specific committed transfer.</summary>
    public static CondensateReturnReceipt Receipt(CondensateReturnTransfer batch) => new(
        batch.SessionId,
        batch.TransferSequence,
        batch.AppliesToStepIndex,
        batch.MassKg,
        batch.TransportedEnthalpyKj,
        batch.SolidsMassKg);
    /// <summary>Validates all atomic continuity fields.</summary>
    /// <exception cref="RemotePlantContractException">Raised when a contract invariant is violated.</exception>
    public static void Validate(CondensateReturnContinuity value)
    {
        if (value is null) throw new RemotePlantContractException("Return continuity is required.");
        // Both sequence numbers are optional; null means no transfer has been applied or
        // confirmed, and only present values are range-checked.
        if (value.LastAppliedTransferSequence is { } applied) RequireNonNegative(applied, nameof(value.LastAppliedTransferSequence));
        if (value.LastConfirmedTransferSequence is { } confirmed) RequireNonNegative(confirmed, nameof(value.LastConfirmedTransferSequence));
        RequireDefined(value.DetachDisposition, nameof(value.DetachDisposition));
        RequireNonNegative(value.IsolatedInterfaceMassKg, nameof(value.IsolatedInterfaceMassKg));
        RequireNonNegative(value.IsolatedInterfaceTransportedEnthalpyKj, nameof(value.IsolatedInterfaceTransportedEnthalpyKj));
        RequireNonNegative(value.IsolatedInterfaceSolidsMassKg, nameof(value.IsolatedInterfaceSolidsMassKg));
        // Isolated inventory must be empty (zero mass and zero enthalpy) or carry positive
        // enthalpy with its mass. Solids may never exceed the mass; e.g. 1 kg with 0 kJ fails.
        if (value.IsolatedInterfaceSolidsMassKg > value.IsolatedInterfaceMassKg
            || (value.IsolatedInterfaceMassKg == 0d && value.IsolatedInterfaceTransportedEnthalpyKj != 0d)
            || (value.IsolatedInterfaceMassKg > 0d && value.IsolatedInterfaceTransportedEnthalpyKj <= 0d))
            throw new RemotePlantContractException("Invalid isolated interface inventory.");
        // The pending transfer and the last receipt are checked only against their own session and
        // step, so this enforces internal coherence, not a match with any particular session.
        if (value.PendingTransfer is { } pending) Validate(pending, pending.SessionId, pending.AppliesToStepIndex);
        if (value.LastReceipt is { } receipt) Validate(receipt, receipt.SessionId, receipt.AppliedStepIndex);
        // When the batch is retained at the remote end, a pending transfer must exist and the
        // isolated mass, enthalpy and solids must equal its values exactly; the null case
        // short-circuits before any field is read.
        if (value.DetachDisposition == ReturnDetachDisposition.RetainedAtRemote
            && ((value.PendingTransfer == null
                 || value.IsolatedInterfaceMassKg != value.PendingTransfer.MassKg
                 || value.IsolatedInterfaceTransportedEnthalpyKj != value.PendingTransfer.TransportedEnthalpyKj)
                || value.IsolatedInterfaceSolidsMassKg != value.PendingTransfer.SolidsMassKg))
            throw new RemotePlantContractException("Retention must preserve the entire pending transfer.");
    }

    /// <summary>
    /// Shared identity rule for return records: a non-empty session and a non-negative step, equal
    /// to the expected pair. Failure messages name the parameters ("actualSession", "actualStep")
    /// rather than the record fields.
    /// </summary>
    private static void Identity(Guid actualSession, long actualStep, Guid session, long step)
    {
        RequireGuid(actualSession, nameof(actualSession));
        RequireNonNegative(actualStep, nameof(actualStep));
        if (actualSession != session || actualStep != step)
            throw new RemotePlantContractException("Return transaction belongs to a different session or step.");
    }
    /// <summary>Validates the envelope discriminator against the exact message type.</summary>
    /// <exception cref="RemotePlantContractException">Raised when the envelope and payload disagree.</exception>
    public static void Validate(RemotePlantPipeEnvelope envelope)
    {
        // Missing envelope or payload is a caller error and raises ArgumentNullException, not a
        // contract exception.
        ArgumentNullException.ThrowIfNull(envelope);
        ArgumentNullException.ThrowIfNull(envelope.Message);

        // The expected discriminator is derived from the payload's runtime type. The message
        // reports the declared value first and the derived value second.
        var expectedType = RemotePlantMessageTypes.For(envelope.Message.GetType());
        if (envelope.MessageType != expectedType)
        {
            throw new RemotePlantContractException(
                $"Envelope declares {envelope.MessageType} but contains {expectedType}.");
        }

        // Each payload validates its nested return records first, so a nested violation can be
        // reported ahead of a bad scalar field in the same message.
        switch (envelope.Message)
        {
            case RemotePlantConnectRequest request:
                Validate(request.ReturnContinuity);
                RequireGuid(request.ClientInstanceId, nameof(request.ClientInstanceId));
                RequireText(request.PlantName, MaximumPlantNameLength, nameof(request.PlantName));
                RequirePositive(
                    request.InitialBoundaryPressureKpaAbsolute,
                    nameof(request.InitialBoundaryPressureKpaAbsolute));
                // ResumeSessionId is a nullable Guid: null requests a fresh session, while
                // Guid.Empty is rejected as ambiguous.
                if (request.ResumeSessionId == Guid.Empty)
                {
                    throw new RemotePlantContractException(
                        "ResumeSessionId must be null or non-empty.");
                }

                // -1 is the sentinel for "no step applied yet".
                RequireMinusOneOrNonNegative(
                    request.LastAppliedStepIndex,
                    nameof(request.LastAppliedStepIndex));
                // A fresh session must carry the -1 sentinel. A resumed session may carry -1 or
                // any applied step.
                if (request.ResumeSessionId is null
                    && request.LastAppliedStepIndex != -1L)
                {
                    throw new RemotePlantContractException(
                        "LastAppliedStepIndex must be -1 for a fresh session.");
                }

                break;

            case SollaniaConnectAccepted accepted:
                Validate(accepted.ReturnContinuity);
                // The initial acceptance must target the session being granted and the first
                // boundary step the client is expected to send.
                Validate(accepted.InitialReturnAcceptance, accepted.SessionId, accepted.ExpectedBoundaryStepIndex);
                RequireGuid(accepted.SessionId, nameof(accepted.SessionId));
                RequireGuid(accepted.SollaniaInstanceId, nameof(accepted.SollaniaInstanceId));
                RequirePositive(accepted.FixedStepSeconds, nameof(accepted.FixedStepSeconds));
                RequireNonNegative(accepted.CurrentStepIndex, nameof(accepted.CurrentStepIndex));
                RequireNonNegative(accepted.SimulationTimeSeconds, nameof(accepted.SimulationTimeSeconds));
                RequireDefined(accepted.LifecycleState, nameof(accepted.LifecycleState));
                RequireNonNegative(
                    accepted.ExpectedBoundaryStepIndex,
                    nameof(accepted.ExpectedBoundaryStepIndex));
                // An optional pending commit is range-checked only when present.
                if (accepted.PendingCommitStepIndex is { } pendingCommitStepIndex)
                {
                    RequireNonNegative(pendingCommitStepIndex, nameof(accepted.PendingCommitStepIndex));
                }

                // Only a resumed session may report a commit still awaiting application; a fresh
                // session carrying one fails.
                if (!accepted.ResumedSession && accepted.PendingCommitStepIndex is not null)
                {
                    throw new RemotePlantContractException(
                        "PendingCommitStepIndex is valid only for a resumed session.");
                }

                break;

            case SollaniaConnectRejected rejected:
                RequireDefined(rejected.ReasonCode, nameof(rejected.ReasonCode));
                RequireText(
                    rejected.Message,
                    MaximumDiagnosticMessageLength,
                    nameof(rejected.Message));
                break;

            case PlantBoundaryReady boundary:
                // A condensate return is optional on a boundary message, but when present it must
                // apply to the same session and step as the boundary.
                if (boundary.CondensateReturn is { } plantReturn) Validate(plantReturn, boundary.SessionId, boundary.AppliesToStepIndex);
                RequireGuid(boundary.SessionId, nameof(boundary.SessionId));
                RequireNonNegative(boundary.AppliesToStepIndex, nameof(boundary.AppliesToStepIndex));
                RequirePositive(
                    boundary.PlantPressureKpaAbsolute,
                    nameof(boundary.PlantPressureKpaAbsolute));
                RequirePositive(
                    boundary.PlantTemperatureKelvin,
                    nameof(boundary.PlantTemperatureKelvin));
                RequirePositive(boundary.PlantWaterMassKg, nameof(boundary.PlantWaterMassKg));
                RequireNonNegative(
                    boundary.PlantDryAirMassKg,
                    nameof(boundary.PlantDryAirMassKg));
                // Load and admission-opening fractions accept both endpoints, 0 and 1 inclusive.
                RequireFraction(
                    boundary.RequestedElectricalLoadFraction,
                    nameof(boundary.RequestedElectricalLoadFraction));
                RequireFraction(
                    boundary.EffectiveAdmissionOpeningFraction,
                    nameof(boundary.EffectiveAdmissionOpeningFraction));
                break;

            case SollaniaStepCommitted committed:
                RequireNonNegative(
                    committed.DeliveredSolidsMassFlowKgPerSecond,
                    nameof(committed.DeliveredSolidsMassFlowKgPerSecond));
                // This comparison runs before the water flow is checked. A negative water flow
                // therefore fails here with the solids message, while a NaN water flow passes this
                // comparison and is caught by the later non-negative check.
                if (committed.DeliveredSolidsMassFlowKgPerSecond
                    > committed.DeliveredWaterMassFlowKgPerSecond)
                    throw new RemotePlantContractException(
                        "Entrained solids exceed delivered water mass.");
                // The next acceptance must target the following step. The checked addition throws
                // OverflowException, not a contract exception, when StepIndex is long.MaxValue.
                Validate(committed.NextReturnAcceptance, committed.SessionId, checked(committed.StepIndex + 1L));
                // A receipt is optional, but when present it must acknowledge a batch applied at
                // this committed step.
                if (committed.CondensateReturnReceipt != null)
                    Validate(committed.CondensateReturnReceipt, committed.SessionId, committed.StepIndex);
                RequireGuid(committed.SessionId, nameof(committed.SessionId));
                RequireNonNegative(committed.StepIndex, nameof(committed.StepIndex));
                RequireNonNegative(
                    committed.SimulationTimeSeconds,
                    nameof(committed.SimulationTimeSeconds));
                RequirePositive(
                    committed.MacroStepSeconds,
                    nameof(committed.MacroStepSeconds));
                RequireDefined(committed.LifecycleState, nameof(committed.LifecycleState));
                RequireNonNegative(
                    committed.DeliveredWaterMassFlowKgPerSecond,
                    nameof(committed.DeliveredWaterMassFlowKgPerSecond));
                RequireNonNegative(
                    committed.DeliveredDryAirMassFlowKgPerSecond,
                    nameof(committed.DeliveredDryAirMassFlowKgPerSecond));
                RequirePositive(
                    committed.DeliveredWaterSpecificEnthalpyKjPerKg,
                    nameof(committed.DeliveredWaterSpecificEnthalpyKjPerKg));
                // Dry-air enthalpy must be positive when dry air flows; with zero flow, a zero
                // enthalpy is also accepted.
                if (committed.DeliveredDryAirMassFlowKgPerSecond > 0d)
                    RequirePositive(
                        committed.DeliveredDryAirSpecificEnthalpyKjPerKg,
                        nameof(committed.DeliveredDryAirSpecificEnthalpyKjPerKg));
                else
                    RequireNonNegative(
                        committed.DeliveredDryAirSpecificEnthalpyKjPerKg,
                        nameof(committed.DeliveredDryAirSpecificEnthalpyKjPerKg));
                break;

            case RemotePlantDetachApplied detached:
                RequireGuid(detached.SessionId, nameof(detached.SessionId));
                // The detach may report -1 when no step was applied. Both transfer sequences are
                // optional and range-checked only when present.
                RequireMinusOneOrNonNegative(
                    detached.LastAppliedStepIndex,
                    nameof(detached.LastAppliedStepIndex));
                if (detached.ConfirmedReturnTransferSequence is { } confirmedTransfer)
                    RequireNonNegative(confirmedTransfer, nameof(detached.ConfirmedReturnTransferSequence));
                if (detached.RetainedTransferSequence is { } retainedTransfer)
                    RequireNonNegative(retainedTransfer, nameof(detached.RetainedTransferSequence));
                RequireNonNegative(detached.RetainedMassKg, nameof(detached.RetainedMassKg));
                RequireNonNegative(
                    detached.RetainedTransportedEnthalpyKj,
                    nameof(detached.RetainedTransportedEnthalpyKj));
                RequireNonNegative(
                    detached.RetainedSolidsMassKg,
                    nameof(detached.RetainedSolidsMassKg));
                // Retained solids may not exceed the retained mass, and an empty retention must
                // carry zero enthalpy, e.g. 0 kg with 5 kJ fails.
                if (detached.RetainedSolidsMassKg > detached.RetainedMassKg
                    || (detached.RetainedMassKg == 0d && detached.RetainedTransportedEnthalpyKj != 0d))
                    throw new RemotePlantContractException("Invalid detached inventory.");
                break;

            case RemotePlantCommitApplied applied:
                // A commit acknowledgement needs only a session, a step and, optionally, a
                // confirmed transfer sequence.
                if (applied.ConfirmedReturnTransferSequence is { } commitTransfer)
                    RequireNonNegative(commitTransfer, nameof(applied.ConfirmedReturnTransferSequence));
                RequireGuid(applied.SessionId, nameof(applied.SessionId));
                RequireNonNegative(applied.StepIndex, nameof(applied.StepIndex));
                break;

            case SollaniaStateChanged stateChanged:
                // State changes carry the full continuity record, which is validated before the
                // scalar fields.
                Validate(stateChanged.ReturnContinuity);
                RequireGuid(stateChanged.SessionId, nameof(stateChanged.SessionId));
                RequireNonNegative(
                    stateChanged.CurrentStepIndex,
                    nameof(stateChanged.CurrentStepIndex));
                RequireNonNegative(
                    stateChanged.SimulationTimeSeconds,
                    nameof(stateChanged.SimulationTimeSeconds));
                RequireDefined(stateChanged.LifecycleState, nameof(stateChanged.LifecycleState));
                break;

            case RemotePlantDisconnectRequest disconnect:
                Validate(disconnect.ReturnContinuity);
                RequireGuid(disconnect.SessionId, nameof(disconnect.SessionId));
                // A disconnect may come before any step is applied, hence the -1 sentinel, and it
                // requires a non-blank reason within the diagnostic length limit.
                RequireMinusOneOrNonNegative(
                    disconnect.LastAppliedStepIndex,
                    nameof(disconnect.LastAppliedStepIndex));
                RequireText(
                    disconnect.Reason,
                    MaximumDiagnosticMessageLength,
                    nameof(disconnect.Reason));
                break;

            case SollaniaRemotePlantFault fault:
                RequireGuid(fault.SessionId, nameof(fault.SessionId));
                RequireNonNegative(fault.StepIndex, nameof(fault.StepIndex));
                RequireDefined(fault.ReasonCode, nameof(fault.ReasonCode));
                RequireText(
                    fault.Message,
                    MaximumDiagnosticMessageLength,
                    nameof(fault.Message));
                break;

            // Any payload type without a case here is rejected, even if the discriminator check
            // above accepted it.
            default:
                throw new RemotePlantContractException(
                    $"Unsupported message '{envelope.Message.GetType().FullName}'.");
        }
    }

    /// <summary>
    /// Guid.Empty marks an unset identifier and is rejected wherever a session or instance id is
    /// required.
    /// </summary>
    private static void RequireGuid(Guid value, string name)
    {
        if (value == Guid.Empty)
        {
            throw new RemotePlantContractException($"{name} must not be empty.");
        }
    }

    private static void RequireText(string? value, int maximumLength, string name)
    {
        // Null, empty and whitespace-only text all fail, as does text longer than the limit; e.g.
        // a 2049-character fault message fails.
        if (string.IsNullOrWhiteSpace(value) || value.Length > maximumLength)
        {
            throw new RemotePlantContractException(
                $"{name} must contain 1 to {maximumLength} non-blank characters.");
        }
    }

    private static void RequirePositive(double value, string name)
    {
        // Rejects NaN, both infinities, zero and negative values.
        if (!double.IsFinite(value) || value <= 0d)
        {
            throw new RemotePlantContractException($"{name} must be finite and positive.");
        }
    }

    private static void RequireNonNegative(double value, string name)
    {
        // Zero passes, and so does negative zero, since -0.0 < 0 is false; NaN and infinities
        // fail.
        if (!double.IsFinite(value) || value < 0d)
        {
            throw new RemotePlantContractException($"{name} must be finite and non-negative.");
        }
    }

    /// <summary>
    /// Integer overload, used for step indexes and sequence numbers; it has no finiteness check
    /// because longs are always finite.
    /// </summary>
    private static void RequireNonNegative(long value, string name)
    {
        if (value < 0)
        {
            throw new RemotePlantContractException($"{name} must be non-negative.");
        }
    }

    /// <summary>
    /// Admits -1 as the "nothing applied" sentinel; any value below -1 fails.
    /// </summary>
    private static void RequireMinusOneOrNonNegative(long value, string name)
    {
        if (value < -1)
        {
            throw new RemotePlantContractException($"{name} must be -1 or non-negative.");
        }
    }

    private static void RequireFraction(double value, string name)
    {
        // Both bounds are inclusive, and NaN fails through the finiteness check.
        if (!double.IsFinite(value) || value is < 0d or > 1d)
        {
            throw new RemotePlantContractException($"{name} must be in [0, 1].");
        }
    }

    private static void RequireDefined<TEnum>(TEnum value, string name)
        where TEnum : struct, Enum
    {
        // Only declared members pass; an out-of-range integer cast to the enum fails.
        if (!Enum.IsDefined(value))
        {
            throw new RemotePlantContractException($"{name} is not defined.");
        }
    }
}
