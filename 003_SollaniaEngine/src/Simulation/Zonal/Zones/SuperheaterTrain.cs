/*
 * Solves one time step of a two-bank countercurrent superheater by finding the gas enthalpy flow
 * between the banks. Each guess runs the primary bank on that gas, attemperates its steam, and
 * runs the final bank on the full inlet gas. The residual is the final bank's computed gas outlet
 * minus the guess. Evaluate searches for the root using fast paths, a warm start from the last
 * committed value, and a bracketed protected secant that can fall back to bisection. Commit then
 * stores the accepted metal nodes and the root as the next warm start, but only if the result was
 * evaluated from the current metal state.
 */
using Rca.Physical.If97;
using Sollania.Engine.Simulation.Zonal.Attemperation;
using Sollania.Engine.Simulation.Zonal.State;
using Sollania.Engine.Simulation.Zonal.Streams;
using Sollania.Contracts.Zonal;

namespace Sollania.Engine.Simulation.Zonal.Zones;

/// <summary>
/// Solves the complete countercurrent gas/steam train. Gas enthalpy is the single
/// unknown; every downstream operating-line candidate is evaluated and thrown
/// away until that enthalpy satisfies gas extraction, steam heating, and overall balance.
/// Only Commit mutates this train's thermal states.
/// </summary>
public sealed class SuperheaterTrain
{
    /// <summary>
    /// Bank that receives the intermediate gas and the incoming steam, and sees the gas last and
    /// the steam first.
    /// </summary>
    private readonly PrimarySuperheater _primary;
    private readonly FinalSuperheater _final;
    private readonly SuperheaterTrainSolverSettings _solverSettings;
    private readonly double _unitBalanceAbsoluteToleranceKw;
    private readonly double _minimumBalanceReferencePowerKw;
    /// <summary>
    /// Set when the final bank's gas-to-metal conductance is exactly zero. The intermediate gas
    /// then equals the inlet gas and the search is skipped.
    /// </summary>
    private readonly bool _finalGasIsThermallyInactive;
    private readonly double _finalMinimumApproachKelvin;

    /// <summary>
    /// Committed metal states. Every candidate reads these, and only CommitValidated replaces them,
    /// so repeated Evaluate calls from one state are comparable.
    /// </summary>
    private ThermalNodeState _primaryMetalNode;
    private ThermalNodeState _finalMetalNode;
    /// <summary>
    /// False until the first commit. Together with the next field it forms the warm-start value
    /// that AcceptedIntermediateGasEnthalpyFlowKw exposes as null before then.
    /// </summary>
    private bool _hasAcceptedIntermediateGasEnthalpy;
    private double _acceptedIntermediateGasEnthalpyFlowKw;

    public SuperheaterTrain(
        ZonalSuperheaterTrainConfiguration configuration,
        double ambientTemperatureKelvin,
        double unitBalanceAbsoluteToleranceKw,
        double minimumBalanceReferencePowerKw)
        : this(
            configuration,
            ambientTemperatureKelvin,
            unitBalanceAbsoluteToleranceKw,
            minimumBalanceReferencePowerKw,
            SuperheaterTrainSolverSettings.CreateDefault(unitBalanceAbsoluteToleranceKw))
    {
    }

