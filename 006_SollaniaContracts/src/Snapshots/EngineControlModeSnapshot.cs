/*
 * Immutable record of controller mode flags and the pressure setpoint, filled once through init
 * accessors.
 */
namespace Sollania.Contracts.Snapshots;

public sealed record EngineControlModeSnapshot
{
    public bool WaterPidEnabled { get; init; }
    public bool PressurePidEnabled { get; init; }
    public double PressureSetpointAbsoluteBar { get; init; }
    public double PressureSetpointTrackedAbsoluteBar { get; init; }
    public bool TdsPidEnabled { get; init; }
    /// <summary>
    /// Unlike the other flags, this one and the fan-speed flag start true when an initializer
    /// leaves them out.
    /// </summary>
    public bool AirGasAutomaticEnabled { get; init; } = true;
    public bool FanSpeedAutomaticEnabled { get; init; } = true;
    public bool OxygenTrimEnabled { get; init; }
    public bool AutomaticConsumptionEnabled { get; init; }
    public bool AutomaticMoistureEnabled { get; init; }
}
