/*
 * Declares the seventeen air-gas network nodes, listed from ambient to stack top, and a
 * three-value solve status for the network alone.
 */
namespace Sollania.Engine.Simulation.Zonal.AirGasNetwork;

internal enum AirGasNode
{
    Ambient,
    ForcedDraftInlet,
    ForcedDraftOutlet,
    AirPreheaterInlet,
    Collector,
    BagassePlenum,
    GasBurnerBox,
    Furnace,
    FinalSuperheaterOutlet,
    PrimarySuperheaterOutlet,
    EvaporatorOutlet,
    RecoveryIntermediate,
    RecoveryOutlet,
    InducedDraftInlet,
    InducedDraftOutlet,
    StackBase,
    StackTop,
}

/// <summary>
/// Converged is zero, so a default-initialized status reads as converged.
/// </summary>
internal enum AirGasSolveStatus
{
    Converged,
    OutsideDomain,
    NoConvergence,
}
