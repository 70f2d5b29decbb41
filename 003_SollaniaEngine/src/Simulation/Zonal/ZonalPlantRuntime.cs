/*
 * Runs one macro step of the zonal boiler plant as a two-phase transaction: an evaluation builds a
 * candidate from the confirmed state, and only the candidate's commit closure moves that state
 * forward. EvaluateCore does the step in a fixed order: feedwater supply and pump, combustion,
 * furnace zone 1, an iterated steam-water/safety/process-valve coupling, heat recovery and stack,
 * the integrated steam path, energy and efficiency bookkeeping. In the air/gas path,
 * EvaluateAirGas wraps EvaluateAirGasCore. That is a fixed-point loop over a 17-node gas
 * temperature boundary that calls EvaluateCore on each pass. If it stalls, a retry seeded from the
 * confirmed boundary and a solve in flow coordinates follow. Committed air/gas boundaries, the
 * Jacobian, recovery energy buffers and the step index carry from one step to the next. Each
 * candidate must be validated and committed once, against the step index it was built at.
 */
using System.Collections.Immutable;
using Sollania.Contracts.Thermal;
using Sollania.Contracts.Zonal;
using Sollania.Engine.Simulation.Zonal.State;
using Sollania.Engine.Simulation.Zonal;
using Sollania.Engine.Simulation.Zonal.AirGasNetwork;
using Sollania.Engine.Simulation.Zonal.SteamOutlet;
using Sollania.Engine.Simulation.Zonal.Coupling;
using Sollania.Engine.Simulation.Zonal.Combustion;
using Sollania.Engine.Simulation.Zonal.Efficiency;
using Sollania.Engine.Simulation.Zonal.Exhaust;
using Sollania.Engine.Simulation.Zonal.Recovery;
using Sollania.Engine.Simulation.Zonal.Safety;
using Sollania.Engine.Simulation.Zonal.Streams;
using Sollania.Engine.Simulation.Zonal.Zones;
using Sollania.Engine.Simulation.Zonal.Attemperation;
using Sollania.Engine.Simulation.Zonal.Feedwater;
using Sollania.Engine.Simulation.Zonal.SteamPath;
using Sollania.Engine.Simulation.Zonal.Thermodynamics;
using Sollania.Engine.Validation;

namespace Sollania.Engine.Simulation.Zonal;

/// <summary>Coordinates bagasse combustion, zone 1, steam-water, stack recovery, and the integrated steam path.</summary>
public sealed class ZonalPlantRuntime
{
    /// <summary>
    /// Jacobian kept from the accelerator of the last committed air/gas step, or null when that
    /// step had no exhaust flow; a later solve reuses it only when numerical history is asked for
    /// and the parameters object is the same instance.
    /// </summary>
    private double[,]? _confirmedAirGasJacobian;
    /// <summary>
    /// The two confirmed boundaries before the current confirmed one, newest first. They feed
    /// first- or second-order extrapolation of the next seed and are reset to null whenever a
    /// commit uses a different parameters instance.
    /// </summary>
    private AirGasThermalBoundary? _previousAirGasBoundary, _olderAirGasBoundary;
    /// <summary>
    /// Last committed air/gas result. Its thermal boundary seeds later solves, and once it is set,
    /// prescribed-air evaluation is refused.
    /// </summary>
    private ZonalAirGasResult? _confirmedAirGas;
    /// <summary>
    /// Parameters instance that the confirmed result was solved with; every reuse of air/gas
    /// history is gated by reference equality with this object, not by value equality.
    /// </summary>
    private AirGasNetworkParameters? _confirmedAirGasParameters;

    /// <summary>
    /// The specific heat is the fixed liquid value handed to the feedwater recovery stream. The
    /// tolerance is used for two things: snapping a tiny reconstructed air temperature drop back to
    /// the inlet value, and as the feedwater enthalpy-flow bound in the steam loop's
    /// hydraulic-point check.
    /// </summary>
    private const double FeedwaterSpecificHeatKjPerKgKelvin = 4.186, CombustionAirTemperatureReconstructionToleranceKelvin = 1e-9;
    private readonly ZonalPlantConfiguration _configuration;
    private readonly CombustionSource _combustion;
    private readonly DynamicReleaseEfficiencyModel _dynamicReleaseEfficiency;
    private readonly FurnaceCoupledExchangeKernel _furnaceZone1;
    private readonly SteamWaterCoupledSystem _steamWater;
    private readonly HeatRecoveryStackSystem _recoveryAndStack;
    private readonly IntegratedSteamPathRuntime _steamPath;
    private readonly DirectBoilerEfficiencyWindow _directBoilerEfficiencyWindow;
    /// <summary>
    /// Recovery and stack thermal state; replaced only in the commit closure with the StateOut of
    /// the evaluated step.
    /// </summary>
    private HeatRecoveryStackSystemState _recoveryAndStackState;
    /// <summary>
    /// Waterwalls-metal and envelope node state of furnace zone 1; the envelope temperature also
    /// seeds node 7 of a cold air/gas boundary.
    /// </summary>
    private FurnaceCoupledExchangeState _furnaceZone1State;
    /// <summary>
    /// Energy recovered by the economizer and air preheater but not yet applied, held as kJ buffers
    /// that later steps draw down. The air/gas path requires the combustion-air buffer to be zero.
    /// </summary>
    private RecoveryFeedbackState _recoveryFeedbackState;
    private DynamicReleaseEfficiencyState _dynamicReleaseEfficiencyState;
    /// <summary>
    /// Starts at the furnace envelope temperature and, after each commit, holds that step's
    /// combustion gas outlet temperature; it is an input to the dynamic release-efficiency model.
    /// </summary>
    private double _confirmedThermalReadinessTemperatureKelvin;
    /// <summary>
    /// Running sum of each committed step's StepResidualEnergyKj from the plant energy balance.
    /// </summary>
    private double _accumulatedGlobalResidualEnergyKj;
    /// <summary>
    /// Count of committed steps. It serves as the candidate revision checked in ValidateCommit, and
    /// multiplied by the macro step it gives the simulation time passed to the steam path.
    /// </summary>
    private long _stepIndex;

    /// <summary>
    /// Measurement-derived offset between L3 and fixed-point burner lambda.
    /// </summary>
    private double _oxygenTrimAdditiveCorrection;
    /// <summary>
    /// Feedwater kernels created lazily on first use, plus a one-entry memo of the last tank
    /// preview and its time step for PrepareFeedwaterTank.
    /// </summary>
    private LocalFeedwaterSourceKernel? _localFeedwater; private FeedwaterTankKernel? _feedwaterTank; private FeedwaterTankPreview? _tankPreview; private double _tankPreviewDt; private FeedwaterManifoldKernel? _feedwaterPump; private DrumSteamCondenserSupply? _condenserSupply; private FeedwaterAttemperationKernel? _attemperator;

    /// <summary>Fixture hook: receives each flow/temperature trial, its scaled residual (null on failure) and a diagnostic.</summary>
    internal Action<double[], double[]?, string>? AirGasFlowTrialObserved { get; set; }

    /// <summary>
    /// Fallback solve with six unknowns: the bagasse and gas branch air flows plus four gas
    /// temperatures (collector, recovery outlet, induced-draft outlet, stack top). At fixed flows
    /// the temperatures are relaxed by plain substitution. The flows are then found by
    /// scan-and-bisect when one burner is open, or by a two-variable Newton search when both are. A
    /// found point is re-solved through EvaluateAirGasCore; otherwise the given failed result comes
    /// back with the summed evaluation count.
    /// </summary>
    private ZonalAirGasEvaluation EvaluateAirGasInFlowCoordinates(ZonalPlantStepInput input, AirGasNetworkParameters parameters, AirGasCouplingOptions options, AirGasActuatorPositions actuators, double pressure, AirGasThermalBoundary? seed, ZonalAirGasEvaluation failed)
    {
        // Needs a seed boundary and at least one open burner branch; with both openings at zero
        // there are no flows to search.
        if (seed is null || (actuators.BagasseOpening == 0 && actuators.GasOpening == 0)) return failed;
        // One network solve at the seed boundary gives the starting flows. The operating point's
        // last argument is NetFuelGasTransfer evaluated at zero air flow and inlet temperature.
        var network = new AirGasNetworkSolver(parameters).Solve(seed, new AirGasOperatingPoint(actuators.ForcedDraftSpeed, actuators.InducedDraftSpeed, actuators.BagasseOpening, actuators.GasOpening,
            _combustion.NetFuelGasTransfer(new AirFedCombustionInput(input.BaseFuelMassFlowKgPerSecond, input.AssistFuelMassFlowKgPerSecond, new(0, input.CombustionAirInletTemperatureKelvin), new(0, input.CombustionAirInletTemperatureKelvin), input.BaseFuelMoistureMassFraction, input.AssistFuelMoistureMassFraction))));
        if (!network.IsUsable) return failed;
        // Unknown vector: indices 0 and 1 are branch air flows in kg/s, and indices 2 to 5 are the
        // four temperatures read from the seed.
        var x = new[] { network.Flow.BagasseKgPerSecond, network.Flow.GasKgPerSecond,
            seed.At(AirGasNode.Collector).TemperatureKelvin, seed.At(AirGasNode.RecoveryOutlet).TemperatureKelvin,
            seed.At(AirGasNode.InducedDraftOutlet).TemperatureKelvin, seed.At(AirGasNode.StackTop).TemperatureKelvin };
        // Flow residuals are expressed in percent of max(1, starting flow). For example, a
        // starting bagasse flow of 4 kg/s with closure 4.02 gives 100 × 0.02 / 4 = 0.5.
        var bScale = Math.Max(1, x[0]); var gScale = Math.Max(1, x[1]);
        // Starts from the count already spent by the failed attempt; every inner core call adds
        // its own thermal evaluations.
        var evaluations = failed.ThermalEvaluations;
        (double[]? Value, AirGasThermalBoundary? Boundary) Evaluate(double[] value)
        {
            // A trial with a non-finite or negative entry, or a temperature outside 200–2500 K, is
            // treated as a failed evaluation without calling the core.
            if (value.Any(v => !double.IsFinite(v) || v < 0) || value.Skip(2).Any(t => t is < 200 or > 2500))
                return (null, null);
            // Rebuilds all 17 node states from the seed and overwrites the temperatures: nodes 4–6
            // share value[2], nodes 12 and 13 share value[3], nodes 14 and 15 share value[4], and
            // node 16 takes value[5].
            var states = Enumerable.Range(0, 17).Select(i => seed.At((AirGasNode)i)).ToArray();
            for (var i = 4; i <= 6; i++) states[i] = states[i] with { TemperatureKelvin = value[2] };
            states[12] = states[12] with { TemperatureKelvin = value[3] }; states[13] = states[12];
            states[14] = states[14] with { TemperatureKelvin = value[4] }; states[15] = states[14];
            states[16] = states[16] with { TemperatureKelvin = value[5] };
            // Runs one core pass with the trial flows prescribed and no numerical history. That
            // pass always returns a NoConvergence trial that carries the rebuilt target boundary
            // and the network's closure flow.
            var r = EvaluateAirGasCore(input, parameters, options, actuators, pressure, new(pressure, states), false, 0, new(value[0], value[1]));
            evaluations += r.ThermalEvaluations;
            // Without a target boundary or closure flow the trial fails; the observer still sees
            // the trial vector with a null residual and the status text.
            if (r.NumericalBoundary is null || r.NumericalClosureFlow is null) { AirGasFlowTrialObserved?.Invoke(value, null, $"{r.Status}: {r.Diagnostic}"); return (null, null); }
            // Residuals are defined as target minus trial, scaled percent for the flows and Kelvin
            // for the temperatures, so adding a temperature residual to the trial is one
            // substitution step.
            var f = new[] { 100 * (r.NumericalClosureFlow.Value.BagasseKgPerSecond - value[0]) / bScale, 100 * (r.NumericalClosureFlow.Value.GasKgPerSecond - value[1]) / gScale,
                r.NumericalBoundary.At(AirGasNode.Collector).TemperatureKelvin - value[2], r.NumericalBoundary.At(AirGasNode.RecoveryOutlet).TemperatureKelvin - value[3],
                r.NumericalBoundary.At(AirGasNode.InducedDraftOutlet).TemperatureKelvin - value[4], r.NumericalBoundary.At(AirGasNode.StackTop).TemperatureKelvin - value[5] };
            AirGasFlowTrialObserved?.Invoke(value, f, "");
            return (f, r.NumericalBoundary);
        }
        (double[]? Value, AirGasThermalBoundary? Boundary) At(double mass, ref int active)
        {
            var y = (double[])x.Clone(); y[active] = mass;
            for (var i = 0; i < 12; i++) { var e = Evaluate(y); if (e.Value is null) return e; if (e.Value.Skip(2).Max(Math.Abs) <= 1e-7) return e; for (var j = 2; j < y.Length; j++) y[j] += e.Value[j]; }
            return (null, null);
        }
        (double[]? Value, AirGasThermalBoundary? Boundary) Through(double bagasse, double gas)
        { var y = (double[])x.Clone(); y[0] = bagasse; y[1] = gas; for (var i = 0; i < 12; i++) { var e = Evaluate(y); if (e.Value is null) return e; if (e.Value.Skip(2).Max(Math.Abs) <= 1e-7) return e; for (var j = 2; j < y.Length; j++) y[j] += e.Value[j]; } return (null, null); }
        // Exactly one burner open: a one-dimensional root search on that branch's flow residual.
        if ((actuators.BagasseOpening == 0) != (actuators.GasOpening == 0))
        {
            // Index 0 (bagasse) is searched when its opening is positive, otherwise index 1 (gas).
            int active = actuators.BagasseOpening > 0 ? 0 : 1; double? root = null, rootValue = null;
            // One budget of 48 bisection halvings shared by every bracket the scan finds.
            var remaining = 48;
            // Scans multiples of the starting flow; with 3 kg/s the trials run 1.5, 2.25, 2.7, …
            // up to 4.5 kg/s.
            foreach (var f in new[] { .5, .75, .9, .95, .99, 1.0, 1.01, 1.05, 1.10, 1.25, 1.50 })
            {
                // A trial whose temperature relaxation fails is skipped without updating the
                // bracket, so the next successful point is compared with the last successful one.
                var test = x[active] * f; var (value, boundary) = At(test, ref active); if (value is null) continue;
                // On a flow residual of at most 1e-7, the result is re-solved from that boundary
                // through the ordinary unprescribed path, which alone can yield a committable
                // candidate.
                if (Math.Abs(value[active]) <= 1e-7) return EvaluateAirGasCore(input, parameters, options, actuators, pressure, boundary, false, evaluations);
                // A sign change between two consecutive successful scan points brackets a root;
                // bisection runs between them.
                if (rootValue is { } left && root is { } low && Math.Sign(left) != Math.Sign(value[active]))
                {
                    var high = test;
                    while (remaining-- > 0)
                    {
                        var mid = .5 * (low + high);
                        var (midValue, midBoundary) = At(mid, ref active);
                        // A failed midpoint abandons this bracket, and scanning resumes with the
                        // next multiple.
                        if (midValue is null) break;
                        if (Math.Abs(midValue[active]) <= 1e-7) return EvaluateAirGasCore(input, parameters, options, actuators, pressure, midBoundary, false, evaluations);
                        // Keeps the half interval whose ends still differ in sign; low always
                        // shares the sign of left.
                        if (Math.Sign(midValue[active]) == Math.Sign(left)) low = mid; else high = mid;
                    }
                }
                (root, rootValue) = (test, value[active]);
            }
        }
        else
        {
            // Both burners open: Newton's method on the two scaled flow residuals, each trial's
            // temperatures relaxed by Through.
            var (baggs, gas) = (x[0], x[1]); var (value, boundary) = Through(baggs, gas);
            // At most 24 Newton iterations; the loop also ends when the current point fails.
            for (int it = 0; it < 24 && value is not null; it++)
            {
                var residual = Math.Max(Math.Abs(value[0]), Math.Abs(value[1]));
                if (residual <= 1e-7) return EvaluateAirGasCore(input, parameters, options, actuators, pressure, boundary, false, evaluations);
                // Forward-difference step of 1e-4 × max(1, flow); for 5 kg/s that is 5e-4 kg/s.
                var hb = 1e-4 * Math.Max(1, baggs);
                var hg = 1e-4 * Math.Max(1, gas);
                var (bagValue, bagBoundary) = Through(baggs + hb, gas);
                var (gasValue, gasBoundary) = Through(baggs, gas + hg);
                if (bagValue is null || gasValue is null) break;
                // Jacobian entries: the row is the residual (0 bagasse, 1 gas) and the column is
                // the perturbed flow.
                var j11 = (bagValue[0] - value[0]) / hb;
                var j21 = (bagValue[1] - value[1]) / hb;
                var j12 = (gasValue[0] - value[0]) / hg;
                var j22 = (gasValue[1] - value[1]) / hg;
                var det = j11 * j22 - j12 * j21;
                // A non-finite or near-zero determinant leaves the 2×2 system unsolvable, so the
                // search stops.
                if (!double.IsFinite(det) || Math.Abs(det) is <= 1e-12) break;
                // Cramer's rule for J·Δ = −f, giving the full Newton step for both flows.
                var deltaBagasse = (-j22 * value[0] + j12 * value[1]) / det;
                var deltaGas = (j21 * value[0] - j11 * value[1]) / det;
                var accepted = false;
                // Backtracking line search: step factors 1, 1/2, …, 1/4096. The first trial with
                // finite, non-negative flows that lowers the larger flow residual is accepted.
                for (int line = 0; line <= 12; line++)
                {
                    var factor = Math.ScaleB(1, -line);
                    var nextBagasse = baggs + factor * deltaBagasse;
                    var nextGas = gas + factor * deltaGas;
                    if (!double.IsFinite(nextBagasse) || !double.IsFinite(nextGas) || nextBagasse < 0 || nextGas < 0) continue;
                    var (nextValue, nextBoundary) = Through(nextBagasse, nextGas);
                    if (nextValue is not null && Math.Max(Math.Abs(nextValue[0]), Math.Abs(nextValue[1])) < residual)
                    {
                        (baggs, gas, value, boundary, accepted) = (nextBagasse, nextGas, nextValue, nextBoundary, true);
                        break;
                    }
                }
                // No factor reduced the residual, so further Newton steps from here are not
                // attempted.
                if (!accepted) break;
            }
        }
        // No root found: the caller's failed result is returned with the total evaluation count.
        return failed with { ThermalEvaluations = evaluations };
    }

