/*
 * Immutable record of heat-recovery readings, with economizer and air-preheater values grouped by
 * name prefix. Its init-only properties and record value equality let callers compare snapshots or
 * derive changed copies through a with expression.
 */
namespace Sollania.Contracts.Snapshots;

public sealed record EngineHeatRecoverySnapshot
{
    public double EconomizerEffectiveness { get; init; }
    public double EconomizerApproachC { get; init; }
    public double EconomizerGasInC { get; init; }
    public double EconomizerGasOutC { get; init; }
    public double EconomizerWaterInC { get; init; }
    public double EconomizerWaterOutC { get; init; }
    public double EconomizerHeatKw { get; init; }
    public double AirPreheaterGasInC { get; init; }
    public double AirPreheaterGasOutC { get; init; }
    public double AirPreheaterAirInC { get; init; }
    public double AirPreheaterAirOutC { get; init; }
    public double AirPreheaterHeatKw { get; init; }
    public double AirPreheaterStackFraction { get; init; }
}
