/*
 * Validates and holds one step's inputs to the steam outlet: upstream steam, requested valve
 * opening, available process flow, sink pressure and step timing. Every check runs in the
 * constructor before any property is assigned, and the properties are get-only, so a built
 * instance keeps these rules.
 */
using Sollania.Engine.Simulation.Zonal.Streams;

namespace Sollania.Engine.Simulation.Zonal.SteamOutlet;

public sealed record SteamOutletInput
{
    public SteamOutletInput(
        SteamStream upstreamSteam,
        double requestedProcessValveOpening,
        double availableProcessMassFlowKgPerSecond,
        double factorySinkPressureKpaAbsolute,
        double macroStepSeconds,
        long stepIndex = 0,
        double simulationTimeSeconds = 0)
    {
        ArgumentNullException.ThrowIfNull(upstreamSteam);
        // NaN fails IsFinite, and the pattern rejects values outside the closed range, so both 0
        // and 1 are accepted.
        if (!double.IsFinite(requestedProcessValveOpening) || requestedProcessValveOpening is < 0 or > 1) throw new ArgumentOutOfRangeException(nameof(requestedProcessValveOpening));
        RequireNonNegativeFinite(availableProcessMassFlowKgPerSecond, nameof(availableProcessMassFlowKgPerSecond));
        // Runs after the non-negative check, so NaN is already rejected. The 1e-12 slack absorbs
        // rounding: with upstream 5.0, an available flow of 5.0 + 1e-13 passes, while 5.0 + 1e-11
        // throws.
        if (availableProcessMassFlowKgPerSecond > upstreamSteam.MassFlowKgPerSecond + 1e-12) throw new ArgumentOutOfRangeException(nameof(availableProcessMassFlowKgPerSecond), "Available process flow cannot exceed the supplied upstream stream.");
        // Sink pressure and step length must be strictly positive, so zero throws.
        RequirePositiveFinite(factorySinkPressureKpaAbsolute, nameof(factorySinkPressureKpaAbsolute));
        RequirePositiveFinite(macroStepSeconds, nameof(macroStepSeconds));
        // The defaults of 0 for step index and time pass, since only negative values are rejected.
        if (stepIndex < 0) throw new ArgumentOutOfRangeException(nameof(stepIndex));
        if (!double.IsFinite(simulationTimeSeconds) || simulationTimeSeconds < 0) throw new ArgumentOutOfRangeException(nameof(simulationTimeSeconds));

        UpstreamSteam = upstreamSteam;
        RequestedProcessValveOpening = requestedProcessValveOpening;
        AvailableProcessMassFlowKgPerSecond = availableProcessMassFlowKgPerSecond;
        FactorySinkPressureKpaAbsolute = factorySinkPressureKpaAbsolute;
        MacroStepSeconds = macroStepSeconds;
        StepIndex = stepIndex;
        SimulationTimeSeconds = simulationTimeSeconds;
    }

    public SteamStream UpstreamSteam { get; }
    public double RequestedProcessValveOpening { get; }
    public double AvailableProcessMassFlowKgPerSecond { get; }
    public double FactorySinkPressureKpaAbsolute { get; }
    public double MacroStepSeconds { get; }
    public long StepIndex { get; }
    public double SimulationTimeSeconds { get; }

    private static void RequirePositiveFinite(double value, string parameterName)
    {
        if (!double.IsFinite(value) || value <= 0) throw new ArgumentOutOfRangeException(parameterName);
    }

    private static void RequireNonNegativeFinite(double value, string parameterName)
    {
        if (!double.IsFinite(value) || value < 0) throw new ArgumentOutOfRangeException(parameterName);
    }
}

/// <summary>
/// Derives from InvalidOperationException, so handlers catching that base type also catch it.
/// </summary>
public sealed class SteamOutletCouplingException(string message) : InvalidOperationException(message);
