/*
 * Computes how much condensate water can be supplied to an attemperator spray by combining a
 * condenser model, a pressurization model and an optional mixing check. Evaluate screens the
 * request and caps the flow by demand, drum steam, capacities and a hydraulic bound, then tries
 * that full flow first. If the full flow is rejected, Evaluate searches between zero and it for
 * the largest admissible flow. Resolve scores each trial flow and can reuse results from an
 * optional cache, and Finish builds the result and checks its mass and energy balance. A
 * WaterSupplyWork value passed by reference counts the work along the way.
 */
using Sollania.Engine.Simulation.Zonal.Feedwater;
using Sollania.Engine.Simulation.Zonal.Thermodynamics;

namespace Sollania.Engine.Simulation.Zonal.Attemperation;

internal sealed class CondensateWaterSupplyKernel
{
    private readonly SweetwaterCondenserKernel condenser;
    private readonly CondensatePressurizationKernel pressurization;
    /// <summary>
    /// Caps both the search loop and the total Resolve calls in one Evaluate, and the first
    /// full-flow call counts toward that total.
    /// </summary>
    private readonly int maximumEvaluations;

    /// <summary>
    /// Builds its own condenser and pressurization kernels from the parameter sets; the branch
    /// parameters go only to the pressurization kernel.
    /// </summary>
    internal CondensateWaterSupplyKernel(SweetwaterCondenserParameters condenser, CondensatePressurizationParameters pressurization, FeedwaterSprayBranchParameters branch, int maximumEvaluations = 48)
    {
        if (maximumEvaluations < 1 || maximumEvaluations > 64) throw new ArgumentOutOfRangeException(nameof(maximumEvaluations));
        this.condenser = new(condenser);
        this.pressurization = new(pressurization, branch);
        this.maximumEvaluations = maximumEvaluations;
    }   

