/*
 * Advances a furnace gas stream together with two implicit solid nodes, the waterwalls metal and
 * the envelope, over one timestep and returns a balanced result. Evaluate first tries the whole
 * step and, when a solve throws FurnaceCouplingConvergenceException, retries with 2, 4, 8 and more
 * equal substeps up to the configured limit. Across those substeps the inlet gas is held fixed and
 * the solid state is carried from one substep to the next. Each substep searches for the outlet
 * gas temperature that closes the gas energy balance, and EvaluateCandidate scores every trial
 * temperature by solving both solid temperatures by backward Euler through
 * SolveSurfaceTemperature. When no unconstrained root exists with both ends short of energy, or
 * the root puts the outlet gas too close to the metal, a bisection on the approach runs with
 * positive transfers scaled to the available power. Every accepted result must also pass a
 * residual check whose tolerance is scaled from the inlet enthalpy flow.
 */
namespace Sollania.Engine.Simulation.Zonal.Zones;

using System.Collections.Immutable;
using Sollania.Contracts.Thermal;
using Sollania.Engine.Simulation.Zonal.Radiation;
using Sollania.Engine.Simulation.Zonal.State;
using Sollania.Engine.Simulation.Zonal.Streams;

/// <summary>
/// Resolves the coupled furnace gas, waterwalls-metal, and envelope state with
/// one scalar temperature root for the gas and two bounded one-dimensional
/// temperature roots for the implicit solid nodes.
/// </summary>
internal sealed class FurnaceCoupledExchangeKernel
{
    /// <summary>
    /// Lower end of the bracket for both implicit surface roots. Input node temperatures must
    /// already lie in [1, 2500] K, so the starting temperature can split that bracket.
    /// </summary>
    private const double MinimumSolidTemperatureKelvin = 1.0d;

    /// <summary>
    /// Upper end of the surface-root bracket, and also the upper end of the outlet gas-temperature
    /// bracket in both gas solves.
    /// </summary>
    private const double MaximumSolidTemperatureKelvin = 2500.0d;

    /// <summary>
    /// Slack for the minimum approach in TerminalApproachIsSatisfied, the acceptance band in the
    /// approach bisection, and the bracket width at which that bisection stops.
    /// </summary>
    private const double TerminalApproachToleranceKelvin = 0.000001d;

    /// <summary>
    /// Bracket width at which both regula falsi loops accept their current point, even if its
    /// residual is still above the stop tolerance.
    /// </summary>
    private const double TemperatureSolveToleranceKelvin = 1.0E-9d;

    /// <summary>
    /// Caps the absolute part of SolverResidualTolerance at this fraction of the reference power,
    /// so small reference powers get a proportionally small stop tolerance.
    /// </summary>
    private const double SolverResidualScaleFraction = 0.000001d;

    /// <summary>
    /// Validated once in the constructor; Evaluate relies on that and checks only its input.
    /// </summary>
    private readonly FurnaceCoupledExchangeParameters _parameters;

    /// <summary>
    /// Radiation strategy queried for every trial surface temperature, so it is called many times
    /// per substep.
    /// </summary>
    private readonly INetRadiativeExchangeModel _radiation;

    /// <summary>
    /// Initializes a validated kernel with one explicit radiation strategy.
    /// </summary>
    public FurnaceCoupledExchangeKernel(
        FurnaceCoupledExchangeParameters parameters,
        INetRadiativeExchangeModel? radiation = null)
    {
        ArgumentNullException.ThrowIfNull(parameters);
        // Validation runs before assignment, so no instance holds parameters that fail the range
        // checks.
        Validate(parameters);

        _parameters = parameters;
        _radiation = radiation ?? new GrayNetRadiativeExchange();
    }

    /// <summary>
    /// Gets the immutable R04 parameters used by the kernel.
    /// </summary>
    public FurnaceCoupledExchangeParameters Parameters => _parameters;

    /// <summary>
    /// Evaluates a zero-order held timestep and records every converged component.
    /// A failed coarse solve may retry with deterministic power-of-two internal
    /// substeps; every retained substep still conserves energy. No additional
    /// external sources are added, and the whole-step average state remains a held
    /// boundary rather than final solution closure.
    /// </summary>
    public FurnaceCoupledExchangeResult Evaluate(FurnaceCoupledExchangeInput input)
    {
        ArgumentNullException.ThrowIfNull(input);
        // The input is checked before the inactive branch, so both paths see valid node identities
        // and temperatures.
        Validate(input);

        // With inactive gas there is no gas balance to solve. Only the two solid nodes relax on
        // their own losses, and no substepping is tried.
        if (!input.GasIn.IsActive)
        {
            return EvaluateInactive(input);
        }

        // Collects the iterations of failed attempts, so the final result or the final exception
        // carries the whole search history.
        var priorIterations = ImmutableArray.CreateBuilder<FurnaceCouplingIteration>();
        var internalSubstepCount = 1;
        // MaximumInternalSubsteps is validated as a power of two, so doubling from 1 reaches it
        // exactly. With a limit of 8 the attempts use 1, 2, 4 and 8 substeps.
        while (internalSubstepCount <= _parameters.MaximumInternalSubsteps)
        {
            try
            {
                return SolveSequence(input, internalSubstepCount, priorIterations);
            }
            catch (FurnaceCouplingConvergenceException exception)
            {
                priorIterations.AddRange(exception.Iterations);
                // True only on the attempt with the largest allowed count, e.g. 8 > 8 / 2; earlier
                // failures fall through to doubling. With a limit of 1, 1 > 0 holds at once and
                // the original exception is rethrown rather than wrapped.
                if (internalSubstepCount > _parameters.MaximumInternalSubsteps / 2)
                {
                    if (_parameters.MaximumInternalSubsteps == 1)
                    {
                        throw;
                    }

                    // The wrapped exception keeps the last cause's message and every iteration
                    // gathered over all attempts.
                    throw new FurnaceCouplingConvergenceException(
                        "The coupled furnace exchange did not converge within the configured " +
                        "iteration and internal-substep limits. Last cause: " + exception.Message,
                        priorIterations.ToImmutable());
                }
            }

            internalSubstepCount *= 2;
        }

        throw new FurnaceCouplingConvergenceException(
            "The coupled furnace exchange exhausted its deterministic substep schedule.",
            priorIterations.ToImmutable());
    }

    /// <summary>
    /// Steps the solids with inactive gas. Both nodes are solved by backward Euler with no gas
    /// term, while the gas stream passes through unchanged with zero convection and zero-area,
    /// zero-power radiation.
    /// </summary>
    private FurnaceCoupledExchangeResult EvaluateInactive(
        FurnaceCoupledExchangeInput input)
    {
        // The metal only loses power to water, capped by the available absorption power. With the
        // metal at or below the water temperature that loss is zero, so the root returns the
        // starting temperature.
        var metalTemperature = SolveSurfaceTemperature(
            input.StateIn.WaterwallsMetal,
            input.StepSeconds,
            surfaceTemperatureKelvin => -CalculateMetalToWaterPower(
                surfaceTemperatureKelvin,
                input.WaterSideTemperatureKelvin,
                input.AvailableWaterAbsorptionPowerKw));

        // The envelope relaxes toward ambient through its loss conductance; a zero conductance
        // leaves it at its starting temperature.
        var envelopeTemperature = SolveSurfaceTemperature(
            input.StateIn.Envelope,
            input.StepSeconds,
            surfaceTemperatureKelvin => -(
                _parameters.EnvelopeLossConductanceKwPerKelvin *
                (surfaceTemperatureKelvin - _parameters.AmbientTemperatureKelvin)));

        var metalToWater = CalculateMetalToWaterPower(
            metalTemperature,
            input.WaterSideTemperatureKelvin,
            input.AvailableWaterAbsorptionPowerKw);

        var envelopeLoss = _parameters.EnvelopeLossConductanceKwPerKelvin *
                        (envelopeTemperature - _parameters.AmbientTemperatureKelvin);

        var stateOut = new FurnaceCoupledExchangeState(
            input.StateIn.WaterwallsMetal.WithTemperatureKelvin(metalTemperature),
            input.StateIn.Envelope.WithTemperatureKelvin(envelopeTemperature));

        // Both destinations report zero area and zero net power because no gas exchange takes
        // place; the gas temperature entry is a fixed value.
        var radiation = new NetRadiativeExchangeResult(
            298.15d,
            new NetRadiativeDestinationResult(0d, metalTemperature, 0d),
            new NetRadiativeDestinationResult(0d, envelopeTemperature, 0d));

        // Records one substep, no iterations and no clamps. No residual check runs on this path.
        return new FurnaceCoupledExchangeResult(
            input,
            input.GasIn,
            stateOut,
            radiation,
            waterwallsConvectiveNetPowerFromGasKw: 0d,
            envelopeConvectiveNetPowerFromGasKw: 0d,
            metalToWater,
            envelopeLoss,
            _parameters.WaterwallsMinimumApproachKelvin,
            ImmutableArray<ThermalClamp>.Empty,
            internalSubstepCount: 1,
            iterations: ImmutableArray<FurnaceCouplingIteration>.Empty,
            _parameters.MinimumBalanceReferencePowerKw);
    }

