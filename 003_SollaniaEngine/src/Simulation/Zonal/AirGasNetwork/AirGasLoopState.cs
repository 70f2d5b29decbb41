namespace Sollania.Engine.Simulation.Zonal.AirGasNetwork;

/// <summary>
/// One rate-limited actuator loop: integral, effective position (speed ratio or opening) and mode,
/// with the limit flags the controller reports for the step.
/// </summary>
internal readonly record struct AirGasLoopState(double Integral, double Position, bool Automatic)
{
    internal bool CurveFloorActive { get; init; }
    internal bool StandbyFloorActive { get; init; }
    internal bool PressureCeilingActive { get; init; }
    internal bool AdmissionLimited { get; init; }
}

/// <summary>Both fan loops and both fuel-air damper loops, plus the startup latches.</summary>
internal readonly record struct AirGasControlState(AirGasLoopState Forced, AirGasLoopState Induced, AirGasLoopState Bagasse, AirGasLoopState Gas)
{
    /// <summary>Fans stopped, dampers shut, every loop in manual so the first automatic step is bumpless.</summary>
    internal static readonly AirGasControlState Cold = new(default, default, default, default);
    internal bool VentilationEstablished { get; init; }
    internal bool MinimumRegimeEstablished { get; init; }
    internal AirGasActuatorPositions Positions => new(Forced.Position, Induced.Position, Bagasse.Position, Gas.Position);
}
