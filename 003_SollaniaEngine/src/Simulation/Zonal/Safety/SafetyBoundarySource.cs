/*
 * Holds the checked, immutable inputs and calibration for a pair of zonal safety valves, one on
 * the drum and one on the superheater outlet. Each constructor checks its arguments and throws
 * ArgumentNullException or ArgumentOutOfRangeException on a bad one, so any instance that exists
 * carries only finite values in range. DualSafetyBoundaryInput combines two SafetyBoundarySource
 * states with flow availabilities, two manual override flags and step timing.
 * DualSafetyBoundaryParameters pairs two SafetyBoundaryParameters, either passed in directly or
 * built from the drum and superheater entries of a configuration.
 */
using Sollania.Contracts.Zonal;

namespace Sollania.Engine.Simulation.Zonal.Safety;

/// <summary>
/// Finite thermodynamic source state and downstream pressure used by one zonal
/// safety valve. Both drum and superheater sources use the same valve kernel.
/// </summary>
public sealed record SafetyBoundarySource
{
    public SafetyBoundarySource(
        double pressureKpaAbsolute,
        double temperatureKelvin,
        double specificEnthalpyKjPerKg,
        double sinkPressureKpaAbsolute)
    {
        RequirePositiveFinite(pressureKpaAbsolute, nameof(pressureKpaAbsolute));
        RequirePositiveFinite(temperatureKelvin, nameof(temperatureKelvin));
        // Enthalpy may be zero or negative; only NaN and infinities are rejected, unlike the
        // pressures and temperature, which must be strictly positive.
        if (!double.IsFinite(specificEnthalpyKjPerKg)) throw new ArgumentOutOfRangeException(nameof(specificEnthalpyKjPerKg));
        RequirePositiveFinite(sinkPressureKpaAbsolute, nameof(sinkPressureKpaAbsolute));

        PressureKpaAbsolute = pressureKpaAbsolute;
        TemperatureKelvin = temperatureKelvin;
        SpecificEnthalpyKjPerKg = specificEnthalpyKjPerKg;
        SinkPressureKpaAbsolute = sinkPressureKpaAbsolute;
    }

    public double PressureKpaAbsolute { get; }

    public double TemperatureKelvin { get; }

    public double SpecificEnthalpyKjPerKg { get; }

    public double SinkPressureKpaAbsolute { get; }

    private static void RequirePositiveFinite(double value, string parameterName)
    {
        // Rejects NaN, both infinities, zero and negatives; for example 0.0 kPa throws because the
        // test is <= rather than <.
        if (!double.IsFinite(value) || value <= 0.0) throw new ArgumentOutOfRangeException(parameterName);
    }
}

