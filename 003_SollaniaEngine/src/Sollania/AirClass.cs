namespace Sollania;

/// <summary>
/// Converts air flow between kg/s (mass basis) and m³/s (volume basis at operating conditions).
/// </summary>
/// <remarks>
/// The conversion is:
/// - volumetric_flow_m³/s = mass_flow_kg/s / air_density_kg/m³
/// - air_density = (pressure_bar * 100000) / (287.05 * (temp_C + 273.15))
///
/// where 287.05 J/(kg·K) is the specific gas constant for ambient air, and temperatures in Celsius must be converted to Kelvin by adding 273.15.
/// </remarks>
public static class AirClass
{
    // kg/s → m³/s
    public static double ConvertAirMassToVol(
        double massFlowKgS,
        double pressureBar,
        double temperatureC)
    {
        // Ideal-gas density rho = P/(R*T). Example: 1.01325 bar at 15 °C gives about 1.225 kg/m³,
        // so 1 kg/s is about 0.816 m³/s.
        double R = 287.05;                    // J/(kg·K)
        double P = pressureBar * 100_000.0;  // bar → Pa
        // A temperature at or below -273.15 °C makes the density infinite or negative.
        double T = temperatureC + 273.15;    // °C → K
        double density = P / (R * T);        // kg/m³
        double Volumeric = massFlowKgS / density; // m³/s
        return Volumeric;
    }
    // m³/s → kg/s
    public static double ConvertAirVolToMass(
        double volumetricFlowM3S,
        double pressureBar,
        double temperatureC)
    {
        double R = 287.05;
        double P = pressureBar * 100_000.0;
        double T = temperatureC + 273.15;
        // Same density as ConvertAirMassToVol, so the two methods are exact inverses at equal
        // pressure and temperature.
        double density = P / (R * T);
        double massFlow = volumetricFlowM3S * density;
        return massFlow;
    }
}
