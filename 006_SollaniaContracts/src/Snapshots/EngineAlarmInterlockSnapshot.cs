/*
 * Immutable value record of engine alarm and interlock flags plus flameout details. Its init-only
 * properties mean a snapshot is filled once through an object initializer, and as a record it
 * compares by value.
 */
namespace Sollania.Contracts.Snapshots;

public sealed record EngineAlarmInterlockSnapshot
{
    public bool Flameout { get; init; }

    public bool BaseFuelFlameout { get; init; }

    public bool AssistFuelFlameout { get; init; }

    public long FlameoutSequence { get; init; }

    /// <summary>
    /// Defaults to an empty string rather than null, so snapshots built without setting this
    /// property still hold a usable string.
    /// </summary>
    public string FlameoutDiagnostic { get; init; } = "";

    public bool AirGasRecoveryPaused { get; init; }

    public bool PressureOutsideOperatingRange { get; init; }

    public bool WaterLevelOutsideOperatingRange { get; init; }

    public bool SafetyValveOpen { get; init; }

    public bool SuperheaterSafetyValveOpen { get; init; }

    public bool SteamQualityLow { get; init; }

    public bool EconomizerLowSubcooling { get; init; }

    public bool EconomizerTemperatureRiseLow { get; init; }

    public bool AirPreheaterTemperatureRiseLow { get; init; }

    public bool SuperheaterApproachLow { get; init; }

    public bool LowTemperature { get; init; }

    public bool LowWaterPurgeInterlock { get; init; }

    public bool TdsHigh { get; init; }

    public bool TdsLow { get; init; }
}
