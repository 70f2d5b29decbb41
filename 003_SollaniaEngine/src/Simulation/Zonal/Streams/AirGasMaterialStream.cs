/*
 * Holds an immutable gas stream's mass flow, temperature and composition, and computes its
 * enthalpy flow from the Shomate mixture enthalpy and its specific gas constant from component
 * mass fractions at construction. Outside this record, instances come only from FromEnthalpy,
 * which inverts enthalpy for temperature. Density follows from the ideal-gas law at a supplied
 * pressure.
 */
using Sollania.Engine.Simulation.Zonal.Thermodynamics;

namespace Sollania.Engine.Simulation.Zonal.Streams;

internal sealed record AirGasMaterialStream
{
    private AirGasMaterialStream(double mass, double temperature, GasComposition composition)
    {
        MassFlowKgPerSecond = mass;
        TemperatureKelvin = temperature;
        Composition = composition;
        EnthalpyFlowKw = mass *
            ShomateIdealGasThermodynamics.GetMixtureSpecificEnthalpyKjPerKg(composition, temperature);
        // Dividing by the gas mass fraction makes the constant per kilogram of gas, excluding
        // entrained ash. For pure nitrogen with gas fraction 1, this gives 8314.46 / 28.0134 ≈
        // 296.8 J/(kg·K).
        GasConstantJPerKgKelvin = 8314.46261815324 / Composition.GasMassFraction *
            (Composition.CarbonDioxideMassFraction / 44.0095 +
            Composition.WaterVaporMassFraction / 18.0153 + Composition.NitrogenMassFraction / 28.0134 +
            Composition.OxygenMassFraction / 31.9988 + Composition.SulfurDioxideMassFraction / 64.064);
    }

    internal double MassFlowKgPerSecond { get; }
    internal double GasMassFlowKgPerSecond => MassFlowKgPerSecond * Composition.GasMassFraction;

    internal double EntrainedAshMassFlowKgPerSecond =>
        MassFlowKgPerSecond * Composition.EntrainedAshMassFraction;

    internal double TemperatureKelvin { get; }
    internal GasComposition Composition { get; }
    internal double EnthalpyFlowKw { get; }
    internal double GasConstantJPerKgKelvin { get; }

    internal double DensityKgPerCubicMetre(double absolutePressurePa)
    {
        if (!double.IsFinite(absolutePressurePa) || absolutePressurePa <= 0)
            throw new ArgumentOutOfRangeException(nameof(absolutePressurePa));
        // For that nitrogen at 101325 Pa and 298.15 K, this gives about 1.145 kg/m³.
        return absolutePressurePa / (GasConstantJPerKgKelvin * TemperatureKelvin);
    }

    /// <summary>Inverts the Shomate mixture enthalpy for temperature with a safeguarded
    /// Newton/bisection hybrid over the bracketed branch. Returns null when the specific enthalpy
    /// lies outside the bracket or the iteration does not converge.</summary>
    internal static AirGasMaterialStream? FromEnthalpy(double mass, double powerKw, GasComposition composition)
    {
        if (!double.IsFinite(mass) || mass < 0 || !double.IsFinite(powerKw))
            throw new ArgumentOutOfRangeException(nameof(mass));
        ArgumentNullException.ThrowIfNull(composition);
        if (mass == 0)
            return powerKw == 0 ? new AirGasMaterialStream(0, 298.15, composition) : null;
        // The lower bracket drops to 200 K only when there is no carbon dioxide, water vapor,
        // sulfur dioxide or entrained ash.
        var low = composition.CarbonDioxideMassFraction == 0 &&
            composition.WaterVaporMassFraction == 0 && composition.SulfurDioxideMassFraction == 0 &&
            composition.EntrainedAshMassFraction == 0 ? 200.0 : 298.15;
        var high = 2500.0;
        // Dividing kW by kg/s gives the target specific enthalpy in kJ/kg.
        var enthalpy = powerKw / mass;
        var lowHeat = ShomateIdealGasThermodynamics.GetMixtureSpecificEnthalpyKjPerKg(composition, low);
        var highHeat = ShomateIdealGasThermodynamics.GetMixtureSpecificEnthalpyKjPerKg(composition, high);
        // This small relative tolerance lets a target a rounding error outside the bracket snap to
        // the nearer end temperature instead of returning null.
        var heatTolerance = 1.7763568394002505e-15 *
            Math.Max(1, Math.Max(Math.Abs(lowHeat), Math.Abs(highHeat)));
        if (!double.IsFinite(enthalpy) || enthalpy < lowHeat - heatTolerance ||
            enthalpy > highHeat + heatTolerance) return null;
        if (enthalpy <= lowHeat) return new AirGasMaterialStream(mass, low, composition);
        if (enthalpy >= highHeat) return new AirGasMaterialStream(mass, high, composition);
        var temperature = low + (high - low) * (enthalpy - lowHeat) / (highHeat - lowHeat);
        for (var iteration = 0; iteration < 48; iteration++)
        {
            var f = ShomateIdealGasThermodynamics.GetMixtureSpecificEnthalpyKjPerKg(composition, temperature);
            var df = ShomateIdealGasThermodynamics.GetMixtureSpecificHeatCapacityKjPerKgKelvin(composition, temperature);
            if (!double.IsFinite(f) || !double.IsFinite(df) || df <= 0) return null;
            var residual = f - enthalpy;
            if (Math.Abs(residual) <= 1e-11 * Math.Max(1d, Math.Abs(enthalpy)))
                return new AirGasMaterialStream(mass, temperature, composition);
            // Since df is positive, enthalpy rises with temperature, so a positive residual means
            // the root lies below the current temperature.
            if (residual > 0) high = temperature; else low = temperature;
            var newton = temperature - residual / df;
            // A Newton step is kept only if it lands strictly inside the shrunken bracket.
            // Otherwise bisection still narrows the bracket. After 48 passes the method gives up.
            temperature = newton > low && newton < high ? newton : 0.5 * (low + high);
        }
        return null;
    }
}
