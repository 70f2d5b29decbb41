/*
 * Immutable record of an engine's operating limits: instrument ranges, water-level alarm bounds,
 * actuator and fuel maxima, and the fuel choices. Because it is a record with init-only
 * properties, equal values compare equal and changes are made by copying with a with-expression.
 */
namespace Sollania.Contracts.Snapshots;

public sealed record EngineOperatingLimitsSnapshot
{
    public double AtmospherePressureBar { get; init; }

    public double GlobalQualityInstrumentMaximumFraction { get; init; }

    public double WaterLevelCenterFraction { get; init; }

    public double WaterLevelControlSpanFraction { get; init; }

    /// <summary>
    /// The alarm bounds are in millimetres while the center and span above are fractions; nothing
    /// here converts between them or checks that each minimum stays below its maximum.
    /// </summary>
    public double WaterLevelAlarmMinimumMm { get; init; }

    public double WaterLevelAlarmMaximumMm { get; init; }

    public double SteamFlowInstrumentMinimumKgPerSecond { get; init; }

    public double SteamFlowInstrumentMaximumKgPerSecond { get; init; }

    public double ProductionFlowInstrumentMinimumKgPerSecond { get; init; }

    public double ProductionFlowInstrumentMaximumKgPerSecond { get; init; }

    public double MaximumBaseFuelFlowKgPerSecond { get; init; }

    public double MaximumAssistFuelFlowKgPerSecond { get; init; }

    public double MaximumForcedDraftSpeedRatio { get; init; }

    public double MaximumInducedDraftSpeedRatio { get; init; }

    public double MaximumWaterFeedKgPerSecond { get; init; }

    public double MaximumWaterPurgeKgPerSecond { get; init; }

    public double MaximumBaseFuelPowerKw { get; init; }

    public double BaseFuelConfiguredMoistureFraction { get; init; }

    /// <summary>
    /// Like every property in this record without an initializer, this defaults when omitted: false
    /// here, zero for the numbers.
    /// </summary>
    public bool CoFiringEnabled { get; init; }

    public FuelKind BaseFuelKind { get; init; }

    public FuelKind AssistFuelKind { get; init; }
}
