namespace Sollania.Engine.Simulation.Zonal.Feedwater;

/// <summary>
/// Starting and Stopping separate the transition states from the steady Off and Running states.
/// </summary>
internal enum FeedwaterPumpOperatingState
{
    Off,
    Starting,
    Running,
    Stopping,
}

/// <summary>
/// All independent limits retained by the speed/flow fixed point. Multiple
/// causes may coexist.
/// </summary>
[Flags]
internal enum FeedwaterPumpingLimit
{
    /// <summary>
    /// Each limit has its own bit, so several limits on the same fixed point can be held at once.
    /// </summary>
    None = 0,
    PumpOff = 1 << 0,
    ValveClosed = 1 << 1,
    InsufficientDifferentialPressure = 1 << 2,
    InvalidLiquidSupply = 1 << 3,
    OutsidePumpEnvelope = 1 << 4,
    InvalidLiquidDelivery = 1 << 5,
}
