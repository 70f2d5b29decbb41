/*
 * Advances one macro step of a steam path. An upstream stream feeds a rigid header through a
 * process valve with a first-order actuator lag, and the header drains through a resistive line to
 * a factory sink. Evaluate lags the valve opening and computes valve and line flows at trial
 * header pressures. It then searches for the header pressure at which the balance closes: the
 * stored-energy balance for a steam-only header, or resolved-versus-trial pressure for a header
 * that holds dry air. The search runs from the current pressure and a continuity prediction,
 * through local and global bracket expansion, to a protected secant or regula falsi inside the
 * bracket. The last converged result is cached, and failure to bracket or converge within
 * MaximumCouplingIterations evaluations throws SteamOutletCouplingException.
 */
using Sollania.Engine.Simulation.Zonal.SteamPath;
using Sollania.Engine.Simulation.Zonal.Streams;

namespace Sollania.Engine.Simulation.Zonal.SteamOutlet;

/// <summary>
/// Apart from the parameters, the only instance state is the one-entry cache of the last Evaluate
/// call; every other method works on its arguments and returns new record values.
/// </summary>
public sealed class ProcessHeaderLineModel
{
    /// <summary>
    /// Largest accepted energy-balance residual, in kW. Residuals are kept in kJ over the step and
    /// divided by MacroStepSeconds before comparison, so with a 2 s step a 0.04 kJ residual (0.02
    /// kW) passes.
    /// </summary>
    private const double MaximumAcceptedEnergyBalanceResidualKw = 0.025;
    /// <summary>
    /// Tolerance in kPa for the factory-line residual. The air-water solver also applies it to the
    /// gap between resolved and trial pressure, and CreateResult rounds line residuals within it to
    /// zero.
    /// </summary>
    private const double MaximumAcceptedFactoryLineResidualKpa = 0.00001;
    /// <summary>
    /// 2^-52, the spacing of doubles just above 1.0. Multiplied by 32 or 64 and a magnitude, it
    /// forms the roundoff floors for energies and pressures below.
    /// </summary>
    private const double MachinePrecision = 2.220446049250313e-16;
    /// <summary>
    /// Growth factor for local bracket expansion and for the air-water fallback step. The n-th
    /// local expansion tries p/1.05^n and p·1.05^n, so the third tries about 0.864p and 1.158p.
    /// </summary>
    private const double PressureBracketExpansionFactor = 1.05;
    /// <summary>
    /// Fraction of the bracket width that an energy-solver secant must keep from each end. It also
    /// scales coupling tolerances down to one tenth in the adjacent-bracket and air-water
    /// acceptance tests.
    /// </summary>
    private const double MinimumSecantInteriorFraction = 0.1;
    /// <summary>
    /// Fixed ratio applied in ResolveAirWaterHeader to turn stored dry-air specific internal energy
    /// into the specific enthalpy it carries out of the header.
    /// </summary>
    private const double DryAirEnthalpyToInternalEnergyRatio = 1.39981892889477;
    private readonly SteamOutletParameters _parameters;
    /// <summary>
    /// One-entry cache of the last Evaluate call. The result is served again only when it converged
    /// and the next call passes the same state object, an equal input and the same upstream stream
    /// object.
    /// </summary>
    private SteamOutletInput? _memoizedInput;
    private SteamOutletState? _memoizedState;
    private SteamOutletResult? _memoizedResult;

    public ProcessHeaderLineModel(SteamOutletParameters parameters)
    {
        _parameters = parameters ?? throw new ArgumentNullException(nameof(parameters));
    }

    public SteamOutletParameters Parameters => _parameters;

    /// <summary>
    /// Reports the valve's mass-flow capacity at a fixed opening against a given downstream
    /// pressure, with no actuator lag, header update or line flow involved. The opening must be
    /// finite and within the parameter range, and the pressure finite and positive; otherwise
    /// ArgumentOutOfRangeException is thrown.
    /// </summary>
    public ProcessValveCapacityEvaluation EvaluateProcessValveCapacity(
        SteamStream upstreamSteam,
        double effectiveOpening,
        double downstreamPressureKpaAbsolute)
    {
        ArgumentNullException.ThrowIfNull(upstreamSteam);
        if (
            !double.IsFinite(effectiveOpening)
            || effectiveOpening < _parameters.MinimumOpening
            || effectiveOpening > _parameters.MaximumOpening
        )
        {
            throw new ArgumentOutOfRangeException(nameof(effectiveOpening));
        }
        if (
            !double.IsFinite(downstreamPressureKpaAbsolute)
            || downstreamPressureKpaAbsolute <= 0.0
        )
        {
            throw new ArgumentOutOfRangeException(
                nameof(downstreamPressureKpaAbsolute)
            );
        }

        var effectiveArea = CalculateEffectiveArea(effectiveOpening);
        // A synthetic input carries the upstream stream into CalculateProcessCapacity, which reads
        // only UpstreamSteam from it, so the other positional values do not change the capacity.
        var twoPhaseInput = new SteamOutletInput(
            upstreamSteam,
            effectiveOpening,
            0.0,
            downstreamPressureKpaAbsolute,
            1.0,
            0,
            0.0
        );
        var (
            capacity,
            regime,
            pressureRatio,
            criticalPressureRatio
        ) = CalculateProcessCapacity(
            twoPhaseInput,
            downstreamPressureKpaAbsolute,
            effectiveArea
        );
        return new ProcessValveCapacityEvaluation(
            effectiveOpening,
            effectiveArea,
            capacity,
            regime,
            pressureRatio,
            criticalPressureRatio
        );
    }

    /// <summary>
    /// Applies the same first-order actuator lag as EvaluateCore to the state's effective opening.
    /// It then reports the capacity at the lagged opening against the state's current header
    /// pressure; no header solve takes place and the state is not changed.
    /// </summary>
    public ProcessValveCapacityEvaluation EvaluateRequestedProcessValveCapacity(
        SteamStream upstreamSteam,
        double requestedOpening,
        double macroStepSeconds,
        SteamOutletState state
    )
    {
        ArgumentNullException.ThrowIfNull(state);
        if (
            !double.IsFinite(requestedOpening)
            || requestedOpening < _parameters.MinimumOpening
            || requestedOpening > _parameters.MaximumOpening
        )
        {
            throw new ArgumentOutOfRangeException(nameof(requestedOpening));
        }
        if (!double.IsFinite(macroStepSeconds) || macroStepSeconds <= 0.0)
            throw new ArgumentOutOfRangeException(nameof(macroStepSeconds));

        // Fraction of the opening error kept after one macro step: with a 2 s time constant and a
        // 1 s step it is exp(-0.5) ≈ 0.607.
        var actuatorRetention = Math.Exp(
            -macroStepSeconds / _parameters.ProcessValveActuatorTimeConstantSeconds
        );
        var effectiveOpening = Math.Clamp(
            requestedOpening
                + (state.EffectiveProcessValveOpening - requestedOpening)
                    * actuatorRetention,
            _parameters.MinimumOpening,
            _parameters.MaximumOpening
        );

        return EvaluateProcessValveCapacity(
            upstreamSteam,
            effectiveOpening,
            state.Header.PressureKpaAbsolute
        );
    }

    /// <summary>
    /// Entry point for one macro step. A repeated call returns the cached result; any other call
    /// solves anew and replaces the cache with whatever result comes back. An exception leaves the
    /// cache as it was.
    /// </summary>
    public SteamOutletResult Evaluate(SteamOutletInput input, SteamOutletState state)
    {
        ArgumentNullException.ThrowIfNull(input);
        ArgumentNullException.ThrowIfNull(state);
        // The key mixes reference identity of the state and the upstream stream with == on the
        // input, so a new but equal state object or stream instance always triggers a fresh solve.
        if (
            ReferenceEquals(state, _memoizedState)
            && input == _memoizedInput
            && ReferenceEquals(
                input.UpstreamSteam,
                _memoizedInput?.UpstreamSteam
            )
            && _memoizedResult is { Converged: true }
        )
        {
            return _memoizedResult;
        }

        var result = EvaluateCore(input, state);
        _memoizedInput = input;
        _memoizedState = state;
        _memoizedResult = result;
        return result;
    }

