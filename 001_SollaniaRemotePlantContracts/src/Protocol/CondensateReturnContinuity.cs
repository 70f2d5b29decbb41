/*
 * Immutable records describe a condensate return hand-off: a transfer keyed by session and
 * sequence, a receipt for the amounts applied, and a continuity state holding the last applied and
 * confirmed sequences, any pending transfer and the isolated interface totals.
 */
namespace Sollania.RemotePlant.Contracts.Protocol;

public sealed record CondensateReturnTransfer(
    Guid SessionId,
    long TransferSequence,
    long OriginStepIndex,
    long AppliesToStepIndex,
    long AcceptanceStepIndex,
    double MassKg,
    double TransportedEnthalpyKj,
    double SolidsMassKg,
    double OutletPressureKpaAbsolute,
    CondensateQualityStatus QualityStatus);

public sealed record CondensateReturnReceipt(
    Guid SessionId,
    long TransferSequence,
    long AppliedStepIndex,
    double AppliedMassKg,
    double AppliedTransportedEnthalpyKj,
    double AppliedSolidsMassKg);

public sealed record CondensateReturnContinuity(
    long? LastAppliedTransferSequence,
    long? LastConfirmedTransferSequence,
    CondensateReturnTransfer? PendingTransfer,
    CondensateReturnReceipt? LastReceipt,
    double IsolatedInterfaceMassKg,
    double IsolatedInterfaceTransportedEnthalpyKj,
    double IsolatedInterfaceSolidsMassKg,
    ReturnDetachDisposition DetachDisposition)
{
    /// <summary>
    /// Starting state: both sequences null, no pending transfer or receipt, zero isolated mass,
    /// enthalpy and solids, and disposition None.
    /// </summary>
    public static CondensateReturnContinuity Empty { get; } =
        new(
            null,
            null,
            null,
            null,
            0.0,
            0.0,
            0.0,
            ReturnDetachDisposition.None);
}
