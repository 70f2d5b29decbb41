/*
 * Finds the header steam flow for one macro-step by passing assumed flows through a Souders-Brown
 * separator and the convective pass, then comparing each assumed flow with the flow that the
 * pooled evaporator power can supply. A finite requested flow is checked in a single evaluation.
 * The double.MaxValue sentinel means unbounded demand, and the fixed point is then searched in
 * stages: a predictor at zero, one corrector, an Aitken step, a secant step, and bracketed
 * refinement up to the iteration cap. Every candidate reads the same last-committed separator
 * state, and only Commit writes a converged result back. A failure to converge throws with the
 * diagnostics of every iteration.
 */
using System.Collections.Immutable;
using Sollania.Contracts.Zonal;
using Sollania.Engine.Simulation.Zonal.Separation;
using Sollania.Engine.Simulation.Zonal.State;
using Sollania.Engine.Simulation.Zonal.Streams;
using Sollania.Engine.Simulation.Zonal.Zones;

namespace Sollania.Engine.Simulation.Zonal.Coupling;

/// <summary>Predictor-corrector coupling across steam headers, convective passes, and embedded steam-water thermal inventories.</summary>
public sealed class SteamWaterPredictorCorrector
{
    private readonly ConvectivePassZone _convectiveZone;
    private readonly SoudersBrownSteamSeparator _separator;
    /// <summary>
    /// Wet-inlet vapor fraction, used to scale an assumed dry-steam flow up to the separator's
    /// inlet mass flow and to rebuild the inlet mixture.
    /// </summary>
    private readonly double _nominalInletVaporQualityFraction;
    /// <summary>
    /// Held between 1 and 16 inclusive; caps the evaluations in one unbounded-demand solve, with
    /// the predictor counted.
    /// </summary>
    private readonly int _maximumIterationCount;
    private readonly double _relativeTolerance;
    /// <summary>
    /// Floor for the denominator of the energy residual, so that a near-zero required power cannot
    /// inflate the relative energy error.
    /// </summary>
    private readonly double _minimumBalanceReferencePowerKw;

    /// <summary>
    /// Separator state as of the last commit. Every candidate evaluation and the process-limit
    /// query read it, and only Commit replaces it, so rejected candidates leave it unchanged.
    /// </summary>
    private SteamSeparationState _separationState = SteamSeparationState.Empty;

    /// <summary>Creates a predictor-corrector over locally owned thermal nodes and the production separator.</summary>
    public SteamWaterPredictorCorrector(ZonalPlantConfiguration configuration)
    {
        ArgumentNullException.ThrowIfNull(configuration);
        ArgumentNullException.ThrowIfNull(configuration.SuperheaterTrain);
        ArgumentNullException.ThrowIfNull(configuration.ConvectivePass);
        ArgumentNullException.ThrowIfNull(configuration.SteamWaterSystem);
        ArgumentNullException.ThrowIfNull(configuration.Numerics);
        // The 1 to 16 range also bounds the diagnostic list and the list capacities that Evaluate
        // pre-allocates.
        RequireIntegerRange(configuration.Numerics.MaximumPredictorCorrectorIterations, 1, 16,
            nameof(configuration.Numerics.MaximumPredictorCorrectorIterations));
        RequirePositiveFinite(configuration.Numerics.PredictorCorrectorRelativeTolerance,
            nameof(configuration.Numerics.PredictorCorrectorRelativeTolerance));
        RequirePositiveFinite(configuration.Numerics.MinimumBalanceReferencePowerKw,
            nameof(configuration.Numerics.MinimumBalanceReferencePowerKw));

        _convectiveZone = new ConvectivePassZone(configuration);
        _separator = new SoudersBrownSteamSeparator(SteamSeparationParameters.FromConfiguration(configuration.SteamSeparation));
        _nominalInletVaporQualityFraction = configuration.SteamSeparation.NominalInletVaporQualityFraction;
        _maximumIterationCount = configuration.Numerics.MaximumPredictorCorrectorIterations;
        _relativeTolerance = configuration.Numerics.PredictorCorrectorRelativeTolerance;
        _minimumBalanceReferencePowerKw = configuration.Numerics.MinimumBalanceReferencePowerKw;
    }

    public int MaximumIterationCount => _maximumIterationCount;

    public double RelativeTolerance => _relativeTolerance;

