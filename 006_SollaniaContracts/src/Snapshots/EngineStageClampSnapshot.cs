/*
 * Immutable per-stage clamp record; an unset instance is inactive, with reason "OK" and fraction
 * 1.0.
 */
namespace Sollania.Contracts.Snapshots;

public sealed record EngineStageClampSnapshot
{
    public bool Active { get; init; }

    public string Reason { get; init; } = "OK";

    public double Fraction { get; init; } = 1.0;

    public bool AvailabilityLimited { get; init; }
}
