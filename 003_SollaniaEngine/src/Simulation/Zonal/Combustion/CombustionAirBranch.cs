namespace Sollania.Engine.Simulation.Zonal.Combustion;

/// <summary>
/// Mass flow and temperature of one combustion air branch.
/// </summary>
internal readonly record struct CombustionAirBranch(
    double MassFlowKgPerSecond,
    double TemperatureKelvin);
