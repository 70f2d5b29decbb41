/*
 * Validates and holds one step's conditions for a single safety boundary: upstream state, sink
 * pressure, available and requested flows, an override flag and step timing. Every check runs
 * before any property is set, so a constructed instance always holds finite pressures, temperature
 * and step length above zero, flows of zero or more, a finite enthalpy, and time and step index of
 * zero or more. A bad argument throws ArgumentOutOfRangeException naming that parameter.
 */
namespace Sollania.Engine.Simulation.Zonal.Safety;

public sealed record SafetyBoundaryInput
{
    public SafetyBoundaryInput(
        double upstreamPressureKpaAbsolute,
        double upstreamTemperatureKelvin,
        double upstreamSpecificEnthalpyKjPerKg,
        double safetySinkPressureKpaAbsolute,
        double availableWithdrawalMassFlowKgPerSecond,
        double requestedProcessMassFlowKgPerSecond,
        bool manualOverrideFullyOpen,
        double macroStepSeconds,
        long stepIndex = 0,
        double simulationTimeSeconds = 0d)
    {
        RequirePositiveFinite(
            upstreamPressureKpaAbsolute,
            nameof(upstreamPressureKpaAbsolute));
        RequirePositiveFinite(
            upstreamTemperatureKelvin,
            nameof(upstreamTemperatureKelvin));

        // Only finiteness is checked, so zero or negative enthalpy is accepted.
        if (!double.IsFinite(upstreamSpecificEnthalpyKjPerKg))
        {
            throw new ArgumentOutOfRangeException(
                nameof(upstreamSpecificEnthalpyKjPerKg));
        }

        RequirePositiveFinite(
            safetySinkPressureKpaAbsolute,
            nameof(safetySinkPressureKpaAbsolute));
        RequireNonNegativeFinite(
            availableWithdrawalMassFlowKgPerSecond,
            nameof(availableWithdrawalMassFlowKgPerSecond));
        RequireNonNegativeFinite(
            requestedProcessMassFlowKgPerSecond,
            nameof(requestedProcessMassFlowKgPerSecond));
        // A zero-length step is rejected along with negative, NaN and infinite ones.
        RequirePositiveFinite(macroStepSeconds, nameof(macroStepSeconds));

        // The step index is optional and defaults to 0.
        if (stepIndex < 0)
        {
            throw new ArgumentOutOfRangeException(nameof(stepIndex));
        }

        // NaN and infinity fail IsFinite; exactly 0 seconds passes.
        if (!double.IsFinite(simulationTimeSeconds) ||
            simulationTimeSeconds < 0d)
        {
            throw new ArgumentOutOfRangeException(nameof(simulationTimeSeconds));
        }

        UpstreamPressureKpaAbsolute = upstreamPressureKpaAbsolute;
        UpstreamTemperatureKelvin = upstreamTemperatureKelvin;
        UpstreamSpecificEnthalpyKjPerKg = upstreamSpecificEnthalpyKjPerKg;
        SafetySinkPressureKpaAbsolute = safetySinkPressureKpaAbsolute;
        AvailableWithdrawalMassFlowKgPerSecond =
            availableWithdrawalMassFlowKgPerSecond;
        RequestedProcessMassFlowKgPerSecond =
            requestedProcessMassFlowKgPerSecond;
        ManualOverrideFullyOpen = manualOverrideFullyOpen;
        MacroStepSeconds = macroStepSeconds;
        StepIndex = stepIndex;
        SimulationTimeSeconds = simulationTimeSeconds;
    }

    public double UpstreamPressureKpaAbsolute { get; }

    public double UpstreamTemperatureKelvin { get; }

    public double UpstreamSpecificEnthalpyKjPerKg { get; }

    public double SafetySinkPressureKpaAbsolute { get; }

    public double AvailableWithdrawalMassFlowKgPerSecond { get; }

    public double RequestedProcessMassFlowKgPerSecond { get; }

    public bool ManualOverrideFullyOpen { get; }

    public double MacroStepSeconds { get; }

    public long StepIndex { get; }

    public double SimulationTimeSeconds { get; }

    /// <summary>
    /// NaN fails IsFinite before the comparison; 0 fails here but passes RequireNonNegativeFinite.
    /// </summary>
    private static void RequirePositiveFinite(double value, string parameterName)
    {
        if (!double.IsFinite(value) || value <= 0d)
        {
            throw new ArgumentOutOfRangeException(parameterName);
        }
    }

    private static void RequireNonNegativeFinite(
        double value,
        string parameterName)
    {
        if (!double.IsFinite(value) || value < 0d)
        {
            throw new ArgumentOutOfRangeException(parameterName);
        }
    }
}