    /// <summary>Fixture hook: evaluation, temperature correction, air-preheater energy residual, accelerator step scale, step time in microseconds and per-node temperature corrections.</summary>
    internal Action<int, double, double, double, double, double[]>? AirGasIterationObserved { get; set; }

    /// <summary>
    /// Exposes the last committed air/gas result, or null before the first air/gas commit.
    /// </summary>
    internal ZonalAirGasResult? ConfirmedAirGas => _confirmedAirGas;

    /// <summary>
    /// Entry point for the coupled air/gas step. A first attempt uses stored numerical history. The
    /// fallback solves are tried only when it fails to converge and at least 24 outer iterations
    /// are allowed. Evaluation counts chain through every attempt.
    /// </summary>
    internal ZonalAirGasEvaluation EvaluateAirGas(ZonalPlantStepInput input, AirGasNetworkParameters parameters, AirGasCouplingOptions options, AirGasActuatorPositions actuators, double ambientPressurePa, AirGasThermalBoundary? initialGuess = null)
    {
        var first = EvaluateAirGasCore(input, parameters, options, actuators, ambientPressurePa, initialGuess, true, 0);
        // The confirmed-boundary retries apply only without a caller guess and only when the
        // confirmed result was solved with this exact parameters instance; the retries run without
        // numerical history.
        if (first.Status == AirGasCoupledStatus.NoConvergence && options.MaximumIterations >= 24 && initialGuess is null && ReferenceEquals(parameters, _confirmedAirGasParameters) && _confirmedAirGas is not null)
        {
            // Retry from the confirmed boundary, then from that boundary at intake temperature.
            first = EvaluateAirGasCore(input, parameters, options, actuators, ambientPressurePa, _confirmedAirGas.ThermalBoundary, false, first.ThermalEvaluations);
            if (first.Status != AirGasCoupledStatus.NoConvergence) return first;
            // Same confirmed boundary with every node temperature reset to the intake temperature,
            // keeping each node's gas properties.
            var intakeStates = Enumerable.Range(0, 17).Select(i => _confirmedAirGas.ThermalBoundary.At((AirGasNode)i) with { TemperatureKelvin = input.CombustionAirInletTemperatureKelvin }).ToArray();
            first = EvaluateAirGasCore(input, parameters, options, actuators, ambientPressurePa, new AirGasThermalBoundary(ambientPressurePa, intakeStates), false, first.ThermalEvaluations);
            return first.Status == AirGasCoupledStatus.NoConvergence
                ? EvaluateAirGasInFlowCoordinates(input, parameters, options, actuators, ambientPressurePa, _confirmedAirGas.ThermalBoundary, first)
                : first;
        }
        // Outside the retry case the flow-coordinate fallback is seeded, in order of preference,
        // from the caller's guess, the confirmed boundary, or the last numerical boundary of the
        // failed attempt.
        return first.Status == AirGasCoupledStatus.NoConvergence && options.MaximumIterations >= 24
            ? EvaluateAirGasInFlowCoordinates(input, parameters, options, actuators, ambientPressurePa, initialGuess ?? _confirmedAirGas?.ThermalBoundary ?? first.NumericalBoundary, first)
            : first;
    }

