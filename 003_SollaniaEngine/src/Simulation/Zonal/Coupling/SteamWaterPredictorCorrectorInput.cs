using Sollania.Engine.Simulation.Zonal.Attemperation;
using Sollania.Engine.Simulation.Zonal.Streams;

namespace Sollania.Engine.Simulation.Zonal.Coupling;

/// <summary>
/// Candidate-aware steam-water state inputs for one predictor or corrector evaluation.
/// </summary>
public sealed record SteamWaterPredictorCorrectorInput
{
    /// <summary>
    /// Initializes committed and candidate steam-water state for one predictor or corrector evaluation.
    /// </summary>
    /// <param name="gasIntoConvectiveZone">Clean gas leaving the radiative zone and entering the economizer.</param>
    /// <param name="evaporator1PendingApplicationPowerKw">Clean, pending lower-evaporator power not yet applied to drum state.</param>
    /// <param name="steamPressureKpaAbsolute">Committed drum saturation pressure.</param>
    /// <param name="requestedHeaderSteamFlowKgPerSecond">Candidate steam-exit demand after header pressure mapping.</param>
    /// <param name="evaporator2AvailableWaterAbsorptionPowerKw">Cached water-side absorption demand for the pending drum-pressure inlet state.</param>
    /// <param name="macroStepSeconds">Duration of the macro step used to request controller throttling.</param>
    /// <param name="evaporator2WaterSideTemperatureKelvin">Committed circulation-water temperature used by the upper evaporator.</param>
    public SteamWaterPredictorCorrectorInput(
        HotGasStream gasIntoConvectiveZone,
        double evaporator1PendingApplicationPowerKw,
        double steamPressureKpaAbsolute,
        double evaporator2WaterSideTemperatureKelvin,
        double requestedHeaderSteamFlowKgPerSecond,
        double evaporator2AvailableWaterAbsorptionPowerKw,
        double macroStepSeconds = 1.0)
    {
        // The gas stream is the only reference argument; every other input is a double checked
        // below, so a null here is caught before any field is set.
        ArgumentNullException.ThrowIfNull(gasIntoConvectiveZone);
        RequireNonNegativeFinite(evaporator1PendingApplicationPowerKw, nameof(evaporator1PendingApplicationPowerKw));
        // Pressure must be strictly positive, because the saturated-mixture lookup in the second
        // constructor derives the water temperature from it.
        RequirePositiveFinite(steamPressureKpaAbsolute, nameof(steamPressureKpaAbsolute));
        // Temperature is absolute, so zero kelvin and below are rejected along with NaN and
        // infinities.
        RequirePositiveFinite(evaporator2WaterSideTemperatureKelvin, nameof(evaporator2WaterSideTemperatureKelvin));
        // A zero steam demand is accepted, so a step with no header draw is valid input.
        RequireNonNegativeFinite(requestedHeaderSteamFlowKgPerSecond, nameof(requestedHeaderSteamFlowKgPerSecond));
        // Zero absorption demand is allowed, meaning the upper evaporator may take no water-side
        // heat this step.
        RequireNonNegativeFinite(
            evaporator2AvailableWaterAbsorptionPowerKw,
            nameof(evaporator2AvailableWaterAbsorptionPowerKw));
        // The step length must be strictly positive because it sets the duration over which
        // controller throttling is requested; zero or a negative span is rejected even though the
        // default of 1.0 is used when omitted.
        RequirePositiveFinite(macroStepSeconds, nameof(macroStepSeconds));

        // Values are assigned only after every check passes, so a rejected argument never leaves a
        // partly filled record.
        GasIntoConvectiveZone = gasIntoConvectiveZone;
        Evaporator1PendingApplicationPowerKw = evaporator1PendingApplicationPowerKw;
        SteamPressureKpaAbsolute = steamPressureKpaAbsolute;
        Evaporator2WaterSideTemperatureKelvin = evaporator2WaterSideTemperatureKelvin;
        RequestedHeaderSteamFlowKgPerSecond = requestedHeaderSteamFlowKgPerSecond;
        Evaporator2AvailableWaterAbsorptionPowerKw = evaporator2AvailableWaterAbsorptionPowerKw;
        MacroStepSeconds = macroStepSeconds;
    }

