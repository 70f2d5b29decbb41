namespace Sollania.Engine.Simulation.Zonal.SteamPath;

internal static class SteamPathCouplingTolerance
{
    /// <summary>
    /// Lower bound of the steam-path coupling mass resolution.
    /// </summary>
    public const double MinimumMassFlowKgPerSecond = 2e-9;

    /// <summary>
    /// The floor keeps the tolerance usable at zero flow; for example 1e-6 relative to 0.5 kg/s
    /// gives 5e-7, while zero flow gives 2e-9.
    /// </summary>
    public static double Calculate(double relativeTolerance, double referenceMassFlowKgPerSecond) =>
        Math.Max(MinimumMassFlowKgPerSecond, relativeTolerance * Math.Abs(referenceMassFlowKgPerSecond));
}
