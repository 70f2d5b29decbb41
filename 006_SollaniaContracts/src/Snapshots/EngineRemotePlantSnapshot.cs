/*
 * Immutable record describing a remote plant link. When nothing is set, it reports a standalone
 * connection with standalone-configured boundary authority and no session.
 */
using System;

namespace Sollania.Contracts.Snapshots;

public sealed record EngineRemotePlantSnapshot
{
    public EngineRemotePlantConnectionState ConnectionState { get; init; }
        = EngineRemotePlantConnectionState.Standalone;

    public EngineFactoryBoundaryAuthority BoundaryAuthority { get; init; }
        = EngineFactoryBoundaryAuthority.StandaloneConfigured;

    public Guid? SessionId { get; init; }

    /// <summary>
    /// Both step indices default to -1 rather than 0, so an unset index stays distinct from step
    /// zero.
    /// </summary>
    public long BoundaryReceivedStepIndex { get; init; } = -1;

    public long DeliveryConfirmedStepIndex { get; init; } = -1;

    public double ActiveBoundaryPressureKpaAbsolute { get; init; }

    public double PressureDifferentialKpa { get; init; }

    public bool PositivePressureAvailable { get; init; }

    public long IdempotentDuplicateCount { get; init; }

    public string? LastVisibleError { get; init; }
}