    /// <summary>
    /// These node properties read straight from the convective zone built in the constructor.
    /// </summary>
    public ThermalNodeState ConvectiveEnvelopeNode => _convectiveZone.EnvelopeNode;

    public ThermalNodeState Evaporator2MetalNode => _convectiveZone.Evaporator2MetalNode;

    public ThermalNodeState PrimarySuperheaterMetalNode => _convectiveZone.PrimarySuperheaterMetalNode;

    public ThermalNodeState FinalSuperheaterMetalNode => _convectiveZone.FinalSuperheaterMetalNode;

    /// <summary>
    /// Resolves the largest admissible vapor-equivalent inlet flow at the current pressure without evaluating the full
    /// predictor corrector. The supervisory layer uses this to enforce its process mass-flow limit.
    /// </summary>
    public double ResolveMaximumVaporFlowForProcessLimit(
        double steamPressureKpaAbsolute,
        double maximumProcessMassFlowKgPerSecond,
        double macroStepSeconds)
        => _separator.ResolveMaximumInletVaporMassFlowKgPerSecond(
            steamPressureKpaAbsolute,
            _nominalInletVaporQualityFraction,
            macroStepSeconds,
            maximumProcessMassFlowKgPerSecond,
            _separationState);

    /// <summary>
    /// Resolves and commits one macro-step. <paramref name="input"/> is evaluated read-only; every assumed flow solves
    /// the separator and convective pass before its residual is compared with the header demand. The baseline states,
    /// including the separator state, are committed only once a converged result is available.
    /// </summary>
    public SteamWaterPredictorCorrectorResult Advance(SteamWaterPredictorCorrectorInput input)
    {
        // Evaluate throws when no candidate converges, so Commit runs only on a converged result
        // and a failed step commits nothing.
        var converged = Evaluate(input);
        Commit(converged);
        return converged;
    }

