/*
 * Bit-flag restriction causes for an attemperator, with eleven single-bit members and None as
 * zero.
 */
namespace Sollania.Engine.Simulation.Zonal.Attemperation;

/// <summary>
/// Causes combine, e.g. ValveClosed | NozzlePressure = 2 + 128 = 130.
/// </summary>
[Flags]
public enum AttemperatorRestriction
{
    None = 0,
    Disabled = 1 << 0,
    ValveClosed = 1 << 1,
    SupplyUnavailable = 1 << 2,
    InsufficientSteam = 1 << 3,
    InletNotSuperheated = 1 << 4,
    NoThermalCapacity = 1 << 5,
    InvalidCoolingWater = 1 << 6,
    NozzlePressure = 1 << 7,
    MaximumSprayFlow = 1 << 8,
    WaterSteamRatio = 1 << 9,
    ThermalMargin = 1 << 10,
}
