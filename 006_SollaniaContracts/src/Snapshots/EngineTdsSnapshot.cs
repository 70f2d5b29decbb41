/*
 * Holds one immutable water-quality reading; changing a value means building a new record.
 */
namespace Sollania.Contracts.Snapshots;

public sealed record EngineTdsSnapshot
{
    public double Ppm { get; init; }
    public double ConductivityMicroSiemensPerCm { get; init; }
    public double BlowdownEffectiveKgPerSecond { get; init; }
    public double BlowdownEquilibriumKgPerSecond { get; init; }
    public double FeedKgPerSecond { get; init; }
    public double SetpointPpm { get; init; }
    public double CarryoverKgPerSecond { get; init; }
    /// <summary>
    /// This record does not compute either alarm from Ppm or SetpointPpm; both default to false.
    /// </summary>
    public bool HighAlarm { get; init; }
    public bool LowAlarm { get; init; }
}