    /// <summary>
    /// Runs internalSubstepCount equal substeps, each with the same inlet gas and with the solid
    /// state carried forward, then folds them into one whole-step result.
    /// </summary>
    private FurnaceCoupledExchangeResult SolveSequence(
        FurnaceCoupledExchangeInput input,
        int internalSubstepCount,
        ImmutableArray<FurnaceCouplingIteration>.Builder priorIterations)
    {
        // For example, a 10 s step with 4 substeps gives 2.5 s per substep.
        var subStepSeconds = input.StepSeconds / internalSubstepCount;
        // Each substep starts from the solid temperatures that the previous substep produced.
        var mutableState = input.StateIn;
        // One builder receives the iterations of every substep. Each entry carries the substep
        // count and its per-substep iteration number, but not which substep it came from.
        var currentIterations = ImmutableArray.CreateBuilder<FurnaceCouplingIteration>();
        FurnaceCoupledExchangeResult? latest = null;
        var accumulatedGasOutEnthalpy = 0d;
        var accumulatedGasFourthPower = 0d;
        var accumulatedMetalFourthPower = 0d;
        var accumulatedEnvelopeFourthPower = 0d;
        var accumulatedWaterwallsNetPower = 0d;
        var accumulatedEnvelopeNetPower = 0d;
        var accumulatedWaterwallsConvection = 0d;
        var accumulatedEnvelopeConvection = 0d;
        var accumulatedMetalToWater = 0d;
        var accumulatedEnvelopeEnvironment = 0d;
        var accumulatedClamps = ImmutableArray.CreateBuilder<ThermalClamp>();

        for (var substep = 0; substep < internalSubstepCount; substep++)
        {
            // The inlet gas keeps its whole-step value in every substep; only the solid state and
            // the shortened duration change.
            var subInput = new FurnaceCoupledExchangeInput(
                subStepSeconds,
                input.GasIn,
                mutableState,
                input.WaterSideTemperatureKelvin,
                input.AvailableWaterAbsorptionPowerKw);
            // Each substep either returns a result that passed CreateResult's checks or throws,
            // which ends this attempt as a whole.
            latest = SolveSingleSubstep(
                subInput,
                internalSubstepCount,
                currentIterations);
            mutableState = latest.StateOut;

            accumulatedGasOutEnthalpy += latest.GasOut.EnthalpyFlowKw;
            accumulatedGasFourthPower += FourthPower(latest.Radiation.EffectiveGasRadiativeTemperatureKelvin);
            accumulatedMetalFourthPower += FourthPower(latest.Radiation.Waterwalls.SurfaceTemperatureKelvin);
            accumulatedEnvelopeFourthPower += FourthPower(latest.Radiation.Envelope.SurfaceTemperatureKelvin);
            accumulatedWaterwallsNetPower += latest.Radiation.Waterwalls.NetPowerFromGasKw;
            accumulatedEnvelopeNetPower += latest.Radiation.Envelope.NetPowerFromGasKw;
            accumulatedWaterwallsConvection += latest.WaterwallsConvectiveNetPowerFromGasKw;
            accumulatedEnvelopeConvection += latest.EnvelopeConvectiveNetPowerFromGasKw;
            accumulatedMetalToWater += latest.MetalToWaterPowerKw;
            accumulatedEnvelopeEnvironment += latest.EnvelopeEnvironmentNetPowerKw;
            accumulatedClamps.AddRange(latest.Clamps);
        }

        // A single substep needs no averaging. It runs only on the first attempt, when the
        // failed-attempt history is still empty.
        if (internalSubstepCount == 1)
        {
            return latest!;
        }

        var averageScale = 1.0d / internalSubstepCount;
        // Temperatures are averaged as the fourth root of the mean fourth power. For example, 1000
        // K and 1200 K average to about 1113.4 K rather than 1100 K.
        var averagedGasTemperature = FourthRoot(accumulatedGasFourthPower * averageScale);
        var averagedMetalTemperature = FourthRoot(accumulatedMetalFourthPower * averageScale);
        var averagedEnvelopeTemperature = FourthRoot(accumulatedEnvelopeFourthPower * averageScale);
        // Net powers are plain arithmetic means. The areas come straight from the parameters
        // because gas is active on this path.
        var averagedRadiation = new NetRadiativeExchangeResult(
            averagedGasTemperature,
            new NetRadiativeDestinationResult(
                _parameters.WaterwallsEffectiveRadiativeExchangeAreaSquareMetres,
                averagedMetalTemperature,
                accumulatedWaterwallsNetPower * averageScale),
            new NetRadiativeDestinationResult(
                _parameters.EnvelopeEffectiveRadiativeExchangeAreaSquareMetres,
                averagedEnvelopeTemperature,
                accumulatedEnvelopeNetPower * averageScale));

        // The outlet gas carries the mean enthalpy flow. The state is the end state of the last
        // substep, not an average. The iteration list holds the failed attempts followed by this
        // attempt.
        var result = new FurnaceCoupledExchangeResult(
            input,
            input.GasIn.WithEnthalpyFlowKw(accumulatedGasOutEnthalpy * averageScale),
            mutableState,
            averagedRadiation,
            accumulatedWaterwallsConvection * averageScale,
            accumulatedEnvelopeConvection * averageScale,
            accumulatedMetalToWater * averageScale,
            accumulatedEnvelopeEnvironment * averageScale,
            _parameters.WaterwallsMinimumApproachKelvin,
            accumulatedClamps.ToImmutable(),
            internalSubstepCount,
            priorIterations
                .ToImmutable()
                .AddRange(currentIterations),
            _parameters.MinimumBalanceReferencePowerKw);
        // Averaged powers need not balance even when each substep did, so the whole-step result is
        // checked again against a tolerance scaled from the inlet enthalpy flow.
        var averagedResidualTolerance = ResidualTolerance(input.GasIn.EnthalpyFlowKw);
        if (MaximumAbsoluteResidual(result) > averagedResidualTolerance)
        {
            // Only this attempt's iterations are attached; Evaluate appends them to its history
            // before deciding whether to retry with more substeps.
            throw new FurnaceCouplingConvergenceException(
                "Internal substeps converged individually but did not define a " +
                "conservative whole-step average boundary.",
                currentIterations.ToImmutable());
        }

        return result;
    }