    /// <summary>
    /// Chooses the solver: a zero-flow shortcut, the trace dry-air purge, the air-water fixed
    /// point, or the steam-only energy search. The energy search tries the current pressure, a
    /// continuity prediction and a growing local bracket before it falls back to the global
    /// bracket.
    /// </summary>
    private SteamOutletResult EvaluateCore(
        SteamOutletInput input,
        SteamOutletState state
    )
    {
        var actuatorRetention = Math.Exp(
            -input.MacroStepSeconds / _parameters.ProcessValveActuatorTimeConstantSeconds
        );
        // Lag example: requested 0.8, previous effective 0.2 and retention 0.607 give 0.8 + (0.2 -
        // 0.8)·0.607 ≈ 0.436, which is then clamped to the opening limits.
        var openingAfter = Math.Clamp(
            input.RequestedProcessValveOpening
                + (state.EffectiveProcessValveOpening - input.RequestedProcessValveOpening)
                    * actuatorRetention,
            _parameters.MinimumOpening,
            _parameters.MaximumOpening
        );
        var effectiveArea = CalculateEffectiveArea(openingAfter);

        // Flows at the unchanged header pressure, used only for the zero-flow shortcut below.
        var before = EvaluateFlows(input, state.Header.PressureKpaAbsolute, effectiveArea);
        // With no valve inflow and no factory outflow, the header is returned unchanged and
        // counted as one evaluation. The test needs exact zeros, so even a tiny flow still goes
        // through a solver.
        if (before.HeaderInletMassFlowKgPerSecond == 0.0 && before.FactoryMassFlowKgPerSecond == 0.0)
        {
            return CreateResult(
                input,
                state,
                state.Header,
                openingAfter,
                effectiveArea,
                before,
                1,
                true
            );
        }

        // Dry air at a header pressure within 0.001 kPa of the water partial pressure takes the
        // purge path. This test must come before the general dry-air branch, which would otherwise
        // capture the case.
        if (
            state.Header.DryAirMassKg > 0.0
            && state.Header.PressureKpaAbsolute
                - state.Header.WaterPartialPressureKpaAbsolute
                <= 0.001
        )
        {
            return EvaluateTraceDryAirPurge(input, state, openingAfter, effectiveArea);
        }
        if (state.Header.DryAirMassKg > 0.0)
        {
            return EvaluateAirWater(input, state, openingAfter, effectiveArea);
        }

        // Steam-only path. If the resolver rejects the current pressure, or the step would empty
        // the header, the local search is skipped in favour of the global bracket.
        if (
            !TryEvaluatePressure(
                input,
                state.Header,
                effectiveArea,
                state.Header.PressureKpaAbsolute,
                out var preSolveStepEvaluation
            )
        )
        {
            return EvaluateFromGlobalPressureBracket(
                input,
                state,
                openingAfter,
                effectiveArea
            );
        }
        // The sign of this residual at the current pressure is the reference that every local
        // bracket candidate is tested against.
        var preSolveResidual = preSolveStepEvaluation.EnergyResidualKj;
        if (HasConvergedEnergy(input, preSolveStepEvaluation))
        {
            return CreateResult(
                input,
                state,
                preSolveStepEvaluation.Header,
                openingAfter,
                effectiveArea,
                preSolveStepEvaluation.Flow,
                1
            );
        }

        // anchor starts as the lower-pressure end and previous as the higher one, the order that
        // TryResolveAdjacentPressureBracket and EvaluateBracketCandidate take as lower and upper.
        var anchor = preSolveStepEvaluation;
        var previous = preSolveStepEvaluation;
        var bracketFound = false;
        var iterations = 1;

        // Continuity guess that scales pressure with mass at fixed volume. For example, 500 kPa,
        // 10 kg, inflow 2 kg/s, outflow 1.5 kg/s and a 1 s step give 10.5 kg and 525 kPa.
        // Max(1e-12, …) keeps the guess positive when the predicted mass is not.
        var continuityPredictedPressure = Math.Clamp(
            state.Header.PressureKpaAbsolute
                * Math.Max(1e-12, state.Header.MassKg
                    + input.MacroStepSeconds * (preSolveStepEvaluation.Flow.HeaderInletMassFlowKgPerSecond
                        - preSolveStepEvaluation.Flow.FactoryMassFlowKgPerSecond))
                / state.Header.MassKg,
            _parameters.MinimumHeaderPressureKpaAbsolute,
            _parameters.MaximumHeaderPressureKpaAbsolute
        );
        // Skipped when clamping or balanced flows leave the guess at the already evaluated current
        // pressure, or when the guess cannot be evaluated.
        if (
            continuityPredictedPressure != state.Header.PressureKpaAbsolute
            && TryEvaluatePressure(
                input,
                state.Header,
                effectiveArea,
                continuityPredictedPressure,
                out var continuityStep
            )
        )
        {
            iterations++;
            if (HasConvergedEnergy(input, continuityStep))
            {
                return CreateResult(
                    input,
                    state,
                    continuityStep.Header,
                    openingAfter,
                    effectiveArea,
                    continuityStep.Flow,
                    iterations
                );
            }

            // A sign change between the current and predicted pressures gives a bracket without
            // any expansion; the two evaluations are ordered by pressure.
            if (HaveOppositeSigns(preSolveResidual, continuityStep.EnergyResidualKj))
            {
                var preferContinuityPressure =
                    continuityStep.Header.PressureKpaAbsolute
                    < preSolveStepEvaluation.Header.PressureKpaAbsolute;
                anchor = preferContinuityPressure
                    ? continuityStep
                    : preSolveStepEvaluation;
                previous = preferContinuityPressure
                    ? preSolveStepEvaluation
                    : continuityStep;
                bracketFound = true;
            }
        }
        // Each pass may spend two evaluations, hence the iterations + 2 check against the budget.
        // The n-th pass divides and multiplies the current pressure by 1.05^n, each clamped to the
        // header pressure limits.
        for (
            var exponent = 1;
            !bracketFound && iterations + 2 <= _parameters.MaximumCouplingIterations;
            exponent++
        )
        {
            var factor = Math.Pow(PressureBracketExpansionFactor, exponent);
            var lowerPressureCandidate = Math.Max(
                _parameters.MinimumHeaderPressureKpaAbsolute,
                state.Header.PressureKpaAbsolute / factor
            );
            var higherPressureCandidate = Math.Min(
                _parameters.MaximumHeaderPressureKpaAbsolute,
                state.Header.PressureKpaAbsolute * factor
            );
            PressureEvaluation current;
            if (
                TryEvaluatePressure(
                    input,
                    state.Header,
                    effectiveArea,
                    lowerPressureCandidate,
                    out current
                )
            )
            {
                iterations++;
                // The lower candidate is tested first, so if both candidates straddle a root, the
                // lower-pressure bracket is taken.
                if (HaveOppositeSigns(current.EnergyResidualKj, preSolveResidual))
                {
                    anchor = current;
                    previous = preSolveStepEvaluation;
                    bracketFound = true;
                    break;
                }
            }

            if (
                TryEvaluatePressure(
                    input,
                    state.Header,
                    effectiveArea,
                    higherPressureCandidate,
                    out current
                )
            )
            {
                iterations++;
                if (HaveOppositeSigns(preSolveResidual, current.EnergyResidualKj))
                {
                    anchor = preSolveStepEvaluation;
                    previous = current;
                    bracketFound = true;
                    break;
                }
            }

            // Once both candidates sit on the pressure limits, further passes would repeat the
            // same pressures, so the search stops.
            if (
                lowerPressureCandidate <= _parameters.MinimumHeaderPressureKpaAbsolute
                && higherPressureCandidate >= _parameters.MaximumHeaderPressureKpaAbsolute
            )
            {
                break;
            }
        }
        // Without a local sign change, the global search starts over from its own continuity
        // prediction and does not reuse these evaluations.
        if (!bracketFound)
        {
            return EvaluateFromGlobalPressureBracket(
                input,
                state,
                openingAfter,
                effectiveArea
            );
        }

        // Refinement loop: each candidate from EvaluateBracketCandidate replaces whichever end
        // shares its residual sign, so anchor and previous keep residuals of opposite sign (an
        // exact zero counts as opposite).
        while (iterations < _parameters.MaximumCouplingIterations)
        {
            // Checked first on every pass, because once the ends are adjacent doubles there is no
            // new pressure left between them to try.
            if (
                TryResolveAdjacentPressureBracket(
                    input,
                    anchor,
                    previous,
                    out var adjacentSolution
                )
            )
            {
                return CreateResult(
                    input,
                    state,
                    adjacentSolution.Header,
                    openingAfter,
                    effectiveArea,
                    adjacentSolution.Flow,
                    iterations
                );
            }

            var step = EvaluateBracketCandidate(
                input,
                state.Header,
                effectiveArea,
                anchor,
                previous
            );
            iterations++;
            if (HasConvergedEnergy(input, step))
            {
                return CreateResult(
                    input,
                    state,
                    step.Header,
                    openingAfter,
                    effectiveArea,
                    step.Flow,
                    iterations
                );
            }

            if (HaveOppositeSigns(anchor.EnergyResidualKj, step.EnergyResidualKj))
            {
                previous = step;
            }
            else
            {
                anchor = step;
            }
        }

        // Residuals are divided by the step length so the message reports them in kW, the same
        // unit as the acceptance limit.
        throw new SteamOutletCouplingException(
            $"Process/header/line pressure solve exceeded "
                + $"{_parameters.MaximumCouplingIterations} evaluations at step "
                + $"{input.StepIndex}, time={input.SimulationTimeSeconds:R} s; "
                + $"pressure bracket={anchor.Header.PressureKpaAbsolute:R}/"
                + $"{previous.Header.PressureKpaAbsolute:R} kPa, "
                + $"energy residuals={anchor.EnergyResidualKj / input.MacroStepSeconds:R}/"
                + $"{previous.EnergyResidualKj / input.MacroStepSeconds:R} kW."
        );
    }

    /// <summary>
    /// Accepts the better end of a bracket whose pressures are adjacent doubles and whose residuals
    /// still differ in sign. That end must fall within the smaller of 0.025 kW and one tenth of the
    /// flow-scaled coupling tolerance times the upstream specific enthalpy (at least 1), and within
    /// the line tolerance. resolved is set even when false is returned; callers ignore it then.
    /// </summary>
    private bool TryResolveAdjacentPressureBracket(
        SteamOutletInput input,
        PressureEvaluation lower,
        PressureEvaluation upper,
        out PressureEvaluation resolved
    )
    {
        // The end with the smaller absolute energy residual is chosen; on a tie the lower end
        // wins.
        resolved = Math.Abs(lower.EnergyResidualKj) <= Math.Abs(upper.EnergyResidualKj)
            ? lower
            : upper;
        // If a representable pressure still lies between the ends, or the signs agree, the
        // ordinary bracket step can still act, so nothing is accepted here.
        if (
            double.BitIncrement(lower.Header.PressureKpaAbsolute)
                < upper.Header.PressureKpaAbsolute
            || !HaveOppositeSigns(lower.EnergyResidualKj, upper.EnergyResidualKj)
        )
        {
            return false;
        }

        // Once the bracket endpoints are adjacent doubles, no attainable
        // interior pressure produces an improved residual.
        var interiorRoundoffBand =
            MinimumSecantInteriorFraction
            * SteamPathCouplingTolerance.Calculate(
                _parameters.CouplingRelativeTolerance,
                resolved.Flow.HeaderInletMassFlowKgPerSecond
            )
            * Math.Max(1.0, Math.Abs(input.UpstreamSteam.SpecificEnthalpyKjPerKg));
        return Math.Abs(resolved.EnergyResidualKj) / input.MacroStepSeconds
            <= Math.Min(
                MaximumAcceptedEnergyBalanceResidualKw,
                interiorRoundoffBand
            )
            && Math.Abs(CalculateFactoryLineResidualKpa(
                input,
                resolved.Header,
                resolved.Flow.FactoryMassFlowKgPerSecond
            )) <= MaximumAcceptedFactoryLineResidualKpa;
    }