    /// <summary>
    /// Evaluates a finite header demand directly, or iterates the unbounded-demand fixed point, and returns a converged
    /// candidate without mutating any thermal node, including the internal separator state.
    /// </summary>
    public SteamWaterPredictorCorrectorResult Evaluate(SteamWaterPredictorCorrectorInput input)
    {
        ArgumentNullException.ThrowIfNull(input);
        // Pressure is fixed for the step, so latent heat is computed once and shared by every
        // candidate.
        var latentHeatKjPerKg = CalculateLatentHeatKjPerKg(input.SteamPressureKpaAbsolute);

        // double.MaxValue is the sentinel for unbounded demand; any other value takes the
        // single-evaluation path.
        if (input.RequestedHeaderSteamFlowKgPerSecond != double.MaxValue)
        {
            // A finite demand is evaluated once at the requested flow; the candidate is returned only if that single
            // evaluation satisfies the tolerance.
            var fixedPoint = EvaluateCandidate(input, latentHeatKjPerKg,
                requestedFlowKgPerSecond: input.RequestedHeaderSteamFlowKgPerSecond, iterationNumber: 1);
            var finiteDemandDiagnostics = ImmutableArray.Create(fixedPoint.Diagnostic);
            // Here the assumed and corrected flows are both the requested flow, so both residuals
            // are zero for any finite request and the check passes. A non-finite request yields
            // NaN ratios and throws.
            if (!fixedPoint.Diagnostic.Converged)
                throw new PredictorCorrectorConvergenceException(_maximumIterationCount, _relativeTolerance,
                    finiteDemandDiagnostics);

            return CreateConvergedResult(input, latentHeatKjPerKg, fixedPoint, finiteDemandDiagnostics);
        }

        // Diagnostics go into the result or the exception, while the full evaluations are kept for
        // the bracket search; the cap bounds both lists.
        var iterations = ImmutableArray.CreateBuilder<PredictorCorrectorIteration>(_maximumIterationCount);
        var evaluations = new List<CandidateEvaluation>(_maximumIterationCount);
        // The predictor assumes zero flow, so its corrected flow is the energy-limited throughput
        // g(0). Its flow ratio is exactly 1 whenever that throughput is at least 1e-12 kg/s.
        var predictor = EvaluateCandidate(input, latentHeatKjPerKg, 0d, iterations.Count + 1);
        iterations.Add(predictor.Diagnostic);
        evaluations.Add(predictor);
        if (predictor.Diagnostic.Converged)
            return CreateConvergedResult(input, latentHeatKjPerKg, predictor, iterations.ToImmutable());

        // Because the cap is checked after each stage, a cap of 1 stops after the predictor, 2
        // after the first corrector, 3 after the Aitken step and 4 after the secant step.
        if (iterations.Count == _maximumIterationCount) ThrowConvergenceFault(iterations);
        // Plain fixed-point step: the next assumed flow is the corrected flow from the previous
        // evaluation, x1 = g(x0).
        var firstAssumption = predictor.Diagnostic.CorrectedSteamFlowKgPerSecond;
        var firstCorrector = EvaluateCandidate(input, latentHeatKjPerKg, firstAssumption, iterations.Count + 1);
        iterations.Add(firstCorrector.Diagnostic);
        evaluations.Add(firstCorrector);
        if (firstCorrector.Diagnostic.Converged)
            return CreateConvergedResult(input, latentHeatKjPerKg, firstCorrector, iterations.ToImmutable());

        if (iterations.Count == _maximumIterationCount) ThrowConvergenceFault(iterations);
        // The upper bound on this path is double.MaxValue, so clamping only removes negative
        // candidates.
        var aitkenAssumption = CalculateAitkenCandidate(predictor, firstCorrector, input.RequestedHeaderSteamFlowKgPerSecond);
        var accelerated = EvaluateCandidate(input, latentHeatKjPerKg, aitkenAssumption, iterations.Count + 1);
        iterations.Add(accelerated.Diagnostic);
        evaluations.Add(accelerated);
        if (accelerated.Diagnostic.Converged)
            return CreateConvergedResult(input, latentHeatKjPerKg, accelerated, iterations.ToImmutable());

        if (iterations.Count == _maximumIterationCount) ThrowConvergenceFault(iterations);
        // Secant on the residual (assumed minus corrected flow), taken over whichever two of the
        // three evaluations bracket a sign change.
        var finalSecantAssumption = CalculateFinalSecantCandidate(predictor, firstCorrector, accelerated,
            input.RequestedHeaderSteamFlowKgPerSecond);
        var finalSecant = EvaluateCandidate(input, latentHeatKjPerKg, finalSecantAssumption, iterations.Count + 1);
        iterations.Add(finalSecant.Diagnostic);
        evaluations.Add(finalSecant);
        if (finalSecant.Diagnostic.Converged)
            return CreateConvergedResult(input, latentHeatKjPerKg, finalSecant, iterations.ToImmutable());

        // A bracketing iteration refines the residual root until the configured iteration cap is reached.
        while (iterations.Count < _maximumIterationCount)
        {
            // Each pass takes the tightest sign-changing pair among all evaluations so far, so
            // once a bracket exists its width never grows.
            var candidate = CalculateRefinementCandidate(evaluations, input.RequestedHeaderSteamFlowKgPerSecond);
            var evaluation = EvaluateCandidate(input, latentHeatKjPerKg, candidate, iterations.Count + 1);
            iterations.Add(evaluation.Diagnostic);
            evaluations.Add(evaluation);
            if (evaluation.Diagnostic.Converged)
                return CreateConvergedResult(input, latentHeatKjPerKg, evaluation, iterations.ToImmutable());
        }

        // Reached only when the cap is used up. The helper throws, and the statement after it ends
        // this path of the method in a throw.
        ThrowConvergenceFault(iterations);
        throw new InvalidOperationException("Unreachable predictor-corrector state.");
    }

