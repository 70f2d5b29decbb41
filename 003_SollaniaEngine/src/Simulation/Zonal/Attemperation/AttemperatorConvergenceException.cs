namespace Sollania.Engine.Simulation.Zonal.Attemperation;

/// <summary>
/// Raised when no finite hydraulic root could be anchored and bracketed.
/// </summary>
public sealed class AttemperatorConvergenceException : InvalidOperationException
{
    /// <summary>Hydraulic evaluations available to the failed solver.</summary>
    public int Evaluations { get; }
}
