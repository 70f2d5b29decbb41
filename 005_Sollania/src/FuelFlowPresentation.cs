/*
 * Converts fuel mass flow in kg/s into the unit set in the fuel configuration and supplies the
 * matching unit label.
 */
using static Sollania.Configuration;

namespace Sollania;

public static class FuelFlowPresentation
{
    /// <summary>
    /// With 0.5 kg/s, m³/h at density 850 gives 0.5 / 850 × 3600 ≈ 2.12, and t/h gives 1.8.
    /// </summary>
    public static double FromMassFlowKgPerSecond(double massFlowKgPerSecond, FuelConfig fuel)
    {
        ArgumentNullException.ThrowIfNull(fuel);
        // NaN, infinity, zero and negative flows all show as 0.
        if (!double.IsFinite(massFlowKgPerSecond) || massFlowKgPerSecond <= 0d)
        {
            return 0d;
        }

        // Density is only needed for the volume unit, so a bad density zeroes that unit alone.
        if (fuel.FuelFlowUnit == FuelFlowUnit.m3h && (!double.IsFinite(fuel.Density) || fuel.Density <= 0d))
        {
            return 0d;
        }

        return fuel.FuelFlowUnit switch
        {
            FuelFlowUnit.m3h => massFlowKgPerSecond / fuel.Density * 3600d,
            FuelFlowUnit.kgh => massFlowKgPerSecond * 3600d,
            FuelFlowUnit.th => massFlowKgPerSecond * 3.6d,
            _ => massFlowKgPerSecond,
        };
    }

    public static string UnitText(FuelConfig fuel)
    {
        ArgumentNullException.ThrowIfNull(fuel);
        // Each label matches the branch in FromMassFlowKgPerSecond, including the unconverted kg/s
        // default.
        return fuel.FuelFlowUnit switch
        {
            FuelFlowUnit.m3h => "m³/h",
            FuelFlowUnit.kgh => "kg/h",
            FuelFlowUnit.th => "t/h",
            _ => "kg/s",
        };
    }
}