    private CandidateEvaluation EvaluateCandidate(
        SteamWaterPredictorCorrectorInput input,
        double latentHeatKjPerKg,
        double requestedFlowKgPerSecond,
        int iterationNumber)
    {
        // This is the requested-flow argument: the header request on the finite path, or the
        // predictor's zero and the accelerators' candidates on the unbounded path.
        var assumedSteamFlowKgPerSecond = requestedFlowKgPerSecond;
        // The separator sees a wet inlet at the nominal inlet vapor quality; the assumed vapor flow is divided by that
        // fraction to obtain the vapor-equivalent inlet mass flow.
        var vaporEquivalentInletMassFlowKgPerSecond = assumedSteamFlowKgPerSecond / _nominalInletVaporQualityFraction;
        // Example: an assumed 9 kg/s at a nominal quality of 0.9 gives a 10 kg/s wet inlet, of
        // which 9 kg/s is vapor.
        var wetInlet = SteamStream.CreateSaturatedMixture(
            vaporEquivalentInletMassFlowKgPerSecond,
            input.SteamPressureKpaAbsolute,
            _nominalInletVaporQualityFraction);
        // The separator reads the last committed state; its StateAfter is kept in the result and
        // written back only by Commit.
        var separation = _separator.Evaluate(
            new SteamSeparationInput(wetInlet, input.MacroStepSeconds),
            _separationState);
        // Without a process steam outlet the convective pass receives a zero-flow saturated vapor stream.
        var processSteam = separation.ProcessSteam ?? SteamStream.CreateSaturatedMixture(0d,
            input.SteamPressureKpaAbsolute, 1d);
        // Gas, evaporator 2 temperature, available absorption power and attemperation all come
        // from the input, so they are identical for every candidate; only the process steam
        // differs.
        var convective = _convectiveZone.Evaluate(
            input.GasIntoConvectiveZone,
            processSteam,
            input.Evaporator2WaterSideTemperatureKelvin,
            input.Evaporator2AvailableWaterAbsorptionPowerKw,
            input.Attemperate);

        var evaporator2 = convective.Evaporator2;
        // Evaporator 1 and evaporator 2 share one water-side inventory, so their pending application powers add up.
        var pendingApplicationPowerKw = input.Evaporator1PendingApplicationPowerKw +
            evaporator2.HeatToCommonInventoryPendingApplicationPowerKw;
        // A non-finite pooled power aborts the step with an exception instead of being reported as
        // non-convergence.
        if (!double.IsFinite(pendingApplicationPowerKw))
            throw new InvalidOperationException("Total pending evaporation power must remain finite.");
        // Example: 4514 kW pending at a latent heat of 2257 kJ/kg gives 2 kg/s.
        var achievableVaporEquivalentFlowKgPerSecond = pendingApplicationPowerKw / latentHeatKjPerKg;
        // A finite supervisory demand fixes the corrected flow; an unbounded demand takes the energy-limited throughput.
        var correctedFlowKgPerSecond = input.RequestedHeaderSteamFlowKgPerSecond == double.MaxValue
            ? achievableVaporEquivalentFlowKgPerSecond
            : input.RequestedHeaderSteamFlowKgPerSecond;
        var requiredPowerKw = correctedFlowKgPerSecond * latentHeatKjPerKg;
        // Flow residual r(x) = x - g(x). Its root is the fixed point the accelerators search for,
        // and its sign drives bracket selection.
        var flowResidual = assumedSteamFlowKgPerSecond - correctedFlowKgPerSecond;
        // Equals latent heat times the flow residual, so this check differs from the flow check
        // only in its denominator.
        var energyResidual = assumedSteamFlowKgPerSecond * latentHeatKjPerKg - requiredPowerKw;
        // The 1e-12 floor keeps the ratio finite when both flows are zero; the ratio is then 0 and
        // the flow check passes.
        var flowRelativeChange = Math.Abs(flowResidual)
            / Math.Max(Math.Max(Math.Abs(assumedSteamFlowKgPerSecond), Math.Abs(correctedFlowKgPerSecond)), 1e-12);
        // Example: a required 500 kW with a 1000 kW floor divides the energy residual by 1000, so
        // small loads are judged against the floor instead of their own size.
        var balanceReferencePowerKw = Math.Max(Math.Abs(requiredPowerKw), _minimumBalanceReferencePowerKw);
        var energyRelativeChange = Math.Abs(energyResidual) / balanceReferencePowerKw;
        // Compares the energy-limited throughput with the header request; on the unbounded path
        // the request is double.MaxValue.
        var energyLimited = achievableVaporEquivalentFlowKgPerSecond > input.RequestedHeaderSteamFlowKgPerSecond;
        // Both the flow test and the energy test must pass.
        var iterationConverged = flowRelativeChange <= _relativeTolerance
            && energyRelativeChange <= _relativeTolerance;
        var diagnostic = new PredictorCorrectorIteration(
            iterationNumber,
            assumedSteamFlowKgPerSecond,
            correctedFlowKgPerSecond,
            pendingApplicationPowerKw,
            requiredPowerKw,
            flowResidual,
            energyResidual,
            flowRelativeChange,
            energyRelativeChange,
            energyLimited,
            iterationConverged);
        return new CandidateEvaluation(
            processSteam,
            separation,
            evaporator2,
            convective,
            flowResidual,
            diagnostic);
    }