    /// <summary>
    /// Validates everything before any bank is built, so a rejected configuration throws without
    /// creating partial state.
    /// </summary>
    internal SuperheaterTrain(
        ZonalSuperheaterTrainConfiguration configuration,
        double ambientTemperatureKelvin,
        double unitBalanceAbsoluteToleranceKw,
        double minimumBalanceReferencePowerKw,
        SuperheaterTrainSolverSettings solverSettings)
    {
        ArgumentNullException.ThrowIfNull(configuration);
        ArgumentNullException.ThrowIfNull(configuration.PrimarySuperheater);
        ArgumentNullException.ThrowIfNull(configuration.FinalSuperheater);
        // With injection disabled, the primary outlet reaches the final bank unchanged, so the
        // primary limit must not exceed the final one.
        if (configuration.PrimarySuperheater.MaximumSteamOutletTemperatureKelvin >
            configuration.FinalSuperheater.MaximumSteamOutletTemperatureKelvin)
        {
            throw new ArgumentException(
                "The primary steam outlet-temperature limit must not exceed the final limit: the final bank must accept the primary outlet with injection disabled.",
                nameof(configuration));
        }

        RequirePositiveFinite(unitBalanceAbsoluteToleranceKw, nameof(unitBalanceAbsoluteToleranceKw));
        RequirePositiveFinite(minimumBalanceReferencePowerKw, nameof(minimumBalanceReferencePowerKw));
        ValidateSolverSettings(solverSettings, unitBalanceAbsoluteToleranceKw);

        // Each bank gets a quarter of the train tolerance, leaving headroom for the train-level
        // residuals that ValidateResult checks against the full tolerance.
        _primary = new PrimarySuperheater(
            configuration.PrimarySuperheater,
            unitBalanceAbsoluteToleranceKw: 0.25 * unitBalanceAbsoluteToleranceKw,
            minimumBalanceReferencePowerKw);
        _final = new FinalSuperheater(
            configuration.FinalSuperheater,
            unitBalanceAbsoluteToleranceKw: 0.25 * unitBalanceAbsoluteToleranceKw,
            minimumBalanceReferencePowerKw);

        _primaryMetalNode = _primary.CreateInitialState(ambientTemperatureKelvin);
        _finalMetalNode = _final.CreateInitialState(ambientTemperatureKelvin);
        _solverSettings = solverSettings;
        _finalMinimumApproachKelvin = configuration.FinalSuperheater.MinimumApproachKelvin;
        _unitBalanceAbsoluteToleranceKw = unitBalanceAbsoluteToleranceKw;
        _minimumBalanceReferencePowerKw = minimumBalanceReferencePowerKw;
        // The comparison is an exact equality, so any small positive conductance still goes
        // through the full search.
        _finalGasIsThermallyInactive = configuration.FinalSuperheater.GasToMetalConductanceKwPerKelvin == 0.0;
    }

    public ThermalNodeState PrimaryMetalNode => _primaryMetalNode;
    public ThermalNodeState FinalMetalNode => _finalMetalNode;
    /// <summary>
    /// Returns the intermediate gas enthalpy from the last Commit, or null if nothing has been
    /// committed yet.
    /// </summary>
    public double? AcceptedIntermediateGasEnthalpyFlowKw =>
        _hasAcceptedIntermediateGasEnthalpy ? _acceptedIntermediateGasEnthalpyFlowKw : null;

    /// <summary>
    /// Evaluates and commits in one call. Because Evaluate read the current metal nodes, the
    /// stale-state check in Commit passes here.
    /// </summary>
    public SuperheaterTrainResult Advance(SuperheaterTrainInput input)
    {
        var result = Evaluate(input);
        Commit(result);
        return result;
    }

    /// <summary>
    /// Reads the committed metal nodes and the warm-start value but assigns no field, so a caller
    /// can inspect the result before deciding to Commit.
    /// </summary>
    public SuperheaterTrainResult Evaluate(SuperheaterTrainInput input)
        => EvaluateCore(input, useWarmStart: true);

    /// <summary>
    /// Same search but always starts from the thermodynamic bounds, ignoring any committed
    /// enthalpy.
    /// </summary>
    internal SuperheaterTrainResult EvaluateWithoutWarmStart(SuperheaterTrainInput input)
        => EvaluateCore(input, useWarmStart: false);

