namespace Sollania.Engine.Simulation.Zonal.Feedwater;

/// <summary>
/// Common-header hydraulic causes. Retaining every independent cause prevents
/// inventory/NPSH/capacity refusals from overwriting one another in a packet.
/// </summary>
[Flags]
public enum FeedwaterManifoldLimit
{
    /// <summary>
    /// Zero means no hydraulic limit; each set bit adds an independent limiting cause.
    /// </summary>
    None = 0,
    PumpOff = 1 << 0,
    InvalidSource = 1 << 1,
    InvalidSuction = 1 << 2,
    OutsidePumpEnvelope = 1 << 3,
    InvalidCommonLiquid = 1 << 4,
    InventoryLimited = 1 << 5,
    NpshLimited = 1 << 6,
    CapacityLimited = 1 << 7,
    DesiredSplitNotAdmissible = 1 << 8,
    ConstrainedSplitNotAdmissible = 1 << 9,
    ConsistencyUnreachable = 1 << 10,
}