    /// <summary>
    /// Outer fixed-point loop over the 17-node thermal boundary. Each pass solves the network
    /// flows, fan powers and combustion chemistry, runs EvaluateCore for a full plant step, and
    /// maps its temperatures into a target boundary. The pass is accepted when target and trial
    /// agree and the flow and energy residuals meet the tolerances; otherwise an accelerator
    /// proposes the next boundary. With prescribedFlow it returns after one thermal evaluation as a
    /// numerical trial for EvaluateAirGasInFlowCoordinates.
    /// </summary>
    private ZonalAirGasEvaluation EvaluateAirGasCore(ZonalPlantStepInput input, AirGasNetworkParameters parameters, AirGasCouplingOptions options, AirGasActuatorPositions actuators, double ambientPressurePa, AirGasThermalBoundary? initialGuess, bool useNumericalHistory, int evaluationOffset, AirGasFlowGuess? prescribedFlow = null)
    {
        ArgumentNullException.ThrowIfNull(input);
        ArgumentNullException.ThrowIfNull(parameters);
        ArgumentNullException.ThrowIfNull(options);
        // Throws for invalid option values before any state is read.
        options.Validate();
        var economizerFirst = _configuration.HeatRecovery.SeriesOrder == HeatRecoverySeriesOrder.EconomizerThenAirPreheater;
        // The network topology and the thermal recovery chain must order economizer and air
        // preheater the same way, since boundary node 11 is read from whichever exchanger comes
        // first.
        if (parameters.Topology.EconomizerFirst != economizerFirst) throw new ArgumentException("Aerodynamic and thermal recovery orders must match.", nameof(parameters));
        // The commit of an air/gas step forces the combustion-air buffer to zero, so any stored
        // preheat energy from prescribed-air steps would be lost; the check refuses that.
        if (_recoveryFeedbackState.CombustionAirEnergyKj != 0) throw new InvalidOperationException("An existing numerical air buffer cannot be discarded. Initialize a consistent L3 runtime before the L4 cut.");
        var ambient = input.CombustionAirInletTemperatureKelvin;
        // Exact double equality: the intake temperature must be the configured ambient value
        // itself.
        if (ambient != _configuration.Environment.AmbientTemperatureKelvin) throw new ArgumentException("The L3 atmospheric intake and thermal environment must share one ambient temperature.", nameof(input));
        // Exact equality between Pa and 1000 × the configured kPa; a rounded value is rejected.
        if (ambientPressurePa != 1000 * _configuration.Environment.AtmosphericPressureKpaAbsolute) throw new ArgumentException("Air/gas and water/steam must share the configured atmospheric pressure datum.", nameof(ambientPressurePa));
        var fuelInput = new AirFedCombustionInput(input.BaseFuelMassFlowKgPerSecond, input.AssistFuelMassFlowKgPerSecond, new(0, ambient), new(0, ambient), input.BaseFuelMoistureMassFraction, input.AssistFuelMoistureMassFraction);
        // Release efficiencies are fixed once from the confirmed state for the whole outer loop,
        // so every pass burns with the same efficiencies.
        var dynamicEfficiency = _dynamicReleaseEfficiency.Evaluate(_configuration.Numerics.MacroStepSeconds, _confirmedThermalReadinessTemperatureKelvin, _combustion.ChemicalReference(fuelInput), _dynamicReleaseEfficiencyState);
        var efficiencies = new FuelReleaseEfficiencies(dynamicEfficiency.BaseFuel.DynamicReleaseEfficiency, dynamicEfficiency.AssistFuel.DynamicReleaseEfficiency);
        // Combustion with 1 kg/s of dry air and no fuel. Its outlet gives the air composition and
        // the per-kg/s ambient air enthalpy flow used below.
        var dryAir = _combustion.EvaluateAirFed(new AirFedCombustionInput(0, 0, new(1, ambient), new(0, ambient), null, null), new(0, 0)).Result.GasOut;
        var dryState = StateAt(dryAir.Composition, ambient);
        // Cold boundary: nodes 0–6 are dry air at ambient; node 7 is at the furnace envelope
        // temperature, nodes 14–16 at the stack shell temperature and nodes 8–13 at ambient, all
        // with air properties.
        var coldStates = Enumerable.Range(0, 17).Select(i => i < 7 ? dryState : StateAt(dryAir.Composition, i == 7 ? _furnaceZone1State.Envelope.TemperatureKelvin : i >= 14 ? _recoveryAndStackState.StackShell.TemperatureKelvin : _configuration.Environment.AmbientTemperatureKelvin)).ToArray();
        // Seed preference: caller guess, then the confirmed boundary of the same parameters
        // instance, then the cold boundary.
        var thermal = initialGuess ?? (ReferenceEquals(parameters, _confirmedAirGasParameters) ? _confirmedAirGas?.ThermalBoundary : null) ?? new AirGasThermalBoundary(ambientPressurePa, coldStates);
        var extrapolated = false;
        // Extrapolation needs both fans running, no caller guess, matching parameters, at least
        // one earlier confirmed boundary, and positive exhaust flow in the confirmed result.
        if (initialGuess is null && actuators.ForcedDraftSpeed > 0 && actuators.InducedDraftSpeed > 0 && ReferenceEquals(parameters, _confirmedAirGasParameters) && _previousAirGasBoundary is { } previousBoundary && _confirmedAirGas is { } confirmed && confirmed.Network.ExhaustMassFlowKgPerSecond > 0)
        {
            var current = AirGasFixedPointAccelerator.Read(confirmed.ThermalBoundary);
            var previous = AirGasFixedPointAccelerator.Read(previousBoundary);
            var older = _olderAirGasBoundary is null ? null : AirGasFixedPointAccelerator.Read(_olderAirGasBoundary);
            var accepted = true;
            for (int i = 0; i < current.Length; i++)
            {
                // The step is first order (current − previous) or, with three points, 2c − 3p + o.
                // For example, o = 500, p = 502 and c = 505 give 1010 − 1506 + 500 = 4, so the
                // entry moves to 509.
                var step = older is null ? current[i] - previous[i] : 2 * current[i] - 3 * previous[i] + older[i];
                // Any entry whose step exceeds 5 rejects the whole extrapolation. Entry 10 is only
                // kept above 1e-6, and all other entries are clamped to 200–2500.
                accepted &= Math.Abs(step) <= 5;
                current[i] = Math.Clamp(current[i] + step, i == 10 ? 1e-6 : 200, i == 10 ? double.MaxValue : 2500);
            }
            if (accepted)
            {
                thermal = AirGasFixedPointAccelerator.Boundary(ambientPressurePa, current, confirmed.ThermalBoundary);
                extrapolated = true;
            }
        }
        var topology = new AirGasNetworkSolver(parameters);
        // The confirmed flow warm-starts the network solve and is the reference for the first
        // relative flow residual.
        AirGasFlowGuess? previousFlow = ReferenceEquals(parameters, _confirmedAirGasParameters) ? _confirmedAirGas?.Network.Flow : null;
        var backgroundEnthalpyKwPerKgKelvin = _combustion.NetFuelGasTransfer(fuelInput);
        AirGasNetworkResult? network = null;
        // The accelerator gets the stored Jacobian only when history is requested and the
        // parameters instance matches; otherwise it starts empty.
        var acceleratorTrace = new AirGasFixedPointAccelerator(useNumericalHistory && ReferenceEquals(parameters, _confirmedAirGasParameters) ? _confirmedAirGasJacobian : null);
        var correction = double.PositiveInfinity; var apphResidual = double.PositiveInfinity;
        var airEnergyResidual = double.PositiveInfinity; var globalEnergyResidual = double.PositiveInfinity; var outerEvaluation = evaluationOffset;
        // Decrementing outer repeats an index without using up the limit: extrapolation fallback,
        // retracted invalid trials, and accelerator sampling or backtracking passes.
        // outerEvaluation counts every pass.
        for (int outer = 1; outer <= options.MaximumIterations; outer++)
        {
            outerEvaluation++;
            // Read before this pass; a sampling pass is never accepted as converged, even when its
            // residuals meet every tolerance.
            var sampling = acceleratorTrace.IsSamplingJacobian;
            var backtracking = sampling || acceleratorTrace.IsBacktracking;
            var evaluatedStates = Enumerable.Range(0, 17).Select(i => thermal.At((AirGasNode)i)).ToArray();
            // The two intake nodes are always reset to dry air at ambient, whatever the seed or
            // accelerator proposed.
            evaluatedStates[0] = evaluatedStates[1] = dryState;
            thermal = new AirGasThermalBoundary(ambientPressurePa, evaluatedStates);
            var operatingPoint = new AirGasOperatingPoint(actuators.ForcedDraftSpeed, actuators.InducedDraftSpeed, actuators.BagasseOpening, actuators.GasOpening, backgroundEnthalpyKwPerKgKelvin);
            if (prescribedFlow is { } prescribed)
            {
                // For a prescribed trial the chemistry is run with the given flows at the
                // collector temperature, so the node compositions are rebuilt (air for 0–6,
                // products for 7–16) before the flow trial.
                var trialInput = fuelInput with { BaseAir = new(prescribed.BagasseKgPerSecond, thermal.At(AirGasNode.Collector).TemperatureKelvin), AssistAir = new(prescribed.GasKgPerSecond, thermal.At(AirGasNode.Collector).TemperatureKelvin) };
                var trialChemistry = _combustion.EvaluateAirFed(trialInput, efficiencies);
                if (!trialChemistry.IsValid) return new(AirGasCoupledStatus.CombustionOutsideDomain, trialChemistry.Diagnostic, null, null);
                thermal = new(ambientPressurePa, Enumerable.Range(0, 17).Select(i => StateAt(i < 7 ? dryAir.Composition : trialChemistry.Result.GasOut.Composition, thermal.At((AirGasNode)i).TemperatureKelvin)).ToArray());
                network = topology.EvaluateFlowTrial(thermal, operatingPoint, prescribed);
            }
            else network = topology.Solve(thermal, operatingPoint, previousFlow);
            // An extrapolated first seed that yields no usable flow falls back
            // to the confirmed boundary.
            if ((!network.IsUsable || network.Flow.BagasseKgPerSecond < 0 || network.Flow.GasKgPerSecond < 0) && extrapolated && outer == 1)
            {
                // Drops the extrapolated seed and repeats the first pass from the confirmed
                // boundary.
                thermal = _confirmedAirGas!.ThermalBoundary;
                extrapolated = false;
                outer--;
            }
            else if (!(network.IsUsable || prescribedFlow.HasValue && network.Diagnostic == "Prescribed-flow numerical trial.") || network.Flow.BagasseKgPerSecond < 0 || network.Flow.GasKgPerSecond < 0)
            {
                // A negative or unusable flow is not an operating point.
                // Retract toward the proven guess without polluting the
                // numerical Jacobian history.
                if (!prescribedFlow.HasValue && acceleratorTrace.TryBacktrackInvalidTrial(out var retracted))
                {
                    thermal = AirGasFixedPointAccelerator.Boundary(ambientPressurePa, retracted, thermal);
                    outer--;
                }
                else return new(AirGasCoupledStatus.NetworkOutsideDomain, network.Diagnostic, null, network);
            }
            else
            {
                // Single throws unless the network reports exactly one component of each fan type.
                var fan = AirGasFanPower.From(network.Components.Single(c => c.Id == AirGasComponent.ForcedDraftFan), options.ForcedFanEfficiency, options.ForcedMotorEfficiency);
                var induced = AirGasFanPower.From(network.Components.Single(c => c.Id == AirGasComponent.InducedDraftFan), options.InducedFanEfficiency, options.InducedMotorEfficiency);
                // Total air drawn through the forced-draft fan, the sum of both burner branch
                // flows.
                var source = network.Flow.BagasseKgPerSecond + network.Flow.GasKgPerSecond;
                // Fan outlet air is built from the ambient enthalpy flow plus the forced fan shaft
                // power, so its temperature includes fan heating.
                var combustionOutlet = source * dryAir.EnthalpyFlowKw; var gasOut = AirGasMaterialStream.FromEnthalpy(source, combustionOutlet + fan.ShaftPowerKw, dryAir.Composition);
                if (gasOut is null) return new(AirGasCoupledStatus.ThermalFailure, "VTF outlet outside material domain.", null, network);
                // The chemistry sees air no colder than the fan outlet, even if the trial
                // collector temperature is lower.
                var chemistryCollectorTemperature = Math.Max(thermal.At(AirGasNode.Collector).TemperatureKelvin, gasOut.TemperatureKelvin);
                var trialInput = fuelInput with { BaseAir = new(network.Flow.BagasseKgPerSecond, chemistryCollectorTemperature), AssistAir = new(network.Flow.GasKgPerSecond, chemistryCollectorTemperature) };
                var chemistry = _combustion.EvaluateAirFed(trialInput, efficiencies);
                if (!chemistry.IsValid) return new(AirGasCoupledStatus.CombustionOutsideDomain, chemistry.Diagnostic, null, network) { CombustionDiagnostic = chemistry };
                var c = chemistry.Result;
                // Exhaust mass from the network and gas mass from the chemistry must agree to 1e-8
                // relative, with a floor of 1 kg/s.
                if (Math.Abs(network.ExhaustMassFlowKgPerSecond - c.GasOut.GasMassFlowKgPerSecond) > 1e-8 * Math.Max(1, network.ExhaustMassFlowKgPerSecond)) return new(AirGasCoupledStatus.CombustionOutsideDomain, "Network/combustion gas mass continuity failed.", null, network);
                // Heat the air preheater must add: the air's sensible enthalpy at the chemistry
                // temperature minus the ambient enthalpy flow and the fan shaft power, floored at
                // zero.
                var enthalpyToAir = Math.Max(0, c.AirSensibleEnthalpyPowerKw - combustionOutlet - fan.ShaftPowerKw);
                var recoveryAirTemperature = source > 0 ? gasOut.TemperatureKelvin : ambient;
                var heatedAirTemperature = chemistryCollectorTemperature;
                var deltaAirTemperature = heatedAirTemperature - recoveryAirTemperature;
                // Effective air heat capacity across the preheater. For example, 600 kW over 10
                // kg/s and 60 K gives 1.0 kJ/(kg·K). With no flow or a temperature change of 1e-7
                // K or less, the correlation at the inlet temperature is used instead.
                var effectiveAirHeatCapacity = Math.Abs(deltaAirTemperature) > 1e-7 && source > 0
                    ? enthalpyToAir / (source * deltaAirTemperature)
                    : _combustion.CalculateCombustionAirSpecificHeatCapacityKjPerKgKelvin(recoveryAirTemperature);
                var airGas = new AirGasThermalIteration(
                    ToThermalCombustion(c, ambient, heatedAirTemperature, enthalpyToAir),
                    dynamicEfficiency,
                    new(source, recoveryAirTemperature, effectiveAirHeatCapacity),
                    enthalpyToAir, combustionOutlet, fan.ElectricalPowerKw + induced.ElectricalPowerKw,
                    fan.MotorLossPowerKw + induced.MotorLossPowerKw, induced.ShaftPowerKw,
                    network.Nodes.Single(n => n.Id == AirGasNode.StackTop).AbsolutePressurePa / 1000);
                // A timestamp is taken only when an observer is attached; zero marks timing as
                // off.
                var activeClock = AirGasIterationObserved is null ? 0L : System.Diagnostics.Stopwatch.GetTimestamp();
                ZonalPlantStepCandidate plant;
                // Only these two exception types become a thermal-failure status; any other
                // exception from the plant step propagates.
                try { plant = EvaluateCore(input, airGas); } catch (Exception ex) when (ex is InvalidOperationException or ArgumentOutOfRangeException) { return new(AirGasCoupledStatus.ThermalFailure, ex.Message, null, network); }
                var activeStepMicroseconds = activeClock == 0 ? 0 : System.Diagnostics.Stopwatch.GetElapsedTime(activeClock).TotalMicroseconds;
                var result = plant.Result;
                // A clamp flagged IterationLimit in the recovery chain or the convective zone
                // means an inner solve did not finish, so the pass fails rather than iterating on
                // its result.
                if (result.RecoveryAndStack.Clamps.Concat(result.SteamWater.PredictorCorrector.ConvectiveZone.Clamps).Any(c => (c.Reason & ThermalClampReason.IterationLimit) != 0)) return new(AirGasCoupledStatus.ThermalFailure, "An inner thermal solver reached its iteration limit.", null, network);
                var target = BuildAirGasBoundary(result, c.GasOut.Composition, dryAir.Composition, recoveryAirTemperature, ambientPressurePa, ambient, thermal);
                // A prescribed trial returns straight away with the target boundary and the flow
                // the network would close to at that boundary; it carries no candidate.
                if (prescribedFlow.HasValue)
                {
                    var closure = topology.Solve(target, operatingPoint, prescribedFlow);
                    return new(AirGasCoupledStatus.NoConvergence, "Reduced numerical trial; never a physical candidate.", null, network) { NumericalBoundary = target, NumericalClosureFlow = closure.IsUsable ? closure.Flow : null, ThermalEvaluations = outerEvaluation };
                }
                // Largest absolute temperature change over all 17 nodes between the trial and
                // target boundaries.
                correction = Enumerable.Range(0, 17).Select(i => Math.Abs(target.At((AirGasNode)i).TemperatureKelvin - thermal.At((AirGasNode)i).TemperatureKelvin)).Max();
                // Relative change from the previous pass's flow, using max(1, |flow|). For
                // example, 10.0 versus 10.05 kg/s gives 0.05 / 10.0 = 0.005.
                apphResidual = previousFlow is null ? double.PositiveInfinity : Math.Max(Math.Abs(network.Flow.BagasseKgPerSecond - previousFlow.Value.BagasseKgPerSecond) / Math.Max(1, Math.Abs(network.Flow.BagasseKgPerSecond)), Math.Abs(network.Flow.GasKgPerSecond - previousFlow.Value.GasKgPerSecond) / Math.Max(1, Math.Abs(network.Flow.GasKgPerSecond)));
                // Heat the preheater actually hands to the air minus the heat this pass assumed
                // for it; it must vanish at a converged point.
                airEnergyResidual = result.RecoveryAndStack.HeatRecovery.AirPreheater.HeatToCombustionAirPendingApplicationPowerKw - enthalpyToAir;
                globalEnergyResidual = result.EnergyBalance.InstantaneousResidual.PowerKw;
                // Energy tolerances scale with released chemical power, the ambient air enthalpy
                // flow and fan electrical power, with a floor of 1 kW.
                var energyScale = Math.Max(1, c.ReleasedPowerKw + Math.Abs(combustionOutlet) + airGas.ElectricalPowerKw);
                var energyTol = Math.Max(_configuration.Numerics.UnitBalanceAbsoluteToleranceKw, options.EnergyRelativeTolerance * energyScale);
                // Changes in gas constant and heat-capacity ratio track composition changes
                // between passes.
                var lambdaResidual = Enumerable.Range(0, 17).Select(i => Math.Abs(target.At((AirGasNode)i).GasConstantJPerKgKelvin - thermal.At((AirGasNode)i).GasConstantJPerKgKelvin)).Max();
                var gammaResidual = Enumerable.Range(0, 17).Select(i => Math.Abs(target.At((AirGasNode)i).HeatCapacityRatio - thermal.At((AirGasNode)i).HeatCapacityRatio)).Max();
                AirGasIterationObserved?.Invoke(outerEvaluation, correction, airEnergyResidual, acceleratorTrace.StepScale, activeStepMicroseconds, Enumerable.Range(0, 17).Select(i => target.At((AirGasNode)i).TemperatureKelvin - thermal.At((AirGasNode)i).TemperatureKelvin).ToArray());
                // Once the temperatures and properties agree, the flow is re-solved at the target
                // boundary, seeded with this pass's flow. An unusable re-solve leaves the flow
                // residual infinite and blocks acceptance.
                if (!sampling && correction <= options.TemperatureToleranceKelvin && lambdaResidual <= 1e-6 && gammaResidual <= 1e-6)
                {
                    // Confirm the flow against the converged boundary before accepting it.
                    var confirmation = topology.Solve(target, new(actuators.ForcedDraftSpeed, actuators.InducedDraftSpeed, actuators.BagasseOpening, actuators.GasOpening, backgroundEnthalpyKwPerKgKelvin), network.Flow);
                    apphResidual = double.PositiveInfinity;
                    if (confirmation.IsUsable) apphResidual = Math.Max(Math.Abs(confirmation.Flow.BagasseKgPerSecond - network.Flow.BagasseKgPerSecond) / Math.Max(1, Math.Abs(network.Flow.BagasseKgPerSecond)), Math.Abs(confirmation.Flow.GasKgPerSecond - network.Flow.GasKgPerSecond) / Math.Max(1, Math.Abs(network.Flow.GasKgPerSecond)));
                }
                // Acceptance needs every criterion at once: no sampling, temperature and property
                // agreement, confirmed flow, preheater energy, and global energy balance.
                if (!sampling && correction <= options.TemperatureToleranceKelvin && lambdaResidual <= 1e-6 && gammaResidual <= 1e-6 && apphResidual <= options.RelativeFlowTolerance && Math.Abs(airEnergyResidual) <= options.EnergyRelativeTolerance * energyScale && Math.Abs(globalEnergyResidual) <= energyTol)
                {
                    // The combustion record is rebuilt with the adiabatic flame diagnostic, which
                    // is computed only for the accepted pass.
                    result = result with { Combustion = ToThermalCombustion(c, ambient, heatedAirTemperature, enthalpyToAir, true) };
                    var accepted = new ZonalAirGasResult(result, c, network, thermal, fan, induced, outerEvaluation, correction, apphResidual, airEnergyResidual);
                    // The commit runs only if the candidate is committed. It first validates the
                    // plant step against the runtime, then commits it and shifts the boundary
                    // history.
                    var candidate = new ZonalAirGasCandidate(this, accepted, runtime =>
                    {
                        runtime.ValidateCommit(plant);
                        // Commit the plant step and keep the accepted boundary
                        // as the seed of the next step.
                        var committed = accepted with { Plant = runtime.Commit(plant) with { Combustion = result.Combustion } };
                        // History shifts one place only when the parameters instance is unchanged;
                        // after a change, both older entries are cleared.
                        _olderAirGasBoundary = ReferenceEquals(parameters, _confirmedAirGasParameters) ? _previousAirGasBoundary : null;
                        _previousAirGasBoundary = ReferenceEquals(parameters, _confirmedAirGasParameters) ? _confirmedAirGas?.ThermalBoundary : null;
                        _confirmedAirGas = committed;
                        _confirmedAirGasParameters = parameters;
                        // A Jacobian from a pass with zero exhaust flow is not kept.
                        _confirmedAirGasJacobian = network.ExhaustMassFlowKgPerSecond > 0 ? acceleratorTrace.Jacobian : null;
                        return committed;
                    });
                    return new(AirGasCoupledStatus.Converged, "", candidate, network) { ThermalEvaluations = outerEvaluation };
                }
                // Accelerated fixed-point update; a flow without exhaust
                // restarts the accelerator.
                var x = AirGasFixedPointAccelerator.Read(thermal);
                var fx = AirGasFixedPointAccelerator.Read(target);
                var residual = new double[x.Length];
                for (int i = 0; i < x.Length; i++) residual[i] = fx[i] - x[i];
                // With zero exhaust flow the target is taken as is and the accelerator restarts
                // without history.
                if (network.ExhaustMassFlowKgPerSecond == 0) { thermal = target; acceleratorTrace = new(null); }
                else thermal = AirGasFixedPointAccelerator.Boundary(ambientPressurePa, acceleratorTrace.Next(x, residual), target);
                previousFlow = network.Flow;
                // Passes flagged for sampling or backtracking before evaluation do not use up the
                // iteration limit.
                if (backtracking) outer--;
            }
        }
        // Reports the final residuals. NumericalBoundary is the last proposed boundary, which can
        // seed the flow-coordinate fallback.
        return new(AirGasCoupledStatus.NoConvergence, $"Outer iteration limit; dT={correction:R} K, relative flow={apphResidual:R}, APH residual={airEnergyResidual:R} kW, global energy={globalEnergyResidual:R} kW. ", null, network) { ThermalEvaluations = outerEvaluation, NumericalBoundary = thermal };
    }

