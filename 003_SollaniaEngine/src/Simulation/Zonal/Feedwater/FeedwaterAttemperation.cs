/*
 * Couples a feedwater manifold to the generic attemperator admission solver, so that spray water
 * is drawn from the manifold's spray branch. Evaluate first prepares a manifold context from the
 * input. The attemperator kernel then searches spray openings through FeedwaterSpraySource, which
 * asks the context's owner for a manifold candidate at each opening. Full manifold results are
 * then built for the operating and direct candidates. FeedwaterSprayCandidate wraps each manifold
 * candidate so the solver can read its evaluation count, its nozzle pressure residual and a
 * spray-water point whose limit flags come from MapLimits.
 */
using System.Diagnostics.CodeAnalysis;

using Sollania.Engine.Simulation.Zonal.Attemperation;
using Sollania.Engine.Simulation.Zonal.Streams;

namespace Sollania.Engine.Simulation.Zonal.Feedwater;

/// <summary>
/// Adapts the feedwater manifold to attemperator supply admission.
/// </summary>
public sealed class FeedwaterAttemperationKernel
    {
    /// <summary>
    /// Caller-supplied manifold, used both to prepare the per-call context and to materialize the
    /// chosen candidates.
    /// </summary>
    readonly FeedwaterManifoldKernel _manifold;
    readonly AttemperatorKernel _admission;

    /// <summary>
    /// Initializes a coupled feedwater-spray supply model.
    /// </summary>
    public FeedwaterAttemperationKernel(
        FeedwaterManifoldKernel manifold,
        AttemperatorParameters parameters,
        int maximumEvaluations = 80)
        {
        ArgumentNullException.ThrowIfNull(manifold);

        _manifold = manifold;
        // Each instance builds its own admission kernel from the parameters and the evaluation
        // cap, which defaults to 80.
        _admission = new AttemperatorKernel(
            parameters,
            maximumEvaluations);
        }

    /// <summary>
    /// Computes outlet steam and both admitted feedwater manifold states.
    /// </summary>
    public AttemperatorWaterSupplyResult Evaluate(
        SteamStream steam,
        FeedwaterManifoldInput input)
        {
        // Preparation must come before admission, because the context is the state every candidate
        // evaluation reads.
        FeedwaterManifoldContext context = _manifold.Prepare(input);
        // The source is passed as default because FeedwaterSpraySource has no fields. The request
        // carries the enabled flag, the opening setpoint and the receiving steam pressure. The out
        // values return the operating candidate and the direct candidate.
        AttemperatorResult attemperator = _admission.Evaluate<
            FeedwaterSpraySource,
            FeedwaterManifoldContext,
            FeedwaterSprayCandidate>(
            steam,
            new SprayWaterRequest(
                input.SprayEnabled,
                input.SprayOpening,
                input.SteamPressureKpaAbsolute),
            default,
            context,
            out FeedwaterSprayCandidate operating,
            out FeedwaterSprayCandidate direct);
        FeedwaterManifoldResult operatingResult =
            _manifold.Materialize(operating.Manifold);
        // When both candidates sit at exactly the same opening, for example both at 0.4, the
        // operating result is reused and Materialize runs only once.
        FeedwaterManifoldResult directResult =
            direct.Manifold.Input.SprayOpening ==
            operating.Manifold.Input.SprayOpening
                ? operatingResult
                : _manifold.Materialize(direct.Manifold);

        return new AttemperatorWaterSupplyResult(
            attemperator,
            operatingResult,
            directResult);
        }
    /// <summary>
    /// Projects a feedwater-manifold result to the minimum spray-chain diagnostic.
    /// </summary>
    public static SprayWaterPoint ProjectWater(
        FeedwaterManifoldResult result)
        {
        ArgumentNullException.ThrowIfNull(result);

        // Mirrors FeedwaterSprayCandidate.Water, but reads spray enthalpy from the materialized
        // thermodynamics instead of the candidate.
        return new(
            result.Input.SteamPressureKpaAbsolute,
            result.Input.SprayOpening,
            result.Hydraulics.Spray.EffectiveOpening,
            result.AttemptedHydraulics.Spray.MassFlowKgPerSecond,
            result.Hydraulics.Spray.MassFlowKgPerSecond,
            result.Thermodynamics.SpraySpecificEnthalpyKjPerKg,
            result.Hydraulics.Spray.NozzleInletPressureKpaAbsolute,
            result.NozzlePressureSufficient,
            MapLimits(result.CommonLimits, result.SprayLimits));
        }

    internal static SprayWaterSupplyLimit MapLimits(
        FeedwaterManifoldLimit common,
        FeedwaterBranchLimit branch)
        {
        // SourceUnavailable is set for any common flag other than the three split or consistency
        // flags, and for a blocked common supply. For example, common DesiredSplitNotAdmissible
        // with branch ValveClosed maps to ValveClosed alone.
        SprayWaterSupplyLimit limit =
            (common & ~(FeedwaterManifoldLimit.DesiredSplitNotAdmissible |
                        FeedwaterManifoldLimit.ConstrainedSplitNotAdmissible |
                        FeedwaterManifoldLimit.ConsistencyUnreachable)) == 0 &&
            (branch & FeedwaterBranchLimit.CommonSupplyBlocked) == 0
                ? SprayWaterSupplyLimit.None
                : SprayWaterSupplyLimit.SourceUnavailable;
        // The four branch flags below are copied one by one, and any other branch flag is dropped.
        if ((branch & FeedwaterBranchLimit.Disabled) != 0)
            limit |= SprayWaterSupplyLimit.Disabled;
        if ((branch & FeedwaterBranchLimit.ValveClosed) != 0)
            limit |= SprayWaterSupplyLimit.ValveClosed;
        if ((branch & FeedwaterBranchLimit.CheckValveClosed) != 0)
            limit |= SprayWaterSupplyLimit.CheckValveClosed;
        if ((branch & FeedwaterBranchLimit.InvalidLiquid) != 0)
            limit |= SprayWaterSupplyLimit.InvalidLiquid;

        return limit;
        }
    }

