namespace Sollania.Engine.Simulation.Zonal.Attemperation;

/// <summary>
/// Raised when no finite hydraulic root could be anchored and bracketed.
/// </summary>
public sealed class AttemperatorConvergenceException : InvalidOperationException
{
    public AttemperatorConvergenceException(int evaluations)
        : base($"The attemperator admission exhausted its {evaluations} hydraulic evaluations.") => Evaluations = evaluations;

    /// <summary>Hydraulic evaluations available to the failed solver.</summary>
    public int Evaluations { get; }
}