    /// <summary>
    /// Maps an air-fed combustion result into the thermal combustion record. The release fraction
    /// is released over chemical power (0 without chemical power). The two residuals check chemical
    /// = released + unreleased and released + air enthalpy = gas outlet enthalpy flow. The
    /// adiabatic flame temperature is computed only on request.
    /// </summary>
    private CombustionResult ToThermalCombustion(AirFedCombustionResult r, double ambient, double applied, double preheat, bool includeAdiabaticDiagnostic = false)
    {
        var referencePowerKw = _configuration.Numerics.MinimumBalanceReferencePowerKw;
        var gasOut = new HotGasStream(r.GasOut.MassFlowKgPerSecond, r.GasOut.TemperatureKelvin, r.GasOut.Composition, 0);
        return new CombustionResult(
            r.Fuels,
            r.ChemicalPowerKw > 0 ? r.ReleasedPowerKw / r.ChemicalPowerKw : 0,
            r.Fuels.Sum(f => f.MassFlowKgPerSecond),
            r.ChemicalPowerKw,
            r.ReleasedPowerKw,
            r.UnreleasedPowerKw,
            ambient,
            applied,
            preheat,
            r.AirSensibleEnthalpyPowerKw,
            r.Fuels.Sum(f => f.StoichiometricAirMassFlowKgPerSecond),
            r.ActualAirMassFlowKgPerSecond,
            r.TotalExcessAirRatio.GetValueOrDefault(),
            r.DryOxygenMoleFraction,
            r.Products,
            r.MassResidualKgPerSecond,
            ThermalResidual.FromPowerTerms(r.ChemicalPowerKw, r.ReleasedPowerKw + r.UnreleasedPowerKw, referencePowerKw),
            ThermalResidual.FromPowerTerms(r.ReleasedPowerKw + r.AirSensibleEnthalpyPowerKw, gasOut.EnthalpyFlowKw, referencePowerKw),
            includeAdiabaticDiagnostic ? CombustionSource.CalculateTheoreticalAdiabaticFlameTemperatureKelvin(gasOut, r.ChemicalPowerKw, r.AirSensibleEnthalpyPowerKw) : null,
            gasOut);
    }

    /// <summary>
    /// Maps a plant step result into the 17-node boundary: 0–1 ambient, 2–3 fan outlet, 4–6
    /// preheated air, 7 furnace zone 1 gas outlet, 8–9 final and primary superheater gas outlets,
    /// 10 convective zone outlet, 11 first recovery exchanger outlet, 12–13 recovery outlet, 14–15
    /// stack inlet, 16 stack outlet.
    /// </summary>
    private AirGasThermalBoundary BuildAirGasBoundary(ZonalPlantStepResult result, GasComposition gas, GasComposition air, double forcedOutlet, double pressure, double ambient, AirGasThermalBoundary previous)
    {
        var recovery = result.RecoveryAndStack.HeatRecovery;
        var convective = result.SteamWater.PredictorCorrector.ConvectiveZone;
        var economizerFirst = _configuration.HeatRecovery.SeriesOrder == HeatRecoverySeriesOrder.EconomizerThenAirPreheater;
        var preheatedAir = recovery.AirPreheater.AirOut.TemperatureKelvin;
        var temperatures = new[]
        {
            ambient, ambient, forcedOutlet, forcedOutlet, preheatedAir, preheatedAir, preheatedAir,
            result.FurnaceZone1.GasOut.TemperatureKelvin,
            convective.SuperheaterTrain.Final.GasOut.TemperatureKelvin,
            convective.SuperheaterTrain.Primary.GasOut.TemperatureKelvin,
            convective.GasOut.TemperatureKelvin,
            economizerFirst ? recovery.Economizer.GasOut.TemperatureKelvin : recovery.AirPreheater.GasOut.TemperatureKelvin,
            recovery.GasOut.TemperatureKelvin,
            recovery.GasOut.TemperatureKelvin,
            result.RecoveryAndStack.Stack.GasIn.TemperatureKelvin,
            result.RecoveryAndStack.Stack.GasIn.TemperatureKelvin,
            result.RecoveryAndStack.Stack.GasOut.TemperatureKelvin,
        };
        // With no combustion gas flow, gas-side nodes 7–16 keep the previous boundary's
        // temperatures instead of taking the exchangers' outlet values.
        if (result.Combustion.GasOut.MassFlowKgPerSecond == 0)
        {
            for (int i = 7; i < temperatures.Length; i++) temperatures[i] = previous.At((AirGasNode)i).TemperatureKelvin;
        }
        // Nodes 0–6 get air properties and nodes 7–16 get the combustion gas properties.
        return new(pressure, temperatures.Select((t, i) => StateAt(i < 7 ? air : gas, t)).ToArray());
    }

    /// <summary>
    /// Specific gas constant from the universal constant and species molar masses, per kg of the
    /// gaseous part. The heat capacity ratio is cp/(cp − R). For example, cp = 1005 and R = 287
    /// J/(kg·K) give 1005/718 ≈ 1.40.
    /// </summary>
    private static AirGasThermalState StateAt(GasComposition composition, double temperature)
    {
        var gasConstant = 8314.46261815324 / composition.GasMassFraction * (composition.CarbonDioxideMassFraction / 44.0095 + composition.WaterVaporMassFraction / 18.0153 + composition.NitrogenMassFraction / 28.0134 + composition.OxygenMassFraction / 31.9988 + composition.SulfurDioxideMassFraction / 64.064);
        var heatCapacity = ShomateIdealGasThermodynamics.GetMixtureSpecificHeatCapacityKjPerKgKelvin(composition, temperature) * 1000 / composition.GasMassFraction;
        return new(temperature, gasConstant, heatCapacity / (heatCapacity - gasConstant));
    }