    /// <summary>
    /// Finds the outlet gas temperature for one substep. It searches from the inlet gas's minimum
    /// material temperature to 2500 K by regula falsi with the Illinois halving rule. It hands over
    /// to the approach-limited solve when the root breaks the minimum approach, or when both ends
    /// are negative.
    /// </summary>
    private FurnaceCoupledExchangeResult SolveSingleSubstep(
        FurnaceCoupledExchangeInput input,
        int internalSubstepCount,
        ImmutableArray<FurnaceCouplingIteration>.Builder iterations)
    {
        var lower = input.GasIn.MinimumMaterialTemperatureKelvin;
        var upper = MaximumSolidTemperatureKelvin;
        // Both ends are evaluated without availability limiting, so each costs one sequential
        // metal-then-envelope pass.
        var lowerCandidate = EvaluateCandidate(input, lower);
        var upperCandidate = EvaluateCandidate(input, upper);
        // The accepted gas residual spans the converged pair of implicit
        // surface roots, so a fraction of its own tolerance bounds terminal
        // root error instead of accumulating with it.
        var rootSolveTolerance = 0.25d *
            SolverResidualTolerance(input.GasIn.EnthalpyFlowKw);

        // An end that already closes the balance is taken without iterating. The lower end is
        // checked first, so it wins when both ends qualify.
        if (Math.Abs(lowerCandidate.GasResidualPowerKw) <= rootSolveTolerance)
        {
            return TerminalApproachIsSatisfied(lowerCandidate)
                ? CreateResult(input, lowerCandidate, internalSubstepCount, iterations.ToImmutable())
                : SolveMinimumApproachLimitedCandidate(
                    input,
                    lowerCandidate.GasOut.TemperatureKelvin,
                    internalSubstepCount,
                    iterations,
                    rootSolveTolerance);
        }

        if (Math.Abs(upperCandidate.GasResidualPowerKw) <= rootSolveTolerance)
        {
            return TerminalApproachIsSatisfied(upperCandidate)
                ? CreateResult(input, upperCandidate, internalSubstepCount, iterations.ToImmutable())
                : SolveMinimumApproachLimitedCandidate(
                    input,
                    upperCandidate.GasOut.TemperatureKelvin,
                    internalSubstepCount,
                    iterations,
                    rootSolveTolerance);
        }

        // Exact zeros were already accepted above, so matching signs here mean the bracket holds
        // no sign change.
        if (Math.Sign(lowerCandidate.GasResidualPowerKw) ==
            Math.Sign(upperCandidate.GasResidualPowerKw))
        {
            // Negative at both ends means outlet enthalpy plus external power exceeds inlet
            // enthalpy everywhere in the bracket. The approach-limited solve then scales positive
            // transfers to availability, recording the lower end's temperature as the
            // unconstrained value.
            if (lowerCandidate.GasResidualPowerKw < 0d &&
                upperCandidate.GasResidualPowerKw < 0d)
            {
                return SolveMinimumApproachLimitedCandidate(
                    input,
                    lowerCandidate.GasOut.TemperatureKelvin,
                    internalSubstepCount,
                    iterations,
                    rootSolveTolerance);
            }

            // Positive at both ends has no such fallback. The throw fails the attempt, which lets
            // Evaluate retry with shorter substeps.
            throw new FurnaceCouplingConvergenceException(
                "The gas balance has no root inside the admissible temperature interval. " +
                $"lower={lowerCandidate.GasResidualPowerKw:R} kW; " +
                $"upper={upperCandidate.GasResidualPowerKw:R} kW; " +
                $"gasIn={input.GasIn.EnthalpyFlowKw:R} kW; " +
                $"TgasIn={input.GasIn.TemperatureKelvin:R} K.",
                iterations.ToImmutable());
        }

        var candidate = lowerCandidate;
        var lowerResidual = lowerCandidate.GasResidualPowerKw;
        var upperResidual = upperCandidate.GasResidualPowerKw;
        // Records which end moved last: 1 for lower, -1 for upper, 0 before the first move.
        var failureSide = 0;
        for (var iteration = 1; iteration <= _parameters.MaximumFurnaceCouplingIterations; iteration++)
        {
            // Secant point through the bracket ends. For example, residuals of -30 kW at 800 K and
            // 10 kW at 1200 K propose 800 + 30 * 400 / 40 = 1100 K.
            var proposed = lower - lowerResidual * (upper - lower) /
                (upperResidual - lowerResidual);
            // A non-finite point, or one outside the open bracket, is replaced by the midpoint so
            // the bracket still shrinks.
            if (!double.IsFinite(proposed) || proposed <= lower || proposed >= upper)
            {
                proposed = (lower + upper) / 2.0d;
            }

            candidate = EvaluateCandidate(input, proposed);
            // Every trial is logged, including the one that is accepted.
            iterations.Add(new FurnaceCouplingIteration(
                internalSubstepCount,
                iteration,
                candidate.GasOut.TemperatureKelvin,
                candidate.WaterwallsTemperatureKelvin,
                candidate.EnvelopeTemperatureKelvin,
                candidate.GasResidualPowerKw,
                candidate.TerminalApproachResidualKelvin,
                candidate.IsAvailabilityLimited));

            // Accepts on a small gas residual or on a bracket narrower than 1e-9 K. The second
            // case can keep a residual above tolerance, leaving the final balance test to
            // CreateResult.
            if (Math.Abs(candidate.GasResidualPowerKw) <= rootSolveTolerance ||
                upper - lower <= TemperatureSolveToleranceKelvin)
            {
                return TerminalApproachIsSatisfied(candidate)
                    ? CreateResult(input, candidate, internalSubstepCount, iterations.ToImmutable())
                    : SolveMinimumApproachLimitedCandidate(
                        input,
                        candidate.GasOut.TemperatureKelvin,
                        internalSubstepCount,
                        iterations,
                        rootSolveTolerance);
            }

            // The candidate replaces the end whose residual has the same sign, so a sign change
            // always spans [lower, upper].
            if (Math.Sign(candidate.GasResidualPowerKw) ==
                Math.Sign(lowerCandidate.GasResidualPowerKw))
            {
                lower = proposed;
                lowerCandidate = candidate;
                lowerResidual = candidate.GasResidualPowerKw;
                // Illinois rule: when the same end moves twice in a row, the stale residual at the
                // other end is halved, e.g. 10 kW becomes 5 kW. The next secant point then lands
                // nearer that end instead of creeping in from one side.
                if (failureSide == 1)
                {
                    upperResidual *= 0.5d;
                }

                failureSide = 1;
            }
            else
            {
                upper = proposed;
                upperCandidate = candidate;
                upperResidual = candidate.GasResidualPowerKw;
                if (failureSide == -1)
                {
                    lowerResidual *= 0.5d;
                }

                failureSide = -1;
            }
        }

        // Fails the attempt after MaximumFurnaceCouplingIterations trials, so Evaluate can retry
        // with more substeps.
        throw new FurnaceCouplingConvergenceException(
            "The bounded gas-temperature solve reached its iteration limit.",
            iterations.ToImmutable());
    }