    /// <summary>
    /// Commits the convective zone result before adopting the separator's StateAfter, so if the
    /// zone commit throws, the separator state stays as it was.
    /// </summary>
    internal void Commit(SteamWaterPredictorCorrectorResult result)
    {
        ArgumentNullException.ThrowIfNull(result);
        _convectiveZone.Commit(result.ConvectiveZone);
        _separationState = result.Separation.StateAfter;
    }

    /// <summary>
    /// Runs only the convective zone's own validation on the result; the separator state is not
    /// examined and nothing is written.
    /// </summary>
    internal void ValidateCommit(SteamWaterPredictorCorrectorResult result)
    {
        ArgumentNullException.ThrowIfNull(result);
        _convectiveZone.ValidateCommit(result.ConvectiveZone);
    }

    private SteamWaterPredictorCorrectorResult CreateConvergedResult(
        SteamWaterPredictorCorrectorInput input,
        double latentHeatKjPerKg,
        CandidateEvaluation converged,
        ImmutableArray<PredictorCorrectorIteration> iterations)
    {
        // The result also carries latent heat, every iteration's diagnostics and the energy floor
        // used by the residual checks.
        return new SteamWaterPredictorCorrectorResult(input, converged.ConvectiveZone, converged.Separation,
            latentHeatKjPerKg, iterations, _minimumBalanceReferencePowerKw);
    }

    /// <summary>
    /// Builds unit-mass saturated liquid and vapor at the pressure and takes their enthalpy
    /// difference. It throws unless the difference is positive and finite, which also guards every
    /// later division by latent heat.
    /// </summary>
    private static double CalculateLatentHeatKjPerKg(double pressureKpaAbsolute)
    {
        var saturatedLiquid = SteamStream.CreateSaturatedMixture(1d, pressureKpaAbsolute, 0d);
        var saturatedVapor = SteamStream.CreateSaturatedMixture(1d, pressureKpaAbsolute, 1d);
        var latentHeatKjPerKg = saturatedVapor.SpecificEnthalpyKjPerKg - saturatedLiquid.SpecificEnthalpyKjPerKg;
        RequirePositiveFinite(latentHeatKjPerKg, nameof(latentHeatKjPerKg));
        return latentHeatKjPerKg;
    }

    /// <summary>
    /// Aitken delta-squared extrapolation from x0, x1 = g(x0) and x2 = g(x1). Example: with g(x) =
    /// 0.5x + 1, x0 = 0, x1 = 1 and x2 = 1.5 give curvature -0.5 and candidate 0 - 1 / -0.5 = 2,
    /// the exact fixed point. Near-zero curvature or a non-finite result falls back to x2, the
    /// plain fixed-point step.
    /// </summary>
    private static double CalculateAitkenCandidate(
        CandidateEvaluation predictor,
        CandidateEvaluation firstCorrector,
        double upperFlowBoundKgPerSecond)
    {
        var x0 = predictor.AssumedSteamFlowKgPerSecond;
        var x1 = predictor.Diagnostic.CorrectedSteamFlowKgPerSecond;
        var x2 = firstCorrector.Diagnostic.CorrectedSteamFlowKgPerSecond;
        var curvature = x2 - (2d * x1) + x0;
        // The scale floors at 1, so the curvature test is absolute for small flows and relative
        // for large ones.
        var scale = Math.Max(1d, Math.Max(Math.Abs(x0), Math.Max(Math.Abs(x1), Math.Abs(x2))));
        var candidate = Math.Abs(curvature) <= 1e-14 * scale
            ? x2
            : x0 - ((x1 - x0) * (x1 - x0) / curvature);
        if (!double.IsFinite(candidate)) candidate = x2;
        return Math.Clamp(candidate, 0d, upperFlowBoundKgPerSecond);
    }