    /// <summary>
    /// Validation errors are joined into one exception message as path: message lines. Both furnace
    /// nodes start at ambient temperature with the configured heat capacities, and the readiness
    /// temperature starts at the envelope temperature.
    /// </summary>
    public ZonalPlantRuntime(ZonalPlantConfiguration configuration)
    {
        ArgumentNullException.ThrowIfNull(configuration);
        var errors = ZonalConfigurationValidator.Validate(configuration);
        if (!errors.IsEmpty)
            throw new ArgumentException(string.Join(Environment.NewLine, errors.Select(error => error.Path + ": " + error.Message)), nameof(configuration));
        _configuration = configuration;
        _combustion = new CombustionSource(configuration.Combustion, configuration.Numerics.MinimumBalanceReferencePowerKw, configuration.Numerics.InactiveHotGasMassFlowKgPerSecond);
        _dynamicReleaseEfficiency = new DynamicReleaseEfficiencyModel(configuration.Combustion);
        _dynamicReleaseEfficiencyState = _dynamicReleaseEfficiency.CreateInitialState();
        _furnaceZone1 = new FurnaceCoupledExchangeKernel(new FurnaceCoupledExchangeParameters
        {
            WaterwallsEffectiveRadiativeExchangeAreaSquareMetres = configuration.FurnaceZone.WaterwallsEffectiveRadiativeExchangeAreaSquareMetres,
            EnvelopeEffectiveRadiativeExchangeAreaSquareMetres = configuration.FurnaceZone.EnvelopeEffectiveRadiativeExchangeAreaSquareMetres,
            WaterwallsGasConvectiveConductanceKwPerKelvin = configuration.FurnaceZone.WaterwallsGasConvectiveConductanceKwPerKelvin,
            EnvelopeGasConvectiveConductanceKwPerKelvin = configuration.FurnaceZone.EnvelopeGasConvectiveConductanceKwPerKelvin,
            WaterwallsMinimumApproachKelvin = configuration.FurnaceZone.WaterwallsMinimumApproachKelvin,
            WaterwallsMetalToWaterConductanceKwPerKelvin = configuration.FurnaceZone.WaterwallsMetalToWaterConductanceKwPerKelvin,
            EnvelopeLossConductanceKwPerKelvin = configuration.FurnaceZone.EnvelopeLossConductanceKwPerKelvin,
            AmbientTemperatureKelvin = configuration.Environment.AmbientTemperatureKelvin,
            MaximumFurnaceCouplingIterations = configuration.Numerics.MaximumFurnaceCouplingIterations,
            FurnaceCouplingRelativeTolerance = configuration.Numerics.FurnaceCouplingRelativeTolerance,
            UnitBalanceAbsoluteToleranceKw = configuration.Numerics.UnitBalanceAbsoluteToleranceKw,
            MinimumBalanceReferencePowerKw = configuration.Numerics.MinimumBalanceReferencePowerKw,
            MaximumInternalSubsteps = configuration.Numerics.MaximumInternalSubsteps,
        }, null);
        _furnaceZone1State = new FurnaceCoupledExchangeState(
            new ThermalNodeState(ThermalNodeId.WaterwallsMetal, configuration.FurnaceZone.WaterwallsMetalHeatCapacityKjPerKelvin, 0, configuration.Environment.AmbientTemperatureKelvin),
            new ThermalNodeState(ThermalNodeId.FurnaceEnvelope, configuration.FurnaceZone.EnvelopeHeatCapacityKjPerKelvin, 0, configuration.Environment.AmbientTemperatureKelvin));
        _confirmedThermalReadinessTemperatureKelvin = _furnaceZone1State.Envelope.TemperatureKelvin;
        _steamWater = new SteamWaterCoupledSystem(configuration);
        _recoveryAndStack = new HeatRecoveryStackSystem(configuration.HeatRecovery, configuration.Stack, configuration.Environment.AmbientTemperatureKelvin, configuration.Numerics.MinimumBalanceReferencePowerKw);
        _recoveryAndStackState = _recoveryAndStack.CreateInitialState();
        _steamPath = new IntegratedSteamPathRuntime(configuration, _steamWater.InventoryState);
        _directBoilerEfficiencyWindow = new DirectBoilerEfficiencyWindow(configuration.Numerics.MacroStepSeconds, configuration.Numerics.MinimumBalanceReferencePowerKw, 15);
        _recoveryFeedbackState = RecoveryFeedbackState.Empty;
    }