    internal CondensateWaterSupplyResult Evaluate(CondensateWaterSupplyInput input, CondensateMixingBoundary? mixing = null, CondensateCandidateCache? cache = null)
    {
        SweetwaterCondenserKernel.Check(input.RequestedOpening);
        // The shared check runs first, and openings above 1.0 are rejected here.
        if (input.RequestedOpening > 1.0) throw new ArgumentOutOfRangeException(nameof(input));
        SweetwaterCondenserKernel.Check(input.MainSteamMassFlowKgPerSecond);
        SweetwaterCondenserKernel.Check(input.Condenser.RequestedCondensateMassFlowKgPerSecond);
        SweetwaterCondenserKernel.Finite(input.SteamPressureKpaAbsolute);
        WaterSupplyWork work = new();
        // Each trivial case adds its own flag, so causes combine; for example, a disabled supply
        // with a closed valve reports Disabled | ValveClosed.
        CondensateWaterSupplyRestriction eager = CondensateWaterSupplyRestriction.None;
        if (!input.Enabled) eager |= CondensateWaterSupplyRestriction.Disabled;
        if (input.RequestedOpening == 0.0) eager |= CondensateWaterSupplyRestriction.ValveClosed;
        if (input.MainSteamMassFlowKgPerSecond == 0.0) eager |= CondensateWaterSupplyRestriction.NoMainSteam;
        if (input.Condenser.RequestedCondensateMassFlowKgPerSecond == 0.0) eager |= CondensateWaterSupplyRestriction.NoDemand;
        if (eager != CondensateWaterSupplyRestriction.None)
        {
            // The condenser is still prepared at zero demand, so the result carries a consistent
            // zero-flow state. The original input is then restored and the condenser restriction
            // cleared, so only the eager flags explain why nothing flows.
            CondenserContext zero = condenser.Prepare(input.Condenser with { RequestedCondensateMassFlowKgPerSecond = 0.0 }, ref work) with { Input = input.Condenser, Restriction = SweetwaterCondenserRestriction.None };
            return Finish(input, zero, default, eager, ref work);
        }
        CondenserContext context = condenser.Prepare(input.Condenser, ref work);
        // Condenser restrictions are translated into supply flags, and a default candidate yields
        // a no-flow result.
        if (context.Restriction != SweetwaterCondenserRestriction.None) return Finish(input, context, default, Map(context.Restriction), ref work);
        if (!SweetwaterCondenserKernel.ValidPressure(input.SteamPressureKpaAbsolute)) return Finish(input, context, default, CondensateWaterSupplyRestriction.InvalidThermodynamicState, ref work);
        cache?.Prepare(this, input);
        // The smallest of four limits sets the flow. For example, requested 5, drum steam 3,
        // condenser maximum 4 and modeled maximum 10 give 3, which equals the drum steam and so is
        // flagged InsufficientDrumSteam. Any other binding limit is flagged CondenserCapacity.
        double flow = Math.Min(input.Condenser.RequestedCondensateMassFlowKgPerSecond, Math.Min(input.Condenser.AvailableDrumSteamMassFlowKgPerSecond, Math.Min(condenser.Parameters.MaximumCondensateMassFlowKgPerSecond, pressurization.Parameters.MaximumModeledMassFlowKgPerSecond)));
        if (flow < input.Condenser.RequestedCondensateMassFlowKgPerSecond) eager |= flow == input.Condenser.AvailableDrumSteamMassFlowKgPerSecond ? CondensateWaterSupplyRestriction.InsufficientDrumSteam : CondensateWaterSupplyRestriction.CondenserCapacity;
        // The hydraulic bound is applied after the capacity caps and can only lower the flow
        // further.
        double hydraulicLimit = pressurization.HydraulicUpperBound(input, condenser.Parameters.SteamExtractionResistanceKpaPerMassFlowSquared);
        if (hydraulicLimit < flow) { flow = hydraulicLimit; eager |= CondensateWaterSupplyRestriction.HydraulicCapacity; }
        // NozzlePressure is added to whatever flags were already gathered.
        if (flow <= 0.0) return Finish(input, context, default, eager | CondensateWaterSupplyRestriction.NozzlePressure, ref work);
        int evaluations = 0;
        // Despite its name, this first candidate is at the capped full flow. If it is admissible,
        // no search is needed.
        CondensateSupplyCandidate zeroCandidate = Resolve(context, input, flow, mixing, cache, ref work, ref evaluations);
        if (zeroCandidate.IsAdmissible) return Finish(input, context, zeroCandidate, eager, ref work);
        // The bracket starts with low at zero and high at the rejected full flow. admittedMargin
        // stays 1.0 until a real admitted margin replaces it.
        double high = flow, highMargin = zeroCandidate.Margin;
        double low = 0.0; CondensateSupplyCandidate admitted = default; double admittedMargin = 1.0;
        CondensateWaterSupplyRestriction restriction = zeroCandidate.Restriction;
        bool? previousMargin = null;
        // A thermal-margin restriction from mixing switches the guesses to flows suggested by the
        // cache or the mixer instead of by pressurization.
        bool pressureConstrained = (zeroCandidate.Mixing.Restrictions & AttemperatorRestriction.ThermalMargin) != 0;
        double analyticLimit = pressureConstrained ? cache?.SuggestFlow(mixing) ?? double.NaN : double.NaN;
        // The first guess is the cached suggestion if it lies strictly inside the bracket.
        // Otherwise it is the mixer's maximum water flow when thermally constrained, falling back
        // to the pressurization suggestion.
        double evaluationFlow = analyticLimit > low && analyticLimit < high ? analyticLimit : pressureConstrained ? zeroCandidate.Mixing.MaximumWaterMassFlowKgPerSecond ?? zeroCandidate.Pressurization.SuggestedMaximumFlow : zeroCandidate.Pressurization.SuggestedMaximumFlow;
        for (int evaluation = 0; evaluation < maximumEvaluations; evaluation++)
        {
            work.Roots++;
            // A thermally constrained guess is lowered by 5e-11 relative to its size; for example,
            // 2.0 becomes 2.0 - 1e-10, so the trial lands just below the limit.
            double boundedEvaluationFlow = pressureConstrained ? evaluationFlow - 5e-11 * Math.Max(1.0, Math.Abs(evaluationFlow)) : evaluationFlow;
            // From the ninth evaluation on, the trial is plain bisection. Before that, a suggested
            // flow strictly inside the bracket is tried, then Trial using the two end margins once
            // something is admitted, and otherwise the midpoint.
            double trial = evaluation >= 8 ? .5 * (low + high) : boundedEvaluationFlow > low && boundedEvaluationFlow < high ? boundedEvaluationFlow : admitted.IsAdmissible ? SweetwaterCondenserKernel.Trial(low, high, admittedMargin, highMargin, evaluation) : 0.5 * (low + high);
            CondensateSupplyCandidate candidate = Resolve(context, input, trial, mixing, cache, ref work, ref evaluations);
            pressureConstrained |= (candidate.Mixing.Restrictions & AttemperatorRestriction.ThermalMargin) != 0;
            // Admissible pressurization points are recorded so later SuggestFlow calls can use
            // them.
            if (pressureConstrained && candidate.Pressurization.IsAdmissible) cache?.RememberPoint(candidate.Pressurization.Point);
            double evaluationAnchor = pressureConstrained ? cache is null ? candidate.Mixing.MaximumWaterMassFlowKgPerSecond ?? double.NaN : cache.SuggestFlow(mixing) : double.NaN;
            evaluationFlow = double.IsFinite(evaluationAnchor) ? evaluationAnchor : candidate.Pressurization.SuggestedMaximumFlow;
            // When the same side wins twice in a row, the other end's margin is halved. This
            // changes the margins passed to Trial so the trials move toward that stale end.
            if (candidate.IsAdmissible) { low = trial; admittedMargin = candidate.Margin; admitted = candidate; if (previousMargin == true) highMargin *= .5; }
            else { high = trial; highMargin = candidate.Margin; restriction = candidate.Restriction; if (previousMargin == false) admittedMargin *= .5; }
            previousMargin = candidate.IsAdmissible;
            // The search stops when the bracket is no wider than 1e-10 times max(1, flow), for
            // example 1e-9 at flow 10, or when the admitted margin is at most 1e-10. If nothing
            // was ever admitted, Finish receives a default candidate together with the latest
            // rejection's restriction.
            if (high - low <= 1e-10 * Math.Max(1.0, flow) || admitted.IsAdmissible && admitted.Margin <= 1e-10) return Finish(input, context, admitted, eager | restriction, ref work);
        }
        throw new CondensateWaterSupplyConvergenceException("Composed supply admission exhausted its bounded iterations.");
    }