    private SuperheaterTrainResult EvaluateCore(SuperheaterTrainInput input, bool useWarmStart)
    {
        ValidateInput(input);
        // The static counter is read before and after the solve, and the difference is reported in
        // the result as the inversions that happened during this evaluation.
        var inversionsAtStart = SteamStream.DirectTemperatureInversionCount;

        // Inactive gas carries no heat, so a single candidate with zero intermediate enthalpy is
        // accepted without a residual check.
        if (!input.GasIn.IsActive)
        {
            var directResult = EvaluateCandidate(input, 0.0);
            return MaterializeAccepted(
                input,
                inversionsAtStart,
                directResult,
                solverEvaluations: 1,
                SuperheaterTrainSolveMethod.FastPath,
                usedWarmStart: false,
                usedSecant: false,
                usedBisection: false);
        }

        // A final bank that exchanges no heat passes the inlet gas enthalpy straight through,
        // which makes the coupling exact at that value.
        if (_finalGasIsThermallyInactive)
        {
            var directResult = EvaluateCandidate(input, input.GasIn.EnthalpyFlowKw);
            return MaterializeAccepted(
                input,
                inversionsAtStart,
                directResult,
                solverEvaluations: 1,
                SuperheaterTrainSolveMethod.FastPath,
                usedWarmStart: false,
                usedSecant: false,
                usedBisection: false);
        }

        // Without steam flow there is no coupling loop to close: the final bank is solved first
        // from the inlet gas, and its gas outlet feeds the primary directly.
        if (input.SteamIn.MassFlowKgPerSecond == 0.0)
        {
            var directResult = EvaluateZeroSteamCandidate(input);
            return MaterializeAccepted(
                input,
                inversionsAtStart,
                directResult,
                solverEvaluations: 1,
                SuperheaterTrainSolveMethod.FastPath,
                usedWarmStart: false,
                usedSecant: false,
                usedBisection: false);
        }

        var evaluations = 0;
        var usedWarmStart = false;
        var usedProtectedSecant = false;
        var usedBisection = false;
        TrainCandidate warmStart = default;
        var hasWarmStart = false;

        var minimumEnthalpyFlowKw = input.GasIn.MinimumEnthalpyFlowKw;
        var maximumEnthalpyFlowKw = input.GasIn.EnthalpyFlowKw;
        // The previous root is clamped into the current bounds. It is used only if it lies
        // strictly inside them, because a value on a bound would just repeat the boundary
        // evaluation below.
        if (useWarmStart && _hasAcceptedIntermediateGasEnthalpy)
        {
            var acceptedEnthalpyFlowKw = Math.Clamp(
                _acceptedIntermediateGasEnthalpyFlowKw,
                minimumEnthalpyFlowKw,
                maximumEnthalpyFlowKw);
            // For example, with bounds 500 to 900 kW, an accepted 950 clamps to 900 and is
            // skipped, while 700 is evaluated.
            if (acceptedEnthalpyFlowKw > minimumEnthalpyFlowKw &&
                acceptedEnthalpyFlowKw < maximumEnthalpyFlowKw)
            {
                warmStart = EvaluateCandidate(input, acceptedEnthalpyFlowKw);
                evaluations++;
                usedWarmStart = true;
                hasWarmStart = true;

                if (IsConverged(warmStart))
                {
                    return MaterializeAccepted(
                        input,
                        inversionsAtStart,
                        warmStart,
                        evaluations,
                        SuperheaterTrainSolveMethod.WarmStart,
                        usedWarmStart,
                        usedProtectedSecant,
                        usedBisection);
                }
            }
        }

        var lower = default(TrainCandidate);
        var upper = default(TrainCandidate);
        var lowerKnown = false;
        var upperKnown = false;
        // A non-converged warm start replaces one bracket end by the sign of its residual, saving
        // one boundary evaluation. Positive goes to lower and zero or negative goes to upper,
        // matching UpdateBracket.
        if (hasWarmStart)
        {
            if (warmStart.CouplingResidualKw > 0.0)
            {
                lower = warmStart;
                lowerKnown = true;
            }
            else
            {
                upper = warmStart;
                upperKnown = true;
            }
        }

        // The minimum-enthalpy end is evaluated only when the warm start did not supply it. It is
        // returned directly if it already satisfies every convergence test.
        if (!lowerKnown)
        {
            lower = EvaluateCandidate(input, minimumEnthalpyFlowKw);
            evaluations++;
            if (IsConverged(lower))
            {
                return MaterializeAccepted(
                    input,
                    inversionsAtStart,
                    lower,
                    evaluations,
                    SuperheaterTrainSolveMethod.BracketBoundary,
                    usedWarmStart,
                    usedProtectedSecant,
                    usedBisection);
            }
        }

        // The upper end is the full inlet enthalpy, meaning no heat is extracted in the final
        // bank.
        if (!upperKnown)
        {
            upper = EvaluateCandidate(input, maximumEnthalpyFlowKw);
            evaluations++;
            if (IsConverged(upper))
            {
                return MaterializeAccepted(
                    input,
                    inversionsAtStart,
                    upper,
                    evaluations,
                    SuperheaterTrainSolveMethod.BracketBoundary,
                    usedWarmStart,
                    usedProtectedSecant,
                    usedBisection);
            }
        }

        // The lower end must have a residual of at least zero and the upper end at most zero. A
        // zero residual that failed IsConverged on other criteria still passes this sign test.
        if (lower.CouplingResidualKw < 0.0 || upper.CouplingResidualKw > 0.0)
        {
            throw CreateConvergenceException(
                "The intermediate-gas enthalpy root is not bracketed by its thermodynamic bounds.",
                evaluations,
                lower,
                upper);
        }

        // The cap counts every candidate, including the warm start and boundaries. With
        // MaximumEvaluations at 2 and no warm start, the loop body never runs.
        while (evaluations < _solverSettings.MaximumEvaluations)
        {
            // When either end's residual is already within the coupling tolerance but the
            // candidate was rejected on another test, the interior margin is dropped to zero. That
            // lets the secant land near that end instead of being forced to the midpoint.
            var nearFloatingPointResolution =
                Math.Min(Math.Abs(lower.CouplingResidualKw), Math.Abs(upper.CouplingResidualKw)) <=
                Math.Min(_solverSettings.CouplingAbsoluteToleranceKw, 0.125 * _unitBalanceAbsoluteToleranceKw);
            var (candidateEnthalpyFlowKw, candidateUsedBisection) = SelectProtectedCandidate(
                lower.IntermediateGasEnthalpyFlowKw,
                upper.IntermediateGasEnthalpyFlowKw,
                lower.CouplingResidualKw,
                upper.CouplingResidualKw,
                nearFloatingPointResolution ? 0.0 : _solverSettings.MinimumSecantInteriorFraction);
            // The flags accumulate over iterations, so the result can report that both the secant
            // and bisection were used.
            usedBisection |= candidateUsedBisection;
            usedProtectedSecant |= !candidateUsedBisection;
            var candidate = EvaluateCandidate(input, candidateEnthalpyFlowKw);
            evaluations++;
            if (IsConverged(candidate))
            {
                return MaterializeAccepted(
                    input,
                    inversionsAtStart,
                    candidate,
                    evaluations,
                    candidateUsedBisection
                        ? SuperheaterTrainSolveMethod.Bisection
                        : SuperheaterTrainSolveMethod.Secant,
                    usedWarmStart,
                    usedProtectedSecant,
                    usedBisection);
            }

            // The bracket shrinks by replacing the end whose residual has the same sign as the new
            // candidate.
            UpdateBracket(candidate, ref lower, ref upper);
        }

        // Reports the final bracket positions and residuals so the failed interval can be
        // inspected.
        throw CreateConvergenceException(
            $"The countercurrent superheater train did not converge within {_solverSettings.MaximumEvaluations} candidate evaluations.",
            evaluations,
            lower,
            upper);
    }

