/*
 * Lists the conditions that can limit attemperator control. With no converter attribute here,
 * members take implicit ordinals from zero, so inserting one renumbers every later value.
 */
namespace Sollania.Contracts.Zonal;

public enum AttemperatorControlLimit
{

    /// <summary>
    /// None is zero, so a default-initialized field reads as None.
    /// </summary>
    None,
    SimulationInactive,
    Disabled,
    MeasurementUnavailable,
    SupplyUnavailable,
    InvalidCoolingWater,
    InsufficientSteam,
    NozzlePressure,
    ThermalMargin,
    MaximumSprayFlow,
    WaterSteamRatio,
    LowerOpeningLimit,
    UpperOpeningLimit,
    CoolingFlowUnavailable,
    DrumSteamUnavailable,
    CondenserCapacity,
    PressurizationUnavailable,
    CondensateFlowLimit,
    DrumSteamCapacity,
    PressurizationCapacity,

    NozzleOpeningBelowMinimum,
    DynamicActuatorResponse,
    OpenAuthority,
    CloseAuthority,
    IntegrativeCloseSafety,
    IntegrativeCloseRate,
    IntegrativeCloseAuthority,
    IntegrativeRelease,
    FirstCloseRate,
    FirstCloseAuthority,
    FirstFreshCloseReversal,
}
