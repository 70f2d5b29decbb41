/*
 * Three combustion outcomes; Valid is zero and so the default value.
 */
namespace Sollania.Engine.Simulation.Zonal.Combustion;

internal enum AirFedCombustionStatus
{
    Valid,
    OxygenDeficit,
    GasTemperatureOutsideDomain,
}
