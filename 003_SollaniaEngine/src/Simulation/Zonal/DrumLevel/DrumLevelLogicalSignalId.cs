/*
 * Single-member public signal id enum; its only value is zero.
 */
namespace Sollania.Engine.Simulation.Zonal.DrumLevel;

public enum DrumLevelLogicalSignalId
{
    FlashingDeviationHigh,
}