    /// <summary>
    /// Compares the residual power |residual|/Δt with a limit. The limit is 0.025 kW for the
    /// choked, closed and no-drop regimes. For subchoked flow it is the smaller of 0.025 kW and the
    /// larger of a flow-scaled tolerance and a roundoff floor on the stored energy.
    /// </summary>
    private bool HasConvergedEnergy(
        SteamOutletInput input,
        PressureEvaluation candidate
    )
    {
        var limit = MaximumAcceptedEnergyBalanceResidualKw;
        if (candidate.Flow.Regime == ProcessSteamFlowRegime.Subchoked)
        {
            // Accepting a candidate requires essentially machine-closed
            // conservation at this physical scale. A small reaction-scaled
            // floor remains only for two stored-energy totals whose
            // difference becomes smaller than their finite-precision
            // representation at high thermal capacity.
            var roundoffBand =
                SteamPathCouplingTolerance.Calculate(
                    _parameters.CouplingRelativeTolerance,
                    candidate.Flow.HeaderInletMassFlowKgPerSecond
                )
                * 0.01
                * Math.Max(
                    1.0,
                    Math.Abs(input.UpstreamSteam.SpecificEnthalpyKjPerKg)
                );
            // Roundoff floor example: with 1e6 kJ stored and a 1 s step it is 32 × 2.22e-16 × 1e6
            // ≈ 7.1e-9 kW, so a large header is not required to close below what its energy totals
            // can represent.
            var scaledConservationResolution =
                32.0
                * MachinePrecision
                * Math.Max(1.0, Math.Abs(candidate.Header.StoredInternalEnergyKj))
                / input.MacroStepSeconds;
            limit = Math.Min(
                limit,
                Math.Max(roundoffBand, scaledConservationResolution)
            );
        }

        return Math.Abs(candidate.EnergyResidualKj) / input.MacroStepSeconds
            <= limit;
    }

    /// <summary>
    /// Air-water path without purging: dry air leaves only as its stored-mass share of the factory
    /// discharge.
    /// </summary>
    private SteamOutletResult EvaluateAirWater(
        SteamOutletInput input,
        SteamOutletState state,
        double openingAfter,
        double effectiveArea
    )
    {
        return SolveAirWaterPressure(
            input,
            state,
            openingAfter,
            effectiveArea,
            traceDryAirPurge: false
        );
    }

    /// <summary>
    /// Finds the trial pressure whose flows, after the mass and energy update, resolve to a header
    /// at that same pressure; the residual is resolved minus trial pressure. It tries the current
    /// pressure, then the resolved pressure as a fixed-point step, expands geometrically until the
    /// residual changes sign, and refines with a regula falsi that halves a stale ordinate.
    /// </summary>
    private SteamOutletResult SolveAirWaterPressure(
        SteamOutletInput input,
        SteamOutletState state,
        double openingAfter,
        double effectiveArea,
        bool traceDryAirPurge
    )
    {
        // While the header pressure is no more than 1 Pa above water vapour
        // pressure, the remaining dry air is purged as a traced drain.
        var dryAirFlow = traceDryAirPurge
            ? state.Header.DryAirMassKg / input.MacroStepSeconds
            : 0.0;
        // In purge mode, stored dry-air internal energy per kilogram is passed to CreateResult as
        // the outgoing dry-air specific enthalpy, overriding the resolved header's own value.
        double? dryAirSpecificEnthalpy =
            traceDryAirPurge
                ? state.Header.DryAirStoredInternalEnergyKj
                    / state.Header.DryAirMassKg
                : null;
        var evaluationIterations = 0;
        var firstCandidatePressure = state.Header.PressureKpaAbsolute;
        var firstEvaluation = EvaluateAirWaterPressure(
            input,
            state.Header,
            effectiveArea,
            firstCandidatePressure,
            traceDryAirPurge,
            dryAirFlow
        );
        evaluationIterations++;
        if (IsAcceptedAirWaterCandidate(input, firstEvaluation, effectiveArea))
        {
            return CreateResult(
                input,
                state,
                firstEvaluation.Header,
                openingAfter,
                effectiveArea,
                firstEvaluation.Flow,
                evaluationIterations,
                dryAirSpecificEnthalpyOverrideKjPerKg: dryAirSpecificEnthalpy
            );
        }

        // The residual model computes its own pressure from the stored
        // humid-air/water final state; that pressure is the next candidate.
        var secondCandidatePressure = Math.Clamp(
            firstEvaluation.Header.PressureKpaAbsolute,
            _parameters.MinimumHeaderPressureKpaAbsolute,
            _parameters.MaximumHeaderPressureKpaAbsolute
        );
        // If the fixed-point step would re-evaluate the same pressure, the candidate is moved by
        // 5% instead: up when the resolved pressure was above the trial, down otherwise.
        if (Math.Abs(secondCandidatePressure - firstEvaluation.CandidatePressureKpaAbsolute) <= 1e-12)
        {
            var direction = firstEvaluation.PressureResidualKpa > 0.0 ? 1.0 : -1.0;
            secondCandidatePressure = Math.Clamp(
                firstEvaluation.CandidatePressureKpaAbsolute
                    * (direction > 0.0
                        ? PressureBracketExpansionFactor
                        : 1.0 / PressureBracketExpansionFactor),
                _parameters.MinimumHeaderPressureKpaAbsolute,
                _parameters.MaximumHeaderPressureKpaAbsolute
            );
        }

        var secondEvaluation = EvaluateAirWaterPressure(
            input,
            state.Header,
            effectiveArea,
            secondCandidatePressure,
            traceDryAirPurge,
            dryAirFlow
        );
        evaluationIterations++;
        if (IsAcceptedAirWaterCandidate(input, secondEvaluation, effectiveArea))
        {
            return CreateResult(
                input,
                state,
                secondEvaluation.Header,
                openingAfter,
                effectiveArea,
                secondEvaluation.Flow,
                evaluationIterations,
                dryAirSpecificEnthalpyOverrideKjPerKg: dryAirSpecificEnthalpy
            );
        }

        // The two evaluations are ordered by trial pressure so that the expansion and refinement
        // below treat lower and upper consistently.
        var lower = firstEvaluation.CandidatePressureKpaAbsolute
            <= secondEvaluation.CandidatePressureKpaAbsolute
            ? firstEvaluation
            : secondEvaluation;
        var upper = firstEvaluation.CandidatePressureKpaAbsolute
            <= secondEvaluation.CandidatePressureKpaAbsolute
            ? secondEvaluation
            : firstEvaluation;
        // When both residuals are positive, every resolved pressure exceeds its trial, so the
        // upper end moves up by 1.05. When both are negative, the lower end moves down instead.
        while (
            !HaveOppositeSigns(lower.PressureResidualKpa, upper.PressureResidualKpa)
            && evaluationIterations < _parameters.MaximumCouplingIterations
        )
        {
            var bothPositive = lower.PressureResidualKpa > 0.0
                && upper.PressureResidualKpa > 0.0;
            var expanded = bothPositive
                ? Math.Min(
                    _parameters.MaximumHeaderPressureKpaAbsolute,
                    upper.CandidatePressureKpaAbsolute * PressureBracketExpansionFactor
                )
                : Math.Max(
                    _parameters.MinimumHeaderPressureKpaAbsolute,
                    lower.CandidatePressureKpaAbsolute / PressureBracketExpansionFactor
                );
            // An expansion pinned at a pressure limit would repeat an evaluated pressure, so the
            // loop stops and the sign test below throws.
            if (
                expanded
                == (bothPositive
                    ? upper.CandidatePressureKpaAbsolute
                    : lower.CandidatePressureKpaAbsolute)
            )
            {
                break;
            }

            var expandedEvaluation = EvaluateAirWaterPressure(
                input,
                state.Header,
                effectiveArea,
                expanded,
                traceDryAirPurge,
                dryAirFlow
            );
            evaluationIterations++;
            if (IsAcceptedAirWaterCandidate(input, expandedEvaluation, effectiveArea))
            {
                return CreateResult(
                    input,
                    state,
                    expandedEvaluation.Header,
                    openingAfter,
                    effectiveArea,
                    expandedEvaluation.Flow,
                    evaluationIterations,
                    dryAirSpecificEnthalpyOverrideKjPerKg: dryAirSpecificEnthalpy
                );
            }

            if (bothPositive)
            {
                upper = expandedEvaluation;
            }
            else
            {
                lower = expandedEvaluation;
            }
        }
        if (!HaveOppositeSigns(lower.PressureResidualKpa, upper.PressureResidualKpa))
        {
            throw new SteamOutletCouplingException(
                $"Air-water header pressure solve could not bracket step {input.StepIndex}, "
                    + $"time={input.SimulationTimeSeconds:R} s; "
                    + $"residuals={lower.PressureResidualKpa:R}/{upper.PressureResidualKpa:R} kPa."
            );
        }

        // Working ordinates kept apart from the stored residuals let the refinement scale a stale
        // end's residual without touching the evaluation itself.
        var lowerResidual = lower.PressureResidualKpa;
        var upperResidual = upper.PressureResidualKpa;
        // Records which end was replaced last: 1 for upper, -1 for lower, 0 before the first
        // refinement step.
        var previousOriginalOrdinate = 0;
        while (evaluationIterations < _parameters.MaximumCouplingIterations)
        {
            // With no double left between the trial pressures, the end with the smaller pressure
            // residual is accepted if it meets both pressure tolerances, without the
            // flow-consistency check. Otherwise the loop ends and the method throws.
            if (
                double.BitIncrement(lower.CandidatePressureKpaAbsolute)
                    >= upper.CandidatePressureKpaAbsolute
            )
            {
                var interval = Math.Abs(lower.PressureResidualKpa)
                    <= Math.Abs(upper.PressureResidualKpa)
                    ? lower
                    : upper;
                if (HasAcceptedAirWaterPressureResiduals(input, interval))
                {
                    return CreateResult(
                        input,
                        state,
                        interval.Header,
                        openingAfter,
                        effectiveArea,
                        interval.Flow,
                        evaluationIterations,
                        dryAirSpecificEnthalpyOverrideKjPerKg:
                            dryAirSpecificEnthalpy
                    );
                }

                break;
            }

            // Valve flow changes form at the upstream pressure, where CalculateProcessCapacity
            // switches to zero flow, so that pressure is tried before any secant while it lies
            // strictly inside the bracket. Once evaluated it becomes an end and is not tried
            // again.
            var lowerBoundary = input.UpstreamSteam.PressureKpaAbsolute;
            var secantPressure =
                lower.CandidatePressureKpaAbsolute < lowerBoundary
                    && lowerBoundary < upper.CandidatePressureKpaAbsolute
                    ? lowerBoundary
                    : NextProtectedSecantPressure(
                        lower,
                        upper,
                        lowerResidual,
                        upperResidual
                    );
            var step = EvaluateAirWaterPressure(
                input,
                state.Header,
                effectiveArea,
                secantPressure,
                traceDryAirPurge,
                dryAirFlow
            );
            evaluationIterations++;
            if (IsAcceptedAirWaterCandidate(input, step, effectiveArea))
            {
                return CreateResult(
                    input,
                    state,
                    step.Header,
                    openingAfter,
                    effectiveArea,
                    step.Flow,
                    evaluationIterations,
                    dryAirSpecificEnthalpyOverrideKjPerKg: dryAirSpecificEnthalpy
                );
            }

            if (HaveOppositeSigns(lower.PressureResidualKpa, step.PressureResidualKpa))
            {
                upper = step;
                upperResidual = step.PressureResidualKpa;
                // Illinois-style weighting: when the same end survives twice in a row, its working
                // residual is halved so the next secant moves toward it. For example, a lower
                // residual of -4 kept twice becomes -2.
                lowerResidual = previousOriginalOrdinate == 1
                    ? 0.5 * lowerResidual
                    : lower.PressureResidualKpa;
                previousOriginalOrdinate = 1;
            }
            else
            {
                lower = step;
                lowerResidual = step.PressureResidualKpa;
                upperResidual = previousOriginalOrdinate == -1
                    ? 0.5 * upperResidual
                    : upper.PressureResidualKpa;
                previousOriginalOrdinate = -1;
            }
        }

        // The diagnostic recomputes line residuals and capacity drift at each end's resolved
        // pressure, which costs extra flow evaluations only on this failure path.
        throw new SteamOutletCouplingException(
            $"Air-water header pressure solve exceeded "
                + $"{_parameters.MaximumCouplingIterations} evaluations at step "
                + $"{input.StepIndex}, time={input.SimulationTimeSeconds:R} s; "
                + $"pressureResiduals={lower.PressureResidualKpa:R}/{upper.PressureResidualKpa:R} kPa, "
                + $"lineResiduals={CalculateFactoryLineResidualKpa(input, lower.Header, lower.Flow.FactoryMassFlowKgPerSecond):R}/"
                + $"{CalculateFactoryLineResidualKpa(input, upper.Header, upper.Flow.FactoryMassFlowKgPerSecond):R} kPa; "
                + $"trialPressures={lower.CandidatePressureKpaAbsolute:R}/{upper.CandidatePressureKpaAbsolute:R} kPa; "
                + $"capacityResiduals={EvaluateFlows(input, lower.Header.PressureKpaAbsolute, effectiveArea).ProcessCapacityMassFlowKgPerSecond - lower.Flow.ProcessCapacityMassFlowKgPerSecond:R}/"
                + $"{EvaluateFlows(input, upper.Header.PressureKpaAbsolute, effectiveArea).ProcessCapacityMassFlowKgPerSecond - upper.Flow.ProcessCapacityMassFlowKgPerSecond:R} kg/s; "
                + $"inletFlows={lower.Flow.HeaderInletMassFlowKgPerSecond:R}/{upper.Flow.HeaderInletMassFlowKgPerSecond:R} kg/s."
        );
    }

