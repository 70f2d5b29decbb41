/*
 * Pairs a solved air/gas result with a deferred commit action bound to the runtime that produced
 * it; Result can be read without side effects, and only Commit, given that same runtime instance,
 * runs the action.
 */
using Sollania.Engine.Simulation.Zonal.Combustion;

namespace Sollania.Engine.Simulation.Zonal.AirGasNetwork;

/// <summary>
/// Opaque source-to-runtime candidate produced by a discarded forward evaluation.
/// </summary>
internal sealed class ZonalAirGasCandidate
{
    private ZonalPlantRuntime owner;
    private readonly Func<ZonalPlantRuntime, ZonalAirGasResult> commit;

    public ZonalAirGasCandidate(
        ZonalPlantRuntime owner,
        ZonalAirGasResult result,
        Func<ZonalPlantRuntime, ZonalAirGasResult> commit)
    {
        this.owner = owner;
        this.commit = commit;
        Result = result;
    }

    internal ZonalAirGasResult Result { get; }

    internal ZonalAirGasResult Commit(ZonalPlantRuntime runtime)
    {
        // Reference identity ties the candidate to its producer, so a candidate is refused by any
        // other runtime, even an equal one.
        if (!ReferenceEquals(owner, runtime))
        {
            throw new InvalidOperationException("Foreign air/gas candidate.");
        }

        return commit(runtime);
    }
}
