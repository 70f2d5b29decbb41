/*
 * Advances drum-level dynamics by one macro step as a pure function: Evaluate takes an immutable
 * input and the previous DrumLevelDynamicsState and returns a result holding both the old state
 * and a freshly built next state. Each step projects a static level from the inventory, filters
 * pressure and feedwater signals, and builds a forcing term. The forcing is a flash term, present
 * only while the filtered saturation temperature falls, minus a cold-feed subcooling term. That
 * forcing drives a lagged, clamped false level added to the projected level. A hysteresis flag on
 * the gap between dynamic and projected level appends transitions to a bounded journal carried in
 * the state.
 */
using System.Collections.Immutable;

using Sollania.Engine.Simulation.Zonal.Coupling;

namespace Sollania.Engine.Simulation.Zonal.DrumLevel;

/// <summary>
/// Immutable one-step drum-level dynamics input. Evaluate never mutates state; the first
/// call has no target-rate history and falls back to the unfiltered targets.
/// </summary>
public sealed record DrumLevelDynamicsInput
{
    /// <summary>
    /// Every numeric argument is checked for finiteness. Feedwater flow, step index and simulation
    /// time may be zero; feedwater temperature and step length must be strictly positive.
    /// </summary>
    public DrumLevelDynamicsInput(
        SteamWaterInventoryState inventoryState,
        double feedwaterMassFlowKgPerSecond,
        double feedwaterTemperatureKelvin,
        double macroStepSeconds,
        long stepIndex = 0,
        double simulationTimeSeconds = 0.0)
    {
        ArgumentNullException.ThrowIfNull(inventoryState);
        if (!double.IsFinite(feedwaterMassFlowKgPerSecond) || feedwaterMassFlowKgPerSecond < 0.0)
            throw new ArgumentOutOfRangeException(nameof(feedwaterMassFlowKgPerSecond));
        if (!double.IsFinite(feedwaterTemperatureKelvin) || feedwaterTemperatureKelvin <= 0.0)
            throw new ArgumentOutOfRangeException(nameof(feedwaterTemperatureKelvin));
        if (!double.IsFinite(macroStepSeconds) || macroStepSeconds <= 0.0)
            throw new ArgumentOutOfRangeException(nameof(macroStepSeconds));
        if (stepIndex < 0)
            throw new ArgumentOutOfRangeException(nameof(stepIndex));
        if (!double.IsFinite(simulationTimeSeconds) || simulationTimeSeconds < 0.0)
            throw new ArgumentOutOfRangeException(nameof(simulationTimeSeconds));

        InventoryState = inventoryState;
        FeedwaterMassFlowKgPerSecond = feedwaterMassFlowKgPerSecond;
        FeedwaterTemperatureKelvin = feedwaterTemperatureKelvin;
        MacroStepSeconds = macroStepSeconds;
        StepIndex = stepIndex;
        SimulationTimeSeconds = simulationTimeSeconds;
    }

    public SteamWaterInventoryState InventoryState { get; }

    public double FeedwaterMassFlowKgPerSecond { get; }

    public double FeedwaterTemperatureKelvin { get; }

    public double MacroStepSeconds { get; }

    public long StepIndex { get; }

    public double SimulationTimeSeconds { get; }
}

/// <summary>Pure Levine/Letourneau drum-level dynamics.</summary>
public sealed class DrumLevelDynamicsModel
{
    private readonly DrumLevelDynamicsParameters _parameters;

    public DrumLevelDynamicsModel(DrumLevelDynamicsParameters parameters)
    {
        _parameters = parameters ?? throw new ArgumentNullException(nameof(parameters));
    }

    public DrumLevelDynamicsParameters Parameters => _parameters;