    /// <summary>
    /// Validation runs completely before any field changes, so a rejected result leaves the train
    /// untouched.
    /// </summary>
    public void Commit(SuperheaterTrainResult result)
    {
        ValidateCommit(result);
        CommitValidated(result);
    }

    internal void ValidateCommit(SuperheaterTrainResult result)
    {
        ArgumentNullException.ThrowIfNull(result);
        ValidateResult(result);

        // Reference identity of the input metal nodes proves the result came from the state now
        // held. After any other Commit, these references no longer match.
        if (!ReferenceEquals(result.Primary.MetalNodeIn, _primaryMetalNode) ||
            !ReferenceEquals(result.Final.MetalNodeIn, _finalMetalNode))
        {
            throw new InvalidOperationException(
                "Cannot commit a superheater-train candidate evaluated from stale metal state.");
        }
    }

    /// <summary>
    /// Stores the outgoing metal nodes and the gas-between-banks enthalpy, which becomes the warm
    /// start for the next EvaluateCore.
    /// </summary>
    internal void CommitValidated(SuperheaterTrainResult result)
    {
        var primaryMetalNodeOut = result.Primary.MetalNodeOut;
        var finalMetalNodeOut = result.Final.MetalNodeOut;
        var acceptedEnthalpyFlowKw = result.GasBetweenBanks.EnthalpyFlowKw;

        _primaryMetalNode = primaryMetalNodeOut;
        _finalMetalNode = finalMetalNodeOut;
        _acceptedIntermediateGasEnthalpyFlowKw = acceptedEnthalpyFlowKw;
        _hasAcceptedIntermediateGasEnthalpy = true;
    }