    /// <summary>
    /// Secant step on the residual, using two of the predictor, first corrector and accelerated
    /// evaluations; the default pair is the two newest.
    /// </summary>
    private static double CalculateFinalSecantCandidate(
        CandidateEvaluation predictor,
        CandidateEvaluation firstCorrector,
        CandidateEvaluation accelerated,
        double upperFlowBoundKgPerSecond)
    {
        var scale = Math.Max(1d,
            Math.Max(Math.Abs(firstCorrector.Diagnostic.CorrectedSteamFlowKgPerSecond),
                Math.Abs(accelerated.Diagnostic.CorrectedSteamFlowKgPerSecond)));
        // Once the two latest corrected flows coincide, the corrected flow is taken as the next candidate.
        if (Math.Abs(firstCorrector.Diagnostic.CorrectedSteamFlowKgPerSecond -
                     accelerated.Diagnostic.CorrectedSteamFlowKgPerSecond) <= 1e-14 * scale)
            return Math.Clamp(accelerated.Diagnostic.CorrectedSteamFlowKgPerSecond, 0d, upperFlowBoundKgPerSecond);

        // Prefer a residual-sign bracket between the evaluated points.
        var lowEvaluation = firstCorrector;
        var highEvaluation = accelerated;
        // The predictor replaces the low point when it brackets a sign change with the accelerated
        // point. Failing that, the predictor and first corrector form the pair if they bracket
        // one. If neither brackets, the two newest are kept and the step extrapolates.
        if (!HaveOppositeResidualSigns(firstCorrector, accelerated)
            && HaveOppositeResidualSigns(predictor, accelerated))
        {
            lowEvaluation = predictor;
        }
        else if (!HaveOppositeResidualSigns(firstCorrector, accelerated)
            && HaveOppositeResidualSigns(predictor, firstCorrector))
        {
            lowEvaluation = predictor;
            highEvaluation = firstCorrector;
        }

        // Example: low at 1 kg/s with residual -0.5 and high at 3 kg/s with residual 0.5 give 3 -
        // 0.5 * 2 / 1 = 2 kg/s. Equal residuals leave no slope, so the high point's corrected flow
        // is used instead.
        var residualSlope = highEvaluation.FlowResidualKgPerSecond - lowEvaluation.FlowResidualKgPerSecond;
        var candidate = residualSlope == 0d
            ? highEvaluation.Diagnostic.CorrectedSteamFlowKgPerSecond
            : highEvaluation.AssumedSteamFlowKgPerSecond
                - (highEvaluation.FlowResidualKgPerSecond
                   * (highEvaluation.AssumedSteamFlowKgPerSecond - lowEvaluation.AssumedSteamFlowKgPerSecond)
                   / residualSlope);
        if (!double.IsFinite(candidate)) candidate = highEvaluation.Diagnostic.CorrectedSteamFlowKgPerSecond;
        return Math.Clamp(candidate, 0d, upperFlowBoundKgPerSecond);
    }

    /// <summary>
    /// Math.Sign maps zero to 0, so a zero residual counts as opposite to any nonzero one, but two
    /// zeros do not.
    /// </summary>
    private static bool HaveOppositeResidualSigns(
        CandidateEvaluation first,
        CandidateEvaluation second)
        => Math.Sign(first.FlowResidualKgPerSecond) != Math.Sign(second.FlowResidualKgPerSecond);