    /// <summary>
    /// One air-water trial: flows at the trial pressure, a split of the factory discharge into
    /// water and dry air, then the header resolved from the updated masses and energies.
    /// PressureResidualKpa is positive when the resolved header sits above the trial pressure.
    /// </summary>
    private AirWaterPressureEvaluation EvaluateAirWaterPressure(
        SteamOutletInput input,
        HeaderThermodynamicState stateBefore,
        double effectiveArea,
        double pressureKpaAbsolute,
        bool traceDryAirPurge,
        double dryAirFlowKgPerSecond
    )
    {
        var source = EvaluateFlows(input, pressureKpaAbsolute, effectiveArea);
        source = traceDryAirPurge
            ? ApplyTraceDryAirComposition(
                input,
                stateBefore,
                source,
                dryAirFlowKgPerSecond
            )
            : ApplyFactoryDischargeComposition(input, stateBefore, source);
        var header = ResolveAirWaterHeader(input, stateBefore, source);
        return new AirWaterPressureEvaluation(
            pressureKpaAbsolute,
            header,
            source,
            header.PressureKpaAbsolute - pressureKpaAbsolute
        );
    }

    /// <summary>
    /// Besides the pressure and line tolerances, recomputes valve flows at the resolved header
    /// pressure. The capacity and inlet flow must match those used for the trial within one tenth
    /// of the coupling tolerance, so the accepted state agrees with its own flows.
    /// </summary>
    private bool IsAcceptedAirWaterCandidate(
        SteamOutletInput input,
        AirWaterPressureEvaluation candidate,
        double effectiveArea
    )
    {
        if (!HasAcceptedAirWaterPressureResiduals(input, candidate))
            return false;

        var capacity = EvaluateFlows(
            input,
            candidate.Header.PressureKpaAbsolute,
            effectiveArea
        );
        var capacityScale =
            MinimumSecantInteriorFraction
            * SteamPathCouplingTolerance.Calculate(
                _parameters.CouplingRelativeTolerance,
                candidate.Flow.ProcessCapacityMassFlowKgPerSecond
            );
        var flowScale =
            MinimumSecantInteriorFraction
            * SteamPathCouplingTolerance.Calculate(
                _parameters.CouplingRelativeTolerance,
                candidate.Flow.HeaderInletMassFlowKgPerSecond
            );
        return Math.Abs(
            capacity.ProcessCapacityMassFlowKgPerSecond
                - candidate.Flow.ProcessCapacityMassFlowKgPerSecond
        ) <= capacityScale
            && Math.Abs(
                capacity.HeaderInletMassFlowKgPerSecond
                    - candidate.Flow.HeaderInletMassFlowKgPerSecond
            ) <= flowScale;
    }

    /// <summary>
    /// Both the resolved-versus-trial pressure gap and the factory-line residual must lie within
    /// 1e-5 kPa.
    /// </summary>
    private bool HasAcceptedAirWaterPressureResiduals(
        SteamOutletInput input,
        AirWaterPressureEvaluation candidate
    ) => Math.Abs(candidate.PressureResidualKpa)
            <= MaximumAcceptedFactoryLineResidualKpa
        && Math.Abs(CalculateFactoryLineResidualKpa(
            input,
            candidate.Header,
            candidate.Flow.FactoryMassFlowKgPerSecond
        )) <= MaximumAcceptedFactoryLineResidualKpa;

    /// <summary>
    /// Regula falsi step on pressure residuals, using ordinates that may have been halved. It falls
    /// back to the arithmetic midpoint when the result is not finite or lies within one millionth
    /// of the interval of either end. Example: ends at 100 and 200 kPa with ordinates -1 and 3 give
    /// 200 - 3·100/4 = 125 kPa.
    /// </summary>
    private static double NextProtectedSecantPressure(
        AirWaterPressureEvaluation lower,
        AirWaterPressureEvaluation upper,
        double lowerResidualKpa,
        double upperResidualKpa
    )
    {
        var secantDenominator = upperResidualKpa - lowerResidualKpa;
        var secant = upper.CandidatePressureKpaAbsolute
            - upperResidualKpa
                * (
                    upper.CandidatePressureKpaAbsolute
                    - lower.CandidatePressureKpaAbsolute
                )
                / secantDenominator;
        var fullInterval = upper.CandidatePressureKpaAbsolute
            - lower.CandidatePressureKpaAbsolute;
        var fractionalMargin = 1e-6 * fullInterval;
        if (
            !double.IsFinite(secant)
            || secant <= lower.CandidatePressureKpaAbsolute + fractionalMargin
            || secant >= upper.CandidatePressureKpaAbsolute - fractionalMargin
        )
        {
            return 0.5
                * (
                    lower.CandidatePressureKpaAbsolute
                    + upper.CandidatePressureKpaAbsolute
                );
        }

        return secant;
    }

