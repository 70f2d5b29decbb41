using Sollania.Contracts.Zonal;
using Sollania.Engine.Simulation.Zonal.Feedwater;

namespace Sollania.Engine.Simulation.Zonal.Attemperation;

/// <summary>
/// Model limits that determine whether the outlet state remains meaningful.
/// </summary>
public sealed record AttemperatorParameters
{
    /// <summary>Minimum temperature superheat allowed at the outlet.</summary>
    public required double MinimumOutletSuperheatKelvin { get; init; }

    /// <summary>Smallest admissible steam mass flow at the outlet.</summary>
    public required double MinimumSteamMassFlowKgPerSecond { get; init; }

    /// <summary>Maximum spray mass flow at the fully open regulating valve.</summary>
    public required double MaximumSprayMassFlowKgPerSecond { get; init; }

    /// <summary>Largest allowable ratio between spray and steam mass flows.</summary>
    public required double MaximumWaterSteamRatio { get; init; }

    /// <summary>Creates parameters from the immutable attemperator contract.</summary>
    public static AttemperatorParameters FromConfiguration(ZonalAttemperatorConfiguration value) =>
        new()
        {
            MinimumOutletSuperheatKelvin = value.MinimumOutletSuperheatKelvin,
            MinimumSteamMassFlowKgPerSecond = value.MinimumSteamMassFlowKgPerSecond,
            MaximumSprayMassFlowKgPerSecond = value.MaximumSprayMassFlowKgPerSecond,
            MaximumWaterSteamRatio = value.MaximumWaterSteamRatio
        };

    /// <summary>Verifies the numerical settings before the first mixing evaluation.</summary>
    public void Validate()
    {
        // Each limit is checked before any mixing evaluation; the lower bounds are strictly
        // positive, so a zero superheat, zero steam flow or zero spray capacity fails here instead
        // of inside the solver.
        FeedwaterPumpingParameters.Range(MinimumOutletSuperheatKelvin, 0.001, 100.0,
            nameof(MinimumOutletSuperheatKelvin));
        FeedwaterPumpingParameters.Range(MinimumSteamMassFlowKgPerSecond, 0.000001, 1000.0,
            nameof(MinimumSteamMassFlowKgPerSecond));
        FeedwaterPumpingParameters.Range(MaximumSprayMassFlowKgPerSecond, 0.000001, 1000.0,
            nameof(MaximumSprayMassFlowKgPerSecond));
        // The ratio is capped at 1.0, so admitted spray can never exceed the steam flow it cools;
        // for example, 50 kg/s of steam allows at most 50 kg/s of spray.
        FeedwaterPumpingParameters.Range(MaximumWaterSteamRatio, 0.000001, 1.0,
            nameof(MaximumWaterSteamRatio));
    }
}
