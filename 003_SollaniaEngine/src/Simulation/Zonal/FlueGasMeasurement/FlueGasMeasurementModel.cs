/*
 * Turns one stack exhaust stream into species molar flows, wet and dry mass flows, actual and
 * reference volume flows, and dry-basis oxygen and carbon-dioxide mole fractions. It then passes
 * the oxygen through a first-order filter and a timed delay line before a clamped PI controller
 * turns the oxygen error into a lambda trim. The model itself keeps no per-step state. Each
 * Evaluate call reads the previous FlueGasMeasurementState and returns a new one holding elapsed
 * time, filtered oxygen, trim integral and analyzer history, so callers must feed each returned
 * state into the next step in order.
 */
using System;
using System.Collections.Immutable;
using System.Runtime.InteropServices;
using Sollania.Engine.Simulation.Zonal.Streams;
using Sollania.Contracts.Zonal;

namespace Sollania.Engine.Simulation.Zonal.FlueGasMeasurement;

/// <summary>
/// Evaluates dry, normalized flue-gas flows and the bounded oxygen/lambda trim.
/// The delayed analyzer is a deterministic bounded-history first-order measurement:
/// it filters the profiled concentration and corrects the solver lambda, but it does
/// not alter any zonal mass or energy balance.
/// </summary>
public sealed class FlueGasMeasurementModel
{
    /// <summary>
    /// Molar masses in kg/kmol convert each species' mass flow to kmol/s, and the gas constant in
    /// kPa·m³/(kmol·K) lets n·R·T/P give m³/s directly from kPa and kelvin.
    /// </summary>
    private const double UniversalGasConstantKpaCubicMetresPerKmolKelvin = 8.314462618;
    private const double CarbonDioxideMolecularWeightKgPerKmol = 44.0095;
    private const double WaterMolecularWeightKgPerKmol = 18.0153;
    private const double NitrogenMolecularWeightKgPerKmol = 28.0134;
    private const double OxygenMolecularWeightKgPerKmol = 31.9988;
    private const double SulfurDioxideMolecularWeightKgPerKmol = 64.064;

    private readonly FlueGasMeasurementParameters _parameters;

    public FlueGasMeasurementModel(FlueGasMeasurementParameters parameters)
    {
        ArgumentNullException.ThrowIfNull(parameters);
        _parameters = parameters;
    }

