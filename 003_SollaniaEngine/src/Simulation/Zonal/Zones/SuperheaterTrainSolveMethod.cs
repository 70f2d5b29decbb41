/*
 * Five superheater train solve methods, numbered from zero in declaration order.
 */
namespace Sollania.Engine.Simulation.Zonal.Zones;

public enum SuperheaterTrainSolveMethod
{
    FastPath,
    WarmStart,
    BracketBoundary,
    Secant,
    Bisection,
}