/// <summary>Bounded common inputs for both zonal safety valves.</summary>
public sealed record DualSafetyBoundaryInput
{
    public DualSafetyBoundaryInput(
        SafetyBoundarySource drumSource,
        SafetyBoundarySource superheaterOutletSource,
        double availableDrumWithdrawalMassFlowKgPerSecond,
        double availablePostSuperheaterMassFlowKgPerSecond,
        double injectedWaterMassFlowKgPerSecond,
        double requestedProcessMassFlowKgPerSecond,
        bool drumManualOverrideFullyOpen,
        bool superheaterManualOverrideFullyOpen,
        double macroStepSeconds,
        long stepIndex = 0,
        double simulationTimeSeconds = 0.0)
    {
        // Null sources throw here; a non-null source has already passed its own constructor
        // checks.
        DrumSource = drumSource ?? throw new ArgumentNullException(nameof(drumSource));
        SuperheaterOutletSource = superheaterOutletSource ?? throw new ArgumentNullException(nameof(superheaterOutletSource));
        RequireNonNegativeFinite(
            availableDrumWithdrawalMassFlowKgPerSecond,
            nameof(availableDrumWithdrawalMassFlowKgPerSecond));
        RequireNonNegativeFinite(
            availablePostSuperheaterMassFlowKgPerSecond,
            nameof(availablePostSuperheaterMassFlowKgPerSecond));
        RequireNonNegativeFinite(injectedWaterMassFlowKgPerSecond, nameof(injectedWaterMassFlowKgPerSecond));
        // Mass balance check: flow available after the superheater may not exceed drum withdrawal
        // plus injected water, with 1e-8 kg/s slack for rounding. For example, drum 10.0 plus
        // injection 0.5 allows up to 10.50000001, while 10.6 throws. It runs after the three
        // non-negative checks, which have already rejected NaN inputs.
        if (availablePostSuperheaterMassFlowKgPerSecond >
            availableDrumWithdrawalMassFlowKgPerSecond + injectedWaterMassFlowKgPerSecond + 1.0e-8)
        {
            throw new ArgumentOutOfRangeException(
                nameof(availablePostSuperheaterMassFlowKgPerSecond),
                "Post-superheater availability exceeds drum plus injection supply.");
        }

        // Assigned before the remaining checks run; if one of them throws, the constructor never
        // returns this instance.
        InjectedWaterMassFlowKgPerSecond = injectedWaterMassFlowKgPerSecond;
        RequireNonNegativeFinite(requestedProcessMassFlowKgPerSecond, nameof(requestedProcessMassFlowKgPerSecond));
        // The macro step must be strictly positive, so a step of 0.0 s throws.
        if (!double.IsFinite(macroStepSeconds) || macroStepSeconds <= 0.0) throw new ArgumentOutOfRangeException(nameof(macroStepSeconds));
        // The defaults of 0 for step index and 0.0 for time pass these checks because zero is
        // allowed for both.
        if (stepIndex < 0) throw new ArgumentOutOfRangeException(nameof(stepIndex));
        if (!double.IsFinite(simulationTimeSeconds) || simulationTimeSeconds < 0.0) throw new ArgumentOutOfRangeException(nameof(simulationTimeSeconds));

        AvailableDrumWithdrawalMassFlowKgPerSecond = availableDrumWithdrawalMassFlowKgPerSecond;
        AvailablePostSuperheaterMassFlowKgPerSecond = availablePostSuperheaterMassFlowKgPerSecond;
        RequestedProcessMassFlowKgPerSecond = requestedProcessMassFlowKgPerSecond;
        DrumManualOverrideFullyOpen = drumManualOverrideFullyOpen;
        SuperheaterManualOverrideFullyOpen = superheaterManualOverrideFullyOpen;
        MacroStepSeconds = macroStepSeconds;
        StepIndex = stepIndex;
        SimulationTimeSeconds = simulationTimeSeconds;
    }

    public SafetyBoundarySource DrumSource { get; }

    public SafetyBoundarySource SuperheaterOutletSource { get; }

    public double InjectedWaterMassFlowKgPerSecond { get; }

    public double AvailableDrumWithdrawalMassFlowKgPerSecond { get; }

    public double AvailablePostSuperheaterMassFlowKgPerSecond { get; }

    public double RequestedProcessMassFlowKgPerSecond { get; }

    public bool DrumManualOverrideFullyOpen { get; }

    public bool SuperheaterManualOverrideFullyOpen { get; }

    public double MacroStepSeconds { get; }

    public long StepIndex { get; }

    public double SimulationTimeSeconds { get; }

    /// <summary>
    /// Unlike RequirePositiveFinite, zero is allowed here, so a flow of 0.0 kg/s is accepted while
    /// -0.1 or NaN throws.
    /// </summary>
    private static void RequireNonNegativeFinite(double value, string parameterName)
    {
        if (!double.IsFinite(value) || value < 0.0) throw new ArgumentOutOfRangeException(parameterName);
    }
}

/// <summary>Immutable validated calibration for both independent safety valves.</summary>
public sealed record DualSafetyBoundaryParameters
{
    public DualSafetyBoundaryParameters(
        SafetyBoundaryParameters drumSafety,
        SafetyBoundaryParameters superheaterSafety)
    {
        // Both calibrations are required; a null for either valve throws before any property is
        // set.
        DrumSafety = drumSafety ?? throw new ArgumentNullException(nameof(drumSafety));
        SuperheaterSafety = superheaterSafety ?? throw new ArgumentNullException(nameof(superheaterSafety));
    }

    public SafetyBoundaryParameters DrumSafety { get; }

    public SafetyBoundaryParameters SuperheaterSafety { get; }

    /// <summary>
    /// Reads the drum and superheater safety valve entries from the configuration and builds one
    /// calibration from each. A null configuration throws before either entry is read.
    /// </summary>
    public static DualSafetyBoundaryParameters FromConfiguration(ZonalSteamOutletSystemConfiguration configuration)
    {
        ArgumentNullException.ThrowIfNull(configuration);
        return new(
            SafetyBoundaryParameters.FromConfiguration(configuration.DrumSafetyValve),
            SafetyBoundaryParameters.FromConfiguration(configuration.SuperheaterSafetyValve));
    }
}