    /// <summary>
    /// Callers must pass the state returned by the previous call, because input.StepSeconds
    /// advances the analyzer clock and scales both the filter factor and the integral gain.
    /// </summary>
    public FlueGasMeasurementResult Evaluate(
        FlueGasMeasurementInput input,
        FlueGasMeasurementState stateBefore)
    {
        ArgumentNullException.ThrowIfNull(input);
        ArgumentNullException.ThrowIfNull(stateBefore);

        var exhaust = input.StackExhaustGas;
        var wetflow = exhaust.Composition;

        // Flue-gas species are tracked by mass, so their mixed stream has no single
        // true molecular weight. Normalize the exhaust at the configured reference conditions.
        double carbonDioxideMassFlowKgPerSecond =
            exhaust.MassFlowKgPerSecond * wetflow.CarbonDioxideMassFraction;
        double waterVaporMassFlowKgPerSecond =
            exhaust.MassFlowKgPerSecond * wetflow.WaterVaporMassFraction;
        double nitrogenMassFlowKgPerSecond =
            exhaust.MassFlowKgPerSecond * wetflow.NitrogenMassFraction;
        double oxygenMassFlowKgPerSecond =
            exhaust.MassFlowKgPerSecond * wetflow.OxygenMassFraction;
        double sulfurDioxideMassFlowKgPerSecond =
            exhaust.MassFlowKgPerSecond * wetflow.SulfurDioxideMassFraction;
        double entrainedAshMassFlowKgPerSecond =
            exhaust.MassFlowKgPerSecond * wetflow.EntrainedAshMassFraction;

        // Dividing mass flow by molar mass gives kmol/s; for example, 0.44 kg/s of carbon dioxide
        // is about 0.01 kmol/s.
        double carbonDioxideNormalizedFlowKmolPerSecond =
            carbonDioxideMassFlowKgPerSecond / CarbonDioxideMolecularWeightKgPerKmol;
        double waterVaporNormalizedFlowKmolPerSecond =
            waterVaporMassFlowKgPerSecond / WaterMolecularWeightKgPerKmol;
        double nitrogenNormalizedFlowKmolPerSecond =
            nitrogenMassFlowKgPerSecond / NitrogenMolecularWeightKgPerKmol;
        double oxygenNormalizedFlowKmolPerSecond =
            oxygenMassFlowKgPerSecond / OxygenMolecularWeightKgPerKmol;
        double sulfurDioxideNormalizedFlowKmolPerSecond =
            sulfurDioxideMassFlowKgPerSecond / SulfurDioxideMolecularWeightKgPerKmol;

        // The basis leaves out water and ash, so the oxygen and carbon-dioxide fractions below are
        // on a dry basis. Because it uses mass fractions rather than flows, the total exhaust flow
        // cancels and these fractions depend only on the composition.
        double normalizedMoleFractionBasis =
            wetflow.CarbonDioxideMassFraction / CarbonDioxideMolecularWeightKgPerKmol +
            wetflow.NitrogenMassFraction / NitrogenMolecularWeightKgPerKmol +
            wetflow.OxygenMassFraction / OxygenMolecularWeightKgPerKmol +
            wetflow.SulfurDioxideMassFraction / SulfurDioxideMolecularWeightKgPerKmol;
        double oxygenDryMoleFraction = wetflow.OxygenMassFraction /
            OxygenMolecularWeightKgPerKmol / normalizedMoleFractionBasis;
        double carbonDioxideDryMoleFraction = wetflow.CarbonDioxideMassFraction /
            CarbonDioxideMolecularWeightKgPerKmol / normalizedMoleFractionBasis;

        // Ash is excluded from the gas mass flow and reported separately, so the total balance
        // residual below is zero only when the six mass fractions sum to one.
        double gasMassFlowKgPerSecond = carbonDioxideMassFlowKgPerSecond +
            waterVaporMassFlowKgPerSecond + nitrogenMassFlowKgPerSecond +
            oxygenMassFlowKgPerSecond + sulfurDioxideMassFlowKgPerSecond;
        double dryGasMassFlowKgPerSecond = gasMassFlowKgPerSecond -
            waterVaporMassFlowKgPerSecond;

        double totalNormalizedFlowKmolPerSecond =
            carbonDioxideNormalizedFlowKmolPerSecond +
            waterVaporNormalizedFlowKmolPerSecond +
            nitrogenNormalizedFlowKmolPerSecond +
            oxygenNormalizedFlowKmolPerSecond +
            sulfurDioxideNormalizedFlowKmolPerSecond;
        double dryNormalizedFlowKmolPerSecond = totalNormalizedFlowKmolPerSecond -
            waterVaporNormalizedFlowKmolPerSecond;

        // Ideal-gas volume is n·R·T/P. The actual flow uses the exhaust temperature and input
        // pressure, while the normal flows use the configured reference conditions; for example, 1
        // kmol/s at 273.15 K and 101.325 kPa gives about 22.41 m³/s.
        double actualFlowCubicMetresPerSecond = totalNormalizedFlowKmolPerSecond *
            UniversalGasConstantKpaCubicMetresPerKmolKelvin * exhaust.TemperatureKelvin /
            input.ActualPressureKpaAbsolute;
        double normalFlowCubicMetresPerSecond = totalNormalizedFlowKmolPerSecond *
            UniversalGasConstantKpaCubicMetresPerKmolKelvin *
            _parameters.NormalTemperatureKelvin / _parameters.NormalPressureKpaAbsolute;
        double dryNormalFlowCubicMetresPerSecond = dryNormalizedFlowKmolPerSecond *
            UniversalGasConstantKpaCubicMetresPerKmolKelvin *
            _parameters.NormalTemperatureKelvin / _parameters.NormalPressureKpaAbsolute;

        // The wet/dry identity residual is built from the same terms that define the dry flow, so
        // it shows only floating-point rounding. MaterialTemperatureKelvin is left null when the
        // exhaust mass flow is not positive.
        FlueGasFlowResult flow = new(
            carbonDioxideKmolPerSecond: carbonDioxideNormalizedFlowKmolPerSecond,
            waterVaporKmolPerSecond: waterVaporNormalizedFlowKmolPerSecond,
            nitrogenKmolPerSecond: nitrogenNormalizedFlowKmolPerSecond,
            oxygenKmolPerSecond: oxygenNormalizedFlowKmolPerSecond,
            sulfurDioxideKmolPerSecond: sulfurDioxideNormalizedFlowKmolPerSecond,
            wetGasMassFlowKgPerSecond: gasMassFlowKgPerSecond,
            dryGasMassFlowKgPerSecond: dryGasMassFlowKgPerSecond,
            waterVaporMassFlowKgPerSecond: waterVaporMassFlowKgPerSecond,
            entrainedAshMassFlowKgPerSecond: entrainedAshMassFlowKgPerSecond,
            actualWetVolumeFlowCubicMetresPerSecond: actualFlowCubicMetresPerSecond,
            normalWetVolumeFlowCubicMetresPerSecond: normalFlowCubicMetresPerSecond,
            normalDryVolumeFlowCubicMetresPerSecond: dryNormalFlowCubicMetresPerSecond,
            totalMassBalanceResidualKgPerSecond:
                exhaust.MassFlowKgPerSecond - gasMassFlowKgPerSecond -
                entrainedAshMassFlowKgPerSecond,
            wetDryMassIdentityResidualKgPerSecond:
                gasMassFlowKgPerSecond - dryGasMassFlowKgPerSecond - waterVaporMassFlowKgPerSecond)
        {
            ActualPressureKpaAbsolute = input.ActualPressureKpaAbsolute,
            MaterialTemperatureKelvin = exhaust.MassFlowKgPerSecond > 0.0
                ? exhaust.TemperatureKelvin
                : null
        };

        double analyzerSampledOxygen = oxygenDryMoleFraction;
        // This is the discrete smoothing factor 1 − e^(−Δt/τ), not a time constant. A zero τ gives
        // 1, so the sample passes straight through. With Δt = 1 s and τ = 10 s it is about 0.095,
        // moving the filtered value about 9.5% of the way toward the new sample.
        double analyzerFilterTimeConstant =
            _parameters.AnalyzerFilterTimeConstantSeconds == 0.0
                ? 1.0
                : 1.0 - Math.Exp(
                    -input.StepSeconds / _parameters.AnalyzerFilterTimeConstantSeconds);
        double filteredOxygen = stateBefore.FilteredOxygenDryMoleFraction +
            analyzerFilterTimeConstant *
            (analyzerSampledOxygen - stateBefore.FilteredOxygenDryMoleFraction);
        // The new sample is stamped at the end of the step, and the controller sees the filtered
        // value as it stood one analyzer delay earlier.
        double analyzerAfter = stateBefore.ElapsedTimeSeconds + input.StepSeconds;
        double delayedAnalyzerTime = analyzerAfter -
            _parameters.AnalyzerMeasurementDelaySeconds;
        // Trimming uses the same delayed target as the lookup, so the history keeps one sample at
        // or before that time for interpolation to bracket.
        ImmutableArray<OxygenAnalyzerSample> analyzerHistory = AppendBoundedHistory(
            stateBefore.AnalyzerHistory,
            new OxygenAnalyzerSample(analyzerAfter, filteredOxygen),
            delayedAnalyzerTime);
        // With zero delay the target equals the newest sample's time, so the measurement is the
        // filtered value itself. Until enough history exists, the oldest sample's value is held.
        double measuredOxygen = InterpolateDelayedMeasurement(
            analyzerHistory,
            delayedAnalyzerTime);

        // Trim acts only when both switches are on. Otherwise the applied trim and the stored
        // integral are zero, so re-enabling starts the integral from zero.
        bool trimControlActive = input.AirGasAutomaticEnabled && input.OxygenTrimEnabled;
        // A positive error means measured oxygen is below setpoint, which pushes the trim, and so
        // the lambda, upward.
        double controlError = input.OxygenSetpointFraction - measuredOxygen;
        double integralTrimBeforeAntiWindup = 0.0;
        double appliedTrim = 0.0;
        bool handoffGuardprotected = false;
        if (trimControlActive)
        {
            // The stored integral is clamped first, so a state built under wider limits cannot
            // start outside the current range.
            double integralBefore = Math.Clamp(
                stateBefore.OxygenTrimIntegral,
                _parameters.OxygenTrimMinimum,
                _parameters.OxygenTrimMaximum);
            double integral = Math.Clamp(
                integralBefore + _parameters.OxygenTrimIntegralGainPerSecond *
                controlError * input.StepSeconds,
                _parameters.OxygenTrimMinimum,
                _parameters.OxygenTrimMaximum);
            double proportional = _parameters.OxygenTrimProportionalGain * controlError;
            double unclamped = proportional + integral;
            // This is conditional anti-windup: when the sum already exceeds a limit and the error
            // pushes further that way, the integral keeps its previous value. For example, with
            // limits ±0.2, proportional gain 1, error 0.3 and prior integral 0.1, the sum exceeds
            // 0.2 with positive error, so the integral stays 0.1 and the output clamps to 0.2.
            bool satisfies = unclamped > _parameters.OxygenTrimMaximum &&
                controlError > 0.0 ||
                unclamped < _parameters.OxygenTrimMinimum &&
                controlError < 0.0;
            integralTrimBeforeAntiWindup = satisfies ? integralBefore : integral;
            double unclampedAfterHandoffGuard =
                proportional + integralTrimBeforeAntiWindup;
            appliedTrim = Math.Clamp(
                unclampedAfterHandoffGuard,
                _parameters.OxygenTrimMinimum,
                _parameters.OxygenTrimMaximum);
            // The saturated flag is raised whenever the final clamp changed the value, including
            // steps where the integral was not frozen.
            handoffGuardprotected =
                appliedTrim != unclampedAfterHandoffGuard;
        }

        // The trim is added to the base lambda, and a non-positive or non-finite result aborts the
        // step instead of reaching the solver.
        double solverLambda = input.BaseLambdaCommand + appliedTrim;
        if (!double.IsFinite(solverLambda) || solverLambda <= 0.0)
        {
            throw new InvalidOperationException(
                "The base lambda plus bounded oxygen trim must remain finite and greater than zero.");
        }

        // The next state carries the chosen integral rather than the tentative one, so a step that
        // froze the integral does not pass the tentative update to later steps.
        FlueGasMeasurementState stateAfter = FlueGasMeasurementState.CreateNext(
            analyzerAfter,
            filteredOxygen,
            integralTrimBeforeAntiWindup,
            analyzerHistory);

        return new FlueGasMeasurementResult(
            rawOxygenDryMoleFraction: oxygenDryMoleFraction,
            rawCarbonDioxideDryMoleFraction: carbonDioxideDryMoleFraction,
            measuredOxygenDryMoleFraction: measuredOxygen,
            oxygenSetpointFraction: input.OxygenSetpointFraction,
            oxygenErrorFraction: controlError,
            oxygenTrimIntegral: integralTrimBeforeAntiWindup,
            oxygenTrimOutput: appliedTrim,
            oxygenTrimSaturated: handoffGuardprotected,
            oxygenTrimEnabled: input.OxygenTrimEnabled,
            airGasAutomaticEnabled: input.AirGasAutomaticEnabled,
            coupledAirTrimAuthority: trimControlActive,
            baseLambdaCommand: input.BaseLambdaCommand,
            appliedLambdaCommand: solverLambda,
            flows: flow,
            stateAfter: stateAfter);
    }

