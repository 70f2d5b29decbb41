/*
 * Carries the coupling iteration records with the failure message, so a caller catching
 * InvalidOperationException can inspect how the iterations progressed.
 */
using System;
using System.Collections.Immutable;

namespace Sollania.Engine.Simulation.Zonal.Zones;

internal sealed class FurnaceCouplingConvergenceException : InvalidOperationException
{
    public FurnaceCouplingConvergenceException(
        string message,
        ImmutableArray<FurnaceCouplingIteration> iterations)
        : base(message)
        => Iterations = iterations;

    public ImmutableArray<FurnaceCouplingIteration> Iterations { get; }
}