    /// <summary>
    /// Returns the secant root of the bracket, or the midpoint when the secant is undefined or
    /// falls within the protected margin of either end.
    /// </summary>
    internal static (double EnthalpyFlowKw, bool UsedBisection) SelectProtectedCandidate(
        double lowerEnthalpyFlowKw,
        double upperEnthalpyFlowKw,
        double lowerResidualKw,
        double upperResidualKw,
        double minimumSecantInteriorFraction)
    {
        // Straight-line root of the residual between the two ends. For example, lower 100 kW with
        // residual 30 and upper 200 kW with residual -10 give (100·-10 − 200·30)/(−40) = 175 kW.
        var residualDifference = upperResidualKw - lowerResidualKw;
        var secantEnthalpyFlowKw = residualDifference == 0.0
            ? double.NaN
            : (lowerEnthalpyFlowKw * upperResidualKw - upperEnthalpyFlowKw * lowerResidualKw) /
              residualDifference;

        // With fraction 0.1 and width 100, secants must lie strictly between 110 and 190. So 175
        // is kept, while residuals 1 and -100 give about 100.99, which falls back to bisection at
        // 150.
        var width = upperEnthalpyFlowKw - lowerEnthalpyFlowKw;
        var protectedMargin = minimumSecantInteriorFraction * width;
        var needsBisection =
            !double.IsFinite(secantEnthalpyFlowKw) ||
            secantEnthalpyFlowKw <= lowerEnthalpyFlowKw + protectedMargin ||
            secantEnthalpyFlowKw >= upperEnthalpyFlowKw - protectedMargin;

        return needsBisection
            ? (0.5 * (lowerEnthalpyFlowKw + upperEnthalpyFlowKw), true)
            : (secantEnthalpyFlowKw, false);
    }

    /// <summary>
    /// Builds one trial state of the whole train from a guessed intermediate gas enthalpy, without
    /// committing anything.
    /// </summary>
    private TrainCandidate EvaluateCandidate(
        in SuperheaterTrainInput input,
        double intermediateGasEnthalpyFlowKw)
    {
        var intermediateGas = input.GasIn.WithEnthalpyFlowKw(intermediateGasEnthalpyFlowKw);
        var primaryInput = new SuperheaterStageInput(
            input.StepSeconds,
            intermediateGas,
            input.SteamIn,
            _primaryMetalNode);
        // The primary sees the guessed gas and the raw inlet steam, and its steam outlet is
        // created immediately because the attemperator needs it.
        var primaryKernel = _primary.EvaluateKernel(primaryInput);
        var primarySteamOut = _primary.CreateSteamOut(primaryInput, primaryKernel);

        // The caller-supplied attemperation turns the primary steam outlet into the final bank's
        // steam inlet, possibly adding spray water.
        var attemperator = input.Attemperate(primarySteamOut);
        var finalInput = new SuperheaterStageInput(
            input.StepSeconds,
            input.GasIn,
            attemperator.Attemperator.SteamOut,
            _finalMetalNode);
        var finalKernel = _final.EvaluateKernel(finalInput);

        // Energy leaving the gas in the final bank fixes the gas that reaches the primary.
        // Residual is positive when the guess is lower than this, which is why positive residuals
        // move the lower end of the bracket.
        var computedFinalGasOutlet = input.GasIn.EnthalpyFlowKw - finalKernel.GasToMetalPowerKw;
        var residual = computedFinalGasOutlet - intermediateGasEnthalpyFlowKw;
        return new TrainCandidate(
            intermediateGas.EnthalpyFlowKw,
            intermediateGas,
            primaryInput,
            primaryKernel,
            primarySteamOut,
            attemperator,
            finalInput,
            finalKernel,
            computedFinalGasOutlet,
            residual);
    }

