namespace Sollania.Engine.Simulation.Zonal.Attemperation;

/// <summary>
/// Closed set of bounded spray-water branch families. Each family evaluates
/// one opening and compares the topology of two candidates.
/// </summary>
internal interface ISprayWaterSource<TContext, TCandidate>
    where TCandidate : struct, ISprayWaterCandidate
{
    /// <summary>
    /// Opening is the single variable the bounded solve scans for each candidate.
    /// </summary>
    TCandidate Evaluate(in TContext context, double opening);

    /// <summary>
    /// Compares candidates from two openings so the solve can tell whether the branch topology
    /// changed between them.
    /// </summary>
    bool SameTopology(in TCandidate left, in TCandidate right);
}

internal interface ISprayWaterCandidate
{
    /// <summary>
    /// Every candidate exposes the same water point, solver cost and pressure residual for
    /// comparison.
    /// </summary>
    SprayWaterPoint Water { get; }

    int SolverEvaluations { get; }

    /// <summary>
    /// The nozzle pressure mismatch, in kilopascals, at this candidate's opening.
    /// </summary>
    double NozzlePressureResidualKpa { get; }
}

/// <summary>
/// Ordered explicit causes for the selected external spray-water supply.
/// </summary>
[Flags]
public enum SprayWaterSupplyLimit
{
    /// <summary>
    /// Each cause has its own bit, so several supply limits can be combined.
    /// </summary>
    None = 0,
    SourceUnavailable = 1 << 0,
    Disabled = 1 << 1,
    ValveClosed = 1 << 2,
    CheckValveClosed = 1 << 3,
    InvalidLiquid = 1 << 4,
    InvalidControlValue = 1 << 5,
}