    /// <summary>
    /// Builds one plant step without touching committed state: validation, feedwater point,
    /// combustion, furnace zone 1, an iterated steam-water/dual-safety/process-valve coupling,
    /// recovery and stack, and the steam path. The energy, efficiency and tank bookkeeping follow.
    /// The returned candidate's closure commits every subsystem and advances the step index. Apart
    /// from the tank preview memo and lazily created kernels, fields change only inside that
    /// closure.
    /// </summary>
    private ZonalPlantStepCandidate EvaluateCore(ZonalPlantStepInput input, AirGasThermalIteration? airGas)
    {
        if (UsesDrumCondenser) CondenserSupply.BeginEvaluation();
        ArgumentNullException.ThrowIfNull(input); SaturatedWaterProperties.BeginMacroStep(); RequireNonNegativeFinite(input.BaseFuelMassFlowKgPerSecond, nameof(input.BaseFuelMassFlowKgPerSecond)); RequireNonNegativeFinite(input.AssistFuelMassFlowKgPerSecond, nameof(input.AssistFuelMassFlowKgPerSecond));
        RequirePositiveFinite(input.BaseFuelExcessAirRatio, nameof(input.BaseFuelExcessAirRatio)); RequirePositiveFinite(input.AssistFuelExcessAirRatio, nameof(input.AssistFuelExcessAirRatio));
        RequireOptionalMoistureFraction(input.BaseFuelMoistureMassFraction, nameof(input.BaseFuelMoistureMassFraction));
        RequireOptionalMoistureFraction(input.AssistFuelMoistureMassFraction, nameof(input.AssistFuelMoistureMassFraction));
        RequireNonNegativeFinite(input.RequestedBlowdownMassFlowKgPerSecond, nameof(input.RequestedBlowdownMassFlowKgPerSecond)); RequirePositiveFinite(input.CombustionAirInletTemperatureKelvin, nameof(input.CombustionAirInletTemperatureKelvin)); RequirePositiveFinite(input.FactoryBoundaryPressureKpaAbsolute, nameof(input.FactoryBoundaryPressureKpaAbsolute));
        // The factory boundary must stay at or below the configured maximum steam-water pressure.
        if (input.FactoryBoundaryPressureKpaAbsolute > _configuration.SteamWaterSystem.MaximumPressureKpaAbsolute) throw new ArgumentOutOfRangeException(nameof(input.FactoryBoundaryPressureKpaAbsolute), input.FactoryBoundaryPressureKpaAbsolute, "Factory-boundary pressure exceeds the configured IF97 domain.");

        var stepSeconds = _configuration.Numerics.MacroStepSeconds;
        // Feedwater may be preheated only up to saturation at the current drum pressure minus the
        // economizer subcooling margin, floored at 1 K.
        var saturationTemperatureBeforeKelvin = SaturatedWaterProperties.AtPressure(_steamWater.InventoryState.PressureKpaAbsolute).TemperatureKelvin;
        var maximumFeedwaterTemperatureKelvin = Math.Max(1, saturationTemperatureBeforeKelvin - _configuration.HeatRecovery.EconomizerSaturationSubcoolingMarginKelvin);
        // A non-finite tank selects the local source, which must not receive a tank boundary.
        var localSupply = UsesLocalFeedwater(input.UseFiniteFeedwaterTank);
        if (localSupply && input.TankBoundary != default) throw new InvalidOperationException("Local supply cannot consume a remote tank boundary.");
        // For local supply the preview's before and after states are both the current tank state,
        // with the remaining fields defaulted.
        var tankPreview = localSupply ? new(FeedwaterTank, FeedwaterTank.State, FeedwaterTank.State, default, default, default, default, default, 0, 0, stepSeconds) : PrepareFeedwaterTank(stepSeconds, input.TankBoundary.GetValueOrDefault());
        var tankSource = localSupply ? LocalFeedwater.Source : tankPreview.Source;
        var supplyInput = input.WaterSupply.AtBoundary(stepSeconds, _steamWater.InventoryState.PressureKpaAbsolute, tankSource);
        // The first hydraulic point has the spray branch closed; spray stays enabled only when no
        // drum condenser supplies the attemperator.
        var hydraulic = FeedwaterPump.Evaluate(supplyInput with { SprayOpening = 0, SprayEnabled = !UsesDrumCondenser && supplyInput.SprayEnabled });
        double feedwaterFlow = 0, rawFeedwaterTemperatureKelvin = 0, rawFeedwaterSpecificEnthalpyAtInventoryInletKjPerKg = 0;
        double feedwaterPreheatAppliedPowerKw = 0;
        double feedwaterSpecificEnthalpyAppliedKjPerKg = 0;
        double feedwaterTemperatureAppliedKelvin = 0;
        // Records a hydraulic point and derives the raw feedwater state and the applied preheat.
        // For example, 5 kg/s short of the enthalpy cap by 40 kJ/kg asks for 200 kW; a 1000 kJ
        // buffer over a 10 s step allows 100 kW, which raises the enthalpy by 20 kJ/kg.
        void AccumulateFeedwaterState(FeedwaterManifoldResult point)
        {
            hydraulic = point;
            feedwaterFlow = point.Hydraulics.Feedwater.MassFlowKgPerSecond;
            // With no feedwater flow the temperature is the source temperature capped 3 K below
            // saturation, since there is no pumped enthalpy to convert.
            rawFeedwaterTemperatureKelvin = feedwaterFlow > 0
                ? SeuIf97PrimitiveAdapter.EvaluateTemperatureFromPressureEnthalpy(supplyInput.DrumPressureKpaAbsolute, point.Thermodynamics.FeedwaterSpecificEnthalpyKjPerKg!.Value)
                : Math.Min(supplyInput.SourceTemperatureKelvin, saturationTemperatureBeforeKelvin - 3);
            rawFeedwaterSpecificEnthalpyAtInventoryInletKjPerKg = feedwaterFlow > 0
                ? point.Thermodynamics.FeedwaterSpecificEnthalpyKjPerKg!.Value
                : SaturatedWaterProperties.LiquidSpecificEnthalpyAtPressureAndTemperature(supplyInput.DrumPressureKpaAbsolute, rawFeedwaterTemperatureKelvin);
            var saturatedFeedwaterSpecificEnthalpyKjPerKg = SaturatedWaterProperties.LiquidSpecificEnthalpyAtPressureAndTemperature(supplyInput.DrumPressureKpaAbsolute, maximumFeedwaterTemperatureKelvin);
            var feedwaterPreheatDemandPowerKw = feedwaterFlow * Math.Max(0, saturatedFeedwaterSpecificEnthalpyKjPerKg - rawFeedwaterSpecificEnthalpyAtInventoryInletKjPerKg);
            feedwaterPreheatAppliedPowerKw = TakeBufferedPower(_recoveryFeedbackState.FeedwaterEnergyKj, stepSeconds, feedwaterPreheatDemandPowerKw);
            feedwaterSpecificEnthalpyAppliedKjPerKg = rawFeedwaterSpecificEnthalpyAtInventoryInletKjPerKg + (feedwaterFlow > 0 ? feedwaterPreheatAppliedPowerKw / feedwaterFlow : 0);
            feedwaterTemperatureAppliedKelvin = feedwaterFlow > 0 && feedwaterPreheatAppliedPowerKw > 0 ? SeuIf97PrimitiveAdapter.EvaluateTemperatureFromPressureEnthalpy(supplyInput.DrumPressureKpaAbsolute, feedwaterSpecificEnthalpyAppliedKjPerKg) : rawFeedwaterTemperatureKelvin;
        }
        AccumulateFeedwaterState(hydraulic);
        CombustionResult combustion; DynamicReleaseEfficiencyResult dynamicReleaseEfficiency; double dryAirTemperatureKelvin; double appliedCombustionAirHeatDemandPowerKw;
        // The air/gas path takes combustion, efficiency and preheat from the coupled iteration;
        // the prescribed-air path derives them from the excess-air ratios below.
        if (airGas is not null) { combustion = airGas.Combustion; dynamicReleaseEfficiency = airGas.DynamicEfficiency; appliedCombustionAirHeatDemandPowerKw = airGas.AppliedPreheatPowerKw; dryAirTemperatureKelvin = combustion.CombustionAirTemperatureKelvin; }
        else
        {
            var combustionReference = _combustion.EvaluateNominalReference(new CombustionSourceInput(input.BaseFuelMassFlowKgPerSecond, input.AssistFuelMassFlowKgPerSecond, input.BaseFuelExcessAirRatio, input.AssistFuelExcessAirRatio, input.CombustionAirInletTemperatureKelvin, input.CombustionAirInletTemperatureKelvin, input.BaseFuelMoistureMassFraction, input.AssistFuelMoistureMassFraction));
            var combustionAirSensiblePowerKw = _combustion.CalculateCombustionAirSensibleEnthalpyPowerKw(combustionReference.ActualAirMassFlowKgPerSecond, input.CombustionAirInletTemperatureKelvin);
            var maximumCombustionAirOutletTemperatureKelvin = _configuration.HeatRecovery.AirPreheaterMaximumOutletTemperatureKelvin;
            var maximumCombustionAirSensiblePowerKw = _combustion.CalculateCombustionAirSensibleEnthalpyPowerKw(combustionReference.ActualAirMassFlowKgPerSecond, maximumCombustionAirOutletTemperatureKelvin);
            // Only non-negative heat may warm air.
            var maximumCombustionAirHeatDemandPowerKw = Math.Max(0, maximumCombustionAirSensiblePowerKw - combustionAirSensiblePowerKw);
            // Preheat applied to the air is limited both by the buffered recovery energy and by
            // the heat needed to reach the preheater's maximum outlet temperature.
            appliedCombustionAirHeatDemandPowerKw = TakeBufferedPower(_recoveryFeedbackState.CombustionAirEnergyKj, stepSeconds, maximumCombustionAirHeatDemandPowerKw);
            dryAirTemperatureKelvin = input.CombustionAirInletTemperatureKelvin;
            if (combustionReference.ActualAirMassFlowKgPerSecond > 0)
            {
                dryAirTemperatureKelvin = _combustion.CalculateCombustionAirTemperatureKelvin(combustionReference.ActualAirMassFlowKgPerSecond, combustionAirSensiblePowerKw + appliedCombustionAirHeatDemandPowerKw);
                var temperatureRiseKelvin = input.CombustionAirInletTemperatureKelvin - dryAirTemperatureKelvin;
                // A reconstructed temperature at most 1e-9 K below the inlet is snapped back to
                // the inlet temperature.
                if (temperatureRiseKelvin > 0 && temperatureRiseKelvin <= CombustionAirTemperatureReconstructionToleranceKelvin) dryAirTemperatureKelvin = input.CombustionAirInletTemperatureKelvin;
            }
            dynamicReleaseEfficiency = _dynamicReleaseEfficiency.Evaluate(stepSeconds, _confirmedThermalReadinessTemperatureKelvin, combustionReference, _dynamicReleaseEfficiencyState);
            combustion = _combustion.Evaluate(new CombustionSourceInput(input.BaseFuelMassFlowKgPerSecond, input.AssistFuelMassFlowKgPerSecond, input.BaseFuelExcessAirRatio, input.AssistFuelExcessAirRatio, input.CombustionAirInletTemperatureKelvin, dryAirTemperatureKelvin, input.BaseFuelMoistureMassFraction, input.AssistFuelMoistureMassFraction), new(dynamicReleaseEfficiency.BaseFuel.DynamicReleaseEfficiency, dynamicReleaseEfficiency.AssistFuel.DynamicReleaseEfficiency));
        }
        // Exact equality: combustion and the efficiency transaction must report identical
        // chemical, released and unreleased powers.
        if (combustion.TotalChemicalPowerKw != dynamicReleaseEfficiency.TotalChemicalPowerKw || combustion.TotalReleasedPowerKw != dynamicReleaseEfficiency.TotalReleasedPowerKw || combustion.TotalUnreleasedPowerKw != dynamicReleaseEfficiency.TotalUnreleasedPowerKw) throw new InvalidOperationException("Productive combustion does not match the dynamic release-efficiency transaction.");
        var furnace = _furnaceZone1.Evaluate(new(stepSeconds, combustion.GasOut, _furnaceZone1State, _steamWater.InventoryState.TemperatureKelvin, double.MaxValue));

        // Preview boundary with zero process flow, used only to bound how much steam the drum can
        // give.
        var inventoryBoundary = new SteamWaterInventoryBoundary(0, feedwaterFlow, feedwaterTemperatureAppliedKelvin, input.RequestedBlowdownMassFlowKgPerSecond, feedwaterSpecificEnthalpyAppliedKjPerKg, stepSeconds, 0, 0);
        var maximumWithdrawalMassFlowKgPerSecond = _steamWater.GetMaximumWithdrawalMassFlowKgPerSecond(inventoryBoundary);
        var drumSafetyPreview = _steamPath.EvaluateDrumSafetyPreview(_steamWater.InventoryState, maximumWithdrawalMassFlowKgPerSecond, input.SafetyValveManualOverride, _stepIndex, _stepIndex * stepSeconds);
        // Initial process-flow guess: drum withdrawal capacity minus the drum safety valve's
        // delivered flow, floored at zero.
        var maximumProcessMassFlowKgPerSecond = Math.Max(0, maximumWithdrawalMassFlowKgPerSecond - drumSafetyPreview.DeliveredSafetyMassFlowKgPerSecond);
        // Zero-flow saturated vapour at drum pressure, used only to size the process valve's
        // capacity.
        var preSteamOutletPath = SteamStream.CreateSaturatedMixture(0, _steamWater.InventoryState.PressureKpaAbsolute, 1);
        var processValveCapacity = _steamPath.EvaluateSteamOutletCapacity(preSteamOutletPath, input.ProcessValveOpening);
        var dualSafety = _steamPath.EvaluateDualSafety(_steamWater.InventoryState, preSteamOutletPath, maximumWithdrawalMassFlowKgPerSecond, maximumProcessMassFlowKgPerSecond, 0, processValveCapacity.CapacityMassFlowKgPerSecond, input.SafetyValveManualOverride, input.SuperheaterSafetyValveManualOverride, _stepIndex, _stepIndex * stepSeconds);
        var processMassFlowKgPerSecond = dualSafety.PostDrumMassFlowKgPerSecond;

        SteamWaterCoupledSystemResult? steamWater = null; DualSafetyBoundaryResult? finalDualSafety = null; SteamOutletResult? finalSteamOutlet = null;
        double supplyResidual = double.NaN; double processSupplyResidual = double.NaN; double finalPostDrumMassFlowKgPerSecond = double.NaN; double finalProcessMassFlowKgPerSecond = double.NaN;
        Exception? lastSteamOutletFailure = null;
        var previousConvectiveSteamFlowKgPerSecond = double.NaN;
        var previousProcessMassFlowKgPerSecond = double.NaN;
        // The drum-state-dependent local pump/attemperator point is part of
        // this algebraic transaction and is refreshed inside the same loop.
        for (int iteration = 0; iteration < _configuration.Numerics.MaximumSteamOutletCouplingIterations; iteration++)
        {
            maximumWithdrawalMassFlowKgPerSecond = _steamWater.GetMaximumWithdrawalMassFlowKgPerSecond(new(0, feedwaterFlow, feedwaterTemperatureAppliedKelvin, input.RequestedBlowdownMassFlowKgPerSecond, feedwaterSpecificEnthalpyAppliedKjPerKg, stepSeconds, 0, 0));
            drumSafetyPreview = _steamPath.EvaluateDrumSafetyPreview(_steamWater.InventoryState, maximumWithdrawalMassFlowKgPerSecond, input.SafetyValveManualOverride, _stepIndex, _stepIndex * stepSeconds);
            var inventoryInput = new SteamWaterInventoryBoundary(processMassFlowKgPerSecond, feedwaterFlow, feedwaterTemperatureAppliedKelvin, input.RequestedBlowdownMassFlowKgPerSecond, feedwaterSpecificEnthalpyAppliedKjPerKg, stepSeconds, drumSafetyPreview.DeliveredSafetyMassFlowKgPerSecond, 0);
            steamWater = _steamWater.Evaluate(furnace.GasOut, furnace.MetalToWaterPowerKw, inventoryInput, double.MaxValue, steam =>
                UsesDrumCondenser
                    ? CondenserSupply.Evaluate(steam, hydraulic, supplyInput, feedwaterSpecificEnthalpyAppliedKjPerKg, Math.Max(0, Math.Min(maximumWithdrawalMassFlowKgPerSecond, _steamWater.InventoryState.VaporMassKg / stepSeconds) - drumSafetyPreview.DeliveredSafetyMassFlowKgPerSecond - steam.MassFlowKgPerSecond))
                    : Attemperator.Evaluate(steam, supplyInput));
            var superheaterSteamOut = steamWater.PredictorCorrector.ConvectiveZone.SuperheaterTrain.Final.SteamOut;
            var finalSuperheatAttemperator = steamWater.PredictorCorrector.ConvectiveZone.SuperheaterTrain.Attemperator;
            var coupledSuppliedFeedwater = steamWater.PredictorCorrector.ConvectiveZone.SuperheaterTrain.WaterSupply.Feedwater;
            // A stale hydraulic point can carry the previous inlet enthalpy;
            // the loop only converges once the supplied feedwater matches the
            // point used for the inventory.
            var hydraulicPointIsCurrent = Math.Abs(feedwaterFlow - coupledSuppliedFeedwater.Hydraulics.Feedwater.MassFlowKgPerSecond) <= 1e-10
                && (feedwaterFlow == 0
                    || Math.Abs(feedwaterFlow * (rawFeedwaterSpecificEnthalpyAtInventoryInletKjPerKg - coupledSuppliedFeedwater.Thermodynamics.FeedwaterSpecificEnthalpyKjPerKg!.Value)) <= CombustionAirTemperatureReconstructionToleranceKelvin);
            // Withdrawal headroom left after the dry steam actually extracted this pass.
            var safetyCheckMassFlowKgPerSecond = maximumWithdrawalMassFlowKgPerSecond - steamWater.Inventory.DrySteamExtractionMassFlowKgPerSecond;

            var safetyCheck = _steamPath.EvaluateDualSafety(_steamWater.InventoryState, superheaterSteamOut,
                safetyCheckMassFlowKgPerSecond, superheaterSteamOut.MassFlowKgPerSecond,
                finalSuperheatAttemperator.AdmittedWaterMassFlowKgPerSecond, superheaterSteamOut.MassFlowKgPerSecond,
                input.SafetyValveManualOverride, input.SuperheaterSafetyValveManualOverride, _stepIndex, _stepIndex * stepSeconds);
            SteamOutletResult steamOutlet;
            // If the outlet cannot be resolved while process steam is delivered, the next trial is
            // the superheater safety flow plus half the delivered flow minus the admitted spray.
            // For example, 0 + 4 − 0.5 = 3.5 kg/s. Secant history is cleared and the pass is
            // discarded. With no delivered flow the exception propagates.
            try
            {
                steamOutlet = _steamPath.EvaluateSteamOutlet(superheaterSteamOut, safetyCheck.DeliveredProcessMassFlowKgPerSecond,
                    input.ProcessValveOpening, input.FactoryBoundaryPressureKpaAbsolute, _stepIndex, _stepIndex * stepSeconds);
            }
            catch (Exception ex) when ((ex is HeaderWaterSteamStateResolutionException or SteamOutletCouplingException) && safetyCheck.DeliveredProcessMassFlowKgPerSecond > 0)
            {
                lastSteamOutletFailure = ex;
                previousConvectiveSteamFlowKgPerSecond = double.NaN;
                processMassFlowKgPerSecond = Math.Max(0, safetyCheck.SuperheaterSafety.DeliveredSafetyMassFlowKgPerSecond
                    + .5 * safetyCheck.DeliveredProcessMassFlowKgPerSecond
                    - finalSuperheatAttemperator.AdmittedWaterMassFlowKgPerSecond);
                AccumulateFeedwaterState(coupledSuppliedFeedwater);
                steamWater = null;
                finalDualSafety = null;
                finalSteamOutlet = null;
                continue;
            }
            // Safety is re-evaluated with the header's actual inlet flow as the requested process
            // flow.
            var finalSafetyCheck = _steamPath.EvaluateDualSafety(_steamWater.InventoryState, superheaterSteamOut,
                safetyCheckMassFlowKgPerSecond, superheaterSteamOut.MassFlowKgPerSecond,
                finalSuperheatAttemperator.AdmittedWaterMassFlowKgPerSecond, steamOutlet.HeaderInletMassFlowKgPerSecond,
                input.SafetyValveManualOverride, input.SuperheaterSafetyValveManualOverride, _stepIndex, _stepIndex * stepSeconds);

            var superheaterFlowTolerance = FlowCouplingTolerance(finalSafetyCheck.PostDrumMassFlowKgPerSecond);
            var processFlowTolerance = FlowCouplingTolerance(finalSafetyCheck.DeliveredProcessMassFlowKgPerSecond);
            supplyResidual = superheaterSteamOut.MassFlowKgPerSecond - finalSafetyCheck.PostSuperheaterMassFlowKgPerSecond;
            processSupplyResidual = steamOutlet.HeaderInletMassFlowKgPerSecond - finalSafetyCheck.DeliveredProcessMassFlowKgPerSecond;
            finalPostDrumMassFlowKgPerSecond = superheaterSteamOut.MassFlowKgPerSecond;
            finalProcessMassFlowKgPerSecond = finalSafetyCheck.PostDrumMassFlowKgPerSecond;
            // Converged only when the hydraulic point is current, superheater outflow matches the
            // post-superheater flow, and the header inlet matches both the delivered and the
            // requested process flow.
            if (hydraulicPointIsCurrent && Math.Abs(superheaterSteamOut.MassFlowKgPerSecond - finalSafetyCheck.PostSuperheaterMassFlowKgPerSecond) <= superheaterFlowTolerance
                && Math.Abs(steamOutlet.HeaderInletMassFlowKgPerSecond - finalSafetyCheck.DeliveredProcessMassFlowKgPerSecond) <= processFlowTolerance
                && Math.Abs(steamOutlet.HeaderInletMassFlowKgPerSecond - finalSafetyCheck.Input.RequestedProcessMassFlowKgPerSecond) <= processFlowTolerance)
            {
                finalDualSafety = finalSafetyCheck;
                finalSteamOutlet = steamOutlet;
                break;
            }
            var residual = superheaterSteamOut.MassFlowKgPerSecond - finalSafetyCheck.PostSuperheaterMassFlowKgPerSecond;
            // The first pass jumps to the post-drum flow of the safety check; later passes
            // subtract the residual from the trial flow.
            var newProcessMassFlowKgPerSecond = iteration == 0 ? finalSafetyCheck.PostDrumMassFlowKgPerSecond : processMassFlowKgPerSecond - residual;
            // With a drum condenser, prefer a bounded secant step over the
            // plain residual update.
            if (UsesDrumCondenser && hydraulicPointIsCurrent && double.IsFinite(previousConvectiveSteamFlowKgPerSecond))
            {
                var dFlow = residual - previousConvectiveSteamFlowKgPerSecond;
                if (Math.Abs(dFlow) > 1e-14)
                {
                    var secant = processMassFlowKgPerSecond - residual * (processMassFlowKgPerSecond - previousProcessMassFlowKgPerSecond) / dFlow;
                    var maxProcessMassFlow = Math.Max(0, maximumWithdrawalMassFlowKgPerSecond - drumSafetyPreview.DeliveredSafetyMassFlowKgPerSecond);
                    if (double.IsFinite(secant) && secant >= 0 && secant <= maxProcessMassFlow && Math.Abs(secant - processMassFlowKgPerSecond) <= 2 * Math.Abs(newProcessMassFlowKgPerSecond - processMassFlowKgPerSecond))
                        newProcessMassFlowKgPerSecond = secant;
                }
            }
            previousProcessMassFlowKgPerSecond = processMassFlowKgPerSecond;
            previousConvectiveSteamFlowKgPerSecond = residual;
            // The trial stays between zero and the withdrawal capacity after drum safety. The
            // feedwater point is refreshed from this pass, and the results are cleared so that
            // hitting the limit ends in the throw below.
            processMassFlowKgPerSecond = Math.Clamp(newProcessMassFlowKgPerSecond, 0, Math.Max(0, maximumWithdrawalMassFlowKgPerSecond - drumSafetyPreview.DeliveredSafetyMassFlowKgPerSecond));
            AccumulateFeedwaterState(coupledSuppliedFeedwater);
            steamWater = null;
            finalDualSafety = null;
            finalSteamOutlet = null;
        }
        if (steamWater is null || finalDualSafety is null || finalSteamOutlet is null)
            throw new InvalidOperationException($"Steam-water/dual-safety/process-valve coupling did not converge after {_configuration.Numerics.MaximumSteamOutletCouplingIterations} iterations at step {_stepIndex}; q={processMassFlowKgPerSecond:R} kg/s, actual={finalPostDrumMassFlowKgPerSecond:R} kg/s, target={finalProcessMassFlowKgPerSecond:R} kg/s, postDrumResidual={supplyResidual:R} kg/s, processResidual={processSupplyResidual:R} kg/s, lastOutletFailure={lastSteamOutletFailure?.Message ?? "none"}.");

        // The recovery stream uses the raw, not preheated, feedwater temperature, the fixed liquid
        // specific heat, and saturation at the drum pressure after the step.
        var inventoryAfter = steamWater.Inventory.StateAfter;
        var drumSaturationTemperatureKelvin = SaturatedWaterProperties.AtPressure(inventoryAfter.PressureKpaAbsolute).TemperatureKelvin;
        var feedwaterRecovery = new FeedwaterRecoveryStream(
            feedwaterFlow,
            rawFeedwaterTemperatureKelvin,
            FeedwaterSpecificHeatKjPerKgKelvin,
            inventoryAfter.PressureKpaAbsolute,
            drumSaturationTemperatureKelvin,
            double.MaxValue);
        // Preheater inlet air comes from the air/gas iteration, or else from the actual air flow
        // at the inlet temperature and its heat capacity.
        var combustionAirRecovery = airGas?.AirAtPreheaterInlet ?? new(combustion.ActualAirMassFlowKgPerSecond, input.CombustionAirInletTemperatureKelvin, _combustion.CalculateCombustionAirSpecificHeatCapacityKjPerKgKelvin(input.CombustionAirInletTemperatureKelvin));
        var recoveryAndStack = _recoveryAndStack.Evaluate(
            _configuration.Numerics.MacroStepSeconds,
            steamWater.PredictorCorrector.ConvectiveZone.GasOut,
            feedwaterRecovery,
            combustionAirRecovery,
            _recoveryAndStackState,
            airGas?.InducedFanHeatPowerKw ?? 0);
        var steamPath = _steamPath.Evaluate(new IntegratedSteamPathInput(
            steamWater,
            finalDualSafety,
            combustion,
            recoveryAndStack,
            input.ProcessValveOpening,
            input.FactoryBoundaryPressureKpaAbsolute,
            input.SafetyValveManualOverride,
            input.SuperheaterSafetyValveManualOverride,
            input.AirGasAutomaticEnabled,
            input.OxygenTrimEnabled,
            feedwaterFlow,
            steamWater.Inventory.Boundary.FeedwaterTemperatureKelvin,
            input.BaseFuelExcessAirRatio,
            input.AssistFuelExcessAirRatio,
            _stepIndex,
            _stepIndex * stepSeconds,
            airGas?.StackPressureKpaAbsolute ?? _configuration.Environment.AtmosphericPressureKpaAbsolute), finalSteamOutlet);

        // Pending recovery powers fill the buffers that later steps draw from. In the air/gas path
        // the preheater heat is matched inside the coupled iteration, so the air buffer is set to
        // zero.
        var heatRecoveredToFeedwaterPowerKw = recoveryAndStack.HeatRecovery.Economizer.HeatToFeedwaterPendingApplicationPowerKw;
        var recoveredCombustionAirPowerKw = recoveryAndStack.HeatRecovery.AirPreheater.HeatToCombustionAirPendingApplicationPowerKw;
        var feedbackStateBefore = _recoveryFeedbackState;
        var feedbackStateAfter = new RecoveryFeedbackState(
            AdvanceBufferedEnergy(feedbackStateBefore.FeedwaterEnergyKj, heatRecoveredToFeedwaterPowerKw, feedwaterPreheatAppliedPowerKw, stepSeconds),
            airGas is null ? AdvanceBufferedEnergy(feedbackStateBefore.CombustionAirEnergyKj, recoveredCombustionAirPowerKw, appliedCombustionAirHeatDemandPowerKw, stepSeconds) : 0);
        // Average power stored into or drawn from the two buffers over the step, counted in the
        // plant energy balance.
        var recoveryStateDeltaPowerKw = (feedbackStateAfter.FeedwaterEnergyKj + feedbackStateAfter.CombustionAirEnergyKj
            - feedbackStateBefore.FeedwaterEnergyKj - feedbackStateBefore.CombustionAirEnergyKj) / stepSeconds;
        // The first result is built with the accumulated residual before the step only to obtain
        // this step's residual energy; the second carries the updated total.
        var accumulatedGlobalResidualEnergyKjBefore = _accumulatedGlobalResidualEnergyKj;
        var result = new ZonalPlantStepResult(
            combustion,
            dynamicReleaseEfficiency,
            furnace,
            steamWater,
            recoveryAndStack,
            steamPath,
            feedwaterPreheatAppliedPowerKw,
            appliedCombustionAirHeatDemandPowerKw,
            recoveryStateDeltaPowerKw,
            feedbackStateAfter,
            rawFeedwaterTemperatureKelvin,
            rawFeedwaterSpecificEnthalpyAtInventoryInletKjPerKg,
            steamWater.Inventory.Boundary.FeedwaterTemperatureKelvin,
            dryAirTemperatureKelvin,
            accumulatedGlobalResidualEnergyKjBefore,
            _configuration.Numerics.MinimumBalanceReferencePowerKw,
            _configuration.Numerics.MacroStepSeconds,
            airGas);
        var accumulatedGlobalResidualEnergyKjAfter = _accumulatedGlobalResidualEnergyKj + result.EnergyBalance.StepResidualEnergyKj;
        result = new ZonalPlantStepResult(
            combustion,
            dynamicReleaseEfficiency,
            furnace,
            steamWater,
            recoveryAndStack,
            steamPath,
            feedwaterPreheatAppliedPowerKw,
            appliedCombustionAirHeatDemandPowerKw,
            recoveryStateDeltaPowerKw,
            feedbackStateAfter,
            rawFeedwaterTemperatureKelvin,
            rawFeedwaterSpecificEnthalpyAtInventoryInletKjPerKg,
            steamWater.Inventory.Boundary.FeedwaterTemperatureKelvin,
            dryAirTemperatureKelvin,
            accumulatedGlobalResidualEnergyKjAfter,
            _configuration.Numerics.MinimumBalanceReferencePowerKw,
            _configuration.Numerics.MacroStepSeconds,
            airGas);

        // Downstream enthalpy equals the raw feedwater enthalpy with a drum condenser. Otherwise
        // it is the flow-weighted mix of superheater inlet steam at raw enthalpy and the
        // attemperator water, per unit of superheater outlet flow.
        var rawHydra = rawFeedwaterSpecificEnthalpyAtInventoryInletKjPerKg;
        var attemp = steamPath.SuperheaterTrain.Attemperator;
        var downstreamEnthalpy = UsesDrumCondenser ? rawHydra : steamPath.SuperheaterTrain.SteamOut.MassFlowKgPerSecond > 0 ? (steamPath.SuperheaterTrain.SteamIn.MassFlowKgPerSecond * rawHydra + attemp.WaterEnthalpyFlowKw) / steamPath.SuperheaterTrain.SteamOut.MassFlowKgPerSecond : rawHydra;
        var preparedDirectEfficiency = _directBoilerEfficiencyWindow.PrepareAppend(
            stepSeconds,
            steamPath.DualSafety.DeliveredProcessMassFlowKgPerSecond,
            steamPath.SuperheaterTrain.Final.SteamOut.SpecificEnthalpyKjPerKg,
            rawHydra,
            steamWater.Inventory.AppliedBlowdownMassFlowKgPerSecond,
            steamWater.Inventory.BlowdownEnthalpyFlowKw,
            combustion.TotalChemicalPowerKw);
        // Useful energy is reduced by step × delivered process flow × (downstream − raw enthalpy).
        // For example, 10 s × 8 kg/s × 5 kJ/kg = 400 kJ.
        preparedDirectEfficiency = preparedDirectEfficiency with
        {
            UsefulEnergyKj = preparedDirectEfficiency.UsefulEnergyKj
                - stepSeconds * steamPath.DualSafety.DeliveredProcessMassFlowKgPerSecond
                    * (downstreamEnthalpy - rawHydra),
        };
        // A finite tank is finished with the total pumped mass over the step; local supply reuses
        // the preview with zero flows.
        var suppliedFeedwater = steamPath.SuperheaterTrain.WaterSupply.Feedwater;
        var tankResult = localSupply ? new(tankPreview, tankPreview.Before, default, 0, 0, 0) : FeedwaterTank.Finish(in tankPreview,
            stepSeconds * suppliedFeedwater.Hydraulics.TotalMassFlowKgPerSecond);
        // An economizer inlet temperature is reported only while feedwater flows.
        double? feedwaterTemperature = feedwaterFlow > 0 ? rawFeedwaterTemperatureKelvin : default;
        FeedwaterSourceSnapshot source;
        if (localSupply) source = LocalFeedwater.Describe(stepSeconds, suppliedFeedwater, feedwaterTemperature);
        else source = new()
        {
            Kind = FeedwaterSourceKind.FiniteTank, StepSeconds = stepSeconds,
            SupplyPressureKpaAbsolute = tankSource.PressureKpaAbsolute,
            MixtureTemperatureKelvin = tankSource.TemperatureKelvin,
            MixtureSpecificEnthalpyKjPerKg = tankSource.SpecificEnthalpyKjPerKg,
            MixtureSolidsPpm = tankSource.SolidsMassFraction * 1_000_000,
            SuctionPressureKpaAbsolute = suppliedFeedwater.Hydraulics.SuctionPressureKpaAbsolute,
            TotalMassFlowKgPerSecond = suppliedFeedwater.Hydraulics.TotalMassFlowKgPerSecond,
            EconomizerInletTemperatureKelvin = feedwaterTemperature,
        };
        result = result with { FeedwaterTank = tankResult, FeedwaterSource = source };
        // Commit order: tank, pump, steam-water, steam path and efficiency window first, then the
        // accumulators and the thermal, feedback and release-efficiency states. Oxygen trim is
        // stored only when the flue-gas measurement has trim authority, otherwise zero.
        // Incrementing the step index makes every other candidate stale.
        return new(this, _stepIndex, result, () =>
        {
            if (!localSupply) FeedwaterTank.Commit(in tankResult);
            CommitFeedwaterPump(steamPath.SuperheaterTrain.WaterSupply.Feedwater);
            _steamWater.Commit(steamWater);
            _steamPath.Commit(steamPath);
            var directEfficiency = _directBoilerEfficiencyWindow.CommitPreparedAppend(
                preparedDirectEfficiency);
            _accumulatedGlobalResidualEnergyKj = accumulatedGlobalResidualEnergyKjAfter;
            _recoveryAndStackState = recoveryAndStack.StateOut;
            _furnaceZone1State = furnace.StateOut;
            _recoveryFeedbackState = feedbackStateAfter;
            _oxygenTrimAdditiveCorrection = steamPath.FlueGasMeasurement.CoupledAirTrimAuthority ? steamPath.FlueGasMeasurement.OxygenTrimOutput : 0;
            result = result with { DirectBoilerEfficiency = directEfficiency };
            _dynamicReleaseEfficiencyState = dynamicReleaseEfficiency.StateAfter;
            _confirmedThermalReadinessTemperatureKelvin = combustion.GasOut.TemperatureKelvin;
            _stepIndex++;
            return result;
        });
    }

