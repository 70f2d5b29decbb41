namespace Sollania.Engine.Simulation.Zonal.Feedwater;

/// <summary>
/// Explicit causes retained for shutoff/admissibility across a valve and
/// downstream nonreturn-check branch.
/// </summary>
[Flags]
public enum FeedwaterBranchLimit
{
    None = 0,
    Disabled = 1 << 0,
    ValveClosed = 1 << 1,
    CheckValveClosed = 1 << 2,
    InvalidLiquid = 1 << 3,
    CommonSupplyBlocked = 1 << 4,
}

/// <summary>
/// Unlike FeedwaterBranchLimit, this enum holds a single regime and cannot combine causes.
/// </summary>
internal enum FeedwaterFlowRegime
{
    Flowing,
    PumpIsolated,
    ValveClosed,
    CheckValveClosed,
    SupplyInterlockClosed,
}