    /// <summary>
    /// Returns the history value at the target time by linear interpolation, holding the first or
    /// last value outside the recorded span. The array must be non-empty and in ascending time
    /// order, as AppendBoundedHistory keeps it.
    /// </summary>
    private static double InterpolateDelayedMeasurement(
        ImmutableArray<OxygenAnalyzerSample> history,
        double targetTimeSeconds)
    {
        if (targetTimeSeconds <= history[0].ElapsedTimeSeconds)
        {
            return history[0].FilteredOxygenDryMoleFraction;
        }

        if (targetTimeSeconds >= history[^1].ElapsedTimeSeconds)
        {
            return history[^1].FilteredOxygenDryMoleFraction;
        }

        // The loop is reached only when the target lies strictly inside the span. The first sample
        // at or after the target therefore has a neighbour strictly before it, so the span is
        // positive. For example, samples (1 s, 0.04) and (2 s, 0.06) with target 1.5 s give 0.05.
        for (int index = 1; index < history.Length; index++)
        {
            OxygenAnalyzerSample later = history[index];
            if (later.ElapsedTimeSeconds < targetTimeSeconds)
            {
                continue;
            }

            OxygenAnalyzerSample earlier = history[index - 1];
            double span = later.ElapsedTimeSeconds - earlier.ElapsedTimeSeconds;
            double fraction = (targetTimeSeconds - earlier.ElapsedTimeSeconds) / span;
            return earlier.FilteredOxygenDryMoleFraction + fraction *
                (later.FilteredOxygenDryMoleFraction - earlier.FilteredOxygenDryMoleFraction);
        }

        throw new InvalidOperationException("Delayed oxygen measurement history is not bracketed.");
    }