    private CondensateSupplyCandidate Resolve(in CondenserContext context, in CondensateWaterSupplyInput input, double flow, CondensateMixingBoundary? mixing, CondensateCandidateCache? cache, ref WaterSupplyWork work, ref int evaluations)
    {
        // The counter is shared with Evaluate, so the full-flow call and every loop trial draw on
        // the same budget.
        if (evaluations++ >= maximumEvaluations) throw new CondensateWaterSupplyConvergenceException("Composed supply exhausted its evaluation budget; no candidate was committed.");
        // A trial must be positive and within demand, drum steam and condenser capacity; the
        // pressurization and hydraulic caps are not rechecked here.
        if (flow <= 0.0 || flow > Math.Min(input.Condenser.RequestedCondensateMassFlowKgPerSecond, Math.Min(input.Condenser.AvailableDrumSteamMassFlowKgPerSecond, condenser.Parameters.MaximumCondensateMassFlowKgPerSecond))) throw new CondensateWaterSupplyConvergenceException("Trial exceeds current steam or demand availability.");
        CondensateSupplyCandidate innerCandidate;
        // A cache hit counts as a flow evaluation as well as a hit.
        if (cache is not null && cache.TryGet(flow, out innerCandidate)) { work.Flows++; work.CacheHits++; }
        else
        {
            CondenserCandidate inner = condenser.EvaluateAtFlow(context, flow, ref work);
            if (!inner.IsAdmissible) innerCandidate = new(inner, default, inner.Margin, Map(inner.Restriction));
            else { PressurizationAssessment p = pressurization.Evaluate(inner, input, ref work); innerCandidate = new(inner, p, Math.Min(inner.Margin, p.Margin), p.Restriction); }
            // Only the condenser and pressurization result is stored. The mixing check below is
            // applied afresh on every call, including cache hits.
            cache?.Store(flow, innerCandidate);
        }
        PressurizationAssessment assessment = innerCandidate.Pressurization;
        if (!mixing.HasValue || !assessment.IsAdmissible) return innerCandidate;
        CondensateMixingBoundary boundary = mixing.Value;
        CondensatePressurizationPoint point = assessment.Point;
        // The same flow is passed twice to build the spray point, at the effective opening and
        // with the nozzle pressure taken from pressurization.
        SprayWaterPoint water = new(input.SteamPressureKpaAbsolute, input.RequestedOpening, point.EffectiveOpening, flow, flow, point.SpraySpecificEnthalpyKjPerKg, point.NozzleInletPressureKpaAbsolute, true, SprayWaterSupplyLimit.None);
        AttemperatorTrial trial = boundary.Mixer.EvaluateCandidate(boundary.Steam, water, boundary.Capacity);
        // Any mixer restriction forces the margin to at most -1e-14, so a restricted mix never
        // yields a positive margin even when its residual is positive.
        double marginLimit = trial.Restrictions == AttemperatorRestriction.None ? trial.Residual : Math.Min(-1e-14, trial.Residual);
        return innerCandidate with { Mixing = trial, Margin = Math.Min(innerCandidate.Margin, marginLimit), Restriction = trial.Restrictions == AttemperatorRestriction.None ? innerCandidate.Restriction : CondensateWaterSupplyRestriction.MixingCapacity };
    }