    /// <summary>
    /// Explicit update: inflow carries the upstream specific enthalpy, and factory water leaves
    /// with the header's specific enthalpy from before the step. Dry-air mass is floored at zero.
    /// </summary>
    private HeaderThermodynamicState ResolveAirWaterHeader(
        SteamOutletInput input,
        HeaderThermodynamicState stateBefore,
        FlowEvaluation flow
    )
    {
        // stateBefore.MassKg serves as the water mass here, and only the water part of the
        // discharge is subtracted from it.
        var waterMassAfter = stateBefore.MassKg
            + input.MacroStepSeconds
                * (flow.HeaderInletMassFlowKgPerSecond
                    - flow.FactoryWaterMassFlowKgPerSecond);
        // The dry-air energy below is solved implicitly from E_after = E_before -
        // Δt·ṁ·ratio·E_after/m_after. For example, 100 kJ, 0.1 kg/s, a 1 s step, a ratio of about
        // 1.4 and 1 kg left give about 87.7 kJ; fully purged air leaves zero.
        var dryAirMassAfter = Math.Max(
            0.0,
            stateBefore.DryAirMassKg
                - input.MacroStepSeconds * flow.FactoryDryAirMassFlowKgPerSecond
        );
        // The dry air is discharged carrying its specific enthalpy, a fixed
        // multiple of its stored specific internal energy.
        var dryAirEnthalpyAfter =
            dryAirMassAfter > 0.0
                ? stateBefore.DryAirStoredInternalEnergyKj
                    / (
                        1.0
                        + input.MacroStepSeconds
                            * flow.FactoryDryAirMassFlowKgPerSecond
                            * DryAirEnthalpyToInternalEnergyRatio
                            / dryAirMassAfter
                    )
                : 0.0;
        // Water internal energy gains the upstream enthalpy flow and loses the factory water at
        // the pre-step header specific enthalpy.
        var waterInternalEnergyAfter =
            stateBefore.StoredInternalEnergyKj
            + input.MacroStepSeconds
                * (flow.HeaderInletMassFlowKgPerSecond
                    * input.UpstreamSteam.SpecificEnthalpyKjPerKg
                    - flow.FactoryWaterMassFlowKgPerSecond
                        * stateBefore.SpecificEnthalpyKjPerKg);
        // The resolver turns the two masses and energies into a full header state, including the
        // pressure compared against the trial.
        return HeaderAirWaterStateResolver.Resolve(
            waterMassAfter,
            waterInternalEnergyAfter,
            dryAirMassAfter,
            dryAirEnthalpyAfter,
            _parameters
        );
    }

    /// <summary>
    /// Purge path: all remaining dry air is scheduled to drain during this one step as part of the
    /// factory flow.
    /// </summary>
    private SteamOutletResult EvaluateTraceDryAirPurge(
        SteamOutletInput input,
        SteamOutletState state,
        double openingAfter,
        double effectiveArea
    )
    {
        return SolveAirWaterPressure(
            input,
            state,
            openingAfter,
            effectiveArea,
            traceDryAirPurge: true
        );
    }

    /// <summary>
    /// Assigns the whole purge flow to dry air and the rest of the factory flow to water. If the
    /// line carries less than the purge flow at this trial pressure, it falls back to the
    /// proportional split, which leaves some dry air behind.
    /// </summary>
    private FlowEvaluation ApplyTraceDryAirComposition(
        SteamOutletInput input,
        HeaderThermodynamicState stateBefore,
        FlowEvaluation source,
        double dryAirFlowKgPerSecond
    )
    {
        if (source.FactoryMassFlowKgPerSecond < dryAirFlowKgPerSecond)
            return ApplyFactoryDischargeComposition(input, stateBefore, source);

        var composition = source with
        {
            FactoryWaterMassFlowKgPerSecond =
                source.FactoryMassFlowKgPerSecond - dryAirFlowKgPerSecond,
            FactoryDryAirMassFlowKgPerSecond = dryAirFlowKgPerSecond
        };
        return composition;
    }

    /// <summary>
    /// Splits the line flow by stored mass fractions, then scales both parts by one common factor
    /// so neither withdraws more mass or energy than the header holds over the step. With no line
    /// flow or nothing stored, all factory flows are zeroed.
    /// </summary>
    private FlowEvaluation ApplyFactoryDischargeComposition(
        SteamOutletInput input,
        HeaderThermodynamicState header,
        FlowEvaluation flow
    )
    {
        var waterMass = Math.Max(0.0, header.WaterVaporMassKg);
        var dryAirMass = Math.Max(0.0, header.DryAirMassKg);
        var totalMass = waterMass + dryAirMass;
        if (flow.FactoryMassFlowKgPerSecond <= 0.0 || totalMass <= 0.0)
        {
            var empty = flow with
            {
                FactoryMassFlowKgPerSecond = 0.0,
                FactoryWaterMassFlowKgPerSecond = 0.0,
                FactoryDryAirMassFlowKgPerSecond = 0.0
            };
            return empty;
        }

        // The factory discharge is split in proportion to the stored masses:
        // m_air = total_factory_flow * m_air,stored / m_total.
        var waterFlow = flow.FactoryMassFlowKgPerSecond * waterMass / totalMass;
        // Example: 2 kg/s with 9 kg of water and 1 kg of dry air stored gives 1.8 kg/s of water
        // and 0.2 kg/s of air.
        var dryAirFlow = flow.FactoryMassFlowKgPerSecond * dryAirMass / totalMass;
        // Discharge cannot withdraw more mass or energy than the header
        // holds over one closure step.
        var waterMassLimit = Math.Max(
            0.0,
            (header.MassKg + input.MacroStepSeconds
                * flow.HeaderInletMassFlowKgPerSecond - 1e-12)
                / input.MacroStepSeconds
        );
        // Energy limit: water leaving at the header's specific enthalpy may not take out more than
        // the stored energy plus this step's inflow energy. The 1e-12 kg and 1e-9 kJ margins keep
        // what remains strictly positive.
        waterMassLimit = Math.Min(
            waterMassLimit,
            Math.Max(
                0.0,
                (header.StoredInternalEnergyKj
                    + input.MacroStepSeconds
                        * flow.HeaderInletMassFlowKgPerSecond
                        * input.UpstreamSteam.SpecificEnthalpyKjPerKg
                    - 1e-9)
                / (input.MacroStepSeconds
                    * Math.Max(1e-9, header.SpecificEnthalpyKjPerKg))
            )
        );
        var dryAirLimit = Math.Min(
            dryAirMass / input.MacroStepSeconds,
            Math.Max(
                0.0,
                (header.DryAirStoredInternalEnergyKj - 1e-9)
                    / (input.MacroStepSeconds
                        * Math.Max(1e-9, header.DryAirSpecificEnthalpyKjPerKg))
            )
        );
        // One common scale keeps the water-to-air ratio: if water may take only 0.9 kg/s of its
        // 1.8 kg/s, both parts are halved.
        var scale = 1.0;
        if (waterFlow > waterMassLimit && waterFlow > 0.0)
            scale = Math.Min(scale, waterMassLimit / waterFlow);
        if (dryAirFlow > dryAirLimit && dryAirFlow > 0.0)
            scale = Math.Min(scale, dryAirLimit / dryAirFlow);
        waterFlow *= scale;
        dryAirFlow *= scale;
        var composition = flow with
        {
            FactoryMassFlowKgPerSecond = waterFlow + dryAirFlow,
            FactoryWaterMassFlowKgPerSecond = waterFlow,
            FactoryDryAirMassFlowKgPerSecond = dryAirFlow
        };
        return composition;
    }

    /// <summary>
    /// Fallback search. It expands symmetric pairs around the continuity prediction by 1.15^n and
    /// checks all valid samples for a sign change after each pair. If none appears, it scans the
    /// whole pressure range on a logarithmic grid. A bracket found either way goes to
    /// SolvePressureBracket, and pressures the resolver rejects or that would empty the header are
    /// skipped.
    /// </summary>
    private SteamOutletResult EvaluateFromGlobalPressureBracket(
        SteamOutletInput input,
        SteamOutletState state,
        double openingAfter,
        double effectiveArea
    )
    {
        const int exponentialBracketEvaluations = 20;

        var continuity = EvaluateFlows(
            input,
            state.Header.PressureKpaAbsolute,
            effectiveArea
        );
        var predictedMass = state.Header.MassKg
            + input.MacroStepSeconds
                * (continuity.HeaderInletMassFlowKgPerSecond
                    - continuity.FactoryMassFlowKgPerSecond);
        var predictedPressure = Math.Clamp(
            state.Header.PressureKpaAbsolute
                * Math.Max(1e-12, predictedMass)
                / state.Header.MassKg,
            _parameters.MinimumHeaderPressureKpaAbsolute,
            _parameters.MaximumHeaderPressureKpaAbsolute
        );

        var validEvaluations = new List<PressureEvaluation>();
        var globalEvaluations = 0;
        // The expansion count is 20 clamped to [3, max(3, MaximumCouplingIterations / 3)]; with 30
        // iterations that gives 10 pairs.
        var maximumExpansions = Math.Clamp(
            exponentialBracketEvaluations,
            3,
            Math.Max(3, _parameters.MaximumCouplingIterations / 3)
        );
        for (var exponent = 1; exponent <= maximumExpansions; exponent++)
        {
            var factor = Math.Pow(1.15, exponent);
            // Distinct keeps one pressure from being evaluated twice when both candidates clamp to
            // the same value.
            foreach (
                var candidatePressure in new[]
                {
                    Math.Max(
                        _parameters.MinimumHeaderPressureKpaAbsolute,
                        predictedPressure / factor
                    ),
                    Math.Min(
                        _parameters.MaximumHeaderPressureKpaAbsolute,
                        predictedPressure * factor
                    )
                }.Distinct()
            )
            {
                // The counter includes candidates that the resolver rejects.
                globalEvaluations++;
                if (
                    !TryEvaluatePressure(
                        input,
                        state.Header,
                        effectiveArea,
                        candidatePressure,
                        out var evaluation
                    )
                )
                {
                    continue;
                }
                if (HasConvergedEnergy(input, evaluation))
                {
                    return CreateResult(
                        input,
                        state,
                        evaluation.Header,
                        openingAfter,
                        effectiveArea,
                        evaluation.Flow,
                        globalEvaluations,
                        true
                    );
                }

                validEvaluations.Add(evaluation);
            }

            // TryFindEnergyBracket sorts the list in place, so the accumulated samples are
            // re-sorted by pressure after each pair.
            if (
                TryFindEnergyBracket(
                    validEvaluations,
                    out var lowerEvaluation,
                    out var higherEvaluation
                )
            )
            {
                return SolvePressureBracket(
                    input,
                    state,
                    openingAfter,
                    effectiveArea,
                    lowerEvaluation,
                    higherEvaluation,
                    globalEvaluations
                );
            }
        }

        const int maximumPositiveScanEvaluations = 32;
        // The sample count is MaximumCouplingIterations / 2, at least 3 and at most 32.
        var positiveScanEvaluations = Math.Min(
            maximumPositiveScanEvaluations,
            Math.Max(3, _parameters.MaximumCouplingIterations / 2)
        );

        // Exponential expansions avoid downstream-property underflow but may
        // miss a narrow energy-zero interval when compression and discharge
        // heating nearly cancel. A positive-mass global sample recovers that
        // interval without allowing an empty rigid-header state.
        var samples = new List<PressureEvaluation>(positiveScanEvaluations);
        var ratio = _parameters.MaximumHeaderPressureKpaAbsolute
            / _parameters.MinimumHeaderPressureKpaAbsolute;
        for (var index = 0; index < positiveScanEvaluations; index++)
        {
            // Log spacing from the minimum to the maximum pressure: with limits of 100 and 1600
            // kPa and 5 samples, the pressures are 100, 200, 400, 800 and 1600 kPa.
            var ordinate = index / (double)(positiveScanEvaluations - 1);
            var candidatePressure = _parameters.MinimumHeaderPressureKpaAbsolute
                * Math.Pow(ratio, ordinate);
            if (
                !TryEvaluatePressure(
                    input,
                    state.Header,
                    effectiveArea,
                    candidatePressure,
                    out var sample
                )
            )
            {
                continue;
            }
            if (HasConvergedEnergy(input, sample))
            {
                // The count passed here is the scan position alone, without the earlier expansion
                // evaluations.
                return CreateResult(
                    input,
                    state,
                    sample.Header,
                    openingAfter,
                    effectiveArea,
                    sample.Flow,
                    index + 1,
                    true
                );
            }

            samples.Add(sample);
        }

        if (
            TryFindEnergyBracket(
                samples,
                out var sampleLower,
                out var sampleUpper
            )
        )
        {
            return SolvePressureBracket(
                input,
                state,
                openingAfter,
                effectiveArea,
                sampleLower,
                sampleUpper,
                globalEvaluations + positiveScanEvaluations
            );
        }

        throw new SteamOutletCouplingException(
            $"Process/header/line pressure solve could not recover a valid global "
                + $"energy bracket at step {input.StepIndex}, "
                + $"time={input.SimulationTimeSeconds:R} s ("
                + (
                    samples.Count == 0
                        ? "no valid pressure candidates"
                        : $"residual range "
                            + $"[{samples.Min(candidate => candidate.EnergyResidualKj):R}, "
                            + $"{samples.Max(candidate => candidate.EnergyResidualKj):R}] kJ"
                )
                + ")."
        );
    }

