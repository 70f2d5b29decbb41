/*
 * Holds one set of actuator values for a boiler-style model: fuel, air and draft-fan commands,
 * damper positions, water and steam valve settings, pressures and safety-valve flags. Several
 * quantities are stored both as a command or request and as an effective value. It has no logic,
 * and every property is init-only, so a snapshot is filled once at construction and then only
 * read.
 */
namespace Sollania.Contracts.Snapshots;

/// <summary>
/// As a sealed record it compares by the values of all its properties, and a with expression yields
/// a changed copy instead of altering this one.
/// </summary>
public sealed record EngineActuatorSnapshot
{
    public double BaseFuelFlowCommandKgPerSecond { get; init; }

    public double AssistFuelFlowCommandKgPerSecond { get; init; }

    public double SteamValveCommand { get; init; }

    public double WaterFeedCommand { get; init; }

    public double WaterPurgeCommand { get; init; }

    public double BaseAirFlowDemandKgPerSecond { get; init; }

    public double AssistAirFlowDemandKgPerSecond { get; init; }

    public double OxygenTrimLambdaCorrection { get; init; }

    public bool AirGasStartupReady { get; init; }

    /// <summary>
    /// Nullable, unlike the other ratios, so a missing value can be told apart from zero; readers
    /// must check HasValue before use.
    /// </summary>
    public double? BaseExcessAirRatioEffective { get; init; }

    public double? AssistExcessAirRatioEffective { get; init; }

    /// <summary>
    /// Pressure fields ending in PaGauge are in pascals relative to ambient, so zero means ambient
    /// and values may be negative.
    /// </summary>
    public double CollectorPressureTargetPaGauge { get; init; }

    public double FurnacePressureTargetPaGauge { get; init; }

    public bool AirGasControlSaturated { get; init; }

    public double ForcedDraftSpeedCommand { get; init; }

    public double InducedDraftSpeedCommand { get; init; }

    public double ForcedDraftSpeedEffective { get; init; }

    public double InducedDraftSpeedEffective { get; init; }

    public double BagasseAirDamperEffective { get; init; }

    public double GasAirDamperEffective { get; init; }

    public double BaseFuelRequestedKgPerSecond { get; init; }

    public double AssistFuelRequestedKgPerSecond { get; init; }

    /// <summary>
    /// Kept beside the requested and effective flows, so a reader can compare request, limit and
    /// outcome for the same fuel stream.
    /// </summary>
    public double BaseFuelLimitedKgPerSecond { get; init; }

    public double AssistFuelLimitedKgPerSecond { get; init; }

    public double CollectorPressurePaGauge { get; init; }

    public double FurnacePressurePaGauge { get; init; }

    public double BagasseAirDamperCommand { get; init; }

    public double GasAirDamperCommand { get; init; }

    public double BaseAirFlowEffective { get; init; }

    public double AssistAirFlowEffective { get; init; }

    public double FuelMoistureFraction { get; init; }

    public bool SafetyValveOpenRequested { get; init; }

    public bool SuperheaterSafetyValveOpenRequested { get; init; }

    public double BaseFuelFlowEffectiveKgPerSecond { get; init; }

    public double AssistFuelFlowEffectiveKgPerSecond { get; init; }

    public double BaseAirFlowVolumetricM3PerSecond { get; init; }

    public double AssistAirFlowVolumetricM3PerSecond { get; init; }

    public double FuelValveBaseEffective { get; init; }

    public double FuelValveAssistEffective { get; init; }

    public double WaterFeedEffective { get; init; }

    /// <summary>
    /// Requested and effective safety-valve states are separate booleans, so a request can be true
    /// while the effective flag is still false.
    /// </summary>
    public bool SafetyValveOpenEffective { get; init; }

    public bool SuperheaterSafetyValveOpenEffective { get; init; }
}
