/*
 * Reports a failed steam-flow predictor-corrector solve and carries the iteration limit, the
 * tolerance and the full iteration history, so a caller can inspect how the iterations ended.
 */
using System;
using System.Collections.Immutable;

namespace Sollania.Engine.Simulation.Zonal.Coupling;

/// <summary>
/// Raised when the atomic predictor-corrector assembly cannot satisfy its
/// configured steam-flow convergence criterion.
/// </summary>
public sealed class PredictorCorrectorConvergenceException : InvalidOperationException
{
    /// <summary>
    /// The message is built from the last iteration before the base constructor runs, so iterations
    /// must contain at least one entry.
    /// </summary>
    internal PredictorCorrectorConvergenceException(
        int maximumIterationCount,
        double relativeTolerance,
        ImmutableArray<PredictorCorrectorIteration> iterations)
        : base(CreateMessage(maximumIterationCount, relativeTolerance, iterations))
    {
        MaximumIterationCount = maximumIterationCount;
        RelativeTolerance = relativeTolerance;
        Iterations = iterations;
    }

    public int MaximumIterationCount { get; }

    public double RelativeTolerance { get; }

    public ImmutableArray<PredictorCorrectorIteration> Iterations { get; }

    /// <summary>
    /// This is the same entry that the message describes.
    /// </summary>
    public PredictorCorrectorIteration LastIteration => Iterations[^1];

    private static string CreateMessage(
        int maximumIterationCount,
        double relativeTolerance,
        ImmutableArray<PredictorCorrectorIteration> iterations)
    {
        PredictorCorrectorIteration last = iterations[^1];
        // The R format prints doubles in round-trip form, so the logged flows and errors can be
        // reproduced exactly.
        return
            $"Steam-water predictor-corrector did not converge within {maximumIterationCount} "
            + $"iterations at relative tolerance {relativeTolerance:R}. "
            + $"Last assumed/corrected flow: {last.AssumedSteamFlowKgPerSecond:R}/"
            + $"{last.CorrectedSteamFlowKgPerSecond:R} kg/s; relative flow/power "
            + $"errors: {last.RelativeSteamFlowError:R}/{last.RelativePowerError:R}.";
    }
}