    /// <summary>
    /// Refines a global bracket with EvaluateBracketCandidate, replacing the end whose residual
    /// shares the candidate's sign. It allows at most MaximumCouplingIterations evaluations beyond
    /// those already counted.
    /// </summary>
    private SteamOutletResult SolvePressureBracket(
        SteamOutletInput input,
        SteamOutletState state,
        double openingAfter,
        double effectiveArea,
        PressureEvaluation lower,
        PressureEvaluation upper,
        int evaluations
    )
    {
        var maximumBracketEvaluations =
            evaluations + _parameters.MaximumCouplingIterations;
        while (evaluations < maximumBracketEvaluations)
        {
            // Adjacent pressure states are a finite-precision coupling limit,
            // not a valid pressure bracket.
            if (
                TryResolveAdjacentPressureBracket(
                    input,
                    lower,
                    upper,
                    out var adjacentSolution
                )
            )
            {
                return CreateResult(
                    input,
                    state,
                    adjacentSolution.Header,
                    openingAfter,
                    effectiveArea,
                    adjacentSolution.Flow,
                    evaluations
                );
            }

            PressureEvaluation candidate;
            // A resolver or coupling failure inside a bracket whose ends both evaluated is
            // rethrown as a coupling exception with a fixed message.
            try
            {
                candidate = EvaluateBracketCandidate(
                    input,
                    state.Header,
                    effectiveArea,
                    lower,
                    upper
                );
            }
            catch (Exception exception) when (
                exception is HeaderWaterSteamStateResolutionException
                    or SteamOutletCouplingException)
            {
                throw new SteamOutletCouplingException(
                    "Process/header/line valid pressure bracket crossed an "
                        + "unsupported IF97 state."
                );
            }

            evaluations++;
            if (HasConvergedEnergy(input, candidate))
            {
                return CreateResult(
                    input,
                    state,
                    candidate.Header,
                    openingAfter,
                    effectiveArea,
                    candidate.Flow,
                    evaluations
                );
            }

            if (HaveOppositeSigns(lower.EnergyResidualKj, candidate.EnergyResidualKj))
            {
                upper = candidate;
            }
            else
            {
                lower = candidate;
            }
        }

        throw new SteamOutletCouplingException(
            "Process/header/line pressure bracket exceeded its iteration limit."
        );
    }

    /// <summary>
    /// Chooses the next pressure in a bracket. When the ends lie within about 64 machine epsilons
    /// of each other, pressure is too coarse to step in, so a flow is interpolated instead: the
    /// valve inflow when the lower end sits at the upstream pressure, or else the factory flow.
    /// Otherwise it takes the protected secant in pressure.
    /// </summary>
    private PressureEvaluation EvaluateBracketCandidate(
        SteamOutletInput input,
        HeaderThermodynamicState stateBefore,
        double effectiveArea,
        PressureEvaluation lower,
        PressureEvaluation upper
    )
    {
        var lowerPressure = lower.Header.PressureKpaAbsolute;
        var upperPressure = upper.Header.PressureKpaAbsolute;
        var lowerFactoryFlow = lower.Flow.FactoryMassFlowKgPerSecond;
        var upperFactoryFlow = upper.Flow.FactoryMassFlowKgPerSecond;
        // At 1000 kPa this degenerate width is 64 × 2.22e-16 × 1000 ≈ 1.4e-11 kPa.
        var tinyPressureInterval = 64.0
            * MachinePrecision
            * Math.Max(
                1.0,
                Math.Max(Math.Abs(lowerPressure), Math.Abs(upperPressure))
            );
        var lowerInletFlow = lower.Flow.HeaderInletMassFlowKgPerSecond;
        var upperInletFlow = upper.Flow.HeaderInletMassFlowKgPerSecond;
        var supplyBoundaryPressure = input.UpstreamSteam.PressureKpaAbsolute;
        if (
            upperPressure - lowerPressure <= tinyPressureInterval
            && lowerInletFlow > upperInletFlow
            && Math.Abs(supplyBoundaryPressure - lowerPressure)
                <= 1e-6 * supplyBoundaryPressure
        )
        {
            // Linear interpolation of the inlet flow to zero energy residual. A result outside the
            // open flow interval is replaced by the midpoint.
            var predictedInletFlow =
                lowerInletFlow
                - lower.EnergyResidualKj
                    * (upperInletFlow - lowerInletFlow)
                    / (upper.EnergyResidualKj - lower.EnergyResidualKj);
            if (
                !double.IsFinite(predictedInletFlow)
                || predictedInletFlow <= upperInletFlow
                || predictedInletFlow >= lowerInletFlow
            )
            {
                predictedInletFlow = 0.5 * (lowerInletFlow + upperInletFlow);
            }

            // The inverted pressure and the forced inlet flow go together into EvaluatePressure,
            // which then marks the regime as subchoked.
            return EvaluatePressure(
                input,
                stateBefore,
                effectiveArea,
                PressureFromSmallInletFlow(
                    input,
                    effectiveArea,
                    predictedInletFlow
                ),
                inletFlowKgPerSecond: predictedInletFlow
            );
        }

        // In a degenerate pressure bracket, interpolate the factory flow and
        // map it through the line resistance to its pressure.
        if (
            upperPressure - lowerPressure <= tinyPressureInterval
            && upperFactoryFlow > lowerFactoryFlow
        )
        {
            var predictedFactoryFlow =
                upperFactoryFlow
                - upper.EnergyResidualKj
                    * (upperFactoryFlow - lowerFactoryFlow)
                    / (upper.EnergyResidualKj - lower.EnergyResidualKj);
            if (
                !double.IsFinite(predictedFactoryFlow)
                || predictedFactoryFlow <= lowerFactoryFlow
                || predictedFactoryFlow >= upperFactoryFlow
            )
            {
                predictedFactoryFlow = lowerFactoryFlow
                    + 0.5 * (upperFactoryFlow - lowerFactoryFlow);
            }

            // The line law maps the flow back to a pressure, p = p_sink + a·q² + b·q, the inverse
            // of CalculateFactoryFlow.
            var candidatePressure = input.FactorySinkPressureKpaAbsolute
                + _parameters.QuadraticLineResistanceKpaPerKgPerSecondSquared
                    * predictedFactoryFlow * predictedFactoryFlow
                + _parameters.LinearLineResistanceKpaPerKgPerSecond
                    * predictedFactoryFlow;
            return EvaluatePressure(
                input,
                stateBefore,
                effectiveArea,
                candidatePressure,
                factoryFlowKgPerSecond: predictedFactoryFlow
            );
        }

        return EvaluatePressure(
            input,
            stateBefore,
            effectiveArea,
            NextProtectedSecantPressure(lower, upper)
        );
    }

    // The secant candidate is kept at least 10% of the bracket width inside
    // each end; otherwise the bracket is bisected geometrically.
    private static double NextProtectedSecantPressure(
        PressureEvaluation lower,
        PressureEvaluation upper
    )
    {
        var lowerPressure = lower.Header.PressureKpaAbsolute;
        var upperPressure = upper.Header.PressureKpaAbsolute;
        var secantDenominator = upper.EnergyResidualKj - lower.EnergyResidualKj;

        // Secant root of the residual line. Ends at 100 and 400 kPa with residuals -3 and 1 kJ
        // give 400 - 1·300/4 = 325 kPa, inside the 130–370 kPa band, so it is used.
        var secant = upperPressure
            - upper.EnergyResidualKj
                * (upperPressure - lowerPressure) / secantDenominator;
        var fullInterval = upperPressure - lowerPressure;
        var fractionalMargin = MinimumSecantInteriorFraction * fullInterval;
        // Fallback example: ends at 100 and 400 kPa give sqrt(100·400) = 200 kPa.
        if (
            !double.IsFinite(secant)
            || secant <= lowerPressure + fractionalMargin
            || secant >= upperPressure - fractionalMargin
        )
        {
            // Geometric bisection is valid for arbitrary positive magnitudes
            // and avoids forming the midpoint of a very wide arithmetic
            // interval.
            return Math.Sqrt(lowerPressure * upperPressure);
        }

        return secant;
    }

