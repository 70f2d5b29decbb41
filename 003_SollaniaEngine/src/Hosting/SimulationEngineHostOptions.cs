using Sollania.Engine.Hosting.RemotePlant;

namespace Sollania.Engine.Hosting;

/// <summary>Owns the tunable queue and simulation parameters of a host instance.</summary>
public sealed record SimulationEngineHostOptions
{
    public int CommandCapacity { get; init; } = 1024;

    public int PriorityCommandCapacity { get; init; } = 128;

    public int MaxTransactionalCommandsPerBoundary { get; init; } = 256;

    public double FixedStepSeconds { get; init; } = 0.02;

    public bool ManualClock { get; init; }

    /// <summary>
    /// Remote-plant execution context. Callers explicitly choose standalone execution or a
    /// verified headless peer relationship.
    /// </summary>
    public RemotePlantHostOptions RemotePlant { get; init; } = new();

    /// <summary>
    /// Runs every check and throws on the first bad value, so a host never starts with a zero-sized
    /// queue or an invalid step.
    /// </summary>
    internal void Validate()
    {
        if (CommandCapacity <= 0) throw new ArgumentOutOfRangeException(nameof(CommandCapacity));
        if (PriorityCommandCapacity <= 0) throw new ArgumentOutOfRangeException(nameof(PriorityCommandCapacity));
        if (MaxTransactionalCommandsPerBoundary <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(MaxTransactionalCommandsPerBoundary));
        }
        // Rejects NaN, infinities, zero and negatives; a non-positive step would never advance
        // simulated time.
        if (!double.IsFinite(FixedStepSeconds) || FixedStepSeconds <= 0d)
        {
            throw new ArgumentOutOfRangeException(nameof(FixedStepSeconds));
        }
        ArgumentNullException.ThrowIfNull(RemotePlant);
        // The remote-plant options are checked here too, so one call validates the whole option
        // graph.
        RemotePlant.Validate();
    }
}