    public DrumLevelDynamicsResult Evaluate(
        DrumLevelDynamicsInput input,
        DrumLevelDynamicsState state)
    {
        ArgumentNullException.ThrowIfNull(input);
        ArgumentNullException.ThrowIfNull(state);

        SteamWaterInventoryState inventory = input.InventoryState;
        SteamWaterLevelReferenceProjection exactProjection = SteamWaterLevelReferenceProjector.Project(
            inventory,
            _parameters.ReferenceMassKg,
            _parameters.ReferenceQuality,
            _parameters.ReferenceLiquidVolumeCubicMetres,
            _parameters.DomeAreaSquareMetres,
            _parameters.MaximumLevelMetres,
            _parameters.InventoryFraction,
            _parameters.ColdAndDarkLevelOffsetMetres,
            _parameters.CenterLevelFraction);

        // Each filter needs both its previous filtered value and its previous raw target from the
        // state; if either is null, the raw value is used unchanged.
        double filteredPressureKpaAbsolute = Filter(
            state.FilteredPressureKpaAbsolute,
            state.PreviousObservedPressureKpaAbsolute,
            inventory.WaterVaporPressureKpaAbsolute,
            input.MacroStepSeconds,
            _parameters.PressureFilterTimeConstantSeconds);
        SaturatedWaterProperties filteredSaturation = SaturatedWaterProperties.AtPressure(
            filteredPressureKpaAbsolute);
        // On the first step there is no previous saturation temperature, so the rate is zero and
        // no flash term can arise.
        double saturationRateKelvinPerSecond = state.FilteredSaturationTemperatureKelvin is null
            ? 0.0
            : (filteredSaturation.TemperatureKelvin - state.FilteredSaturationTemperatureKelvin.Value)
                / input.MacroStepSeconds;

        double filteredFeedFlow = Filter(
            state.FilteredFeedwaterMassFlowKgPerSecond,
            state.PreviousObservedFeedwaterMassFlowKgPerSecond,
            input.FeedwaterMassFlowKgPerSecond,
            input.MacroStepSeconds,
            _parameters.FeedFilterTimeConstantSeconds);
        double filteredFeedTemperature = Filter(
            state.FilteredFeedwaterTemperatureKelvin,
            state.PreviousObservedFeedwaterTemperatureKelvin,
            input.FeedwaterTemperatureKelvin,
            input.MacroStepSeconds,
            _parameters.FeedFilterTimeConstantSeconds);

        // Quality envelope is normalized to unity at x = 1/2 and zero at x = 0 or 1.
        double qualityEnvelope = Math.Max(0.0, 1.0 - Math.Abs(inventory.VaporQualityFraction - 0.5) / 0.5);
        double surfaceSpecificVolume = 1.0 / inventory.LiquidSpecificVolumeCubicMetresPerKg;
        double inventoryVolume = Math.Min(
            _parameters.InventoryFraction * inventory.LiquidMassKg,
            surfaceSpecificVolume * _parameters.DomeVolumeCubicMetres);
        double liquidSpecificHeat = CalculateLiquidSpecificHeatKjPerKgKelvin(
            filteredSaturation.TemperatureKelvin);
        // The floor of 1e-9 keeps the divisions below finite if the latent enthalpy reaches zero
        // or goes negative.
        double latentEnthalpy = Math.Max(1e-9, filteredSaturation.LatentEnthalpyKjPerKg);

        // Only a falling saturation temperature (negative rate) produces a flash term, and it is
        // made positive by negating the rate.
        double flashComponent = saturationRateKelvinPerSecond < 0.0
            ? _parameters.FlashGain
                * _parameters.FlashImpactFraction
                * inventoryVolume
                * liquidSpecificHeat
                / latentEnthalpy
                * -saturationRateKelvinPerSecond
                * qualityEnvelope
            : 0.0;

        // Feedwater hotter than saturation contributes nothing rather than a negative feed term.
        double subcooling = Math.Max(
            0.0,
            filteredSaturation.TemperatureKelvin - filteredFeedTemperature);
        double feedComponent = _parameters.FeedGain
            * _parameters.FeedImpactFraction
            * filteredFeedFlow
            * liquidSpecificHeat
            / latentEnthalpy
            * subcooling
            / _parameters.FeedSubcoolingReferenceKelvin
            * qualityEnvelope;

        // Levine and Letourneau add the non-negative vaporization term and subtract cold-feed
        // subcooling.
        double forcingMetresPerSecond = (flashComponent - feedComponent)
            * inventory.VaporSpecificVolumeCubicMetresPerKg
            / _parameters.DomeAreaSquareMetres;
        // Trapezoidal step of dL/dt = -L/T + forcing, averaging the previous and current forcing.
        // For example, T = 10 s, dt = 1 s gives halfLag 0.05; with L = 0, previous forcing 0 and
        // forcing 0.01 m/s, unclamped = 0.005 / 1.05 ≈ 0.00476 m.
        double halfLag = input.MacroStepSeconds / (2.0 * _parameters.FalseLevelTimeConstantSeconds);
        double unclamped = (state.FalseLevelMetres * (1.0 - halfLag)
            + 0.5 * input.MacroStepSeconds
                * (state.PreviousForcingMetresPerSecond + forcingMetresPerSecond))
            / (1.0 + halfLag);
        double falseLevel = Math.Clamp(
            unclamped,
            -_parameters.MaximumFalseLevelMetres,
            _parameters.MaximumFalseLevelMetres);
        // Saturation is reported whenever the clamp changed the value; the clamped value, not the
        // unclamped one, is stored for the next step.
        bool saturated = falseLevel != unclamped;

        double projectedLevel = exactProjection.ProjectedLevelMetres;
        // The dynamic level is bounded to [0, MaximumLevelMetres], so the deviation below can be
        // smaller than the false level itself.
        double dynamicLevel = Math.Clamp(
            projectedLevel + falseLevel,
            0.0,
            _parameters.MaximumLevelMetres);
        double deviationAmount = Math.Abs(dynamicLevel - projectedLevel);
        // Hysteresis: a raised flag stays raised while the deviation exceeds
        // FshDeactivationThresholdMetres; a clear flag rises only when the deviation reaches
        // FshActivationThresholdMetres.
        bool flashingDeviationHigh = state.FlashingDeviationHigh
            ? deviationAmount > _parameters.FshDeactivationThresholdMetres
            : deviationAmount >= _parameters.FshActivationThresholdMetres;

        long sequence = state.LastJournalSequence;
        ImmutableArray<DrumLevelLogicalTransition> journal = state.Journal;
        DrumLevelLogicalTransition? transition = null;
        // A journal entry is written only on a change of the flag, with the sequence number
        // incremented before use so it continues from the state's last value.
        if (flashingDeviationHigh != state.FlashingDeviationHigh)
        {
            transition = new DrumLevelLogicalTransition(
                ++sequence,
                input.StepIndex,
                input.SimulationTimeSeconds,
                DrumLevelLogicalSignalId.FlashingDeviationHigh,
                flashingDeviationHigh);
            journal = journal.Add(transition.Value);
            // The oldest entries are dropped from the front so at most JournalCapacity transitions
            // are kept.
            if (journal.Length > _parameters.JournalCapacity)
                journal = journal.RemoveRange(0, journal.Length - _parameters.JournalCapacity);
        }

        // The raw observations are stored beside the filtered values because the next step's
        // Filter needs both to compute the target rate.
        var newState = new DrumLevelDynamicsState(
            filteredPressureKpaAbsolute,
            filteredSaturation.TemperatureKelvin,
            filteredFeedFlow,
            filteredFeedTemperature,
            inventory.WaterVaporPressureKpaAbsolute,
            input.FeedwaterMassFlowKgPerSecond,
            input.FeedwaterTemperatureKelvin,
            forcingMetresPerSecond,
            falseLevel,
            flashingDeviationHigh,
            sequence,
            journal);
        return new DrumLevelDynamicsResult(
            input,
            state,
            newState,
            exactProjection,
            filteredPressureKpaAbsolute,
            saturationRateKelvinPerSecond,
            flashComponent,
            feedComponent,
            unclamped,
            projectedLevel,
            dynamicLevel,
            saturated,
            transition);
    }