    /// <summary>
    /// Sorts the caller's list by header pressure in place and returns the first adjacent pair,
    /// from low pressure upward, whose residuals differ in sign or include an exact zero.
    /// </summary>
    private static bool TryFindEnergyBracket(
        List<PressureEvaluation> valid,
        out PressureEvaluation lower,
        out PressureEvaluation upper
    )
    {
        valid.Sort(
            (left, right) => left.Header.PressureKpaAbsolute
                .CompareTo(right.Header.PressureKpaAbsolute)
        );

        for (var index = 1; index < valid.Count; index++)
        {
            if (
                HaveOppositeSigns(
                    valid[index - 1].EnergyResidualKj,
                    valid[index].EnergyResidualKj
                )
            )
            {
                lower = valid[index - 1];
                upper = valid[index];
                return true;
            }
        }

        lower = default;
        upper = default;
        return false;
    }

    /// <summary>
    /// Evaluates one trial pressure for the steam-only energy search: flows at that pressure, an
    /// optional forced inlet or factory flow, the header resolved from the pressure and the updated
    /// mass, and the energy residual in kJ over the step. Unlike the air-water update, the outflow
    /// here carries the end-of-step specific enthalpy.
    /// </summary>
    private PressureEvaluation EvaluatePressure(
        SteamOutletInput input,
        HeaderThermodynamicState stateBefore,
        double effectiveArea,
        double pressureKpaAbsolute,
        double? factoryFlowKgPerSecond = null,
        double? inletFlowKgPerSecond = null
    )
    {
        var flow = EvaluateFlows(input, pressureKpaAbsolute, effectiveArea);
        if (inletFlowKgPerSecond is { } explicitInletFlow)
        {
            // A forced inlet flow also replaces the capacity and sets the regime to subchoked,
            // which selects the tighter limit in HasConvergedEnergy.
            flow = flow with
            {
                ProcessCapacityMassFlowKgPerSecond = explicitInletFlow,
                HeaderInletMassFlowKgPerSecond = explicitInletFlow,
                Regime = ProcessSteamFlowRegime.Subchoked
            };
        }
        if (factoryFlowKgPerSecond is { } explicitFactoryFlow)
        {
            flow = flow with
            {
                FactoryMassFlowKgPerSecond = explicitFactoryFlow,
                FactoryWaterMassFlowKgPerSecond = explicitFactoryFlow
            };
        }
        var massAfter = stateBefore.MassKg
            + input.MacroStepSeconds
                * (flow.HeaderInletMassFlowKgPerSecond
                   - flow.FactoryMassFlowKgPerSecond);
        // A non-positive or non-finite mass throws; TryEvaluatePressure turns this into a rejected
        // trial.
        if (!double.IsFinite(massAfter) || massAfter <= 0.0)
        {
            throw new SteamOutletCouplingException(
                "The candidate factory withdrawal would empty the rigid header."
            );
        }

        // The resolver is chosen by whether the header held dry air before the step.
        var header = stateBefore.DryAirMassKg > 0.0
            ? HeaderAirWaterStateResolver.ResolveAtPressureAndWaterMass(
                pressureKpaAbsolute,
                massAfter,
                _parameters
            )
            : HeaderWaterSteamStateResolver.ResolveAtPressureAndMass(
                pressureKpaAbsolute,
                massAfter,
                _parameters
            );
        var storedEnergyAfter = header.StoredInternalEnergyKj;
        // Residual = U_after - U_before - Δt·(ṁ_in·h_up - ṁ_out·h_after); a positive value means
        // the header would hold more energy than the flows deliver. Example: U rising from 1000 to
        // 1012 kJ against a net enthalpy inflow of 10 kJ gives +2 kJ.
        var residual = storedEnergyAfter
            - stateBefore.StoredInternalEnergyKj
            - input.MacroStepSeconds
                * (flow.HeaderInletMassFlowKgPerSecond
                    * input.UpstreamSteam.SpecificEnthalpyKjPerKg
                   - flow.FactoryMassFlowKgPerSecond
                       * header.SpecificEnthalpyKjPerKg);
        return new PressureEvaluation(header, flow, residual);
    }

    /// <summary>
    /// Only the resolver's exception and the coupling exception mark a trial as rejected; any other
    /// exception propagates to the caller.
    /// </summary>
    private bool TryEvaluatePressure(
        SteamOutletInput input,
        HeaderThermodynamicState stateBefore,
        double effectiveArea,
        double pressureKpaAbsolute,
        out PressureEvaluation evaluation
    )
    {
        try
        {
            evaluation = EvaluatePressure(
                input,
                stateBefore,
                effectiveArea,
                pressureKpaAbsolute
            );
            return true;
        }
        catch (HeaderWaterSteamStateResolutionException)
        {
            evaluation = default;
            return false;
        }
        catch (SteamOutletCouplingException)
        {
            evaluation = default;
            return false;
        }
    }

    /// <summary>
    /// An exact zero on either side counts as a sign change, so an exactly hit root still closes a
    /// bracket.
    /// </summary>
    private static bool HaveOppositeSigns(double left, double right) =>
        left == 0.0 || right == 0.0 || Math.Sign(left) != Math.Sign(right);

    /// <summary>
    /// Builds the result from the lagged opening and the solved header. The factory-water specific
    /// enthalpy is the pre-step header value when dry air was present before the step, matching the
    /// explicit air-water update, and the post-step value otherwise, matching EvaluatePressure.
    /// </summary>
    private SteamOutletResult CreateResult(
        SteamOutletInput input,
        SteamOutletState stateBefore,
        HeaderThermodynamicState headerAfter,
        double openingAfter,
        double effectiveArea,
        FlowEvaluation flow,
        int couplingIterations,
        bool converged = true,
        double? dryAirSpecificEnthalpyOverrideKjPerKg = null
    )
    {
        var stateAfter = new SteamOutletState(openingAfter, headerAfter);
        var lineResidual = CalculateFactoryLineResidualKpa(
            input,
            headerAfter,
            flow.FactoryMassFlowKgPerSecond
        );
        // Distinguish rounding at the accepted machine-precision closure from
        // a deliberate structural pressure bias. The latter must remain
        // visible in the result instead of being cleared by this branch.
        if (Math.Abs(lineResidual) <= MaximumAcceptedFactoryLineResidualKpa)
            lineResidual = 0.0;
        return new SteamOutletResult(
            input,
            stateBefore,
            stateAfter,
            effectiveArea,
            flow.Regime,
            flow.PressureRatio,
            flow.CriticalPressureRatio,
            flow.ProcessCapacityMassFlowKgPerSecond,
            flow.HeaderInletMassFlowKgPerSecond,
            flow.FactoryWaterMassFlowKgPerSecond,
            stateBefore.Header.DryAirMassKg > 0.0
                ? stateBefore.Header.SpecificEnthalpyKjPerKg
                : headerAfter.SpecificEnthalpyKjPerKg,
            flow.FactoryDryAirMassFlowKgPerSecond,
            dryAirSpecificEnthalpyOverrideKjPerKg
                ?? headerAfter.DryAirSpecificEnthalpyKjPerKg,
            lineResidual,
            couplingIterations,
            converged
        );
    }

    /// <summary>
    /// Pressure mismatch along the factory line: header pressure minus sink pressure minus the a·q²
    /// + b·q drop. With zero flow, only a positive excess counts, since a header at or below the
    /// sink drives no line flow.
    /// </summary>
    private double CalculateFactoryLineResidualKpa(
        SteamOutletInput input,
        HeaderThermodynamicState header,
        double totalFactoryMassFlowKgPerSecond
    )
    {
        if (totalFactoryMassFlowKgPerSecond <= 0.0)
            return Math.Max(
                0.0,
                header.PressureKpaAbsolute - input.FactorySinkPressureKpaAbsolute
            );
        return header.PressureKpaAbsolute
            - input.FactorySinkPressureKpaAbsolute
            - _parameters.QuadraticLineResistanceKpaPerKgPerSecondSquared
                * totalFactoryMassFlowKgPerSecond
                * totalFactoryMassFlowKgPerSecond
            - _parameters.LinearLineResistanceKpaPerKgPerSecond
                * totalFactoryMassFlowKgPerSecond;
    }

    /// <summary>
    /// Valve inflow is the capacity, limited by the smaller of the available flow and the upstream
    /// stream's flow. The line flow is reported as all water, leaving the water/air split to the
    /// composition methods.
    /// </summary>
    private FlowEvaluation EvaluateFlows(
        SteamOutletInput input,
        double headerPressureKpaAbsolute,
        double effectiveArea
    )
    {
        var (
            processCapacity,
            regime,
            pressureRatio,
            criticalPressureRatio
        ) = CalculateProcessCapacity(input, headerPressureKpaAbsolute, effectiveArea);
        var availableStreamFlow = Math.Min(
            input.AvailableProcessMassFlowKgPerSecond,
            input.UpstreamSteam.MassFlowKgPerSecond
        );
        var inletFlow = Math.Min(processCapacity, availableStreamFlow);
        var factoryFlow = CalculateFactoryFlow(
            headerPressureKpaAbsolute,
            input.FactorySinkPressureKpaAbsolute
        );
        return new FlowEvaluation(
            processCapacity,
            inletFlow,
            factoryFlow,
            factoryFlow,
            0.0,
            regime,
            pressureRatio,
            criticalPressureRatio
        );
    }

