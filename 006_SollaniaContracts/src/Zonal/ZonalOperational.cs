namespace Sollania.Contracts.Zonal;

/// <summary>
/// Gathers all 23 plant configuration sections into one immutable value. Because each property is
/// required, an object initializer that leaves out any section fails to compile. Record equality
/// compares every section through that section's own Equals. A with expression copies only the top
/// level, so a changed copy still holds the same section instances it did not replace.
/// </summary>
public sealed record ZonalPlantConfiguration
{
    public required ZonalAirGasConfiguration AirGas { get; init; }
    public required ZonalAttemperatorConfiguration Attemperator { get; init; }
    public required ZonalFeedwaterPumpingConfiguration FeedwaterPumping { get; init; }
    public required ZonalFeedwaterTankConfiguration FeedwaterTank { get; init; }
    public required ZonalLocalFeedwaterConfiguration LocalFeedwater { get; init; }
    public required ZonalCalibrationMetadata Calibration { get; init; }
    /// <summary>
    /// Holds the operating settings, which are nested in the record defined below, next to the
    /// plant's equipment sections.
    /// </summary>
    public required ZonalOperationalConfiguration Operational { get; init; }
    public required ZonalCombustionConfiguration Combustion { get; init; }
    public required ZonalFurnaceZoneConfiguration FurnaceZone { get; init; }
    public required ZonalConvectivePassConfiguration ConvectivePass { get; init; }
    public required ZonalSuperheaterTrainConfiguration SuperheaterTrain { get; init; }
    public required ZonalSteamWaterSystemConfiguration SteamWaterSystem { get; init; }
    public required ZonalSteamSeparationConfiguration SteamSeparation { get; init; }
    public required ZonalDrumLevelDynamicsConfiguration DrumLevelDynamics { get; init; }
    public required ZonalSteamOutletSystemConfiguration SteamOutletSystem { get; init; }
    public required ZonalAuxiliaryEquipmentConfiguration AuxiliaryEquipment { get; init; }
    public required ZonalControlDynamicsConfiguration ControlDynamics { get; init; }
    public required ZonalInstrumentationConfiguration Instrumentation { get; init; }
    public required ZonalFlueGasMeasurementConfiguration FlueGasMeasurement { get; init; }
    public required ZonalHeatRecoveryConfiguration HeatRecovery { get; init; }
    public required ZonalStackConfiguration Stack { get; init; }
    public required ZonalEnvironmentConfiguration Environment { get; init; }
    public required ZonalNumericsConfiguration Numerics { get; init; }
}

/// <summary>
/// Groups nine required operating sections, so callers must supply every one of them when
/// constructing it. With a sealed record, two instances are equal only when all nine sections
/// compare equal.
/// </summary>
public sealed record ZonalOperationalConfiguration
{
    public required ZonalPlantInformationConfiguration Information { get; init; }
    /// <summary>
    /// The base fuel and the assist fuel share one type but are separate properties, so each gets
    /// its own settings.
    /// </summary>
    public required ZonalFuelOperationConfiguration BaseFuel { get; init; }
    public required ZonalFuelOperationConfiguration AssistFuel { get; init; }
    public required ZonalFeedwaterOperationConfiguration Feedwater { get; init; }
    public required ZonalControllerConfiguration Controllers { get; init; }
    public required ZonalTdsConfiguration Tds { get; init; }
    public required ZonalAutomaticScenarioConfiguration AutomaticScenarios { get; init; }
    public required ZonalAlarmConfiguration Alarms { get; init; }
    public required ZonalStartupControlConfiguration StartupControls { get; init; }
}
