namespace Sollania.Engine.Simulation.Zonal.AirGasNetwork;

/// <summary>Ideal-gas, duct-loss and fan-law relations used by the network march.</summary>
internal static class AirGasComponentModels
{
    private const double StandardGravity = 9.80665;

    /// <summary>Ideal-gas density ρ = p/(R·T); 101325 Pa of air at 293.15 K gives about 1.204 kg/m³.</summary>
    internal static double Density(double pressurePa, AirGasThermalState state) => pressurePa / (state.GasConstantJPerKgKelvin * state.TemperatureKelvin);

    /// <summary>Dynamic pressure m²/(2·ρ·A²), i.e. ½ρv² with v = m/(ρA).</summary>
    internal static double DynamicPressure(double massFlow, double density, double areaSquareMetres) => massFlow * massFlow / (2 * density * areaSquareMetres * areaSquareMetres);

    /// <summary>
    /// Signed dissipative loss: linear term plus (K + stopped-fan K) times the dynamic pressure at
    /// the inlet area, with the sign of the flow. A damper at opening o passes o times the flow of
    /// the open damper at the same loss, so the terms are taken at the open-equivalent flow m/o.
    /// </summary>
    internal static double PassiveLoss(double massFlow, double density, AirGasResistance resistance, double opening, double stoppedLossCoefficient)
    {
        var equivalent = massFlow / opening;
        var area = resistance.InletAreaSquareMetres;
        return resistance.LinearPaPerKgPerSecond * equivalent + (resistance.LossCoefficient + stoppedLossCoefficient) * equivalent * Math.Abs(equivalent) / (2 * density * area * area);
    }

    /// <summary>
    /// Fan-law total rise on the reference curve shutoff − a·Q², scaled to speed ratio n and inlet
    /// density ρ: (ρ/ρref)·(n²·shutoff − a·Q²) with Q = m/ρ. A stopped fan gives no rise; its loss
    /// is the stopped-loss coefficient.
    /// </summary>
    internal static double FanRise(double massFlow, double inletDensity, double speedRatio, AirGasFanCurve fan)
    {
        if (speedRatio <= 0) return 0;
        var volume = massFlow / inletDensity;
        return inletDensity / fan.ReferenceDensityKgPerCubicMetre * (speedRatio * speedRatio * fan.ShutoffTotalPressurePa - fan.QuadraticPaPerVolumeFlowSquared * volume * volume);
    }

    /// <summary>
    /// A running fan is inside its characterized curve when its speed lies in the running range and
    /// its inlet volume flow referred to unit speed, Q/n, lies between the minimum and maximum
    /// reference flows. A stopped fan is a passive resistance and always in domain.
    /// </summary>
    internal static bool FanInDomain(double massFlow, double inletDensity, double speedRatio, AirGasFanCurve fan)
    {
        if (speedRatio == 0) return true;
        var reference = massFlow / inletDensity / speedRatio;
        return speedRatio >= fan.MinimumRunningSpeedRatio && speedRatio <= fan.MaximumSpeedRatio
            && reference >= fan.MinimumReferenceVolumeFlow && reference <= fan.MaximumReferenceVolumeFlow;
    }

    /// <summary>Isothermal atmosphere at a height above the ambient datum: p·exp(−g·dz/(R·T)).</summary>
    internal static double Atmosphere(double ambientPressurePa, double heightMetres, AirGasThermalState ambient) => ambientPressurePa * Math.Exp(-StandardGravity * heightMetres / (ambient.GasConstantJPerKgKelvin * ambient.TemperatureKelvin));
}
