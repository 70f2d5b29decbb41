namespace Sollania.Engine.Simulation.Zonal.Attemperation;

/// <summary>
/// Explicit condensate-water branch refusal causes. Distinct flags retain all
/// coexisting causes for the bounded mass/opening solve.
/// </summary>
[Flags]
internal enum CondensateWaterSupplyRestriction
{
    /// <summary>
    /// Zero means no refusal; any set bit refuses the branch.
    /// </summary>
    None = 0,
    Disabled = 1 << 0,
    ValveClosed = 1 << 1,
    NoMainSteam = 1 << 2,
    NoDemand = 1 << 3,
    NoCoolingFlow = 1 << 4,
    InsufficientDrumSteam = 1 << 5,
    CondenserCapacity = 1 << 6,
    PressurizationUnavailable = 1 << 7,
    NozzlePressure = 1 << 8,
    InletNotLiquid = 1 << 9,
    NozzleInletNotLiquid = 1 << 10,
    MaximumFlow = 1 << 11,
    /// <summary>
    /// The flag values are powers of two from 1 to 32768, so the whole set fits in sixteen bits.
    /// </summary>
    InvalidThermodynamicState = 1 << 12,
    HydraulicCapacity = 1 << 13,
    MixingCapacity = 1 << 14,
    NozzleOpeningBelowMinimum = 1 << 15,
}