    /// <summary>
    /// Power drawn from a buffer over one step, limited by capacity. For example, 500 kJ over 10 s
    /// gives 50 kW against an 80 kW capacity, so 50 kW. Negative inputs count as zero.
    /// </summary>
    private static double TakeBufferedPower(double bufferedEnergyKj, double stepSeconds, double applicationCapacityKw)
        => Math.Min(Math.Max(0d, bufferedEnergyKj) / stepSeconds, Math.Max(0d, applicationCapacityKw));

    /// <summary>
    /// Buffer after one step, floored at zero. For example, 500 + (60 − 50) × 10 = 600 kJ.
    /// </summary>
    private static double AdvanceBufferedEnergy(double bufferedEnergyKj, double recoveredPowerKw, double appliedPowerKw, double stepSeconds)
        => Math.Max(0d, bufferedEnergyKj + (recoveredPowerKw - appliedPowerKw) * stepSeconds);

    private double FlowCouplingTolerance(double reference)
        => SteamPathCouplingTolerance.Calculate(_configuration.Numerics.SteamOutletCouplingRelativeTolerance, reference);

    /// <summary>
    /// Commanded over stoichiometric air, clamped to the configured range. For example, 12 over 8
    /// kg/s gives 1.5. With essentially no stoichiometric demand the minimum is returned.
    /// </summary>
    private static double CalculateManualExcessAirRatio(double commandedAirMassFlowKgPerSecond, double stoichiometricAirMassFlowKgPerSecond, double minimum, double maximum)
    {
        if (stoichiometricAirMassFlowKgPerSecond <= 1e-12) return minimum;
        return System.Math.Clamp(commandedAirMassFlowKgPerSecond / stoichiometricAirMassFlowKgPerSecond, minimum, maximum);
    }

