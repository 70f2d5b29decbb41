using System.Collections.Immutable;
using Sollania.Contracts.Lifecycle;
using Sollania.Contracts.Zonal;

namespace Sollania.Contracts.Snapshots;

/// <summary>
/// The engine's public state contract for one simulation boundary.
/// Nested records must remain immutable and additive by revision.
/// </summary>
public sealed record EngineSnapshot
{
    public long SnapshotSequence { get; init; }
    public long StepIndex { get; init; }
    public double SimulationTimeSeconds { get; init; }
    public double FixedStepSeconds { get; init; }

    /// <summary>
    /// A snapshot built without setting this reports Ready.
    /// </summary>
    public EngineLifecycleState Lifecycle { get; init; } = EngineLifecycleState.Ready;
    /// <summary>
    /// Nullable, so readers must handle a snapshot that carries no fault record.
    /// </summary>
    public EngineFaultSnapshot? Fault { get; init; }

    /// <summary>
    /// FeedwaterTank, FeedwaterPumping, Attemperator and ZonalPlant have required members, so they
    /// have no empty default: an initializer that omits them leaves them null, and the engine
    /// always sets them. The other non-nullable sections default to a fresh empty instance.
    /// </summary>
    public FeedwaterTankSnapshot FeedwaterTank { get; init; } = null!;
    public FeedwaterSourceSnapshot FeedwaterSource { get; init; } = new();
    public FeedwaterPumpingSnapshot FeedwaterPumping { get; init; } = null!;
    public AttemperatorSnapshot Attemperator { get; init; } = null!;

    /// <summary>
    /// Unlike the other sections, this one has no default and may be null.
    /// </summary>
    public SweetwaterCondenserSnapshot? SweetwaterCondenser { get; init; }

    /// <summary>
    /// Both revisions default to zero when not set.
    /// </summary>
    public long ConfigurationRevision { get; init; }
    public long ActuatorRevision { get; init; }

    public EngineOperatingLimitsSnapshot OperatingLimits { get; init; } = new();
    public EngineActuatorSnapshot Actuators { get; init; } = new();
    public EngineControlModeSnapshot ControlModes { get; init; } = new();
    public EngineProcessSnapshot Process { get; init; } = new();
    public EngineCombustionSnapshot Combustion { get; init; } = new();
    public EngineHeatRecoverySnapshot HeatRecovery { get; init; } = new();
    public EngineEnergySnapshot Energy { get; init; } = new();
    public EngineTdsSnapshot Tds { get; init; } = new();
    public SteamDeliverySolidsSnapshot SteamDeliverySolids { get; init; } = new();
    public EngineDiagnosticSnapshot Diagnostics { get; init; } = new();
    public EngineAlarmInterlockSnapshot AlarmsAndInterlocks { get; init; } = new();
    public EngineLogicalTransitionJournalSnapshot LogicalTransitions { get; init; } = new();
    public EngineClampSnapshot Clamps { get; init; } = new();
    public EnginePerformanceSnapshot Performance { get; init; } = new();
    public EngineCommandPipeSnapshot CommandPipe { get; init; } = new();
    public EngineRemotePlantSnapshot RemotePlant { get; init; } = new();

    public ZonalPlantSnapshot ZonalPlant { get; init; } = null!;

    /// <summary>
    /// Defaults to the shared empty dictionary rather than null, so readers can enumerate it
    /// without a null check. Its immutable type keeps a published snapshot from being changed by
    /// any holder.
    /// </summary>
    public ImmutableDictionary<string, string> DiagnosticState { get; init; } =
        ImmutableDictionary<string, string>.Empty;
}