    /// <summary>
    /// Re-solves a substep with positive transfers scaled to availability. It bisects the outlet
    /// gas temperature until the outlet is at least WaterwallsMinimumApproachKelvin above the
    /// metal, within TerminalApproachToleranceKelvin. The passed unconstrained temperature is used
    /// only for the clamp record.
    /// </summary>
    private FurnaceCoupledExchangeResult SolveMinimumApproachLimitedCandidate(
        FurnaceCoupledExchangeInput input,
        double unconstrainedGasOutTemperatureKelvin,
        int internalSubstepCount,
        ImmutableArray<FurnaceCouplingIteration>.Builder iterations,
        double gasResidualToleranceKw)
    {
        var lower = input.GasIn.MinimumMaterialTemperatureKelvin;
        var upper = MaximumSolidTemperatureKelvin;
        // Both ends use the limited evaluation, which also iterates the metal and envelope
        // closure, so each costs up to MaximumFurnaceCouplingIterations sequential passes.
        var lowerCandidate = EvaluateCandidate(
            input,
            lower,
            limitByAvailability: true);
        var upperCandidate = EvaluateCandidate(
            input,
            upper,
            limitByAvailability: true);
        // If even the lowest outlet temperature keeps the approach, it is taken directly. Its gas
        // balance is not tested here, but CreateResult still applies the full residual check.
        if (lowerCandidate.TerminalApproachResidualKelvin >= 0d)
        {
            var satisfied = lowerCandidate with
            {
                IsMinimumApproachLimited = true,
                UnconstrainedGasOutTemperatureKelvin = unconstrainedGasOutTemperatureKelvin
            };
            return CreateResult(input, satisfied, internalSubstepCount, iterations.ToImmutable());
        }

        // Without a non-negative approach residual at 2500 K there is no sign change to bisect.
        if (upperCandidate.TerminalApproachResidualKelvin < 0d)
        {
            throw new FurnaceCouplingConvergenceException(
                "The terminal waterwalls approach has no bracket inside the admissible " +
                "gas-temperature interval. " +
                $"lowerApproach={lowerCandidate.TerminalApproachResidualKelvin:R} K; " +
                $"upperApproach={upperCandidate.TerminalApproachResidualKelvin:R} K; " +
                $"TwaterwallsUpper={upperCandidate.WaterwallsTemperatureKelvin:R} K; " +
                $"approach={_parameters.WaterwallsMinimumApproachKelvin:R} K.",
                iterations.ToImmutable());
        }

        // Throughout the loop the approach residual stays negative at lower and non-negative at
        // upper.
        var candidate = lowerCandidate;
        for (var iteration = 1; iteration <= _parameters.MaximumFurnaceCouplingIterations; iteration++)
        {
            // Plain bisection: each trial halves the bracket, e.g. ends of 700 K and 2500 K give
            // 1600 K.
            var proposed = 0.5d * (lower + upper);
            candidate = EvaluateCandidate(
                input,
                proposed,
                limitByAvailability: true);
            iterations.Add(new FurnaceCouplingIteration(
                internalSubstepCount,
                iteration,
                candidate.GasOut.TemperatureKelvin,
                candidate.WaterwallsTemperatureKelvin,
                candidate.EnvelopeTemperatureKelvin,
                candidate.GasResidualPowerKw,
                candidate.TerminalApproachResidualKelvin,
                candidate.IsAvailabilityLimited));

            // A hit must land in [0, 1e-6] K above the required approach; values just below zero
            // do not count here.
            var approachSatisfied =
                candidate.TerminalApproachResidualKelvin >= 0d &&
                candidate.TerminalApproachResidualKelvin <= TerminalApproachToleranceKelvin;
            if (approachSatisfied)
            {
                // The approach root must also close the gas balance within the tolerance passed in
                // by the caller. Otherwise the attempt fails rather than trading one balance for
                // the other.
                if (Math.Abs(candidate.GasResidualPowerKw) > gasResidualToleranceKw)
                {
                    throw new FurnaceCouplingConvergenceException(
                        "The terminal-approach root did not also close the gas-energy balance. " +
                        $"approachResidual={candidate.TerminalApproachResidualKelvin:R} K; " +
                        $"gasResidual={candidate.GasResidualPowerKw:R} kW.",
                        iterations.ToImmutable());
                }

                var withMinimumApproachClamp = candidate with
                {
                    IsMinimumApproachLimited = true,
                    UnconstrainedGasOutTemperatureKelvin = unconstrainedGasOutTemperatureKelvin
                };
                return CreateResult(input, withMinimumApproachClamp, internalSubstepCount, iterations.ToImmutable());
            }

            // A negative residual means the gas is still too close to the metal, so the outlet
            // temperature must move up.
            if (candidate.TerminalApproachResidualKelvin < 0d)
            {
                lower = proposed;
                lowerCandidate = candidate;
            }
            else
            {
                upper = proposed;
                upperCandidate = candidate;
            }

            // Once the bracket is narrower than 1e-6 K, the upper end is returned after the same
            // gas-balance test, because it always keeps a non-negative approach residual.
            if (upper - lower <= TerminalApproachToleranceKelvin)
            {
                if (Math.Abs(upperCandidate.GasResidualPowerKw) > gasResidualToleranceKw)
                {
                    throw new FurnaceCouplingConvergenceException(
                        "The terminal-approach bracket collapsed without closing the gas-energy balance. " +
                        $"approachResidual={upperCandidate.TerminalApproachResidualKelvin:R} K; " +
                        $"gasResidual={upperCandidate.GasResidualPowerKw:R} kW.",
                        iterations.ToImmutable());
                }

                var withMinimumApproachClamp = upperCandidate with
                {
                    IsMinimumApproachLimited = true,
                    UnconstrainedGasOutTemperatureKelvin = unconstrainedGasOutTemperatureKelvin
                };
                return CreateResult(
                    input,
                    withMinimumApproachClamp,
                    internalSubstepCount,
                    iterations.ToImmutable());
            }
        }

        // From an 1800 K bracket, about 31 halvings are needed to reach 1e-6 K, so a smaller
        // iteration limit ends here.
        throw new FurnaceCouplingConvergenceException(
            "The bounded terminal waterwalls-approach solve reached its iteration limit. " +
            $"lastApproachResidual={candidate.TerminalApproachResidualKelvin:R} K; " +
            $"lastGasResidual={candidate.GasResidualPowerKw:R} kW.",
            iterations.ToImmutable());
    }

