using Rca.Physical.If97;
using Sollania.Engine.Simulation.Zonal.Feedwater;

namespace Sollania.Engine.Hosting.RemotePlant;

/// <summary>
/// Authority selected for the pressure entering the Sollania feedwater tank.
/// </summary>
public enum FactoryBoundaryPressureAuthority
{
    /// <summary>
    /// Standalone executable is not connected to a remote Rankine peer. The configured local
    /// pressure remains an explicit non-headless boundary.
    /// </summary>
    StandaloneConfigured = 0,

    /// <summary>
    /// Pressure is supplied by the remote headless source.
    /// </summary>
    HeadlessRemote = 1,

    /// <summary>
    /// Physical baseline: the plant draws on its local feedwater source instead of the finite tank.
    /// </summary>
    PhysicalBaseline = 2
}

/// <summary>
/// Pressure requested for the feedwater subsystem's current macro-step.
/// </summary>
public readonly record struct FactoryBoundaryPressureRequest
{
    public FactoryBoundaryPressureRequest(
        long stepIndex,
        double simulationTimeSeconds,
        double configuredPressureKpaAbsolute)
    {
        // Step indices start at 0; a negative index cannot match any macro-step.
        if (stepIndex < 0L) throw new ArgumentOutOfRangeException(nameof(stepIndex));
        if (!double.IsFinite(simulationTimeSeconds) || simulationTimeSeconds < 0d)
        {
            throw new ArgumentOutOfRangeException(nameof(simulationTimeSeconds));
        }
        // Absolute pressure must be strictly positive; zero or a negative kPa value is rejected,
        // as are NaN and infinities.
        if (!double.IsFinite(configuredPressureKpaAbsolute) || configuredPressureKpaAbsolute <= 0d)
        {
            throw new ArgumentOutOfRangeException(nameof(configuredPressureKpaAbsolute));
        }
        StepIndex = stepIndex;
        SimulationTimeSeconds = simulationTimeSeconds;
        ConfiguredPressureKpaAbsolute = configuredPressureKpaAbsolute;
    }

    public long StepIndex { get; }

    public double SimulationTimeSeconds { get; }

    public double ConfiguredPressureKpaAbsolute { get; }
}

/// <summary>
/// Source of the Sollania feedwater tank boundary.
/// </summary>
public interface IFactoryBoundaryPressureProvider
{
    FactoryBoundaryPressureCondition Resolve(FactoryBoundaryPressureRequest request);
}

/// <summary>
/// Immutable feedwater pressure condition for one macro-step, with an optional commit callback.
/// </summary>
public readonly record struct FactoryBoundaryPressureCondition
{
    public FactoryBoundaryPressureCondition(
        long stepIndex,
        double simulationTimeSeconds,
        double pressureKpaAbsolute,
        FactoryBoundaryPressureAuthority authority)
    {
        if (stepIndex < 0L) throw new ArgumentOutOfRangeException(nameof(stepIndex));
        if (!double.IsFinite(simulationTimeSeconds) || simulationTimeSeconds < 0d)
        {
            throw new ArgumentOutOfRangeException(nameof(simulationTimeSeconds));
        }
        if (!double.IsFinite(pressureKpaAbsolute) || pressureKpaAbsolute <= 0d)
        {
            throw new ArgumentOutOfRangeException(nameof(pressureKpaAbsolute));
        }
        // Enum.IsDefined blocks casted integers such as (FactoryBoundaryPressureAuthority)7 from
        // entering as an authority.
        if (!Enum.IsDefined(authority)) throw new ArgumentOutOfRangeException(nameof(authority));

        StepIndex = stepIndex;
        SimulationTimeSeconds = simulationTimeSeconds;
        PressureKpaAbsolute = pressureKpaAbsolute;
        Authority = authority;
    }

    public long StepIndex { get; }

    public double SimulationTimeSeconds { get; }

    public double PressureKpaAbsolute { get; }

    public FactoryBoundaryPressureAuthority Authority { get; }

    /// <summary>
    /// Left null by both providers shown, so callers must allow for a missing callback.
    /// </summary>
    internal Action? CommitReturn { get; init; }

    public FeedwaterTankBoundary TankBoundary { get; init; }

    /// <summary>
    /// Call this before the condition is applied to the tank; the maximum is supplied by the caller
    /// rather than stored here.
    /// </summary>
    internal void ValidateFor(
        FactoryBoundaryPressureRequest request,
        double maximumPressureKpaAbsolute)
    {
        // Exact equality on the double time is intended: a condition is only accepted when built
        // from this very request, so a stale or reordered reply from a previous step is rejected.
        if (StepIndex != request.StepIndex
            || SimulationTimeSeconds != request.SimulationTimeSeconds)
        {
            throw new InvalidOperationException(
                "Factory-boundary pressure does not belong to the current macro-step.");
        }
        // Only an upper bound is checked here; positivity and finiteness were already enforced
        // when the condition was constructed.
        if (PressureKpaAbsolute > maximumPressureKpaAbsolute)
        {
            throw new InvalidOperationException(
                "Factory-boundary pressure exceeds the configured IF97 domain.");
        }
    }
}

/// <summary>
/// Standalone source. It makes the configured rating-point authority explicit without
/// consulting a remote Rankine provider.
/// </summary>
public sealed class ConfiguredFactoryBoundaryPressureProvider : IFactoryBoundaryPressureProvider
{
    /// <summary>
    /// Stateless, so one shared instance serves every host.
    /// </summary>
    public static ConfiguredFactoryBoundaryPressureProvider Instance { get; } = new();

    private ConfiguredFactoryBoundaryPressureProvider()
    {
    }

    /// <summary>
    /// Echoes the request's step, time and configured pressure, so this result always matches the
    /// request it came from.
    /// </summary>
    public FactoryBoundaryPressureCondition Resolve(FactoryBoundaryPressureRequest request) =>
        new(
            request.StepIndex,
            request.SimulationTimeSeconds,
            request.ConfiguredPressureKpaAbsolute,
            FactoryBoundaryPressureAuthority.StandaloneConfigured);
}

/// <summary>
/// Deterministic headless provider. It returns the pressure chosen by the caller's resolver;
/// <see cref="FactoryBoundaryPressureCondition.CommitReturn"/> is not set.
/// </summary>
public sealed class HeadlessFactoryBoundaryPressureProvider : IFactoryBoundaryPressureProvider
{
    private readonly Func<FactoryBoundaryPressureRequest, double> _pressureResolver;

    public HeadlessFactoryBoundaryPressureProvider(
        Func<FactoryBoundaryPressureRequest, double> pressureResolver)
    {
        _pressureResolver = pressureResolver ?? throw new ArgumentNullException(nameof(pressureResolver));
    }

    /// <summary>
    /// The resolver's return value passes through the condition constructor, so a NaN, infinite or
    /// non-positive pressure throws ArgumentOutOfRangeException here. Step and time are copied from
    /// the request, so the step check in ValidateFor always passes.
    /// </summary>
    public FactoryBoundaryPressureCondition Resolve(
        FactoryBoundaryPressureRequest request) =>
        new(
            request.StepIndex,
            request.SimulationTimeSeconds,
            _pressureResolver(request),
            FactoryBoundaryPressureAuthority.HeadlessRemote);
}
