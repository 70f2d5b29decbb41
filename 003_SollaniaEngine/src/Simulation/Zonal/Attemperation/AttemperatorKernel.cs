/*
 * Resolves one spray-water request against one steam stream into an admitted spray flow and a
 * mixed outlet. A generic source turns a valve opening into a water candidate, and the mixer
 * judges each candidate's restrictions and signed residual. Every source call goes through a local
 * counter that caps the total budget. A closed or disabled request is assessed as given, and steam
 * that cannot be cooled falls back to zero opening. A restricted open request starts a bracketed
 * search for the largest acceptable opening below the requested one, and the result must close
 * mass and energy before it is returned.
 */
using Sollania.Engine.Simulation.Zonal.Feedwater;
using Sollania.Engine.Simulation.Zonal.Streams;

namespace Sollania.Engine.Simulation.Zonal.Attemperation;

/// <summary>
/// Evaluates one attemperator port and contiguous spray-opening coordinate exactly.
/// </summary>
public sealed class AttemperatorKernel
{
    /// <summary>
    /// Shared mixer that supplies the thermal capacity, the steam-only restrictions and the
    /// per-candidate trials used throughout Evaluate.
    /// </summary>
    private readonly AttemperatorMixer _mixer;
    /// <summary>
    /// Budget of source evaluations per Evaluate call; it counts the requested opening and the
    /// zero-opening fallback as well as the search steps.
    /// </summary>
    private readonly int _maximumEvaluations;

    /// <summary>
    /// The budget is handed to the range helper with bounds 1 and 80 before the mixer is built.
    /// </summary>
    public AttemperatorKernel(
        AttemperatorParameters parameters,
        int maximumEvaluations = 80)
    {
        FeedwaterPumpingParameters.Range(
            maximumEvaluations,
            1,
            80,
            nameof(maximumEvaluations));
        _mixer = new AttemperatorMixer(parameters);
        _maximumEvaluations = maximumEvaluations;
    }

