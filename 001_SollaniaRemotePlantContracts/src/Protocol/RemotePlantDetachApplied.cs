using System;
using System.Diagnostics.CodeAnalysis;

namespace Sollania.RemotePlant.Contracts.Protocol;

/// <summary>
/// Host acknowledgement that one SendBack detachment was applied to local
/// SteamWater state. This is neither a physical-power nor a plant-return
/// authorisation message.
/// </summary>
/// <remarks>
/// <para>
/// The acknowledgement is deliberately independent of a same-step Sollania-state
/// report. A bounded detach command may retain its wholly unconfirmed return
/// buffer because the Host blocks or otherwise has no accepting frame; the
/// Host still performs no return handoff at that instant. If the already
/// published Sollania state remains current, a state report is redundant and an
/// absent state is benign, but the detach effect is still delivered through
/// this record rather than being dropped as protocol noise.
/// </para>
/// <para>
/// LastAppliedStepIndex is the exact zero-based Engine step containing the
/// command. It may be -1 before local Engine initialisation. The transfer and
/// retained-material values are SteamWater library quantities. None of them is
/// a remote HeatSource, plant-power, ambient/CHP, or network energy balance and
/// none causes a physical sink to absorb heat.
/// </para>
/// <para>
/// ConfirmedReturnTransferSequence identifies only prior ordered IAPWS material
/// already confirmed to the remote endpoint for this session. RetainedTransferSequence
/// identifies the wholly unconfirmed detached buffer if one exists. No matching
/// return authorisation is implied by either identifier; the remote boundary
/// remains unavailable for service return.
/// </para>
/// </remarks>
public sealed record RemotePlantDetachApplied : IRemotePlantMessage
{
    public required Guid SessionId { get; init; }
    /// <summary>
    /// May be -1 before local Engine initialisation, so consumers must not treat negative values as
    /// malformed.
    /// </summary>
    public required long LastAppliedStepIndex { get; init; }
    /// <summary>
    /// Null means no prior material has been confirmed to the remote endpoint for this session; it
    /// is not a zero sequence.
    /// </summary>
    public required long? ConfirmedReturnTransferSequence { get; init; }
    /// <summary>
    /// Null means no wholly unconfirmed detached buffer exists, so the retained quantities below
    /// describe nothing held back.
    /// </summary>
    public required long? RetainedTransferSequence { get; init; }
    /// <summary>
    /// Retained quantities are SteamWater library values only and never feed a remote energy or
    /// power balance.
    /// </summary>
    public required double RetainedMassKg { get; init; }
    public required double RetainedTransportedEnthalpyKj { get; init; }
    public required double RetainedSolidsMassKg { get; init; }
}
