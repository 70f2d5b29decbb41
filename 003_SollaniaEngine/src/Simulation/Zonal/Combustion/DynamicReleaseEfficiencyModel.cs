/*
 * Computes a transient heat-release efficiency for the base and assist fuels from each step's
 * combustion reference, a confirmed thermal readiness temperature and the caller's last confirmed
 * per-fuel state. Both Evaluate overloads validate their inputs and pass them to EvaluateCore,
 * which checks the step and temperature, requires the base fuel first and the assist fuel second,
 * and runs EvaluateFuel once per fuel with that fuel's own configuration. EvaluateFuel builds a
 * target efficiency from a load factor and a thermal factor, then moves the confirmed value toward
 * that target with a first-order exponential lag. The model keeps only configuration, so the
 * caller must supply the confirmed state on every call.
 */
using System;
using System.Collections.Immutable;
using Sollania.Contracts.Thermal;
using Sollania.Contracts.Zonal;

namespace Sollania.Engine.Simulation.Zonal.Combustion;

/// <summary>
/// Holds only the three values EvaluateFuel reads from a fuel result: identity, mass flow and
/// chemical power.
/// </summary>
internal readonly record struct ChemicalFuelReference(
    CombustionFuelId FuelId,
    double MassFlowKgPerSecond,
    double ChemicalPowerKw);

/// <summary>
/// Calculates transient release efficiency from confirmed state and passive reference data.
/// </summary>
internal sealed class DynamicReleaseEfficiencyModel
{
    private readonly ZonalFuelConfiguration _baseFuel;
    private readonly ZonalFuelConfiguration _assistFuel;
    private readonly ZonalFuelDynamicReleaseEfficiencyConfiguration _baseParameters;
    private readonly ZonalFuelDynamicReleaseEfficiencyConfiguration _assistParameters;

    public DynamicReleaseEfficiencyModel(ZonalCombustionConfiguration configuration)
    {
        ArgumentNullException.ThrowIfNull(configuration);
        _baseFuel = configuration.BaseFuel;
        _assistFuel = configuration.AssistFuel;
        _baseParameters = configuration.DynamicReleaseEfficiency.BaseFuel;
        _assistParameters = configuration.DynamicReleaseEfficiency.AssistFuel;
    }

    /// <summary>
    /// Both fuels start at their minimum efficiency, so the first steps ramp up from that floor.
    /// </summary>
    public DynamicReleaseEfficiencyState CreateInitialState() =>
        new(
            new FuelDynamicReleaseEfficiencyState(
                CombustionFuelId.BaseFuel,
                _baseParameters.MinimumReleaseEfficiency),
            new FuelDynamicReleaseEfficiencyState(
                CombustionFuelId.AssistFuel,
                _assistParameters.MinimumReleaseEfficiency));

    public DynamicReleaseEfficiencyResult Evaluate(
        double stepSeconds,
        double confirmedThermalReadinessTemperatureKelvin,
        CombustionResult combustionReference,
        DynamicReleaseEfficiencyState confirmedState)
    {
        ArgumentNullException.ThrowIfNull(combustionReference);
        // Position 0 is treated as the base fuel and position 1 as the assist fuel; EvaluateCore
        // checks their identities afterwards.
        if (combustionReference.Fuels.Length != 2)
        {
            throw new ArgumentException("Expected two fuel references.", nameof(combustionReference));
        }

        var baseReference = combustionReference.Fuels[0];
        var assistReference = combustionReference.Fuels[1];
        return EvaluateCore(
            stepSeconds,
            confirmedThermalReadinessTemperatureKelvin,
            new ChemicalFuelReference(
                baseReference.FuelId,
                baseReference.MassFlowKgPerSecond,
                baseReference.ChemicalPowerKw),
            new ChemicalFuelReference(
                assistReference.FuelId,
                assistReference.MassFlowKgPerSecond,
                assistReference.ChemicalPowerKw),
            confirmedState);
    }

    internal DynamicReleaseEfficiencyResult Evaluate(
        double stepSeconds,
        double confirmedThermalReadinessTemperatureKelvin,
        ImmutableArray<ChemicalFuelReference> fuels,
        DynamicReleaseEfficiencyState confirmedState)
    {
        // The IsDefault check must come first, because reading Length on a default ImmutableArray
        // throws.
        if (fuels.IsDefault || fuels.Length != 2)
        {
            throw new ArgumentException("Expected two fuel references.", nameof(fuels));
        }

        return EvaluateCore(
            stepSeconds,
            confirmedThermalReadinessTemperatureKelvin,
            fuels[0],
            fuels[1],
            confirmedState);
    }

    private DynamicReleaseEfficiencyResult EvaluateCore(
        double stepSeconds,
        double confirmedThermalReadinessTemperatureKelvin,
        ChemicalFuelReference baseReference,
        ChemicalFuelReference assistReference,
        DynamicReleaseEfficiencyState confirmedState)
    {
        if (!double.IsFinite(stepSeconds) || stepSeconds <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(stepSeconds));
        }

