namespace Sollania.Contracts.Zonal;

using Sollania.Contracts.Thermal;

/// <summary>
/// Blowdown control configuration for dissolved solids in the boiler water. Boiler and TDS units remain consistent.
/// </summary>
/// <param name="InitialDrumSolidsPpm">Initial dissolved solids in the drum water.</param>
/// <param name="IntermittentBlowdownEnabled">Whether intermittent blowdown is enabled.</param>
/// <param name="MinimumOpenTimeSeconds">Minimum open time after an intermittent-blowdown command.</param>
/// <param name="SetpointPpm">Desired dissolved solids in the boiler water.</param>
/// <param name="DeadbandPpm">Error band within which the valve output does not change.</param>
/// <param name="ProportionalGain">Valve-output slope per TDS error.</param>
/// <param name="IntegralGain">Valve-output integration rate per TDS error.</param>
/// <param name="ValveTimeConstantSeconds">First-order command lag used inside the simulation.</param>
/// <param name="ValveSlewPerSecond">Maximum valve-command change rate per second.</param>
public sealed record ZonalTdsConfiguration
{
    /// <summary>
    /// Shared provenance text for every field that passes it; it marks the defaults as teaching
    /// values, not plant data.
    /// </summary>
    private const string Source = "Dimensionally converted educational engineering seed; not a calibrated value.";

    /// <summary>
    /// This is the only field here that needs a reset to change, because it seeds the drum state
    /// rather than steering the controller. It also carries its own provenance label instead of
    /// Source. The unit is None because the attribute has no ppm unit.
    /// </summary>
    [ZonalConfigurationField(
        ThermalQuantityUnit.None,
        ZonalConfigurationMutability.ResetRequired,
        0.0,
        100000.0,
        "InitialDrumWater")]
    public required double InitialDrumSolidsPpm { get; init; }

    /// <summary>
    /// This overload takes no minimum or maximum, because a flag has no numeric range.
    /// </summary>
    [ZonalConfigurationField(
        ThermalQuantityUnit.None,
        ZonalConfigurationMutability.HotMutable,
        Source)]
    public required bool IntermittentBlowdownEnabled { get; init; }

    [ZonalConfigurationField(
        ThermalQuantityUnit.Seconds,
        ZonalConfigurationMutability.HotMutable,
        0.0,
        3600.0,
        Source)]
    public required double MinimumOpenTimeSeconds { get; init; }

    [ZonalConfigurationField(
        ThermalQuantityUnit.None,
        ZonalConfigurationMutability.HotMutable,
        0.0,
        100000.0,
        Source)]
    public required double SetpointPpm { get; init; }

    [ZonalConfigurationField(
        ThermalQuantityUnit.None,
        ZonalConfigurationMutability.HotMutable,
        0.0,
        100000.0,
        Source)]
    public required double DeadbandPpm { get; init; }

    [ZonalConfigurationField(
        ThermalQuantityUnit.Ratio,
        ZonalConfigurationMutability.HotMutable,
        0.0,
        10000.0,
        Source)]
    public required double ProportionalGain { get; init; }

    [ZonalConfigurationField(
        ThermalQuantityUnit.Ratio,
        ZonalConfigurationMutability.HotMutable,
        0.0,
        10000.0,
        Source)]
    public required double IntegralGain { get; init; }

    /// <summary>
    /// The lower bound is 0.001 rather than 0, so a zero time constant is rejected by the declared
    /// range.
    /// </summary>
    [ZonalConfigurationField(
        ThermalQuantityUnit.Seconds,
        ZonalConfigurationMutability.HotMutable,
        0.001,
        60.0,
        Source)]
    public required double ValveTimeConstantSeconds { get; init; }

    /// <summary>
    /// The lower bound is above zero, so a valid configuration cannot freeze the valve command
    /// completely.
    /// </summary>
    [ZonalConfigurationField(
        ThermalQuantityUnit.Ratio,
        ZonalConfigurationMutability.HotMutable,
        0.001,
        1000.0,
        Source)]
    public required double ValveSlewPerSecond { get; init; }
}
