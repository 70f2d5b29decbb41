using Sollania.Engine.Simulation.Zonal.Thermodynamics;

namespace Sollania.Engine.Simulation.Zonal.Zones;

/// <summary>
/// Numerical settings for solving the coupled superheater train until header and tube-enthalpy subproblems agree.
/// </summary>
internal readonly record struct SuperheaterTrainSolverSettings(int MaximumEvaluations, double CouplingAbsoluteToleranceKw, double MinimumSecantInteriorFraction)
{
    /// <summary>
    /// Derives finite numerical settings from the project unit-balance tolerance.
    /// </summary>
    public static SuperheaterTrainSolverSettings CreateDefault(double unitBalanceAbsoluteToleranceKw) =>
        new(MaximumEvaluations: 8, CouplingAbsoluteToleranceKw: 0.25 * unitBalanceAbsoluteToleranceKw, MinimumSecantInteriorFraction: 0.000000001);
}
