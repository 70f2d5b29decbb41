/*
 * Holds the validated inputs for one macro step of the steam-water inventory: requested header
 * steam, feedwater, blowdown, safety and dry-steam flows, feedwater temperature and enthalpy, and
 * step length. It is an immutable record that checks each value as it is built. It also defines an
 * exception for a failed candidate evaluation, which carries the inventory state supplied when it
 * was raised.
 */
using Rca.Physical;

namespace Sollania.Engine.Simulation.Zonal.Coupling;

/// <summary>
/// Indivisible one-macro-step steam-water inventory boundary.
/// </summary>
public sealed record SteamWaterInventoryBoundary
{
    /// <summary>
    /// Each argument is checked before or just after it is stored, and any failure throws during
    /// construction, so no partly valid instance can escape. If omitted, the step length is 1
    /// second and the safety and dry-steam flows are 0.
    /// </summary>
    public SteamWaterInventoryBoundary(
        double requestedHeaderSteamFlowKgPerSecond,
        double feedwaterMassFlowKgPerSecond,
        double feedwaterTemperatureKelvin,
        double requestedBlowdownMassFlowKgPerSecond,
        double feedwaterSpecificEnthalpyKjPerKg,
        double macroStepSeconds = 1d,
        double safetySteamMassFlowKgPerSecond = 0d,
        double drySteamExtractionMassFlowKgPerSecond = 0d)
    {
        RequireNonNegativeFinite(requestedHeaderSteamFlowKgPerSecond, nameof(requestedHeaderSteamFlowKgPerSecond));
        RequireNonNegativeFinite(feedwaterMassFlowKgPerSecond, nameof(feedwaterMassFlowKgPerSecond));
        // Temperature must be strictly positive. Zero, negatives, NaN and infinities throw,
        // whereas the flows may be zero.
        RequirePositiveFinite(feedwaterTemperatureKelvin, nameof(feedwaterTemperatureKelvin));
        RequireNonNegativeFinite(requestedBlowdownMassFlowKgPerSecond, nameof(requestedBlowdownMassFlowKgPerSecond));
        // A zero-length step is rejected here, so a step of 0 seconds throws instead of producing
        // a boundary.
        RequirePositiveFinite(macroStepSeconds, nameof(macroStepSeconds));
        RequireNonNegativeFinite(safetySteamMassFlowKgPerSecond, nameof(safetySteamMassFlowKgPerSecond));

        RequestedHeaderSteamFlowKgPerSecond = requestedHeaderSteamFlowKgPerSecond;
        FeedwaterMassFlowKgPerSecond = feedwaterMassFlowKgPerSecond;
        FeedwaterTemperatureKelvin = feedwaterTemperatureKelvin;

        RequireNonNegativeFinite(feedwaterSpecificEnthalpyKjPerKg, nameof(feedwaterSpecificEnthalpyKjPerKg));
        FeedwaterSpecificEnthalpyKjPerKg = feedwaterSpecificEnthalpyKjPerKg;

        RequestedBlowdownMassFlowKgPerSecond = requestedBlowdownMassFlowKgPerSecond;
        MacroStepSeconds = macroStepSeconds;
        SafetySteamMassFlowKgPerSecond = safetySteamMassFlowKgPerSecond;
        RequireNonNegativeFinite(drySteamExtractionMassFlowKgPerSecond, nameof(drySteamExtractionMassFlowKgPerSecond));
        DrySteamExtractionMassFlowKgPerSecond = drySteamExtractionMassFlowKgPerSecond;
    }

    public double RequestedHeaderSteamFlowKgPerSecond { get; }

    public double FeedwaterMassFlowKgPerSecond { get; }

    public double FeedwaterTemperatureKelvin { get; }

    public double FeedwaterSpecificEnthalpyKjPerKg { get; }

    public double RequestedBlowdownMassFlowKgPerSecond { get; }

    public double MacroStepSeconds { get; }

    public double SafetySteamMassFlowKgPerSecond { get; }

    public double DrySteamExtractionMassFlowKgPerSecond { get; }

    private static void RequireNonNegativeFinite(double value, string parameterName)
    {
        // The IsFinite test is needed because NaN < 0 is false, so NaN would otherwise pass.
        // Negative zero passes, since -0.0 < 0 is false.
        if (!double.IsFinite(value) || value < 0d)
            throw new ArgumentOutOfRangeException(parameterName, value, "Value must be finite and non-negative.");
    }

    private static void RequirePositiveFinite(double value, string parameterName)
    {
        // The <= test rejects exactly zero, which the non-negative check would accept.
        if (!double.IsFinite(value) || value <= 0d)
            throw new ArgumentOutOfRangeException(parameterName, value, "Value must be finite and greater than zero.");
    }
}

/// <summary>
/// Candidate evaluation failure that leaves the committed state bit-for-bit identical to the pre-step state.
/// </summary>
public sealed class SteamWaterInventoryIntegrationException : InvalidOperationException
{
    /// <summary>
    /// Being internal, this exception can only be raised from within this assembly.
    /// </summary>
    internal SteamWaterInventoryIntegrationException(string message, SteamWaterInventoryState stateBefore)
        : base(message)
    {
        StateBefore = stateBefore;
    }

    /// <summary>
    /// This is the state object passed in when the exception was raised, exposed so that callers
    /// can recover the pre-step state.
    /// </summary>
    public SteamWaterInventoryState StateBefore { get; }
}
