/*
 * Holds the records that a feedwater manifold solve takes in and hands back. FeedwaterSupplyDemand
 * turns pump and valve demands into a manifold input. A result carries the attempted and admitted
 * hydraulic points, the limits, the thermodynamic power balance and solver counters. A result also
 * remembers the owner and before-state it was built from, so a caller can check that it still
 * applies. When the solve runs out of evaluations, a convergence exception reports how many it
 * used.
 */
using System.Collections.Immutable;
using Rca.Physical;

namespace Sollania.Engine.Simulation.Zonal.Feedwater;

public sealed record FeedwaterManifoldThermodynamics(
    double? SourceSpecificEnthalpyKjPerKg,
    double? CommonSpecificEnthalpyKjPerKg,
    double? FeedwaterSpecificEnthalpyKjPerKg,
    double? SpraySpecificEnthalpyKjPerKg,
    double? SprayNozzleInletTemperatureKelvin,
    double HydraulicPowerKw,
    double WaterPowerKw,
    double PumpDissipationPowerKw,
    double ShaftPowerKw,
    double ElectricalPowerKw,
    double MotorLossPowerKw,
    double ElevationPowerKw,
    double? CircuitEnergyResidualKw)
{
    /// <summary>
    /// The shaft power left over after water power and pump dissipation, so 0 means the pump
    /// balance closes; for example 100 − 90 − 8 = 2 kW is unaccounted.
    /// </summary>
    public double ShaftEnergyResidualKw => ShaftPowerKw - WaterPowerKw - PumpDissipationPowerKw;
    /// <summary>
    /// The same closure check one stage upstream, electrical in, shaft plus motor loss out; for
    /// example 110 − 100 − 10 = 0 kW.
    /// </summary>
    public double ElectricalEnergyResidualKw =>
        ElectricalPowerKw - ShaftPowerKw - MotorLossPowerKw;
}

public sealed class FeedwaterManifoldResult
{
    /// <summary>
    /// Kept only for the identity check in BelongsTo and never exposed.
    /// </summary>
    private readonly object _owner;
    private readonly FeedwaterManifoldState _before;

    internal FeedwaterManifoldResult(
        object owner,
        FeedwaterManifoldState before,
        FeedwaterManifoldState after,
        FeedwaterManifoldInput input,
        FeedwaterManifoldHydraulicPoint attempted,
        FeedwaterManifoldHydraulicPoint admitted,
        FeedwaterManifoldThermodynamics thermodynamics,
        FeedwaterManifoldLimit commonLimits,
        FeedwaterBranchLimit feedwaterLimits,
        FeedwaterBranchLimit sprayLimits,
        bool nozzlePressureSufficient,
        int solverEvaluations,
        int hydraulicSolves)
    {
        _owner = owner;
        _before = before;
        StateAfter = after;
        Input = input;
        AttemptedHydraulics = attempted;
        // The admitted point is passed separately from the attempted point, so the two can differ.
        Hydraulics = admitted;
        Thermodynamics = thermodynamics;
        CommonLimits = commonLimits;
        FeedwaterLimits = feedwaterLimits;
        SprayLimits = sprayLimits;
        NozzlePressureSufficient = nozzlePressureSufficient;
        SolverEvaluations = solverEvaluations;
        HydraulicSolves = hydraulicSolves;
    }

    public FeedwaterManifoldInput Input { get; }
    public FeedwaterManifoldState StateAfter { get; }
    public FeedwaterManifoldHydraulicPoint AttemptedHydraulics { get; }
    public FeedwaterManifoldHydraulicPoint Hydraulics { get; }
    public FeedwaterManifoldThermodynamics Thermodynamics { get; }
    public FeedwaterManifoldLimit CommonLimits { get; }
    public FeedwaterBranchLimit FeedwaterLimits { get; }
    public FeedwaterBranchLimit SprayLimits { get; }
    public bool NozzlePressureSufficient { get; }
    public int SolverEvaluations { get; }
    public int HydraulicSolves { get; }

    /// <summary>
    /// Uses reference identity, so a result matches only the exact owner instance and before-state
    /// object it was created with, even if an Equals override would call a copy equal.
    /// </summary>
    internal bool BelongsTo(object owner, FeedwaterManifoldState before) =>
        ReferenceEquals(owner, _owner) && ReferenceEquals(before, _before);
}

public sealed class FeedwaterManifoldConvergenceException : InvalidOperationException
{
    /// <summary>
    /// The count goes into the message and also stays in Evaluations for code that handles the
    /// error.
    /// </summary>
    public FeedwaterManifoldConvergenceException(int evaluations)
        : base($"The feedwater manifold solve exhausted its {evaluations} evaluations.") => Evaluations = evaluations;

    public int Evaluations { get; }
}

public readonly record struct FeedwaterSupplyDemand(
    bool PumpEnabled,
    double FeedwaterOpening,
    bool SprayEnabled,
    double SprayOpening)
{
    /// <summary>
    /// Builds the manifold input, using one boundary pressure for both the
    /// feedwater and the spray branch.
    /// </summary>
    public FeedwaterManifoldInput AtBoundary(
        double stepSeconds,
        double pressureKpaAbsolute,
        FeedwaterSourceBoundary source) =>
        new(
            stepSeconds,
            PumpEnabled,
            FeedwaterOpening,
            pressureKpaAbsolute,
            SprayEnabled,
            SprayOpening,
            pressureKpaAbsolute,
            source);
}

/// <summary>
/// Groups the owner, state, input, speed and a nullable source enthalpy so they can travel together
/// as one value.
/// </summary>
internal readonly record struct FeedwaterManifoldContext(
    FeedwaterManifoldKernel Owner,
    FeedwaterManifoldState State,
    FeedwaterManifoldInput Input,
    double Speed,
    double? SourceEnthalpy);
