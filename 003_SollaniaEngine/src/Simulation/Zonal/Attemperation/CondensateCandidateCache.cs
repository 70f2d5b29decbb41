/*
 * Memoizes damped supply candidates by spray flow for one boundary state, and keeps a seed spray
 * enthalpy used to guess the next flow. Prepare must run first with the owning kernel. When drum
 * pressure, feedwater enthalpy or flow, steam pressure or requested opening change, it drops every
 * stored candidate and the seed. Store and TryGet share a fixed 128-slot ring, and
 * RememberAccepted or RememberPoint set the seed that SuggestFlow reads.
 */
namespace Sollania.Engine.Simulation.Zonal.Attemperation;

/// <summary>State-scoped cache for repeated damped candidates in one boundary.</summary>
internal sealed class CondensateCandidateCache
{
    private readonly CondensateWaterSupplyKernel owner;
    private readonly double[] flows;
    private readonly CondensateSupplyCandidate[] candidates;
    private Boundary key;
    private int count;
    private int next;
    private double? seedWaterEnthalpy;

    public CondensateCandidateCache(CondensateWaterSupplyKernel owner)
    {
        this.owner = owner;
        flows = new double[128];
        candidates = new CondensateSupplyCandidate[flows.Length];
    }

    private readonly record struct Boundary(
        double DrumPressure,
        double FeedwaterEnthalpy,
        double FeedwaterFlow,
        double SteamPressure,
        double Opening);

    internal void Prepare(
        CondensateWaterSupplyKernel caller,
        in CondensateWaterSupplyInput input)
    {
        // Only the kernel given to the constructor may use this cache, so candidates built under
        // another kernel's parameters never mix in.
        if (!ReferenceEquals(owner, caller))
            throw new System.ArgumentException("Foreign supply cache.");
        var boundary = new Boundary(
            input.Condenser.DrumPressureKpaAbsolute,
            input.Condenser.PostEconomizerFeedwaterSpecificEnthalpyKjPerKg,
            input.Condenser.FeedwaterMassFlowKgPerSecond,
            input.SteamPressureKpaAbsolute,
            input.RequestedOpening);
        if (key != boundary)
        {
            key = boundary;
            count = 0;
            next = 0;
            seedWaterEnthalpy = null;
        }
    }

    internal void ResetHints() => seedWaterEnthalpy = null;

    internal void RememberAccepted(CondensateWaterSupplyResult result)
    {
        if (result.Pressurization is { } accepted) RememberPoint(accepted);
    }

    internal void RememberPoint(in CondensatePressurizationPoint point) =>
        seedWaterEnthalpy = point.SpraySpecificEnthalpyKjPerKg;

    internal double SuggestFlow(CondensateMixingBoundary? mixing)
    {
        if (mixing is not { } boundary || seedWaterEnthalpy is not { } water ||
            boundary.Capacity.MinimumOutletEnthalpyKjPerKg <= water)
        {
            return double.NaN;
        }
        // Steam-side energy balance for the spray flow that cools the mix to the minimum outlet
        // enthalpy: steam 10 kg/s at 3300 kJ/kg, minimum 2900 and seed water 500 give 10 × 400 /
        // 2400 ≈ 1.67 kg/s.
        return boundary.Steam.MassFlowKgPerSecond *
            (boundary.Steam.SpecificEnthalpyKjPerKg - boundary.Capacity.MinimumOutletEnthalpyKjPerKg) /
            (boundary.Capacity.MinimumOutletEnthalpyKjPerKg - water);
    }

    internal bool TryGet(double flow, out CondensateSupplyCandidate candidate)
    {
        // The match uses exact floating-point equality, so a nearby flow is a miss.
        for (var i = count - 1; i >= 0; --i)
            if (flows[i] == flow)
            {
                candidate = candidates[i];
                return true;
            }
        candidate = default;
        return false;
    }

    internal void Store(double flow, in CondensateSupplyCandidate candidate)
    {
        flows[next] = flow;
        candidates[next] = candidate;
        // After 128 stores the oldest slot is overwritten and count stays at 128.
        next = (next + 1) % flows.Length;
        count = System.Math.Min(count + 1, flows.Length);
    }
}