    /// <summary>
    /// Scores one trial outlet gas temperature. It solves both solid temperatures implicitly
    /// against that gas, then returns two residuals. The gas residual is inlet minus outlet
    /// enthalpy flow minus the power given to both surfaces. The approach residual is outlet gas
    /// temperature minus metal temperature minus the minimum approach.
    /// </summary>
    private Candidate EvaluateCandidate(
        FurnaceCoupledExchangeInput input,
        double gasOutTemperatureKelvin,
        bool limitByAvailability = false)
    {
        var gasIsActive = input.GasIn.IsActive;
        var gasOut = gasIsActive
            ? input.GasIn.WithTemperatureKelvin(gasOutTemperatureKelvin)
            : input.GasIn;
        // The temperature is re-read from the stream that was built, so every later term uses the
        // stream's own value.
        gasOutTemperatureKelvin = gasOut.TemperatureKelvin;

        // Both solids start from the substep's initial state. The implicit storage terms also use
        // that state, not the previous closure pass.
        var metalTemperature = input.StateIn.WaterwallsMetal.TemperatureKelvin;
        var envelopeTemperature = input.StateIn.Envelope.TemperatureKelvin;
        // Without limiting, one sequential pass is taken. With limiting, passes repeat until both
        // node balances close or the iteration limit is reached.
        var closureIterations = limitByAvailability
            ? _parameters.MaximumFurnaceCouplingIterations
            : 1;
        var closureConverged = false;
        GasExchange exchange;

        for (var closureIteration = 0;
             closureIteration < closureIterations;
             closureIteration++)
        {
            var frozenEnvelopeTemperature = envelopeTemperature;
            // Gauss-Seidel order: the metal root is found with the envelope held at its latest
            // value, then the envelope root with the new metal temperature held.
            metalTemperature = SolveSurfaceTemperature(
                input.StateIn.WaterwallsMetal,
                input.StepSeconds,
                surfaceTemperatureKelvin =>
                {
                    var surfaceExchange = EvaluateGasExchange(
                        input,
                        gasOut,
                        surfaceTemperatureKelvin,
                        frozenEnvelopeTemperature,
                        limitByAvailability);
                    var water = CalculateMetalToWaterPower(
                        surfaceTemperatureKelvin,
                        input.WaterSideTemperatureKelvin,
                        input.AvailableWaterAbsorptionPowerKw);
                    // The metal's net input is radiation plus convection from the gas, after any
                    // approach or availability cut, minus the power given to water.
                    return surfaceExchange.Radiation.Waterwalls.NetPowerFromGasKw +
                        surfaceExchange.WaterwallsConvectionPowerKw -
                        water;
                });

            var frozenMetalTemperature = metalTemperature;
            envelopeTemperature = SolveSurfaceTemperature(
                input.StateIn.Envelope,
                input.StepSeconds,
                surfaceTemperatureKelvin =>
                {
                    var surfaceExchange = EvaluateGasExchange(
                        input,
                        gasOut,
                        frozenMetalTemperature,
                        surfaceTemperatureKelvin,
                        limitByAvailability);
                    var envelopeLoss =
                        _parameters.EnvelopeLossConductanceKwPerKelvin *
                        (surfaceTemperatureKelvin - _parameters.AmbientTemperatureKelvin);
                    // The envelope's net input is radiation plus convection from the gas minus its
                    // linear loss to ambient.
                    return surfaceExchange.Radiation.Envelope.NetPowerFromGasKw +
                        surfaceExchange.EnvelopeConvectionPowerKw -
                        envelopeLoss;
                });

            // In the unlimited case one pass is accepted, so the metal temperature rests on the
            // envelope temperature from the substep start.
            if (!limitByAvailability)
            {
                closureConverged = true;
                break;
            }

            // Availability feeds waterwalls, which also feeds the envelope.
            // Converge that two-way dependency only for a substep that would
            // otherwise require more positive gas power than is available.
            var limited = EvaluateGasExchange(
                input,
                gasOut,
                metalTemperature,
                envelopeTemperature,
                limitByAvailability: true);
            var metalToWater = CalculateMetalToWaterPower(
                metalTemperature,
                input.WaterSideTemperatureKelvin,
                input.AvailableWaterAbsorptionPowerKw);
            var envelopeLoss = _parameters.EnvelopeLossConductanceKwPerKelvin *
                               (envelopeTemperature - _parameters.AmbientTemperatureKelvin);
            // Balances are rebuilt with the availability scale that both final temperatures
            // produce together. Because that scale depends on both surfaces, a node root found
            // with the other node frozen may no longer balance. The storage term, kJ/K times K per
            // s, is in kW like the other terms.
            var metalPowerBalance = limited.Radiation.Waterwalls.NetPowerFromGasKw +
                                    limited.WaterwallsConvectionPowerKw -
                                    metalToWater -
                                    input.StateIn.WaterwallsMetal.HeatCapacityKjPerKelvin *
                                    (metalTemperature - input.StateIn.WaterwallsMetal.TemperatureKelvin) /
                                    input.StepSeconds;
            var envelopePowerBalance = limited.Radiation.Envelope.NetPowerFromGasKw +
                                       limited.EnvelopeConvectionPowerKw -
                                       envelopeLoss -
                                       input.StateIn.Envelope.HeatCapacityKjPerKelvin *
                                       (envelopeTemperature - input.StateIn.Envelope.TemperatureKelvin) /
                                       input.StepSeconds;
            // Uses the same inlet-enthalpy-based tolerance as the final residual check in
            // CreateResult.
            var closureTolerance = ResidualTolerance(input.GasIn.EnthalpyFlowKw);
            if (Math.Abs(metalPowerBalance) <= closureTolerance &&
                Math.Abs(envelopePowerBalance) <= closureTolerance)
            {
                closureConverged = true;
                break;
            }
        }

        if (!closureConverged)
        {
            // Thrown with an empty iteration list; the calling gas solve's history is not attached
            // at this point.
            throw new FurnaceCouplingConvergenceException(
                "The availability-limited waterwalls/envelope closure reached its iteration limit.",
                ImmutableArray<FurnaceCouplingIteration>.Empty);
        }

        // The exchange is recomputed at the converged temperatures, so all reported powers come
        // from one consistent evaluation.
        exchange = EvaluateGasExchange(
            input,
            gasOut,
            metalTemperature,
            envelopeTemperature,
            limitByAvailability);
        var finalMetalToWater = CalculateMetalToWaterPower(
            metalTemperature,
            input.WaterSideTemperatureKelvin,
            input.AvailableWaterAbsorptionPowerKw);
        var finalEnvelopeLoss = _parameters.EnvelopeLossConductanceKwPerKelvin *
                           (envelopeTemperature - _parameters.AmbientTemperatureKelvin);
        // External power is the radiation model's total net power from gas plus both convective
        // terms, each after any cut.
        var externalPower = exchange.Radiation.TotalNetPowerFromGasKw +
                        exchange.WaterwallsConvectionPowerKw +
                        exchange.EnvelopeConvectionPowerKw;
        // Zero means inlet enthalpy flow equals outlet flow plus external power. For example, 1000
        // kW in, 700 kW out and 280 kW external give +20 kW.
        var gasResidual = input.GasIn.EnthalpyFlowKw - gasOut.EnthalpyFlowKw - externalPower;
        var waterwallsNetFromGas = exchange.Radiation.Waterwalls.NetPowerFromGasKw + exchange.WaterwallsConvectionPowerKw;
        // Positive when the outlet gas is hotter than metal plus approach. For example, gas at 700
        // K, metal at 600 K and a 20 K approach give 80 K.
        var terminalApproachResidual = gasOut.TemperatureKelvin - metalTemperature -
                           _parameters.WaterwallsMinimumApproachKelvin;

        // IsMinimumApproachLimited starts false and the unconstrained outlet temperature equals
        // the actual one; the approach-limited solve overwrites both with a with-expression.
        return new Candidate(
            gasOut,
            metalTemperature,
            envelopeTemperature,
            exchange.Radiation,
            exchange.WaterwallsConvectionPowerKw,
            exchange.EnvelopeConvectionPowerKw,
            finalMetalToWater,
            finalEnvelopeLoss,
            gasResidual,
            waterwallsNetFromGas,
            terminalApproachResidual,
            exchange.RequestedPositivePowerKw,
            exchange.AppliedPositivePowerKw,
            exchange.IsAvailabilityLimited,
            false,
            gasOut.TemperatureKelvin);
    }

    /// <summary>
    /// Backward Euler root for one solid node. It finds T in [1, 2500] K where C * (T - T0) / dt
    /// equals netInputPower(T), first splitting the bracket at the starting temperature and then
    /// running Illinois regula falsi.
    /// </summary>
    private double SolveSurfaceTemperature(
        ThermalNodeState node,
        double stepSeconds,
        Func<double, double> netInputPower)
    {
        var current = SurfaceResidual(node, stepSeconds, node.TemperatureKelvin, netInputPower);
        // The storage term vanishes at T0, so an exact zero here means zero net input and the node
        // keeps its temperature.
        if (current == 0d)
        {
            return node.TemperatureKelvin;
        }

        var lower = MinimumSolidTemperatureKelvin;
        var upper = MaximumSolidTemperatureKelvin;
        var lowerResidual = SurfaceResidual(node, stepSeconds, lower, netInputPower);
        var upperResidual = SurfaceResidual(node, stepSeconds, upper, netInputPower);
        // A residual with one sign over the whole range has no root. The throw fails the attempt,
        // so Evaluate may retry with shorter substeps.
        if (Math.Sign(lowerResidual) == Math.Sign(upperResidual))
        {
            throw new FurnaceCouplingConvergenceException(
                $"Thermal node {node.NodeId} has no bounded implicit root.",
                ImmutableArray<FurnaceCouplingIteration>.Empty);
        }

        // The node balance is thermal power. Scale the tolerance from the
        // balance reference rather than from the closed bracket interval.
        var referencePowerKw = Math.Abs(netInputPower(node.TemperatureKelvin));
        // Storage is zero at T0, so this reference equals the absolute value of current. The stop
        // tolerance therefore scales with how far the node starts from balance.
        var rootSolveTolerance = 0.25d * SolverResidualTolerance(referencePowerKw);
        var candidate = node.TemperatureKelvin;
        // T0 replaces the end that shares its residual sign. For example, with C = 10 kJ/K, dt = 1
        // s, T0 = 500 K and a constant 100 kW input, the residuals are -100 at 500 K, -5090 at 1 K
        // and 19900 at 2500 K. Lower becomes 500 K, and the first secant point, 500 + 100 * 2000 /
        // 20000 = 510 K, is the exact root.
        if (Math.Sign(current) == Math.Sign(lowerResidual))
        {
            lower = candidate;
            lowerResidual = current;
        }
        else
        {
            upper = candidate;
            upperResidual = current;
        }

        var failureSide = 0;
        for (var iteration = 0;
             iteration < _parameters.MaximumFurnaceCouplingIterations;
             iteration++)
        {
            var denominator = upperResidual - lowerResidual;
            candidate = lower - lowerResidual * (upper - lower) / denominator;
            // The same midpoint fallback as the gas solve keeps every candidate strictly inside
            // the current bracket.
            if (!double.IsFinite(candidate) || candidate <= lower || candidate >= upper)
            {
                candidate = 0.5d * (lower + upper);
            }

            var residual = SurfaceResidual(node, stepSeconds, candidate, netInputPower);
            // A narrow bracket also ends the search, so the returned temperature may carry a
            // residual above tolerance.
            if (Math.Abs(residual) <= rootSolveTolerance ||
                upper - lower <= TemperatureSolveToleranceKelvin)
            {
                return candidate;
            }

            // Same Illinois halving rule as the gas solve, with failureSide recording which end
            // moved last.
            if (Math.Sign(residual) == Math.Sign(lowerResidual))
            {
                lower = candidate;
                lowerResidual = residual;
                if (failureSide == 1)
                {
                    upperResidual *= 0.5d;
                }

                failureSide = 1;
            }
            else
            {
                upper = candidate;
                upperResidual = residual;
                if (failureSide == -1)
                {
                    lowerResidual *= 0.5d;
                }

                failureSide = -1;
            }
        }

        // Fails the attempt with an empty iteration list once the iteration limit is spent.
        throw new FurnaceCouplingConvergenceException(
            $"Thermal node {node.NodeId} reached its implicit iteration limit.",
            ImmutableArray<FurnaceCouplingIteration>.Empty);
    }

