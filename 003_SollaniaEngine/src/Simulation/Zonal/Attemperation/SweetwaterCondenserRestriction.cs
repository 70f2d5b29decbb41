/*
 * Twelve single-bit causes, from 1 up to 2048, can be combined in one value, so a result keeps
 * every cause that applies at once.
 */
namespace Sollania.Engine.Simulation.Zonal.Attemperation;

/// <summary>
/// Independent admissibility causes retained by the source-drum sweetwater
/// packet.
/// </summary>
[Flags]
internal enum SweetwaterCondenserRestriction
{
    /// <summary>
    /// Because None is zero, HasFlag(None) is always true; test for no causes by equality with
    /// None.
    /// </summary>
    None = 0,
    NoDemand = 1 << 0,
    NoCoolingFlow = 1 << 1,
    NoCoolingApproach = 1 << 2,
    CondenserCapacity = 1 << 3,
    InsufficientDrumSteam = 1 << 4,
    MaximumCondensateFlow = 1 << 5,
    InvalidPressure = 1 << 6,
    InvalidThermodynamicState = 1 << 7,
    FeedwaterNotLiquid = 1 << 8,
    FeedwaterOutletSubcooling = 1 << 9,
    CondensateSubcooling = 1 << 10,
    Desuperheating = 1 << 11,
}
