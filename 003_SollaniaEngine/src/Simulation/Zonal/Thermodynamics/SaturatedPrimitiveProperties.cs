namespace Sollania.Engine.Simulation.Zonal.Thermodynamics;

/// <summary>
/// Saturation-curve properties for one primitive pressure: temperature plus the liquid and vapor
/// specific volumes, internal energies and enthalpies.
/// </summary>
internal readonly record struct SaturatedPrimitiveProperties(
    double PressureKpaAbsolute,
    double TemperatureKelvin,
    double LiquidSpecificVolumeCubicMetresPerKg,
    double VaporSpecificVolumeCubicMetresPerKg,
    double LiquidSpecificInternalEnergyKjPerKg,
    double VaporSpecificInternalEnergyKjPerKg,
    double LiquidSpecificEnthalpyKjPerKg,
    double VaporSpecificEnthalpyKjPerKg);
