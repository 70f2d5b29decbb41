namespace Sollania.Engine.Simulation.Zonal.Recovery;

/// <summary>
/// Describes the feedwater pass entering the economizer.
/// </summary>
/// <param name="MassFlowKgPerSecond">
/// Feedwater mass flow in kg/s. The value is a boundary condition supplied by an upper module.
/// </param>
/// <param name="TemperatureKelvin">Feedwater temperature at the economizer entrance in K.</param>
/// <param name="SpecificHeatKjPerKgKelvin">
/// Feedwater specific heat in kJ/kg·K for the current temperature interval.
/// </param>
/// <param name="PressureKpaAbsolute">Feedwater pressure in kPa absolute.</param>
/// <param name="SaturationTemperatureKelvin">
/// Saturation temperature at <see cref="PressureKpaAbsolute"/> in K.
/// </param>
/// <param name="AvailableAbsorptionPowerKw">
/// Non-negative feedwater heat-absorption capability in kW for the current interval.
/// </param>
public sealed record FeedwaterRecoveryStream
{
    /// <summary>
    /// Every value is checked before anything derived is computed, so a bad input is reported under
    /// its own parameter name and not as an overflow in the capacity rate.
    /// </summary>
    public FeedwaterRecoveryStream(
        double massFlowKgPerSecond,
        double temperatureKelvin,
        double specificHeatKjPerKgKelvin,
        double pressureKpaAbsolute,
        double saturationTemperatureKelvin,
        double availableAbsorptionPowerKw)
    {
        // Mass flow may be zero, which gives a zero capacity rate; temperature, specific heat and
        // pressure must be strictly positive.
        RequireNonNegativeFinite(massFlowKgPerSecond, nameof(massFlowKgPerSecond));
        RequirePositiveFinite(temperatureKelvin, nameof(temperatureKelvin));
        RequirePositiveFinite(specificHeatKjPerKgKelvin, nameof(specificHeatKjPerKgKelvin));
        RequirePositiveFinite(pressureKpaAbsolute, nameof(pressureKpaAbsolute));
        RequirePositiveFinite(
            saturationTemperatureKelvin,
            nameof(saturationTemperatureKelvin));
        RequireNonNegativeFinite(
            availableAbsorptionPowerKw,
            nameof(availableAbsorptionPowerKw));

        // Equality with saturation is allowed, so feedwater exactly at boiling passes; anything
        // hotter throws, so the stream is always subcooled or saturated liquid.
        if (temperatureKelvin > saturationTemperatureKelvin)
        {
            throw new ArgumentOutOfRangeException(
                nameof(temperatureKelvin),
                temperatureKelvin,
                "Feedwater temperature must not exceed its saturation temperature.");
        }

        MassFlowKgPerSecond = massFlowKgPerSecond;
        TemperatureKelvin = temperatureKelvin;
        SpecificHeatKjPerKgKelvin = specificHeatKjPerKgKelvin;
        PressureKpaAbsolute = pressureKpaAbsolute;
        SaturationTemperatureKelvin = saturationTemperatureKelvin;
        AvailableAbsorptionPowerKw = availableAbsorptionPowerKw;

        // Each factor is finite on its own but the product can still overflow to infinity, for
        // example 1e200 kg/s times 1e200 kJ/kg·K. For 50 kg/s and 4.2 kJ/kg·K the rate is 210
        // kW/K.
        var heatCapacityRateKwPerKelvin = massFlowKgPerSecond * specificHeatKjPerKgKelvin;
        if (!double.IsFinite(heatCapacityRateKwPerKelvin))
        {
            // An overflow is reported against mass flow, although an extreme specific heat can
            // cause it too.
            throw new ArgumentOutOfRangeException(
                nameof(massFlowKgPerSecond),
                massFlowKgPerSecond,
                "Mass flow and specific heat must produce a finite capacity rate.");
        }

        HeatCapacityRateKwPerKelvin = heatCapacityRateKwPerKelvin;
    }

    /// <summary>Gets the feedwater mass flow in kg/s.</summary>
    public double MassFlowKgPerSecond { get; }

    /// <summary>Gets the feedwater temperature at the economizer entrance in K.</summary>
    public double TemperatureKelvin { get; }

    /// <summary>Gets the feedwater specific heat in kJ/kg·K.</summary>
    public double SpecificHeatKjPerKgKelvin { get; }

    /// <summary>Gets the feedwater pressure in kPa absolute.</summary>
    public double PressureKpaAbsolute { get; }

    /// <summary>Gets the saturation temperature at the feedwater pressure in K.</summary>
    public double SaturationTemperatureKelvin { get; }

    /// <summary>Gets the feedwater heat-absorption capability in kW.</summary>
    public double AvailableAbsorptionPowerKw { get; }

    /// <summary>Gets the feedwater-side heat-capacity rate in kW/K.</summary>
    public double HeatCapacityRateKwPerKelvin { get; }

    /// <summary>
    /// Creates an updated feedwater stream with a new bulk temperature.
    /// </summary>
    /// <param name="temperatureKelvin">Updated feedwater temperature in K.</param>
    /// <returns>A new validated stream condition otherwise identical to this one.</returns>
    public FeedwaterRecoveryStream WithTemperatureKelvin(double temperatureKelvin) =>
        new(
            MassFlowKgPerSecond,
            temperatureKelvin,
            SpecificHeatKjPerKgKelvin,
            PressureKpaAbsolute,
            SaturationTemperatureKelvin,
            AvailableAbsorptionPowerKw);

    /// <summary>
    /// NaN and infinities fail through IsFinite before the sign test runs, because NaN compares
    /// false with every number and would otherwise slip past the sign check.
    /// </summary>
    private static void RequireNonNegativeFinite(double value, string parameterName)
    {
        if (!double.IsFinite(value) || value < 0d)
        {
            throw new ArgumentOutOfRangeException(
                parameterName,
                value,
                "Value must be finite and non-negative.");
        }
    }

    /// <summary>
    /// Zero fails here, unlike in the non-negative check, which keeps temperatures in kelvin and
    /// specific heat above zero.
    /// </summary>
    private static void RequirePositiveFinite(double value, string parameterName)
    {
        if (!double.IsFinite(value) || value <= 0d)
        {
            throw new ArgumentOutOfRangeException(
                parameterName,
                value,
                "Value must be finite and greater than zero.");
        }
    }
}
