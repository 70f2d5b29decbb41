namespace Sollania.Engine.Simulation.Zonal.Thermodynamics;

/// <summary>
/// Reference state given by temperature and specific internal energy.
/// </summary>
internal readonly record struct PressureVolumePrimitiveProperties(
    double TemperatureKelvin,
    double SpecificInternalEnergyKjPerKg);