    /// <summary>
    /// Storage power minus net input power, both in kW; positive means the trial temperature stores
    /// more than the node receives.
    /// </summary>
    private static double SurfaceResidual(
        ThermalNodeState node,
        double stepSeconds,
        double surfaceTemperatureKelvin,
        Func<double, double> netInputPower)
    {
        // Negative residual before the root and positive afterward.
        return node.HeatCapacityKjPerKelvin *
               (surfaceTemperatureKelvin - node.TemperatureKelvin) /
               stepSeconds -
               netInputPower(surfaceTemperatureKelvin);
    }

    /// <summary>
    /// Computed by two squarings, so 1000 K gives 1e12.
    /// </summary>
    private static double FourthPower(double temperatureKelvin)
    {
        var squared = temperatureKelvin * temperatureKelvin;
        return squared * squared;
    }

    /// <summary>
    /// Inverts FourthPower by two square roots; the inputs here are means of fourth powers, so they
    /// are non-negative.
    /// </summary>
    private static double FourthRoot(double fourthPower)
    {
        return Math.Sqrt(Math.Sqrt(fourthPower));
    }

    /// <summary>
    /// Passes both inlet and outlet gas temperatures and both surface temperatures to the radiation
    /// model. With inactive gas both exchange areas are zero.
    /// </summary>
    private NetRadiativeExchangeResult EvaluateRadiation(
        FurnaceCoupledExchangeInput input,
        double gasOutTemperatureKelvin,
        double waterwallsTemperatureKelvin,
        double envelopeTemperatureKelvin)
    {
        return _radiation.Evaluate(new NetRadiativeExchangeInput(
            input.GasIn.TemperatureKelvin,
            gasOutTemperatureKelvin,
            waterwallsTemperatureKelvin,
            envelopeTemperatureKelvin,
            input.GasIn.IsActive
                ? _parameters.WaterwallsEffectiveRadiativeExchangeAreaSquareMetres
                : 0d,
            input.GasIn.IsActive
                ? _parameters.EnvelopeEffectiveRadiativeExchangeAreaSquareMetres
                : 0d));
    }

    /// <summary>
    /// Builds the gas-to-surface powers for one set of temperatures. Forward waterwalls transfer is
    /// removed when the inlet gas cannot keep the approach. Positive transfers are then scaled down
    /// when limiting is on and they exceed what the gas can give.
    /// </summary>
    private GasExchange EvaluateGasExchange(
        FurnaceCoupledExchangeInput input,
        HotGasStream gasOut,
        double waterwallsTemperatureKelvin,
        double envelopeTemperatureKelvin,
        bool limitByAvailability)
    {
        var gasIsActive = input.GasIn.IsActive;
        var radiation = EvaluateRadiation(
            input,
            gasOut.TemperatureKelvin,
            waterwallsTemperatureKelvin,
            envelopeTemperatureKelvin);
        // Convection uses the arithmetic mean of inlet and outlet gas temperatures, e.g. 1400 K in
        // and 1000 K out give 1200 K.
        var gasMeanTemperatureKelvin = 0.5d * (input.GasIn.TemperatureKelvin + gasOut.TemperatureKelvin);
        var waterwallsConvection = gasIsActive
            ? CalculateWaterwallsConvection(
                gasMeanTemperatureKelvin,
                waterwallsTemperatureKelvin)
            : 0d;
        // Envelope convection is linear in both directions and has no approach term.
        var envelopeConvection = gasIsActive
            ? _parameters.EnvelopeGasConvectiveConductanceKwPerKelvin *
              (gasMeanTemperatureKelvin - envelopeTemperatureKelvin)
            : 0d;

        var waterwallsNet = radiation.Waterwalls.NetPowerFromGasKw;
        // When the inlet gas is colder than metal plus approach, only reverse power from metal to
        // gas survives. This test uses the inlet temperature, while the approach residual in
        // EvaluateCandidate uses the outlet temperature.
        if (input.GasIn.TemperatureKelvin <
            waterwallsTemperatureKelvin + _parameters.WaterwallsMinimumApproachKelvin)
        {
            waterwallsNet = Math.Min(0d, waterwallsNet);
            waterwallsConvection = Math.Min(0d, waterwallsConvection);
        }

        var envelopeNet = radiation.Envelope.NetPowerFromGasKw;

        // Transfers into surfaces, which are positive, and returns to the gas, which are negative,
        // are summed separately.
        var requestedPositive =
            Math.Max(waterwallsNet, 0d) +
            Math.Max(envelopeNet, 0d) +
            Math.Max(waterwallsConvection, 0d) +
            Math.Max(envelopeConvection, 0d);
        var requestedNegative =
            Math.Min(waterwallsNet, 0d) +
            Math.Min(envelopeNet, 0d) +
            Math.Min(waterwallsConvection, 0d) +
            Math.Min(envelopeConvection, 0d);
        // Power the gas can give: inlet minus outlet enthalpy flow plus whatever the surfaces
        // return, floored at zero. For example, 1000 kW in, 700 kW out and -20 kW returned give
        // 320 kW; with 400 kW requested the scale is 0.8.
        var availablePositive = Math.Max(
            input.GasIn.EnthalpyFlowKw - gasOut.EnthalpyFlowKw - requestedNegative,
            0d);
        // Without limiting, or with nothing requested, the scale is 1 and positive terms pass
        // unchanged.
        var positiveScale = limitByAvailability && requestedPositive > 0d
            ? Math.Min(1d, availablePositive / requestedPositive)
            : 1d;
        // Each destination receives both its unscaled net power and the scaled value.
        var scaledRadiation = new NetRadiativeExchangeResult(
            radiation.EffectiveGasRadiativeTemperatureKelvin,
            new NetRadiativeDestinationResult(
                radiation.Waterwalls.EffectiveExchangeAreaSquareMetres,
                radiation.Waterwalls.SurfaceTemperatureKelvin,
                waterwallsNet,
                ApplyPositiveScale(waterwallsNet, positiveScale)),
            new NetRadiativeDestinationResult(
                radiation.Envelope.EffectiveExchangeAreaSquareMetres,
                radiation.Envelope.SurfaceTemperatureKelvin,
                envelopeNet,
                ApplyPositiveScale(envelopeNet, positiveScale)));
        // The requested and applied positive totals feed the availability clamp record.
        return new GasExchange(
            scaledRadiation,
            ApplyPositiveScale(waterwallsConvection, positiveScale),
            ApplyPositiveScale(envelopeConvection, positiveScale),
            requestedPositive,
            requestedPositive * positiveScale,
            limitByAvailability && positiveScale < 1d);
    }