    /// <summary>
    /// Regula falsi with a midpoint guard over every evaluation so far. The sign-changing pair with
    /// the smallest span of assumed flows is kept. Only a strictly smaller span replaces the
    /// current pair, so on ties the earlier pair in index order wins.
    /// </summary>
    private static double CalculateRefinementCandidate(
        IReadOnlyList<CandidateEvaluation> evaluations,
        double upperFlowBoundKgPerSecond)
    {
        CandidateEvaluation? bestLow = null;
        CandidateEvaluation? bestHigh = null;
        var smallestSpan = double.PositiveInfinity;
        for (var lowIndex = 0; lowIndex < evaluations.Count; lowIndex++)
        {
            for (var highIndex = lowIndex + 1; highIndex < evaluations.Count; highIndex++)
            {
                var low = evaluations[lowIndex];
                var high = evaluations[highIndex];
                if (!HaveOppositeResidualSigns(low, high))
                    continue;
                var span = Math.Abs(low.AssumedSteamFlowKgPerSecond - high.AssumedSteamFlowKgPerSecond);
                if (span >= smallestSpan)
                    continue;
                bestLow = low;
                bestHigh = high;
                smallestSpan = span;
            }
        }

        // With no bracket, the upper bound itself is returned until an evaluation sits there.
        // After that, the corrected flow of the evaluation with the smallest absolute residual is
        // used, and OrderBy's stable sort picks the earliest on ties.
        if (bestLow is null || bestHigh is null)
        {
            // Without a residual-sign bracket, fall back deterministically.
            return HasEvaluationAt(evaluations, upperFlowBoundKgPerSecond)
                ? evaluations.OrderBy(evaluation => Math.Abs(evaluation.FlowResidualKgPerSecond))
                    .First().Diagnostic.CorrectedSteamFlowKgPerSecond
                : upperFlowBoundKgPerSecond;
        }

        // Orders the pair by assumed flow so that the interior test below has distinct lower and
        // upper ends.
        var lower = bestLow.AssumedSteamFlowKgPerSecond <= bestHigh.AssumedSteamFlowKgPerSecond
            ? bestLow
            : bestHigh;
        var upper = ReferenceEquals(lower, bestLow) ? bestHigh : bestLow;
        var residualSlope = upper.FlowResidualKgPerSecond - lower.FlowResidualKgPerSecond;
        // Example: lower at 0 kg/s with residual -1 and upper at 4 kg/s with residual 1 give 4 - 1
        // * 4 / 2 = 2 kg/s.
        var candidate = residualSlope == 0d
            ? 0.5 * (lower.AssumedSteamFlowKgPerSecond + upper.AssumedSteamFlowKgPerSecond)
            : upper.AssumedSteamFlowKgPerSecond
                - (upper.FlowResidualKgPerSecond
                   * (upper.AssumedSteamFlowKgPerSecond - lower.AssumedSteamFlowKgPerSecond)
                   / residualSlope);
        // A candidate is replaced by the bracket midpoint if it is non-finite, within this scaled
        // 1e-12 of either end or outside the bracket, or already evaluated.
        var interpolationTolerance = 1e-12 * Math.Max(1d,
            Math.Max(Math.Abs(lower.AssumedSteamFlowKgPerSecond), Math.Abs(upper.AssumedSteamFlowKgPerSecond)));
        if (!double.IsFinite(candidate)
            || candidate <= lower.AssumedSteamFlowKgPerSecond + interpolationTolerance
            || candidate >= upper.AssumedSteamFlowKgPerSecond - interpolationTolerance
            || HasEvaluationAt(evaluations, candidate))
            candidate = 0.5 * (lower.AssumedSteamFlowKgPerSecond + upper.AssumedSteamFlowKgPerSecond);
        return Math.Clamp(candidate, 0d, upperFlowBoundKgPerSecond);
    }

    /// <summary>
    /// Treats any assumed flow within 1e-14 of the candidate, scaled by its magnitude once above 1,
    /// as already evaluated.
    /// </summary>
    private static bool HasEvaluationAt(
        IReadOnlyList<CandidateEvaluation> evaluations,
        double candidate)
    {
        var scale = Math.Max(1d, Math.Abs(candidate));
        return evaluations.Any(evaluation =>
            Math.Abs(evaluation.AssumedSteamFlowKgPerSecond - candidate) <= 1e-14 * scale);
    }

    /// <summary>
    /// Always throws, reporting the cap, the tolerance and the diagnostics gathered so far.
    /// </summary>
    private void ThrowConvergenceFault(ImmutableArray<PredictorCorrectorIteration>.Builder iterations)
        => throw new PredictorCorrectorConvergenceException(_maximumIterationCount, _relativeTolerance,
            iterations.ToImmutable());

    /// <summary>
    /// Keeps each candidate's full separator and convective results, so a converged candidate
    /// becomes the result without re-evaluation. It also holds the residual that the secant and
    /// refinement steps interpolate.
    /// </summary>
    private sealed record CandidateEvaluation(
        SteamStream SteamIn,
        SteamSeparationResult Separation,
        ConvectiveEvaporatorMetalResult Evaporator2,
        ConvectivePassZoneResult ConvectiveZone,
        double FlowResidualKgPerSecond,
        PredictorCorrectorIteration Diagnostic)
    {
        public double AssumedSteamFlowKgPerSecond => Diagnostic.AssumedSteamFlowKgPerSecond;
    }

    private static void RequireIntegerRange(int value, int minimum, int maximum, string parameterName)
    {
        if (value < minimum || value > maximum)
            throw new ArgumentOutOfRangeException(parameterName, value,
                $"Value must be between {minimum} and {maximum}.");
    }

    /// <summary>
    /// Rejects NaN, both infinities, zero and negative values.
    /// </summary>
    private static void RequirePositiveFinite(double value, string parameterName)
    {
        if (!double.IsFinite(value) || value <= 0d)
            throw new ArgumentOutOfRangeException(parameterName, value,
                "Value must be finite and greater than zero.");
    }
}
