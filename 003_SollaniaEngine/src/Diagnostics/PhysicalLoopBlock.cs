/*
 * Internal enum naming seven physical loop blocks, numbered from zero.
 */
namespace Sollania.Engine.Diagnostics;

internal enum PhysicalLoopBlock
{
    AirGas,
    Thermal,
    SteamWater,
    Header,
    HeaderWater,
    SaturationBoundary,
    Saturation,
}