    /// <summary>
    /// Zero and negative powers pass unchanged, so heat returned to the gas is never reduced.
    /// </summary>
    private static double ApplyPositiveScale(double powerKw, double positiveScale)
    {
        return powerKw > 0d ? powerKw * positiveScale : powerKw;
    }

    private double CalculateWaterwallsConvection(
        double gasMeanTemperatureKelvin,
        double surfaceTemperatureKelvin)
    {
        // Forward convection is reduced by the minimum approach, giving a dead band. With 2 kW/K
        // and a 10 K approach, a 25 K difference gives 30 kW and a 5 K difference gives 0 kW.
        var temperatureDifference = gasMeanTemperatureKelvin - surfaceTemperatureKelvin;
        if (temperatureDifference <= 0d)
        {
            // Reverse heat from a hotter solid to a cooler gas is not restricted
            // by the forward gas-minus-solid minimum-approach term.
            return _parameters.WaterwallsGasConvectiveConductanceKwPerKelvin * temperatureDifference;
        }

        return _parameters.WaterwallsGasConvectiveConductanceKwPerKelvin *
               Math.Max(
                   temperatureDifference - _parameters.WaterwallsMinimumApproachKelvin,
                   0d);
    }

    private double CalculateMetalToWaterPower(
        double metalTemperatureKelvin,
        double waterTemperatureKelvin,
        double availablePowerKw)
    {
        // The result lies in [0, availablePowerKw]. For example, 5 kW/K with metal at 600 K and
        // water at 560 K requests 200 kW, which is capped to 150 kW if only 150 kW is available.
        var requested = _parameters.WaterwallsMetalToWaterConductanceKwPerKelvin *
                        Math.Max(metalTemperatureKelvin - waterTemperatureKelvin, 0d);
        return Math.Min(requested, availablePowerKw);
    }

    private FurnaceCoupledExchangeResult CreateResult(
        FurnaceCoupledExchangeInput input,
        Candidate candidate,
        int internalSubstepCount,
        ImmutableArray<FurnaceCouplingIteration> iterations)
    {
        // Rejects a candidate that sends net power to the waterwalls while breaking the approach
        // by more than the slack.
        if (!TerminalApproachIsSatisfied(candidate))
        {
            throw new FurnaceCouplingConvergenceException(
                "The converged gas-energy candidate violates the terminal waterwalls " +
                $"approach. residual={candidate.TerminalApproachResidualKelvin:R} K; " +
                $"waterwallsNetPower={candidate.WaterwallsNetPowerFromGasKw:R} kW.",
                iterations);
        }

        // The nodes keep their identity and other state; only their temperatures take the
        // candidate values.
        var stateOut = new FurnaceCoupledExchangeState(
            input.StateIn.WaterwallsMetal.WithTemperatureKelvin(candidate.WaterwallsTemperatureKelvin),
            input.StateIn.Envelope.WithTemperatureKelvin(candidate.EnvelopeTemperatureKelvin));
        var clamps = CreateClamps(candidate);
        var result = new FurnaceCoupledExchangeResult(
            input,
            candidate.GasOut,
            stateOut,
            candidate.Radiation,
            candidate.WaterwallsConvectionPowerKw,
            candidate.EnvelopeConvectionPowerKw,
            candidate.MetalToWaterPowerKw,
            candidate.EnvelopeEnvironmentNetPowerKw,
            _parameters.WaterwallsMinimumApproachKelvin,
            clamps,
            internalSubstepCount,
            iterations,
            _parameters.MinimumBalanceReferencePowerKw);

        // Rejects when any of the result's four residuals exceeds the tolerance from inlet
        // enthalpy flow, even if the gas root itself converged.
        if (MaximumAbsoluteResidual(result) > ResidualTolerance(input.GasIn.EnthalpyFlowKw))
        {
            throw new FurnaceCouplingConvergenceException(
                "The coupled furnace solution exceeded its local balance tolerance. " +
                $"gas={result.GasResidualPowerKw:R} kW; " +
                $"waterwalls={result.WaterwallsResidualPowerKw:R} kW; " +
                $"envelope={result.EnvelopeResidualPowerKw:R} kW; " +
                $"external={result.ExternalResidualPowerKw:R} kW; " +
                $"tolerance={ResidualTolerance(input.GasIn.EnthalpyFlowKw):R} kW.",
                iterations);
        }

        return result;
    }

    /// <summary>
    /// The approach matters only when the waterwalls receive net power from the gas. Otherwise the
    /// residual may be as low as -1e-6 K.
    /// </summary>
    private bool TerminalApproachIsSatisfied(Candidate candidate)
    {
        return candidate.WaterwallsNetPowerFromGasKw <= 0d ||
               candidate.TerminalApproachResidualKelvin >= -TerminalApproachToleranceKelvin;
    }

    /// <summary>
    /// Produces up to two clamps: one when positive power was scaled to availability, one when the
    /// outlet gas was held at the minimum approach.
    /// </summary>
    private ImmutableArray<ThermalClamp> CreateClamps(Candidate candidate)
    {
        var clamps = ImmutableArray.CreateBuilder<ThermalClamp>();
        if (candidate.IsAvailabilityLimited)
        {
            // Requested and applied positive power are recorded, with the applied value also
            // filling the last field.
            clamps.Add(new ThermalClamp(
                ThermalStageId.FurnaceNetRadiation,
                ThermalClampReason.AvailableEnergy,
                ThermalQuantityUnit.Kilowatts,
                candidate.RequestedPositivePowerKw,
                candidate.AppliedPositivePowerKw,
                candidate.AppliedPositivePowerKw));
        }

        if (candidate.IsMinimumApproachLimited)
        {
            // Records the unconstrained and actual outlet gas temperatures, with metal temperature
            // plus approach as the limit.
            clamps.Add(new ThermalClamp(
                ThermalStageId.WaterwallsEvaporator1,
                ThermalClampReason.MinimumApproachTemperature,
                ThermalQuantityUnit.Kelvin,
                candidate.UnconstrainedGasOutTemperatureKelvin,
                candidate.GasOut.TemperatureKelvin,
                candidate.WaterwallsTemperatureKelvin + _parameters.WaterwallsMinimumApproachKelvin));
        }

        return clamps.ToImmutable();
    }

    /// <summary>
    /// Acceptance tolerance: the larger of the absolute tolerance and the relative tolerance times
    /// a reference power floored at 1 kW. For example, 0.01 kW absolute, 1e-6 relative and 50000 kW
    /// give max(0.01, 0.05) = 0.05 kW.
    /// </summary>
    private double ResidualTolerance(double referencePowerKw)
    {
        return Math.Max(
            _parameters.UnitBalanceAbsoluteToleranceKw,
            _parameters.FurnaceCouplingRelativeTolerance * Math.Max(Math.Abs(referencePowerKw), 1.0d));
    }

    /// <summary>
    /// Stop tolerance for the root solves. It has no 1 kW floor, and its absolute part is capped at
    /// 1e-6 of the reference, so it never exceeds ResidualTolerance for the same reference. With
    /// the numbers above at 100 kW it is 1e-4 kW, against 0.01 kW for acceptance.
    /// </summary>
    private double SolverResidualTolerance(double referencePowerKw)
    {
        // double.Epsilon keeps the scale positive when the reference power is zero.
        var scale = Math.Max(Math.Abs(referencePowerKw), double.Epsilon);
        var relativeTolerance = _parameters.FurnaceCouplingRelativeTolerance * scale;
        var scaledAbsoluteTolerance = Math.Min(
            _parameters.UnitBalanceAbsoluteToleranceKw,
            SolverResidualScaleFraction * scale);
        return Math.Max(relativeTolerance, scaledAbsoluteTolerance);
    }