    /// <summary>
    /// Initializes a predictor input using the committed saturated-liquid boiler-water temperature.
    /// </summary>
    /// <param name="gasIntoConvectiveZone">Clean gas leaving the radiative zone and entering the economizer.</param>
    /// <param name="evaporator1PendingApplicationPowerKw">Clean, pending lower-evaporator power not yet applied to drum state.</param>
    /// <param name="steamPressureKpaAbsolute">Committed drum saturation pressure.</param>
    /// <param name="requestedHeaderSteamFlowKgPerSecond">Candidate steam-exit demand after header pressure mapping.</param>
    /// <param name="evaporator2AvailableWaterAbsorptionPowerKw">Cached water-side absorption demand for the pending drum-pressure inlet state.</param>
    /// <param name="macroStepSeconds">Duration of the macro step used to request controller throttling.</param>
    public SteamWaterPredictorCorrectorInput(
        HotGasStream gasIntoConvectiveZone,
        double evaporator1PendingApplicationPowerKw,
        double steamPressureKpaAbsolute,
        double requestedHeaderSteamFlowKgPerSecond,
        double evaporator2AvailableWaterAbsorptionPowerKw,
        double macroStepSeconds = 1.0)
        : this(
            gasIntoConvectiveZone,
            evaporator1PendingApplicationPowerKw,
            steamPressureKpaAbsolute,
            SteamStream.CreateSaturatedMixture(0.0, steamPressureKpaAbsolute, 1.0).TemperatureKelvin,
            requestedHeaderSteamFlowKgPerSecond,
            evaporator2AvailableWaterAbsorptionPowerKw,
            macroStepSeconds)
    {
    }

    /// <summary>
    /// Candidate superheater downstream attemperation callback.
    /// </summary>
    public required Func<SteamStream, AttemperatorWaterSupplyResult> Attemperate { get; init; }

    /// <summary>
    /// Clean gas leaving the radiative zone and entering the economizer.
    /// </summary>
    public HotGasStream GasIntoConvectiveZone { get; }

    /// <summary>
    /// Clean, pending lower-evaporator power not yet applied to drum state.
    /// </summary>
    public double Evaporator1PendingApplicationPowerKw { get; }

    /// <summary>
    /// Committed drum saturation pressure.
    /// </summary>
    public double SteamPressureKpaAbsolute { get; }

    /// <summary>
    /// Committed circulation-water temperature used by the upper evaporator.
    /// </summary>
    public double Evaporator2WaterSideTemperatureKelvin { get; }

    /// <summary>
    /// Candidate steam-exit demand after header pressure mapping.
    /// </summary>
    public double RequestedHeaderSteamFlowKgPerSecond { get; }

    /// <summary>
    /// Cached water-side absorption demand for the pending drum-pressure inlet state.
    /// </summary>
    public double Evaporator2AvailableWaterAbsorptionPowerKw { get; }

    /// <summary>
    /// Macro step duration for the throttle request.
    /// </summary>
    public double MacroStepSeconds { get; }

    /// <summary>
    /// NaN fails double.IsFinite, so it is rejected here even though NaN &lt; 0.0 alone would be
    /// false and let it through.
    /// </summary>
    private static void RequireNonNegativeFinite(double value, string parameterName)
    {
        // Zero passes this check; negative zero also passes because -0.0 < 0.0 is false.
        if (!double.IsFinite(value) || value < 0.0)
        {
            throw new ArgumentOutOfRangeException(parameterName, value, "Value must be finite and non-negative.");
        }
    }

    /// <summary>
    /// Shared by pressure, temperature and step length, where zero would make the value physically
    /// meaningless; NaN and infinities are rejected before the sign test.
    /// </summary>
    private static void RequirePositiveFinite(double value, string parameterName)
    {
        if (!double.IsFinite(value) || value <= 0.0)
        {
            throw new ArgumentOutOfRangeException(parameterName, value, "Value must be finite and greater than zero.");
        }
    }
}
