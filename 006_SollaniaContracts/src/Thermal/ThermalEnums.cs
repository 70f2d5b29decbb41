/*
 * Identifies the thermal model's stages, nodes, zones and fuels, the units attached to thermal
 * quantities, the reasons a computed value was clamped, and what limited release efficiency. Every
 * enum here gives zero to its Unspecified or None member, so an unset value reads as unspecified
 * or none.
 */
namespace Sollania.Contracts.Thermal;

public enum ThermalStageId
{
    Unspecified = 0,
    WaterwallsEvaporator1,
    /// <summary>
    /// Value 2 is skipped: WaterwallsEvaporator1 is 1, this member is 3, and the members after it
    /// count on from here, ending with FinalSuperheater at 15.
    /// </summary>
    ConvectiveEvaporator2 = 3,
    ConvectiveEnvelope,
    Economizer,
    AirPreheater,
    StackShell,
    StackExhaust,
    CombustionSource,
    RadiationPartition,
    FurnaceEnvelope,
    SteamWaterInventory,
    FurnaceNetRadiation,
    PrimarySuperheater,
    FinalSuperheater
}

public enum ThermalNodeId
{
    Unspecified = 0,
    FurnaceEnvelope,
    WaterwallsMetal,
    ConvectiveEnvelope,
    EconomizerLine,
    AirPreheaterLine,
    StackShell,
    Evaporator2Metal,
    DrumMetal,
    PrimarySuperheaterMetal,
    FinalSuperheaterMetal
}

public enum ThermalZoneId
{
    Unspecified = 0,
    FurnaceZone1,
    ConvectiveZone2,
    HeatRecovery,
    Stack
}

public enum CombustionFuelId
{
    Unspecified = 0,
    BaseFuel,
    AssistFuel
}

public enum ThermalQuantityUnit
{
    None = 0,
    Kilograms,
    KilogramsPerSecond,
    Kilojoules,
    Kilowatts,
    Kelvin,
    KilopascalsAbsolute,
    BarAbsolute,
    BarGauge,
    KilojoulesPerKilogram,
    KilojoulesPerKelvin,
    KilowattsPerKelvin,
    Fraction,
    Count,
    Seconds,
    CubicMetres,
    Ratio,
    /// <summary>Kelvin temperature difference (ΔT), not absolute K/°C.</summary>
    KelvinDifference,
    SquareMetres,
    Millimetres,
    Metres,
    KilogramsPerCubicMetre,
    KilopascalsDifference,
    KilopascalsPerMassFlowSquared,
    PerSecond,
    PerKelvin,
    PerKelvinSecond,
    SecondsPerKelvin,
    PascalsDifference,
    CubicMetresPerSecond
}

/// <summary>
/// Each reason is its own bit, so several reasons combine with bitwise OR; for example,
/// MaximumTemperature and NumericalSafety together give 4 | 128 = 132, and None means no clamp was
/// applied.
/// </summary>
[Flags]
public enum ThermalClampReason
{
    None = 0,
    AvailableEnergy = 1 << 0,
    MinimumApproachTemperature = 1 << 1,
    MaximumTemperature = 1 << 2,
    MinimumTemperature = 1 << 3,
    SteamFlowAvailability = 1 << 4,
    WaterInventoryAvailability = 1 << 5,
    MinimumStackExitTemperature = 1 << 6,
    NumericalSafety = 1 << 7,
    IterationLimit = 1 << 8,
    SaturationSubcooling = 1 << 9,
    ColdSideFlowAvailability = 1 << 10,
    MaximumPressure = 1 << 11,
    MinimumWaterInventory = 1 << 12
}

/// <summary>
/// Why release efficiency was limited in a step.
/// </summary>
public enum ReleaseEfficiencyLimitingFactor
{
    None = 0,
    LowLoad,
    ThermalReadiness
}