    private static void RequireNonNegativeFinite(double value, string parameterName)
    {
        if (!double.IsFinite(value) || value < 0) throw new ArgumentOutOfRangeException(parameterName, value, "Value must be finite and non-negative.");
    }

    private static void RequirePositiveFinite(double value, string parameterName)
    {
        if (!double.IsFinite(value) || value <= 0) throw new ArgumentOutOfRangeException(parameterName, value, "Value must be finite and greater than zero.");
    }

    private static void RequireOptionalMoistureFraction(double? value, string parameterName)
    {
        // A null moisture fraction passes; a present value must be finite and within 0–0.95.
        if (value is { } fraction && (!double.IsFinite(fraction) || fraction < 0 || fraction > 0.95))
            throw new ArgumentOutOfRangeException(parameterName, fraction, "Fuel moisture must be finite and between zero and 0.95 mass fraction.");
    }

    public ZonalPlantConfiguration Configuration => _configuration;
    public SteamWaterInventoryState SteamWaterState => _steamWater.InventoryState;
    public ThermalNodeState DrumMetalNode => _steamWater.DrumMetalNode;
    internal DynamicReleaseEfficiencyState ConfirmedDynamicReleaseEfficiencyState => _dynamicReleaseEfficiencyState;
    internal double ConfirmedThermalReadinessTemperatureKelvin => _confirmedThermalReadinessTemperatureKelvin;
    /// <summary>
    /// Clears the efficiency window and returns its result after the reset.
    /// </summary>
    internal DirectBoilerEfficiencyWindowResult ResetDirectBoilerEfficiencyWindow()
    {
        _directBoilerEfficiencyWindow.Reset();
        return _directBoilerEfficiencyWindow.GetResult();
    }

    /// <summary>
    /// Same calculation with oxygen trim off and no fuel moisture fractions.
    /// </summary>
    internal BurnerExcessAirRatios CalculateFixtureExcessAirRatios(
        double baseFuelMassFlowKgPerSecond, double assistFuelMassFlowKgPerSecond,
        double commandedBaseAirMassFlowKgPerSecond, double commandedAssistAirMassFlowKgPerSecond,
        bool airGasAutomatic, double configuredBaseFuelExcessAirRatio, double configuredAssistFuelExcessAirRatio)
        => CalculateFixtureExcessAirRatios(baseFuelMassFlowKgPerSecond, assistFuelMassFlowKgPerSecond,
            commandedBaseAirMassFlowKgPerSecond, commandedAssistAirMassFlowKgPerSecond, airGasAutomatic,
            false, configuredBaseFuelExcessAirRatio, configuredAssistFuelExcessAirRatio);

    /// <summary>
    /// In automatic mode the configured ratios plus the last committed trim (when enabled) are
    /// clamped to the range; for example, 1.3 + 0.05 gives 1.35. In manual mode, stoichiometric air
    /// per fuel comes from a nominal reference at the minimum ratio and 298.15 K; Fuels[0] pairs
    /// with base air and Fuels[1] with assist air.
    /// </summary>
    internal BurnerExcessAirRatios CalculateFixtureExcessAirRatios(
        double baseFuelMassFlowKgPerSecond, double assistFuelMassFlowKgPerSecond,
        double commandedBaseAirMassFlowKgPerSecond, double commandedAssistAirMassFlowKgPerSecond,
        bool airGasAutomatic, bool oxygenTrimEnabled, double configuredBaseFuelExcessAirRatio,
        double configuredAssistFuelExcessAirRatio,
        double? baseFuelMoistureMassFraction = null, double? assistFuelMoistureMassFraction = null)
    {
        RequireNonNegativeFinite(baseFuelMassFlowKgPerSecond, nameof(baseFuelMassFlowKgPerSecond));
        RequireNonNegativeFinite(assistFuelMassFlowKgPerSecond, nameof(assistFuelMassFlowKgPerSecond));
        RequireNonNegativeFinite(commandedBaseAirMassFlowKgPerSecond, nameof(commandedBaseAirMassFlowKgPerSecond));
        RequireNonNegativeFinite(commandedAssistAirMassFlowKgPerSecond, nameof(commandedAssistAirMassFlowKgPerSecond));
        RequirePositiveFinite(configuredBaseFuelExcessAirRatio, nameof(configuredBaseFuelExcessAirRatio));
        RequirePositiveFinite(configuredAssistFuelExcessAirRatio, nameof(configuredAssistFuelExcessAirRatio));

        var minimum = _configuration.Combustion.MinimumExcessAirRatio;
        var maximum = _configuration.Combustion.MaximumExcessAirRatio;
        // In automatic mode the air/gas network owns the actual flows; manual
        // mode reports the excess air implied by the commanded flows.
        if (airGasAutomatic)
        {
            var trim = oxygenTrimEnabled ? _oxygenTrimAdditiveCorrection : 0;
            return new(System.Math.Clamp(configuredBaseFuelExcessAirRatio + trim, minimum, maximum),
                System.Math.Clamp(configuredAssistFuelExcessAirRatio + trim, minimum, maximum));
        }

        var neutralReference = _combustion.EvaluateNominalReference(new CombustionSourceInput(
            baseFuelMassFlowKgPerSecond,
            assistFuelMassFlowKgPerSecond,
            minimum,
            minimum,
            298.15,
            298.15,
            baseFuelMoistureMassFraction,
            assistFuelMoistureMassFraction));
        return new BurnerExcessAirRatios(
            CalculateManualExcessAirRatio(commandedBaseAirMassFlowKgPerSecond, neutralReference.Fuels[0].StoichiometricAirMassFlowKgPerSecond, minimum, maximum),
            CalculateManualExcessAirRatio(commandedAssistAirMassFlowKgPerSecond, neutralReference.Fuels[1].StoichiometricAirMassFlowKgPerSecond, minimum, maximum));
    }

    /// <summary>Fixture bridge: advances one macro tick from independently prescribed air mass flows.</summary>
    internal ZonalPlantStepResult AdvancePrescribedAirForTests(ZonalPlantStepInput input)
        => Commit(EvaluatePrescribedAirForTests(input));

    /// <summary>Evaluation-only sibling of <see cref="AdvancePrescribedAirForTests"/>; every fixture transition commits exactly once.</summary>
    internal ZonalPlantStepCandidate EvaluatePrescribedAirForTests(ZonalPlantStepInput input)
    {
        // After an air/gas commit the combustion-air buffer is zero and history refers to air/gas
        // boundaries, so prescribed-air stepping is refused.
        if (_confirmedAirGas is not null) throw new InvalidOperationException("A runtime committed to the air/gas authority cannot return to prescribed-air evaluation.");
        return EvaluateCore(input, null);
    }

    /// <summary>
    /// Created on first use from the local-source and tank configuration.
    /// </summary>
    LocalFeedwaterSourceKernel LocalFeedwater => _localFeedwater ??= new(_configuration.LocalFeedwater, _configuration.FeedwaterTank);
    /// <summary>
    /// The local source is used exactly when the tank is not finite.
    /// </summary>
    internal bool UsesLocalFeedwater(bool finite) => !finite;
    internal FeedwaterSourceBoundary PrepareFeedwaterSource(double dt, FeedwaterTankBoundary boundary, bool finite)
        => UsesLocalFeedwater(finite) ? LocalFeedwater.Source : PrepareFeedwaterTank(dt, boundary).Source;
    internal FeedwaterTankKernel FeedwaterTank => _feedwaterTank ??= new(_configuration.FeedwaterTank);
    /// <summary>
    /// Returns the memoized preview while the tank state, boundary and time step are unchanged, so
    /// repeated evaluations within one step share a single preview.
    /// </summary>
    internal FeedwaterTankPreview PrepareFeedwaterTank(double dt, FeedwaterTankBoundary boundary = default)
    {
        if (_tankPreview is { } p && p.Before == FeedwaterTank.State && p.Boundary == boundary && _tankPreviewDt == dt) return p;
        var fresh = FeedwaterTank.Prepare(dt, boundary); _tankPreview = fresh; _tankPreviewDt = dt; return fresh;
    }
    /// <summary>
    /// Created on first use; the pump parameters include the condenser resistance when applicable.
    /// </summary>
    internal FeedwaterManifoldKernel FeedwaterPump => _feedwaterPump ??= new(CreateFeedwaterParameters(), FeedwaterSprayBranchParameters.FromConfiguration(_configuration.Attemperator.SprayBranch), 80);
    private bool UsesDrumCondenser => _configuration.Attemperator.WaterSupplySource == AttemperatorWaterSupplySource.DrumSteamCondenser;
    /// <summary>
    /// With a drum condenser, its cold-side resistance is added to the economizer's quadratic
    /// resistance, treating the two as in series.
    /// </summary>
    private FeedwaterPumpingParameters CreateFeedwaterParameters()
    {
        var pump = FeedwaterPumpingParameters.FromConfiguration(_configuration.FeedwaterPumping);
        return UsesDrumCondenser ? pump with
        {
            EconomizerResistanceKpaPerMassFlowSquared = pump.EconomizerResistanceKpaPerMassFlowSquared
                + _configuration.Attemperator.SweetwaterCondenser.ColdSideResistanceKpaPerMassFlowSquared,
        } : pump;
    }
    private DrumSteamCondenserSupply CondenserSupply => _condenserSupply ??= new(_configuration.Attemperator);
    /// <summary>
    /// The attemperation kernel is built on the same pump manifold instance used for feedwater.
    /// </summary>
    internal FeedwaterAttemperationKernel Attemperator => _attemperator ??= new(FeedwaterPump, AttemperatorParameters.FromConfiguration(_configuration.Attemperator), 80);
    internal FeedwaterManifoldResult? ConfirmedFeedwaterPumping { get; private set; }
    /// <summary>
    /// Commits the pump and remembers the committed point for later reads.
    /// </summary>
    internal void CommitFeedwaterPump(FeedwaterManifoldResult result)
    {
        FeedwaterPump.Commit(result);
        ConfirmedFeedwaterPumping = result;
    }
    /// <summary>
    /// A candidate must come from this runtime at the current step index. Its pump, steam-water and
    /// steam-path results are then validated, and the tank only for a finite tank source.
    /// </summary>
    internal void ValidateCommit(ZonalPlantStepCandidate candidate)
    {
        if (!ReferenceEquals(candidate.Owner, this) || candidate.Revision != _stepIndex) throw new InvalidOperationException("Zonal candidate belongs to a different or stale step.");
        FeedwaterPump.ValidateCommit(candidate.Result.SteamPath.SuperheaterTrain.WaterSupply.Feedwater);
        _steamWater.ValidateCommit(candidate.Result.SteamWater);
        _steamPath.ValidateCommit(candidate.Result.SteamPath);
        if (candidate.Result.FeedwaterSource.Kind == FeedwaterSourceKind.FiniteTank) { var t = candidate.Result.FeedwaterTank; FeedwaterTank.ValidateCommit(in t); }
    }
    /// <summary>
    /// Delegates to the candidate, whose closure performs the state changes and returns the final
    /// result.
    /// </summary>
    internal ZonalPlantStepResult Commit(ZonalPlantStepCandidate candidate) => candidate.Commit(this);
}