    /// <summary>
    /// Exact discrete first-order lag for a target that ramps linearly between steps; under a
    /// steady ramp of rate r the output settles r × tau behind the target. For example, tau = 2 s,
    /// step 1 s: a = e^-0.5 ≈ 0.6065; previous filtered and previous target both 10, new target 12,
    /// so rate 2 and result 12 - 2 × 2 × 0.3935 ≈ 10.43.
    /// </summary>
    private static double Filter(
        double? previousFiltered,
        double? previousTarget,
        double target,
        double stepSeconds,
        double timeConstantSeconds)
    {
        if (previousFiltered is null || previousTarget is null)
            return target;

        double discreteTimeConstant = Math.Exp(-stepSeconds / timeConstantSeconds);
        double targetRate = (target - previousTarget.Value) / stepSeconds;
        return target
            + (previousFiltered.Value - previousTarget.Value) * discreteTimeConstant
            - targetRate * timeConstantSeconds * (1.0 - discreteTimeConstant);
    }

    /// <summary>
    /// Central difference of saturated liquid enthalpy over ±0.1 K, clamped to 0.5..8 kJ/(kg·K).
    /// </summary>
    private static double CalculateLiquidSpecificHeatKjPerKgKelvin(double saturationTemperatureKelvin)
    {
        const double halfWidthKelvin = 0.1;
        SaturatedWaterProperties lower = SaturatedWaterProperties.AtTemperature(
            saturationTemperatureKelvin - halfWidthKelvin);
        SaturatedWaterProperties upper = SaturatedWaterProperties.AtTemperature(
            saturationTemperatureKelvin + halfWidthKelvin);
        double raw = (upper.LiquidSpecificEnthalpyKjPerKg - lower.LiquidSpecificEnthalpyKjPerKg)
            / (2.0 * halfWidthKelvin);
        return Math.Clamp(raw, 0.5, 8.0);
    }
}
