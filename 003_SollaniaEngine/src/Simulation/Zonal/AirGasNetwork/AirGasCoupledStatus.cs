/*
 * Five coupled outcomes; Converged is zero, so a default value reads converged.
 */
namespace Sollania.Engine.Simulation.Zonal.AirGasNetwork;

internal enum AirGasCoupledStatus
{
    Converged,
    NetworkOutsideDomain,
    CombustionOutsideDomain,
    ThermalFailure,
    NoConvergence,
}
