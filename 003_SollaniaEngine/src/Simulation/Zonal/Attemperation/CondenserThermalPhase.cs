/*
 * Three condenser thermal phases, numbered from zero in declaration order.
 */
namespace Sollania.Engine.Simulation.Zonal.Attemperation;

internal enum CondenserThermalPhase
{
    Subcooling,
    Condensation,
    Desuperheating,
}
