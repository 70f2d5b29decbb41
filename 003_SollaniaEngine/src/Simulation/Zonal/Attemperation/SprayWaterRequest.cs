/*
 * A spray request holds an enable flag, a valve opening and the steam pressure.
 */
namespace Sollania.Engine.Simulation.Zonal.Attemperation;

public readonly record struct SprayWaterRequest(
    bool Enabled,
    double Opening,
    double SteamPressureKpaAbsolute);
