namespace Sollania.Engine.Simulation.Zonal.Attemperation;

/// <summary>
/// Enthalpy and temperature bounds from which no physically valid spray mass flow remains.
/// </summary>
public sealed record AttemperatorThermalCapacity(double MinimumOutletTemperatureKelvin, double MinimumOutletEnthalpyKjPerKg, double? MaximumWaterMassFlowKgPerSecond);