    /// <summary>
    /// Solves the two banks in gas-flow order instead of searching, and reports a zero residual by
    /// construction.
    /// </summary>
    private TrainCandidate EvaluateZeroSteamCandidate(in SuperheaterTrainInput input)
    {
        var finalInput = new SuperheaterStageInput(
            input.StepSeconds,
            input.GasIn,
            input.SteamIn,
            _finalMetalNode);
        var finalKernel = _final.EvaluateKernel(finalInput);
        // The final bank's gas outlet is taken directly as the primary's gas inlet, so no guess is
        // needed.
        var hotSideInputToPrimary = input.GasIn.EnthalpyFlowKw - finalKernel.GasToMetalPowerKw;
        var intermediateGas = input.GasIn.WithEnthalpyFlowKw(hotSideInputToPrimary);
        var primaryInput = new SuperheaterStageInput(
            input.StepSeconds,
            intermediateGas,
            input.SteamIn,
            _primaryMetalNode);
        var primaryKernel = _primary.EvaluateKernel(primaryInput);
        var primarySteamOut = _primary.CreateSteamOut(primaryInput, primaryKernel);
        var attemperator = input.Attemperate(primarySteamOut);
        // This input carries the attemperated steam that MaterializeAccepted uses, while
        // finalKernel was evaluated with the raw inlet steam.
        var secondaryFinalInput = new SuperheaterStageInput(
            input.StepSeconds,
            input.GasIn,
            attemperator.Attemperator.SteamOut,
            _finalMetalNode);

        // The computed outlet equals the intermediate enthalpy here, so the residual is stored as
        // exactly zero.
        return new TrainCandidate(
            hotSideInputToPrimary,
            intermediateGas,
            primaryInput,
            primaryKernel,
            primarySteamOut,
            attemperator,
            secondaryFinalInput,
            finalKernel,
            intermediateGas.EnthalpyFlowKw,
            0.0);
    }

    /// <summary>
    /// Turns an accepted candidate into full stage results and checks the train-level result before
    /// returning it.
    /// </summary>
    private SuperheaterTrainResult MaterializeAccepted(
        in SuperheaterTrainInput input,
        long steamTemperatureInversionsAtStart,
        in TrainCandidate candidate,
        int solverEvaluations,
        SuperheaterTrainSolveMethod solveMethod,
        bool usedWarmStart,
        bool usedSecant,
        bool usedBisection)
    {
        var primaryGasOut = _primary.CreateGasOut(candidate.PrimaryInput, candidate.PrimaryKernel);
        var primary = _primary.Materialize(
            candidate.PrimaryInput,
            candidate.PrimaryKernel,
            primaryGasOut,
            candidate.PrimarySteamOut);

        // The final input is rebuilt from the attemperated steam and current metal node. The final
        // gas outlet is the candidate's intermediate gas, so gas continuity between banks holds
        // exactly.
        var finalInput = new SuperheaterStageInput(
            input.StepSeconds,
            input.GasIn,
            candidate.Attemperator.Attemperator.SteamOut,
            _finalMetalNode);
        var finalSteamOut = _final.CreateSteamOut(finalInput, candidate.FinalKernel);
        var final = _final.Materialize(
            finalInput,
            candidate.FinalKernel,
            candidate.IntermediateGas,
            finalSteamOut);

        // Passes the difference of the static inversion counter since the solve began, not the
        // counter's absolute value.
        var result = new SuperheaterTrainResult(
            input,
            primary,
            candidate.Attemperator,
            final,
            candidate.ComputedFinalGasOutletEnthalpyFlowKw,
            solverEvaluations,
            solveMethod,
            usedWarmStart,
            usedSecant,
            usedBisection,
            SteamStream.DirectTemperatureInversionCount - steamTemperatureInversionsAtStart,
            _minimumBalanceReferencePowerKw);
        ValidateResult(result);
        return result;
    }