    private CondensateWaterSupplyResult Finish(in CondensateWaterSupplyInput input, in CondenserContext context, in CondensateSupplyCandidate candidate, CondensateWaterSupplyRestriction restriction, ref WaterSupplyWork work)
    {
        bool admitted = candidate.IsAdmissible;
        // Without an admitted candidate, the condenser is materialized from a default candidate
        // with the context's own restriction.
        SweetwaterCondenserResult innerState = condenser.Materialize(context, admitted ? candidate.Condenser : default, admitted ? candidate.Condenser.Restriction : context.Restriction, ref work);
        CondensateWaterSupplyResult result = new(input, innerState, admitted ? candidate.Pressurization.Point : null, restriction) { Mixing = admitted ? candidate.Mixing.Materialize() : default };
        // Results whose mass residual exceeds 1e-8 kg/s or whose energy residual exceeds 1e-6 kW
        // are thrown out rather than returned.
        if (Math.Abs(result.MassResidualKgPerSecond) > 1e-8 || Math.Abs(result.EnergyResidualKw) > 1e-6) throw new CondensateWaterSupplyConvergenceException("Composed supply failed its mass/energy balance.");
        return result;
    }

    /// <summary>
    /// Several condenser flags can map to the same supply flag; for example, InvalidPressure and
    /// FeedwaterNotLiquid both become InvalidThermodynamicState.
    /// </summary>
    private static CondensateWaterSupplyRestriction Map(SweetwaterCondenserRestriction value)
    {
        CondensateWaterSupplyRestriction mapped = CondensateWaterSupplyRestriction.None;
        if ((value & SweetwaterCondenserRestriction.NoDemand) != 0) mapped |= CondensateWaterSupplyRestriction.NoDemand;
        if ((value & SweetwaterCondenserRestriction.NoCoolingFlow) != 0) mapped |= CondensateWaterSupplyRestriction.NoCoolingFlow;
        if ((value & SweetwaterCondenserRestriction.InsufficientDrumSteam) != 0) mapped |= CondensateWaterSupplyRestriction.InsufficientDrumSteam;
        if ((value & (SweetwaterCondenserRestriction.InvalidPressure | SweetwaterCondenserRestriction.InvalidThermodynamicState | SweetwaterCondenserRestriction.FeedwaterNotLiquid)) != 0) mapped |= CondensateWaterSupplyRestriction.InvalidThermodynamicState;
        // A restriction with none of the recognised flags, or no flags at all, is reported as
        // CondenserCapacity.
        return mapped == CondensateWaterSupplyRestriction.None ? CondensateWaterSupplyRestriction.CondenserCapacity : mapped;
    }
}

internal readonly record struct WaterSupplyWorkCounters(int FlowEvaluations, int ExchangeEvaluations, int If97Calls, int RootIterations, int ThermalCacheHits);
/// <summary>
/// These are mutable counters passed by reference through every kernel call, and Snapshot copies
/// them into the read-only record.
/// </summary>
internal struct WaterSupplyWork { internal int Flows, Exchanges, If97, Roots, CacheHits; internal readonly WaterSupplyWorkCounters Snapshot => new(Flows, Exchanges, If97, Roots, CacheHits); }
/// <summary>
/// Holds the condenser preparation that is reused for every trial flow, including its restriction
/// from the preparation step.
/// </summary>
internal record struct CondenserContext(SweetwaterCondenserKernel Owner, SweetwaterCondenserInput Input, SaturatedEnthalpyProperties Drum, double ColdTemperature, double ColdMaximumEnthalpy, double ColdPressureLoss, SweetwaterCondenserRestriction Restriction);
