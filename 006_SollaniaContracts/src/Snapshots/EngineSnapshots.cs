namespace Sollania.Contracts.Snapshots;

/// <summary>
/// Stable logical boiler condition identifiers for diagnostics, warnings, faults, and restart bundles.
/// </summary>
public enum EngineLogicalSignalId
{
    /// <summary>
    /// Stable identifiers, so appending members keeps earlier numeric values unchanged.
    /// </summary>
    WaterLevelOutsideOperatingRange,
    LowWaterPurgeInterlock,
    TdsHigh,
    TdsLow,
    PressureOutsideOperatingRange,
    SafetyValveOpen,
    SuperheaterSafetyValveOpen,
    SteamQualityLow,
    EconomizerLowSubcooling,
    EconomizerTemperatureRiseLow,
    AirPreheaterTemperatureRiseLow,
    SuperheaterApproachLow,
    LowTemperature,
    Flameout
}

/// <summary>
/// Host-owned boundary provenance.
/// </summary>
public enum EngineFactoryBoundaryAuthority
{
    StandaloneConfigured,
    RemotePlant
}

/// <summary>
/// Standalone means no remote plant link is in use; Stale means a link exists but its data is no
/// longer current.
/// </summary>
public enum EngineRemotePlantConnectionState
{
    Standalone,
    Active,
    Stale
}
