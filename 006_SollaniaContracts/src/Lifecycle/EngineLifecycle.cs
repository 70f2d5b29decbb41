/*
 * Names the engine's actuators, automatic control modes, controller setpoints, configuration
 * sections and lifecycle states as plain enums, each numbered from zero in declaration order.
 */
namespace Sollania.Contracts.Lifecycle;

public enum EngineActuatorId
{
    FuelFlowBase,
    FuelFlowAssist,
    SteamValveOpening,
    WaterFeed,
    WaterPurge,
    BagasseAirDamperOpening,
    GasAirDamperOpening,
    ForcedDraftSpeed,
    InducedDraftSpeed,
    FuelMoistureFraction,
    SafetyValveOverride,
    SuperheaterSafetyValveOverride,
    EmergencyStop
}

public enum EngineControlModeId
{
    WaterLevelPid,
    PressurePid,
    TdsPid,
    AirGasAutomatic,
    FanSpeedAutomatic,
    OxygenTrim,
    AutomaticConsumption,
    AutomaticMoisture
}

/// <summary>
/// Primary boiler pressure setpoint for the pressure PID (absolute bar).
/// </summary>
public enum EngineControllerSetpointId
{
    /// <summary>
    /// This enum has a single member.
    /// </summary>
    PressureAbsoluteBar
}

public enum EngineConfigurationSectionId
{
    Atmosphere,
    Boiler,
    Demister,
    Burner,
    PidControl,
    Fuel,
    FuelAssist,
    WaterFeed,
    Dome,
    Superheater,
    Valves,
    LineHeader,
    AirPreheater,
    Tds,
    ActivitySim,
    General,
    Information
}

public enum EngineLifecycleState
{
    /// <summary>
    /// Stopped is zero, so a result whose Lifecycle is never set reports Stopped.
    /// </summary>
    Stopped,
    Ready,
    Running,
    Paused,
    Faulted,
    Initializing,
    Stopping
}
