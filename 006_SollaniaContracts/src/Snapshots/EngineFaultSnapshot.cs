/*
 * Immutable record holding a fault's required type, message and detail, plus its step and
 * simulation time.
 */
namespace Sollania.Contracts.Snapshots;

public sealed record EngineFaultSnapshot
{
    public required string Type { get; init; }
    public required string Message { get; init; }
    public required string Detail { get; init; }
    /// <summary>
    /// Not required, so it stays 0 when unset, as does SimulationTimeSeconds.
    /// </summary>
    public long StepIndex { get; init; }
    public double SimulationTimeSeconds { get; init; }
}
