namespace Sollania.Engine.Simulation.Zonal.Thermodynamics;

/// <summary>
/// Saturation temperature and both enthalpy endpoints at one absolute pressure.
/// </summary>
/// <param name="TemperatureKelvin">Native SEUIF97 saturation temperature.</param>
/// <param name="LiquidSpecificEnthalpyKjPerKg">Native saturated-liquid specific enthalpy.</param>
/// <param name="VaporSpecificEnthalpyKjPerKg">Native saturated-vapour specific enthalpy.</param>
internal readonly record struct SaturatedEnthalpyProperties(
    double TemperatureKelvin,
    double LiquidSpecificEnthalpyKjPerKg,
    double VaporSpecificEnthalpyKjPerKg);