    /// <summary>
    /// Ideal-gas nozzle flow through the valve in SI units, with N = Cd·A·p0/√(R·T0). Flow is
    /// choked when p/p0 is at or below the critical ratio and follows the subchoked formula
    /// otherwise. A closed valve or no pressure drop gives zero flow.
    /// </summary>
    private (
        double CapacityKgPerSecond,
        ProcessSteamFlowRegime Regime,
        double PressureRatio,
        double CriticalPressureRatio
    ) CalculateProcessCapacity(
        SteamOutletInput input,
        double headerPressureKpaAbsolute,
        double effectiveArea
    )
    {
        var k = _parameters.ProcessValveHeatCapacityRatio;
        // Critical ratio (2/(k+1))^(k/(k-1)); with k = 1.3 it is about 0.546.
        var criticalRatio = Math.Pow(2.0 / (k + 1.0), k / (k - 1.0));
        if (effectiveArea <= 0.0)
            return (0.0, ProcessSteamFlowRegime.Closed, 1.0, criticalRatio);
        if (input.UpstreamSteam.PressureKpaAbsolute <= headerPressureKpaAbsolute)
            return (0.0, ProcessSteamFlowRegime.NoPressureDrop, 1.0, criticalRatio);

        var upstreamPressurePa = input.UpstreamSteam.PressureKpaAbsolute * 1000.0;
        var headerPressurePa = headerPressureKpaAbsolute * 1000.0;
        var specificGasConstantJPerKgKelvin =
            _parameters.SteamSpecificGasConstantKjPerKgKelvin * 1000.0;
        // Clamping the ratio to [1e-9, 1] keeps the powers below finite.
        var pressureRatio = Math.Clamp(
            headerPressurePa / upstreamPressurePa,
            1e-9,
            1.0
        );
        // kPa and kJ values are multiplied by 1000 so that N comes out in kg/s.
        var N = _parameters.ProcessValveDischargeCoefficient * effectiveArea
            * upstreamPressurePa /
            Math.Sqrt(specificGasConstantJPerKgKelvin
                * input.UpstreamSteam.TemperatureKelvin);

        if (pressureRatio <= criticalRatio)
        {
            // Choked flow is N·√k·(2/(k+1))^((k+1)/(2(k-1))), independent of the header pressure.
            var chokedFlowGeometry = Math.Sqrt(k)
                * Math.Pow(2.0 / (k + 1.0), (k + 1.0) / (2.0 * (k - 1.0)));
            return (
                Math.Max(
                    0.0,
                    N * chokedFlowGeometry
                ),
                ProcessSteamFlowRegime.Choked,
                pressureRatio,
                criticalRatio
            );
        }

        var relativeDrop =
            (input.UpstreamSteam.PressureKpaAbsolute - headerPressureKpaAbsolute)
            / input.UpstreamSteam.PressureKpaAbsolute;
        // Below a relative drop of 1e-6, the difference of two nearly equal powers loses digits,
        // so the log1p/expm1 form is used instead.
        var radicand = relativeDrop < 1e-6
            ? SmallDropRadicand(relativeDrop, k)
            : 2.0 * k / (k - 1.0) *
                (Math.Pow(pressureRatio, 2.0 / k)
                    - Math.Pow(pressureRatio, (k + 1.0) / k));
        return (
            Math.Max(0.0, N * Math.Sqrt(Math.Max(0.0, radicand))),
            ProcessSteamFlowRegime.Subchoked,
            pressureRatio,
            criticalRatio
        );
    }

    /// <summary>
    /// Rewrites r^(2/k) - r^((k+1)/k), with r = 1 - δ, as exp((2/k)·ln r)·(-expm1(((k-1)/k)·ln r)),
    /// taking ln r as log1p(-δ), which keeps full precision for tiny δ. To first order the result
    /// is 2δ.
    /// </summary>
    private static double SmallDropRadicand(double relativeDrop, double k)
    {
        var logarithmicPressureRatio = double.LogP1(-relativeDrop);
        return 2.0 * k / (k - 1.0)
            * Math.Exp(2.0 / k * logarithmicPressureRatio)
            * -double.ExpM1((k - 1.0) / k * logarithmicPressureRatio);
    }

    // Invert only for a very small valve flow. The residual evaluates the
    // same small-drop expression.
    private double PressureFromSmallInletFlow(
        SteamOutletInput input,
        double effectiveArea,
        double flow
    )
    {
        var upstreamPressureKpa = input.UpstreamSteam.PressureKpaAbsolute;
        var k = _parameters.ProcessValveHeatCapacityRatio;
        // The same SI scale N as in CalculateProcessCapacity, so (flow/scale)² is the radicand to
        // match.
        var scale =
            _parameters.ProcessValveDischargeCoefficient * effectiveArea
                * upstreamPressureKpa
                * 1000.0
                / Math.Sqrt(_parameters.SteamSpecificGasConstantKjPerKgKelvin
                        * 1000.0
                    * input.UpstreamSteam.TemperatureKelvin);
        var targetRadicand = flow / scale * (flow / scale);
        // Starts from the first-order relation radicand ≈ 2δ: a flow of 0.001·N gives a radicand
        // of 1e-6 and a first δ of 5e-7.
        var relativeDrop = 0.5 * targetRadicand;
        // Two Newton steps refine δ. Inside the loop, the value named radicand is the derivative
        // of SmallDropRadicand with respect to δ: C·((a+c)·r^(a+c) - a·r^a)/r, with a = 2/k and c
        // = (k-1)/k.
        for (var iteration = 0; iteration < 2; iteration++)
        {
            var logarithmicPressureRatio = double.LogP1(-relativeDrop);
            var floatingPower = 2.0 / k;
            var complementPower = (k - 1.0) / k;
            var radicand = 2.0 * k / (k - 1.0)
                * ((floatingPower + complementPower)
                        * Math.Exp((floatingPower + complementPower)
                            * logarithmicPressureRatio)
                    - floatingPower
                        * Math.Exp(floatingPower * logarithmicPressureRatio))
                / (1.0 - relativeDrop);
            relativeDrop -= (SmallDropRadicand(relativeDrop, k)
                - targetRadicand) / radicand;
        }
        // The header pressure follows as p0·(1 - δ).
        return upstreamPressureKpa
            - upstreamPressureKpa * relativeDrop;
    }

    /// <summary>
    /// Maps the opening to an area through the chosen characteristic. Quick-open at 0.25 gives 0.5
    /// of the maximum area; equal-percentage with a range of 50 at half opening gives (√50 - 1)/49
    /// ≈ 0.124. A negative result is floored to zero.
    /// </summary>
    private double CalculateEffectiveArea(double opening)
    {
        var characteristicPosition = _parameters.ProcessValveCharacteristic switch
        {
            ValveCharacteristic.Linear => opening,
            ValveCharacteristic.QuickOpen => Math.Sqrt(opening),
            ValveCharacteristic.EqualPercentage =>
                (
                    Math.Pow(
                        _parameters.EqualPercentageRange,
                        opening
                    ) - 1.0
                ) / (_parameters.EqualPercentageRange - 1.0),
            _ => throw new InvalidOperationException(
                "Unsupported process-valve characteristic."
            )
        };
        return Math.Max(
            0.0,
            _parameters.ProcessValveMaximumAreaSquareMetres
                * characteristicPosition
        );
    }

    /// <summary>
    /// Solves a·q² + b·q = Δp for the non-negative flow q: with a = 2, b = 1 and Δp = 10 kPa, q =
    /// (-1 + √81)/4 = 2 kg/s. A driving pressure within 64 machine epsilons of the pressure scale
    /// gives zero flow, and with a = 0 the flow is Δp/b.
    /// </summary>
    private double CalculateFactoryFlow(
        double headerPressureKpaAbsolute,
        double factorySinkPressureKpaAbsolute
    )
    {
        var drivingPressure = headerPressureKpaAbsolute
            - factorySinkPressureKpaAbsolute;
        var minimumDrivingPressure = 64.0
            * MachinePrecision
            * Math.Max(
                1.0,
                Math.Max(
                    Math.Abs(headerPressureKpaAbsolute),
                    Math.Abs(factorySinkPressureKpaAbsolute)
                )
            );
        if (drivingPressure <= minimumDrivingPressure)
            return 0.0;
        var quadraticResistance =
            _parameters.QuadraticLineResistanceKpaPerKgPerSecondSquared;
        var linearResistance = _parameters.LinearLineResistanceKpaPerKgPerSecond;
        if (quadraticResistance > 0.0)
        {
            var radical = linearResistance * linearResistance
                + 4.0 * quadraticResistance * drivingPressure;
            return Math.Max(
                0.0,
                (-linearResistance + Math.Sqrt(radical))
                    / (2.0 * quadraticResistance)
            );
        }

        return drivingPressure / linearResistance;
    }

    /// <summary>
    /// FactoryMassFlowKgPerSecond is the line total; the water and dry-air fields split it once a
    /// composition method has run, and before that water holds the whole total.
    /// </summary>
    private readonly record struct FlowEvaluation(
        double ProcessCapacityMassFlowKgPerSecond,
        double HeaderInletMassFlowKgPerSecond,
        double FactoryMassFlowKgPerSecond,
        double FactoryWaterMassFlowKgPerSecond,
        double FactoryDryAirMassFlowKgPerSecond,
        ProcessSteamFlowRegime Regime,
        double PressureRatio,
        double CriticalPressureRatio
    );

    /// <summary>
    /// EnergyResidualKj is an energy over the step, in kJ; dividing by MacroStepSeconds gives the
    /// kW used in the acceptance tests.
    /// </summary>
    private readonly record struct PressureEvaluation(
        HeaderThermodynamicState Header,
        FlowEvaluation Flow,
        double EnergyResidualKj
    );

    /// <summary>
    /// Pairs a trial pressure with the header state it resolves to; the residual is resolved minus
    /// trial pressure.
    /// </summary>
    private readonly record struct AirWaterPressureEvaluation(
        double CandidatePressureKpaAbsolute,
        HeaderThermodynamicState Header,
        FlowEvaluation Flow,
        double PressureResidualKpa
    );
}