    /// <summary>
    /// Appends the new sample after dropping samples that can no longer bracket the target time.
    /// This keeps the history at roughly the delay divided by the step size instead of growing
    /// every step.
    /// </summary>
    private static ImmutableArray<OxygenAnalyzerSample> AppendBoundedHistory(
        ImmutableArray<OxygenAnalyzerSample> history,
        OxygenAnalyzerSample sample,
        double targetTimeSeconds)
    {
        // Skips each sample whose successor is still at or before the target, keeping the last one
        // at or before it. For example, times 0, 1, 2, 3 with target 1.5 keep 1, 2, 3 before the
        // new sample is added. An empty history keeps nothing and yields only the new sample.
        int firstRetained = 0;
        while (firstRetained + 1 < history.Length &&
               history[firstRetained + 1].ElapsedTimeSeconds <= targetTimeSeconds)
        {
            firstRetained++;
        }

        int retainedCount = history.Length - firstRetained;
        OxygenAnalyzerSample[] bounded = new OxygenAnalyzerSample[retainedCount + 1];
        history.AsSpan(firstRetained, retainedCount).CopyTo(bounded);
        bounded[^1] = sample;
        // Wraps the new array without copying it; the array is referenced nowhere else, so the
        // returned history cannot be changed through it.
        return ImmutableCollectionsMarshal.AsImmutableArray(bounded);
    }
}