    /// <summary>
    /// The coupling tolerance is the smaller of the configured value and one eighth of the unit
    /// balance tolerance.
    /// </summary>
    private bool IsConverged(in TrainCandidate candidate)
    {
        var couplingTolerance = Math.Min(
            _solverSettings.CouplingAbsoluteToleranceKw,
            0.125 * _unitBalanceAbsoluteToleranceKw);
        if (Math.Abs(candidate.CouplingResidualKw) > couplingTolerance)
        {
            return false;
        }

        // Independently recomputes the final bank's gas balance from the stored streams. It must
        // close to within 5e-10 of the larger of 1 kW and the transferred power.
        var finalCouplingResidual = Math.Abs(
            candidate.FinalInput.GasIn.EnthalpyFlowKw -
            candidate.IntermediateGas.EnthalpyFlowKw -
            candidate.FinalKernel.GasToMetalPowerKw);
        var couplingScale = Math.Max(
            1.0,
            Math.Abs(candidate.FinalKernel.GasToMetalPowerKw));
        // A candidate with an acceptable residual is still rejected if the final bank's gas
        // terminal approach fails its minimum.
        return finalCouplingResidual <= 5.0e-10 * couplingScale &&
               SuperheaterStageResult.SatisfiesGasTerminalApproach(
                   candidate.FinalKernel.GasToMetalPowerKw,
                   candidate.IntermediateGas.TemperatureKelvin,
                   candidate.FinalKernel.SteamOutletTemperatureKelvin,
                   candidate.FinalKernel.MetalTemperatureKelvin,
                   _finalMinimumApproachKelvin);
    }

    /// <summary>
    /// Same sign rule as the warm-start split: a strictly positive residual replaces lower, and
    /// zero or negative replaces upper.
    /// </summary>
    private static void UpdateBracket(in TrainCandidate candidate, ref TrainCandidate lower, ref TrainCandidate upper)
    {
        if (candidate.CouplingResidualKw > 0.0)
        {
            lower = candidate;
        }
        else
        {
            upper = candidate;
        }
    }

    private static SuperheaterTrainConvergenceException CreateConvergenceException(
        string message,
        int evaluations,
        in TrainCandidate lower,
        in TrainCandidate upper)
        => new(
            message +
            $" lowerX={lower.IntermediateGasEnthalpyFlowKw:R} kW, " +
            $"lowerR={lower.CouplingResidualKw:R} kW, " +
            $"upperX={upper.IntermediateGasEnthalpyFlowKw:R} kW, " +
            $"upperR={upper.CouplingResidualKw:R} kW.",
            evaluations,
            lower.IntermediateGasEnthalpyFlowKw,
            upper.IntermediateGasEnthalpyFlowKw,
            lower.CouplingResidualKw,
            upper.CouplingResidualKw);

    /// <summary>
    /// GasIn, SteamIn and Attemperate must be non-null, and the time step must be finite and
    /// positive.
    /// </summary>
    private void ValidateInput(in SuperheaterTrainInput input)
    {
        ArgumentNullException.ThrowIfNull(input.GasIn);
        ArgumentNullException.ThrowIfNull(input.SteamIn);
        ArgumentNullException.ThrowIfNull(input.Attemperate);
        RequirePositiveFinite(input.StepSeconds, nameof(input.StepSeconds));
    }