    /// <summary>
    /// Largest of the gas, waterwalls, envelope and external residuals in magnitude.
    /// </summary>
    private static double MaximumAbsoluteResidual(FurnaceCoupledExchangeResult result)
    {
        return Math.Max(
            Math.Max(Math.Abs(result.GasResidualPowerKw), Math.Abs(result.WaterwallsResidualPowerKw)),
            Math.Max(Math.Abs(result.EnvelopeResidualPowerKw), Math.Abs(result.ExternalResidualPowerKw)));
    }

    /// <summary>
    /// Rejects parameter sets the solver cannot use. A zero metal-to-water conductance or zero
    /// tolerances fail, while zero areas and other zero conductances are allowed.
    /// </summary>
    private static void Validate(FurnaceCoupledExchangeParameters value)
    {
        RequireNonNegativeFinite(value.WaterwallsEffectiveRadiativeExchangeAreaSquareMetres, nameof(value.WaterwallsEffectiveRadiativeExchangeAreaSquareMetres));
        RequireNonNegativeFinite(value.EnvelopeEffectiveRadiativeExchangeAreaSquareMetres, nameof(value.EnvelopeEffectiveRadiativeExchangeAreaSquareMetres));
        RequireNonNegativeFinite(value.WaterwallsGasConvectiveConductanceKwPerKelvin, nameof(value.WaterwallsGasConvectiveConductanceKwPerKelvin));
        RequireNonNegativeFinite(value.EnvelopeGasConvectiveConductanceKwPerKelvin, nameof(value.EnvelopeGasConvectiveConductanceKwPerKelvin));
        RequireNonNegativeFinite(value.WaterwallsMinimumApproachKelvin, nameof(value.WaterwallsMinimumApproachKelvin));
        RequirePositiveFinite(value.WaterwallsMetalToWaterConductanceKwPerKelvin, nameof(value.WaterwallsMetalToWaterConductanceKwPerKelvin));
        RequireNonNegativeFinite(value.EnvelopeLossConductanceKwPerKelvin, nameof(value.EnvelopeLossConductanceKwPerKelvin));
        RequirePositiveFinite(value.AmbientTemperatureKelvin, nameof(value.AmbientTemperatureKelvin));
        RequirePositiveFinite(value.FurnaceCouplingRelativeTolerance, nameof(value.FurnaceCouplingRelativeTolerance));
        RequirePositiveFinite(value.UnitBalanceAbsoluteToleranceKw, nameof(value.UnitBalanceAbsoluteToleranceKw));
        RequirePositiveFinite(value.MinimumBalanceReferencePowerKw, nameof(value.MinimumBalanceReferencePowerKw));
        if (value.MaximumFurnaceCouplingIterations <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(value.MaximumFurnaceCouplingIterations));
        }

        // Subtraction binds tighter than &, so this is n & (n - 1), which is zero only for powers
        // of two: 8 & 7 = 0, but 6 & 5 = 4.
        if (value.MaximumInternalSubsteps <= 0 ||
            (value.MaximumInternalSubsteps & value.MaximumInternalSubsteps - 1) != 0)
        {
            throw new ArgumentOutOfRangeException(
                nameof(value.MaximumInternalSubsteps),
                "Maximum internal substeps must be a positive power of two.");
        }
    }

    /// <summary>
    /// Checks the step input before any solve, including that each solid node carries its expected
    /// identity.
    /// </summary>
    private static void Validate(FurnaceCoupledExchangeInput value)
    {
        RequirePositiveFinite(value.StepSeconds, nameof(value.StepSeconds));
        ArgumentNullException.ThrowIfNull(value.GasIn);
        ArgumentNullException.ThrowIfNull(value.StateIn);
        ArgumentNullException.ThrowIfNull(value.StateIn.WaterwallsMetal);
        ArgumentNullException.ThrowIfNull(value.StateIn.Envelope);
        if (value.StateIn.WaterwallsMetal.NodeId != ThermalNodeId.WaterwallsMetal)
        {
            throw new ArgumentException("The metal node identity is invalid.", nameof(value));
        }

        if (value.StateIn.Envelope.NodeId != ThermalNodeId.FurnaceEnvelope)
        {
            throw new ArgumentException("The envelope node identity is invalid.", nameof(value));
        }

        // Solid temperatures must lie inside the surface-root bracket, so the starting temperature
        // can split it.
        ValidateSolidNodeTemperature(
            value.StateIn.WaterwallsMetal,
            nameof(value.StateIn.WaterwallsMetal));
        ValidateSolidNodeTemperature(value.StateIn.Envelope, nameof(value.StateIn.Envelope));
        RequirePositiveFinite(value.WaterSideTemperatureKelvin, nameof(value.WaterSideTemperatureKelvin));
        RequireNonNegativeFinite(value.AvailableWaterAbsorptionPowerKw, nameof(value.AvailableWaterAbsorptionPowerKw));
    }

    /// <summary>
    /// Compares against the same bounds that SolveSurfaceTemperature brackets with.
    /// </summary>
    private static void ValidateSolidNodeTemperature(
        ThermalNodeState node,
        string parameterName)
    {
        if (node.TemperatureKelvin is < MinimumSolidTemperatureKelvin or > MaximumSolidTemperatureKelvin)
        {
            throw new ArgumentOutOfRangeException(
                parameterName,
                node.TemperatureKelvin,
                $"Solid-node temperature must remain between " +
                $"{MinimumSolidTemperatureKelvin:R} K and " +
                $"{MaximumSolidTemperatureKelvin:R} K.");
        }
    }

    /// <summary>
    /// Rejects NaN, infinities, zero and negative values.
    /// </summary>
    private static void RequirePositiveFinite(double value, string parameterName)
    {
        if (!double.IsFinite(value) || value <= 0.0d)
        {
            throw new ArgumentOutOfRangeException(parameterName, value, "Value must be finite and greater than zero.");
        }
    }

    /// <summary>
    /// Rejects NaN, infinities and negative values; zero is allowed.
    /// </summary>
    private static void RequireNonNegativeFinite(double value, string parameterName)
    {
        if (!double.IsFinite(value) || value < 0.0d)
        {
            throw new ArgumentOutOfRangeException(parameterName, value, "Value must be finite and non-negative.");
        }
    }

    /// <summary>
    /// One evaluated outlet temperature with its solid temperatures, powers and residuals from
    /// EvaluateCandidate, plus the flags that CreateClamps turns into clamp records.
    /// </summary>
    private sealed record Candidate(
        HotGasStream GasOut,
        double WaterwallsTemperatureKelvin,
        double EnvelopeTemperatureKelvin,
        NetRadiativeExchangeResult Radiation,
        double WaterwallsConvectionPowerKw,
        double EnvelopeConvectionPowerKw,
        double MetalToWaterPowerKw,
        double EnvelopeEnvironmentNetPowerKw,
        double GasResidualPowerKw,
        double WaterwallsNetPowerFromGasKw,
        double TerminalApproachResidualKelvin,
        double RequestedPositivePowerKw,
        double AppliedPositivePowerKw,
        bool IsAvailabilityLimited,
        bool IsMinimumApproachLimited,
        double UnconstrainedGasOutTemperatureKelvin);

    /// <summary>
    /// Gas-to-surface powers after the approach and availability cuts, with the requested and
    /// applied positive totals.
    /// </summary>
    private sealed record GasExchange(
        NetRadiativeExchangeResult Radiation,
        double WaterwallsConvectionPowerKw,
        double EnvelopeConvectionPowerKw,
        double RequestedPositivePowerKw,
        double AppliedPositivePowerKw,
        bool IsAvailabilityLimited);
}