/// <summary>
/// Exposes one feedwater-manifold candidate as a spray-water candidate.
/// </summary>
internal readonly struct FeedwaterSprayCandidate :
    ISprayWaterCandidate, IEquatable<FeedwaterSprayCandidate>
{
public FeedwaterSprayCandidate(FeedwaterManifoldCandidate Manifold)
        => this.Manifold = Manifold;

    public FeedwaterManifoldCandidate Manifold { get; init; }

    public int SolverEvaluations => Manifold.SolverEvaluations;

    public double NozzlePressureResidualKpa
        => Manifold.NozzlePressureResidualKpa;

    /// <summary>
    /// A new diagnostic point is built on every read; nothing is cached.
    /// </summary>
    public SprayWaterPoint Water => new(
        Manifold.Input.SteamPressureKpaAbsolute,
        Manifold.Input.SprayOpening,
        Manifold.Hydraulics.Spray.EffectiveOpening,
        Manifold.AttemptedHydraulics.Spray.MassFlowKgPerSecond,
        Manifold.Hydraulics.Spray.MassFlowKgPerSecond,
        Manifold.SpraySpecificEnthalpyKjPerKg,
        Manifold.Hydraulics.Spray.NozzleInletPressureKpaAbsolute,
        Manifold.NozzlePressureSufficient,
        FeedwaterAttemperationKernel.MapLimits(
            Manifold.CommonLimits,
            Manifold.SprayLimits));

    public override string ToString()
        {
        var builder = new System.Text.StringBuilder();
        builder.Append("FeedwaterSprayCandidate");
        builder.Append(" { ");
        if (PrintMembers(builder))
            builder.Append(' ');
        builder.Append('}');
        return builder.ToString();
        }
    /// <summary>
    /// Writes each property in turn, so printing evaluates Water and runs MapLimits.
    /// </summary>
    private bool PrintMembers(System.Text.StringBuilder builder)
        {
        builder.Append("Manifold = ");
        builder.Append(Manifold.ToString());
        builder.Append(", SolverEvaluations = ");
        builder.Append(SolverEvaluations.ToString());
        builder.Append(", NozzlePressureResidualKpa = ");
        builder.Append(NozzlePressureResidualKpa.ToString());
        builder.Append(", Water = ");
        builder.Append(Water.ToString());
        return true;
        }
    public static bool operator !=(FeedwaterSprayCandidate left, FeedwaterSprayCandidate right)
        => !(left == right);
    public static bool operator ==(FeedwaterSprayCandidate left, FeedwaterSprayCandidate right)
        => left.Equals(right);
    /// <summary>
    /// Equality and hashing depend only on Manifold, because every other property is derived from
    /// it.
    /// </summary>
    public override int GetHashCode() => EqualityComparer<FeedwaterManifoldCandidate>.Default.GetHashCode(Manifold);
    public override bool Equals(object obj) => obj is FeedwaterSprayCandidate other && Equals(other);
    public bool Equals(FeedwaterSprayCandidate other) => EqualityComparer<FeedwaterManifoldCandidate>.Default.Equals(Manifold, other.Manifold);
    public void Deconstruct(out FeedwaterManifoldCandidate Manifold)
        {
        Manifold = this.Manifold;
        }
}

internal readonly struct FeedwaterSpraySource :
    ISprayWaterSource<FeedwaterManifoldContext, FeedwaterSprayCandidate>
    {
    /// <summary>
    /// Delegates to the context's owner, passing the context by reference, so the result depends
    /// only on the prepared context and the opening.
    /// </summary>
    public FeedwaterSprayCandidate Evaluate(
        in FeedwaterManifoldContext context,
        double opening)
        => new(context.Owner.EvaluateCandidate(in context, opening));

    /// <summary>
    /// Two candidates share a topology only when all three limit sets are equal and both branches
    /// agree on whether their flow is positive. For example, a spray flow of 0 against 0.3 kg/s
    /// differs even when the limits match.
    /// </summary>
    public bool SameTopology(
        in FeedwaterSprayCandidate left,
        in FeedwaterSprayCandidate right)
        => left.Manifold.CommonLimits == right.Manifold.CommonLimits &&
           left.Manifold.FeedwaterLimits == right.Manifold.FeedwaterLimits &&
           left.Manifold.SprayLimits == right.Manifold.SprayLimits &&
           (left.Manifold.Hydraulics.Feedwater.MassFlowKgPerSecond > 0d) ==
           (right.Manifold.Hydraulics.Feedwater.MassFlowKgPerSecond > 0d) &&
           (left.Manifold.Hydraulics.Spray.MassFlowKgPerSecond > 0d) ==
           (right.Manifold.Hydraulics.Spray.MassFlowKgPerSecond > 0d);
    }
