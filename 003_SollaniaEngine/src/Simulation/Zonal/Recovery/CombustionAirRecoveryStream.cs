namespace Sollania.Engine.Simulation.Zonal.Recovery;

/// <summary>
/// Describes combustion air entering the preheater from the forced-draft fan.
/// </summary>
/// <param name="MassFlowKgPerSecond">
/// Combustion-air mass flow in kg/s. A non-running fan may provide zero.
/// </param>
/// <param name="TemperatureKelvin">Air temperature at the preheater entrance in K.</param>
/// <param name="SpecificHeatKjPerKgKelvin">
/// Air specific heat in kJ/kg·K for the current interval.
/// </param>
public sealed record CombustionAirRecoveryStream
{
    /// <summary>
    /// Only the fan inlet conditions are validated; unlike feedwater there is no saturation limit,
    /// so any positive temperature is accepted.
    /// </summary>
    public CombustionAirRecoveryStream(
        double massFlowKgPerSecond,
        double temperatureKelvin,
        double specificHeatKjPerKgKelvin)
    {
        // Zero flow is valid for a fan that is not running and leaves the heat-capacity rate at
        // zero.
        RequireNonNegativeFinite(massFlowKgPerSecond, nameof(massFlowKgPerSecond));
        RequirePositiveFinite(temperatureKelvin, nameof(temperatureKelvin));
        RequirePositiveFinite(specificHeatKjPerKgKelvin, nameof(specificHeatKjPerKgKelvin));

        MassFlowKgPerSecond = massFlowKgPerSecond;
        TemperatureKelvin = temperatureKelvin;
        SpecificHeatKjPerKgKelvin = specificHeatKjPerKgKelvin;

        // The same overflow guard as for feedwater; at 30 kg/s and 1.005 kJ/kg·K the rate is 30.15
        // kW/K.
        var heatCapacityRateKwPerKelvin = massFlowKgPerSecond * specificHeatKjPerKgKelvin;
        if (!double.IsFinite(heatCapacityRateKwPerKelvin))
        {
            throw new ArgumentOutOfRangeException(
                nameof(massFlowKgPerSecond),
                massFlowKgPerSecond,
                "Mass flow and specific heat must produce a finite capacity rate.");
        }

        HeatCapacityRateKwPerKelvin = heatCapacityRateKwPerKelvin;
    }

    /// <summary>Gets the combustion-air mass flow in kg/s.</summary>
    public double MassFlowKgPerSecond { get; }

    /// <summary>Gets the air temperature at the preheater entrance in K.</summary>
    public double TemperatureKelvin { get; }

    /// <summary>Gets the air specific heat in kJ/kg·K.</summary>
    public double SpecificHeatKjPerKgKelvin { get; }

    /// <summary>Gets the air-side heat-capacity rate in kW/K.</summary>
    public double HeatCapacityRateKwPerKelvin { get; }

    /// <summary>
    /// Creates an updated combustion-air stream with a new bulk temperature.
    /// </summary>
    /// <param name="temperatureKelvin">Updated air temperature in K.</param>
    /// <returns>A new validated stream condition otherwise identical to this one.</returns>
    public CombustionAirRecoveryStream WithTemperatureKelvin(double temperatureKelvin) =>
        new(MassFlowKgPerSecond, temperatureKelvin, SpecificHeatKjPerKgKelvin);

    /// <summary>
    /// NaN and infinities fail through IsFinite before the sign comparison, which would otherwise
    /// let NaN through.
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
    /// Zero throws here, so air temperature and specific heat are always strictly positive.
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