    internal AttemperatorResult Evaluate<TSource, TContext, TCandidate>(
        SteamStream steam,
        SprayWaterRequest input,
        TSource source,
        TContext context,
        out TCandidate requestedCandidate,
        out TCandidate admittedCandidate)
        where TSource : struct, ISprayWaterSource<TContext, TCandidate>
        where TCandidate : struct, ISprayWaterCandidate
    {
        // Capacity is computed once without a water enthalpy, so its flow bound is null here; each
        // trial derives its own thermal water limit from the candidate's enthalpy.
        AttemperatorThermalCapacity capacity = _mixer.Capacity(
            steam,
            waterEnthalpyKjPerKg: null);
        // Pressures are compared exactly, not within a tolerance; this runs after Capacity, so the
        // steam range checks in Capacity fire first.
        if (steam.PressureKpaAbsolute != input.SteamPressureKpaAbsolute)
        {
            throw new ArgumentException(
                "Steam and nozzle downstream pressures must be identical.",
                nameof(input));
        }

        int evaluations = 0;
        int hydraulicEvaluations = 0;
        // Every source call passes through here, and the check comes before the call, so with a
        // budget of N the (N+1)th request throws without touching the source. Hydraulic solver
        // iterations reported by each candidate are summed separately.
        TCandidate Solve(double opening)
        {
            if (evaluations >= _maximumEvaluations)
            {
                throw new AttemperatorConvergenceException(evaluations);
            }

            TCandidate candidate = source.Evaluate(context, opening);
            evaluations++;
            hydraulicEvaluations += candidate.SolverEvaluations;
            return candidate;
        }

        // The requested opening is always solved first and is reported back as requestedCandidate,
        // whichever branch follows.
        TCandidate requested = Solve(input.Opening);
        AttemperatorRestriction disabled = AttemperatorRestriction.None;
        if (!input.Enabled)
        {
            disabled |= AttemperatorRestriction.Disabled;
        }

        if (input.Opening == 0.0)
        {
            disabled |= AttemperatorRestriction.ValveClosed;
        }

        // A lone InvalidControlValue flag is masked out, so only the other supply limits mark the
        // request SupplyUnavailable.
        if ((requested.Water.Limits &
                ~SprayWaterSupplyLimit.InvalidControlValue) !=
            SprayWaterSupplyLimit.None)
        {
            disabled |= AttemperatorRestriction.SupplyUnavailable;
        }

        AttemperatorRestriction steamRestrictions = _mixer.SteamRestrictions(
            steam,
            capacity);
        TCandidate usable = requested;
        AttemperatorTrial admitted;
        // A disabled or closed request is assessed exactly as solved, with no fallback or search.
        if (!input.Enabled || input.Opening == 0.0)
        {
            admitted = _mixer.Evaluate(
                steam,
                usable.Water,
                capacity,
                usable.NozzlePressureResidualKpa);
        }
        else if (steamRestrictions != AttemperatorRestriction.None)
        {
            // Steam-side restrictions do not depend on the opening, so no positive opening can
            // help; the zero-opening candidate is used instead, at the cost of one more
            // evaluation.
            disabled |= steamRestrictions;
            usable = Solve(0.0);
            admitted = _mixer.Evaluate(
                steam,
                usable.Water,
                capacity,
                usable.NozzlePressureResidualKpa);
        }
        else
        {
            admitted = _mixer.Evaluate(
                steam,
                requested.Water,
                capacity,
                requested.NozzlePressureResidualKpa);
            // Bisection invariant: lower holds the last accepted opening, starting from the
            // zero-opening candidate, and upper holds a rejected one, starting from the requested
            // opening.
            if (admitted.Restrictions != AttemperatorRestriction.None)
            {
                disabled |= admitted.Restrictions;
                double lower = 0.0;
                double upper = input.Opening;
                usable = Solve(0.0);
                AttemperatorTrial lowerTrial = _mixer.Evaluate(
                    steam,
                    usable.Water,
                    capacity,
                    usable.NozzlePressureResidualKpa);
                TCandidate upperCandidate = requested;
                AttemperatorTrial upperTrial = admitted;
                // Relative stopping width. The interval needs about 40 halvings to get there (2^40
                // ≈ 1.1e12), so with the requested and zero solves a pure bisection uses about 42
                // of the default 80 evaluations.
                double tolerance = 1e-12 * input.Opening;
                double secantLower = 0.0;
                AttemperatorTrial secantTrial = default;
                TCandidate secantCandidate = default;
                int midpointsSelected = 0;
                bool exactModelPreserved = true;
                while (upper - lower > tolerance)
                {
                    double opening = lower + 0.5 * (upper - lower);
                    // Every second step may instead test the secant root of both residual
                    // brackets; it is taken only when it lies strictly inside the interval
                    // and both ends share one topology.
                    if ((midpointsSelected++ & 1) == 1 &&
                        exactModelPreserved &&
                        source.SameTopology(usable, upperCandidate) &&
                        double.IsFinite(lowerTrial.Residual) &&
                        double.IsFinite(upperTrial.Residual) &&
                        lowerTrial.Residual >= 0.0 &&
                        upperTrial.Residual <= 0.0 &&
                        lowerTrial.Residual > upperTrial.Residual)
                    {
                        // Linear root of the two bracket residuals; for example, lower 0, upper 1
                        // and residuals 0.2 and -0.6 give 0 + 1 × 0.2 / 0.8 = 0.25.
                        double secantOpening = lower +
                            (upper - lower) * lowerTrial.Residual /
                                (lowerTrial.Residual - upperTrial.Residual);
                        // When an earlier accepted point exists, the line through it and the
                        // current lower end is extrapolated to zero residual instead. For example,
                        // a previous point 0.2 with residual 0.5 and lower 0.4 with 0.3 give 0.4 +
                        // 0.2 × 0.3 / 0.2 = 0.7, which is kept only if it lies within [lower,
                        // upper).
                        if (secantLower < lower &&
                            source.SameTopology(secantCandidate, usable) &&
                            double.IsFinite(secantTrial.Residual) &&
                            secantTrial.Residual > lowerTrial.Residual)
                        {
                            double affineOpening = lower +
                                (lower - secantLower) * lowerTrial.Residual /
                                    (secantTrial.Residual - lowerTrial.Residual);
                            if (double.IsFinite(affineOpening) &&
                                affineOpening >= lower &&
                                affineOpening < upper)
                            {
                                secantOpening = affineOpening;
                            }
                        }

                        // The step is clamped a quarter tolerance inside the bracket so that a
                        // secant step always shrinks it; if the result is not strictly interior,
                        // the midpoint stays.
                        double interior = Math.Clamp(
                            secantOpening,
                            lower + 0.25 * tolerance,
                            upper - 0.25 * tolerance);
                        if (double.IsFinite(interior) &&
                            interior > lower &&
                            interior < upper)
                        {
                            opening = interior;
                        }
                    }

                    TCandidate evaluated = Solve(opening);
                    AttemperatorTrial evaluatedTrial = _mixer.Evaluate(
                        steam,
                        evaluated.Water,
                        capacity,
                        evaluated.NozzlePressureResidualKpa);
                    // A same-topology residual outside the bracket residuals means the residual is
                    // not monotone here, so secant steps are disabled for the rest of the search.
                    if (source.SameTopology(usable, evaluated) &&
                        source.SameTopology(evaluated, upperCandidate) &&
                        double.IsFinite(evaluatedTrial.Residual) &&
                        double.IsFinite(lowerTrial.Residual) &&
                        double.IsFinite(upperTrial.Residual) &&
                        (evaluatedTrial.Residual > lowerTrial.Residual ||
                            evaluatedTrial.Residual < upperTrial.Residual))
                    {
                        exactModelPreserved = false;
                    }

                    // Zero flow or any supply limit counts as a rejection even when the mixer
                    // reports no restriction, so every accepted search point actually delivers
                    // water.
                    bool supplied = evaluated.Water.MassFlowKgPerSecond > 0.0 &&
                        evaluated.Water.Limits == SprayWaterSupplyLimit.None;
                    if (evaluatedTrial.Restrictions ==
                            AttemperatorRestriction.None &&
                        supplied)
                    {
                        // The old lower end is kept for the extrapolation step before the bracket
                        // moves up.
                        secantLower = lower;
                        secantTrial = lowerTrial;
                        secantCandidate = usable;
                        lower = opening;
                        usable = evaluated;
                        lowerTrial = evaluatedTrial;
                    }
                    else
                    {
                        // Each rejection narrows the bracket from above and adds its restrictions
                        // to the reported flags, so the result lists every limit met during the
                        // search.
                        upper = opening;
                        upperCandidate = evaluated;
                        upperTrial = evaluatedTrial;
                        disabled |= evaluatedTrial.Restrictions;
                        if (!supplied)
                        {
                            disabled |= AttemperatorRestriction.SupplyUnavailable;
                        }
                    }
                }

                // The last accepted trial wins; this is still the zero-opening trial if no
                // positive opening was accepted.
                admitted = lowerTrial;
            }
        }

        // A trial without an admissible outlet aborts the call instead of returning a partial
        // result.
        SteamStream outlet = admitted.AdmissibleOutlet ??
            throw new InvalidOperationException(
                "An inadmissible mixture cannot be returned.");
        requestedCandidate = requested;
        admittedCandidate = usable;
        // Both the requested and the admitted water are recorded, together with the evaluation and
        // hydraulic iteration counts.
        AttemperatorResult result = new(
            steam,
            input,
            requested.Water,
            usable.Water,
            outlet,
            admitted.Capacity,
            disabled,
            evaluations,
            hydraulicEvaluations);
        // Final closure check, with absolute bounds of 1e-8 kg/s for mass and 1e-6 kW for energy.
        if (Math.Abs(result.MassResidualKgPerSecond) > 1e-8 ||
            Math.Abs(result.EnergyResidualKw) > 1e-6)
        {
            throw new InvalidOperationException(
                "The attemperator candidate failed its mass or energy closure.");
        }

        return result;
    }
}