    /// <summary>
    /// Applied both when materializing and again in Commit, so a result built or altered elsewhere
    /// is rechecked before it can change state.
    /// </summary>
    private void ValidateResult(SuperheaterTrainResult result)
    {
        if (!result.Converged ||
            Math.Abs(result.CouplingResidual.PowerKw) > _solverSettings.CouplingAbsoluteToleranceKw)
        {
            throw new InvalidOperationException("The superheater train candidate is not converged.");
        }

        // Gas and steam continuity between stages must hold exactly, not just within tolerance.
        if (!result.HasExactTopologyContinuity ||
            result.GasContinuityResidual.PowerKw != 0.0 ||
            result.SteamContinuityResidual.PowerKw != 0.0)
        {
            throw new InvalidOperationException(
                "The superheater train candidate violates an interstage continuity.");
        }

        if (Math.Abs(result.GasExtractionResidual.PowerKw) > _unitBalanceAbsoluteToleranceKw ||
            Math.Abs(result.SteamHeatingResidual.PowerKw) > _unitBalanceAbsoluteToleranceKw ||
            Math.Abs(result.OverallBalanceResidual.PowerKw) > _unitBalanceAbsoluteToleranceKw)
        {
            throw new InvalidOperationException(
                "The superheater train candidate exceeds its balance tolerance: " +
                $"gas={result.GasExtractionResidual.PowerKw:R} kW, " +
                $"steam={result.SteamHeatingResidual.PowerKw:R} kW, " +
                $"overall={result.OverallBalanceResidual.PowerKw:R} kW, " +
                $"limit={_unitBalanceAbsoluteToleranceKw:R} kW.");
        }

        if (!result.Primary.MinimumApproachSatisfied ||
            !result.Final.MinimumApproachSatisfied ||
            !result.Primary.MetalToSteamTemperatureOrderSatisfied ||
            !result.Final.MetalToSteamTemperatureOrderSatisfied)
        {
            throw new InvalidOperationException(
                "The superheater train candidate violates a thermal ordering limit.");
        }

        // Gas mass flow, pressure and composition must be identical in both banks. Final steam
        // mass must equal primary steam plus admitted spray water within 1e-8 kg/s.
        if (result.Primary.GasIn.MassFlowKgPerSecond !=
            result.Final.GasIn.MassFlowKgPerSecond ||
            !Equals(result.Primary.GasIn.Composition, result.Final.GasIn.Composition) ||
            Math.Abs(
                result.Primary.SteamIn.MassFlowKgPerSecond +
                result.Attemperator.AdmittedWaterMassFlowKgPerSecond -
                result.Final.SteamOut.MassFlowKgPerSecond) > 1.0e-8 ||
            result.Primary.SteamIn.PressureKpaAbsolute !=
                result.Final.SteamOut.PressureKpaAbsolute)
        {
            throw new InvalidOperationException(
                "The superheater train candidate changes conserved flow properties.");
        }
    }

    /// <summary>
    /// Bounds the evaluation cap to 2 through 16 and keeps the coupling tolerance within the unit
    /// tolerance.
    /// </summary>
    private static void ValidateSolverSettings(
        SuperheaterTrainSolverSettings settings,
        double unitBalanceAbsoluteToleranceKw)
    {
        var evaluations = settings.MaximumEvaluations;
        // At least two evaluations are needed to evaluate both bracket ends.
        if (evaluations is < 2 or > 16)
        {
            throw new ArgumentOutOfRangeException(
                nameof(settings),
                "Maximum candidate evaluations must be between two and sixteen.");
        }

        RequirePositiveFinite(settings.CouplingAbsoluteToleranceKw, nameof(settings.CouplingAbsoluteToleranceKw));
        if (settings.CouplingAbsoluteToleranceKw > unitBalanceAbsoluteToleranceKw)
        {
            throw new ArgumentOutOfRangeException(
                nameof(settings),
                "Coupling tolerance cannot exceed the unit balance tolerance.");
        }

        // The fraction must be strictly between zero and one half, so the protected interval of
        // secant points is never empty.
        if (!double.IsFinite(settings.MinimumSecantInteriorFraction) ||
            settings.MinimumSecantInteriorFraction <= 0.0 ||
            settings.MinimumSecantInteriorFraction >= 0.5)
        {
            throw new ArgumentOutOfRangeException(
                nameof(settings),
                "The protected secant fraction must be between zero and one half.");
        }
    }

    private static void RequirePositiveFinite(double value, string parameterName)
    {
        if (!double.IsFinite(value) || value <= 0.0)
        {
            throw new ArgumentOutOfRangeException(parameterName, value, "Value must be finite and greater than zero.");
        }
    }

    /// <summary>
    /// Everything from one trial is kept so that an accepted candidate can be materialized without
    /// re-running either bank's kernel.
    /// </summary>
    private readonly record struct TrainCandidate(
        double IntermediateGasEnthalpyFlowKw,
        HotGasStream IntermediateGas,
        SuperheaterStageInput PrimaryInput,
        SuperheaterMetalKernelResult PrimaryKernel,
        SteamStream PrimarySteamOut,
        AttemperatorWaterSupplyResult Attemperator,
        SuperheaterStageInput FinalInput,
        SuperheaterMetalKernelResult FinalKernel,
        double ComputedFinalGasOutletEnthalpyFlowKw,
        double CouplingResidualKw);
}
