/*
 * Holds one manifold candidate's inputs, attempted and final hydraulic points, limits, spray
 * enthalpy, nozzle residual and solver counts, and derives nozzle sufficiency from the final
 * point.
 */
namespace Sollania.Engine.Simulation.Zonal.Feedwater;

/// <summary>Private branch result with an independently attempted immutable hydraulic point.</summary>
internal readonly record struct FeedwaterManifoldCandidate(
    FeedwaterManifoldContext Context,
    FeedwaterManifoldInput Input,
    FeedwaterManifoldHydraulicPoint AttemptedHydraulics,
    FeedwaterManifoldHydraulicPoint Hydraulics,
    FeedwaterManifoldLimit CommonLimits,
    FeedwaterBranchLimit FeedwaterLimits,
    FeedwaterBranchLimit SprayLimits,
    double? SpraySpecificEnthalpyKjPerKg,
    double NozzlePressureResidualKpa,
    int SolverEvaluations,
    int HydraulicSolves)
{
    /// <summary>
    /// Needs strictly positive spray flow, so zero spray with a residual of 0 kPa gives false,
    /// while positive spray with a residual of exactly 0 gives true.
    /// </summary>
    internal bool NozzlePressureSufficient => Hydraulics.Spray.MassFlowKgPerSecond > 0d &&
        NozzlePressureResidualKpa >= 0d;
}