        if (!double.IsFinite(confirmedThermalReadinessTemperatureKelvin)
            || confirmedThermalReadinessTemperatureKelvin <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(confirmedThermalReadinessTemperatureKelvin));
        }

        // The order is enforced because each position is paired with one fuel's configuration
        // fields in the calls below.
        if (baseReference.FuelId != CombustionFuelId.BaseFuel
            || assistReference.FuelId != CombustionFuelId.AssistFuel)
        {
            throw new ArgumentException(
                "The combustion reference must contain ordered base and assist fuel results.");
        }

        var baseResult = EvaluateFuel(
            baseReference,
            _baseFuel,
            _baseParameters,
            confirmedState.BaseFuel,
            confirmedThermalReadinessTemperatureKelvin,
            stepSeconds);
        var assistResult = EvaluateFuel(
            assistReference,
            _assistFuel,
            _assistParameters,
            confirmedState.AssistFuel,
            confirmedThermalReadinessTemperatureKelvin,
            stepSeconds);
        return new DynamicReleaseEfficiencyResult(
            baseResult,
            assistResult,
            confirmedThermalReadinessTemperatureKelvin);
    }

    private static FuelDynamicReleaseEfficiencyResult EvaluateFuel(
        ChemicalFuelReference referenceFuel,
        ZonalFuelConfiguration fuel,
        ZonalFuelDynamicReleaseEfficiencyConfiguration parameters,
        FuelDynamicReleaseEfficiencyState confirmedState,
        double confirmedThermalReadinessTemperatureKelvin,
        double stepSeconds)
    {
        // Rejects a state whose fuel does not match the reference, so a swapped state cannot be
        // advanced with the wrong parameters.
        if (referenceFuel.FuelId != confirmedState.FuelId)
        {
            throw new ArgumentException(
                "Reference fuel and confirmed dynamic state identities must match.",
                nameof(confirmedState));
        }

        var nominal = parameters.NominalReleaseEfficiency;
        // Example: a maximum of 2 kg/s and a flow of 0.5 kg/s give a load fraction of 0.25. A
        // maximum of zero or less gives 0, which yields the minimum load factor whenever the
        // transition starts above zero.
        var loadFraction = fuel.MaximumMassFlowKgPerSecond > 0
            ? referenceFuel.MassFlowKgPerSecond / fuel.MaximumMassFlowKgPerSecond
            : 0;
        // Sets each factor's floor so that one factor alone at its floor gives exactly the
        // minimum. For example, a minimum of 0.6 and a nominal of 0.95 give about 0.632.
        var minimumLimitingFactor = nominal > 0
            ? Math.Clamp(parameters.MinimumReleaseEfficiency / nominal, 0, 1)
            : 1;
        var loadFactor = InterpolateFactor(
            loadFraction,
            parameters.LowLoadTransitionStartFraction,
            parameters.LowLoadTransitionEndFraction,
            minimumLimitingFactor);
        var thermalReadinessFactor = InterpolateFactor(
            confirmedThermalReadinessTemperatureKelvin,
            parameters.ThermalReadinessStartTemperatureKelvin,
            parameters.ThermalReadinessFullTemperatureKelvin,
            minimumLimitingFactor);
        // If both factors are at their floor, the product falls below the minimum, and the clamp
        // raises it back.
        var targetReleaseEfficiency = Math.Clamp(
            nominal * loadFactor * thermalReadinessFactor,
            parameters.MinimumReleaseEfficiency,
            parameters.MaximumReleaseEfficiency);
        // Example: a 1 s step with a 4 s time constant gives 1 − e^−0.25 ≈ 0.221, so the value
        // closes about 22% of the gap. For a fixed target, two half-steps close the same gap as
        // one full step. A zero time constant makes the exponent −∞, so alpha is 1 and the value
        // jumps straight to the target.
        var responseAlpha = 1 - Math.Exp(-stepSeconds / parameters.ResponseTimeConstantSeconds);
        // The clamp is applied again so the result stays within range even if the confirmed state
        // was outside it.
        var dynamicReleaseEfficiency = Math.Clamp(
            confirmedState.DynamicReleaseEfficiency
                + responseAlpha * (targetReleaseEfficiency - confirmedState.DynamicReleaseEfficiency),
            parameters.MinimumReleaseEfficiency,
            parameters.MaximumReleaseEfficiency);

        return new FuelDynamicReleaseEfficiencyResult(
            referenceFuel.FuelId,
            nominal,
            targetReleaseEfficiency,
            dynamicReleaseEfficiency,
            referenceFuel.ChemicalPowerKw,
            SelectDominantLimitingFactor(loadFactor, thermalReadinessFactor));
    }

    /// <summary>
    /// Maps a value between start and end onto the range from minimumFactor to 1 with a smoothstep
    /// curve. Values at or below start give minimumFactor, and values at or beyond end give 1.
    /// Example: a normalized value of 0.25 smooths to 0.15625, and 0.5 stays 0.5.
    /// </summary>
    private static double InterpolateFactor(
        double value,
        double start,
        double end,
        double minimumFactor)
    {
        var normalized = Math.Clamp((value - start) / (end - start), 0, 1);
        var smoothed = normalized * normalized * (3 - 2 * normalized);
        return minimumFactor + (1 - minimumFactor) * smoothed;
    }

    /// <summary>
    /// Returns None only when both factors are at full strength. Otherwise the smaller factor wins,
    /// and a tie goes to LowLoad.
    /// </summary>
    private static ReleaseEfficiencyLimitingFactor SelectDominantLimitingFactor(
        double loadFactor,
        double thermalReadinessFactor)
    {
        if (loadFactor >= 1 && thermalReadinessFactor >= 1)
        {
            return ReleaseEfficiencyLimitingFactor.None;
        }

        return loadFactor <= thermalReadinessFactor
            ? ReleaseEfficiencyLimitingFactor.LowLoad
            : ReleaseEfficiencyLimitingFactor.ThermalReadiness;
    }
}
