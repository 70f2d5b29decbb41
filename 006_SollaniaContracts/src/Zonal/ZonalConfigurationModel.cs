/*
 * Holds a zone's attemperator and condensate pressurization settings as immutable records. Each
 * scalar carries a ZonalConfigurationField attribute giving a unit, a mutability class, two
 * numeric limits and a source label. The nested configuration members of the attemperator record
 * have no such attribute, so the metadata sits on their own members. ZonalConfigurationChange
 * pairs a setting path with its mutability class.
 */
using System.Text.Json.Serialization;
using Sollania.Contracts.Thermal;

namespace Sollania.Contracts.Zonal;

/// <summary>
/// As a readonly record struct, two changes with the same path and mutability compare equal by
/// value.
/// </summary>
public readonly record struct ZonalConfigurationChange(string Path, ZonalConfigurationMutability Mutability);

/// <summary>
/// Every member is required and init-only, so an instance must be built whole in one initializer,
/// and variants come from with-expressions. Record equality compares all members, with the nested
/// records compared by their own value equality.
/// </summary>
public sealed record ZonalAttemperatorConfiguration
{
    /// <summary>
    /// This enum goes through its own JSON converter rather than the serializer's default enum
    /// handling. It is a choice rather than a quantity, so it takes unit None and no numeric
    /// limits.
    /// </summary>
    [ZonalConfigurationField(ThermalQuantityUnit.None, ZonalConfigurationMutability.ResetRequired, "AssumedEngineeringDesign")]
    [JsonConverter(typeof(Zonal.AttemperatorWaterSupplySourceConverter))]
    public required AttemperatorWaterSupplySource WaterSupplySource { get; init; }
    public required ZonalSprayBranchConfiguration SprayBranch { get; init; }
    public required ZonalSweetwaterCondenserConfiguration SweetwaterCondenser { get; init; }
    public required ZonalCondensatePressurizationConfiguration CondensatePressurization { get; init; }
    /// <summary>
    /// Both this superheat and the pressurization record's minimum subcooling use KelvinDifference
    /// with limits of 0.001 and 100.0.
    /// </summary>
    [ZonalConfigurationField(ThermalQuantityUnit.KelvinDifference, ZonalConfigurationMutability.ResetRequired, 0.001, 100.0, "AssumedEngineeringDesign")]
    public required double MinimumOutletSuperheatKelvin { get; init; }
    [ZonalConfigurationField(ThermalQuantityUnit.KilogramsPerSecond, ZonalConfigurationMutability.ResetRequired, 1.0E-6, 1000.0, "AssumedEngineeringDesign")]
    public required double MinimumSteamMassFlowKgPerSecond { get; init; }
    [ZonalConfigurationField(ThermalQuantityUnit.KilogramsPerSecond, ZonalConfigurationMutability.ResetRequired, 1.0E-6, 1000.0, "AssumedEngineeringDesign")]
    public required double MaximumSprayMassFlowKgPerSecond { get; init; }
    [ZonalConfigurationField(ThermalQuantityUnit.Ratio, ZonalConfigurationMutability.ResetRequired, 1.0E-6, 1.0, "AssumedEngineeringDesign")]
    public required double MaximumWaterSteamRatio { get; init; }
    /// <summary>
    /// The limits 273.15 and 1073.15 K correspond to 0 °C and 800 °C. In this record the setpoint,
    /// the filter constant and the four gains are HotMutable. The water source, the flow and ratio
    /// limits, the superheat minimum and the actuator dynamics are ResetRequired.
    /// </summary>
    [ZonalConfigurationField(ThermalQuantityUnit.Kelvin, ZonalConfigurationMutability.HotMutable, 273.15, 1073.15, "AssumedEngineeringDesign")]
    public required double TemperatureSetpointKelvin { get; init; }
    [ZonalConfigurationField(ThermalQuantityUnit.Seconds, ZonalConfigurationMutability.ResetRequired, 0.001, 60.0, "AssumedEngineeringDesign")]
    public required double ActuatorTimeConstantSeconds { get; init; }
    [ZonalConfigurationField(ThermalQuantityUnit.PerSecond, ZonalConfigurationMutability.ResetRequired, 0.001, 100.0, "AssumedEngineeringDesign")]
    public required double MaximumActuatorRatePerSecond { get; init; }
    /// <summary>
    /// The lower limit of 0.0 here, unlike the actuator time constant's 0.001, admits a zero filter
    /// time constant.
    /// </summary>
    [ZonalConfigurationField(ThermalQuantityUnit.Seconds, ZonalConfigurationMutability.HotMutable, 0.0, 60.0, "AssumedEngineeringDesign")]
    public required double MeasurementFilterTimeConstantSeconds { get; init; }
    [ZonalConfigurationField(ThermalQuantityUnit.PerKelvin, ZonalConfigurationMutability.HotMutable, 0.0, 10.0, "AssumedEngineeringDesign")]
    public required double ProportionalGainPerKelvin { get; init; }
    [ZonalConfigurationField(ThermalQuantityUnit.PerKelvinSecond, ZonalConfigurationMutability.HotMutable, 0.0, 10.0, "AssumedEngineeringDesign")]
    public required double IntegralGainPerKelvinSecond { get; init; }
    [ZonalConfigurationField(ThermalQuantityUnit.SecondsPerKelvin, ZonalConfigurationMutability.HotMutable, 0.0, 100.0, "AssumedEngineeringDesign")]
    public required double DerivativeGainSecondsPerKelvin { get; init; }
    [ZonalConfigurationField(ThermalQuantityUnit.PerSecond, ZonalConfigurationMutability.HotMutable, 0.001, 100.0, "AssumedEngineeringDesign")]
    public required double TrackingGainPerSecond { get; init; }
}

/// <summary>
/// All seven members are ResetRequired, unlike the attemperator record, which mixes both mutability
/// classes.
/// </summary>
public sealed record ZonalCondensatePressurizationConfiguration
{
    [ZonalConfigurationField(ThermalQuantityUnit.KilopascalsDifference, ZonalConfigurationMutability.ResetRequired, 0.0, 20000.0, "AssumedEngineeringDesign")]
    public required double PressureAtZeroFlowKpa { get; init; }
    /// <summary>
    /// This coefficient shares its unit and its 0 to 1000000 limits with the inlet resistance
    /// below, and the zero lower limit admits a zero coefficient for either.
    /// </summary>
    [ZonalConfigurationField(ThermalQuantityUnit.KilopascalsPerMassFlowSquared, ZonalConfigurationMutability.ResetRequired, 0.0, 1000000.0, "AssumedEngineeringDesign")]
    public required double PressureDroopKpaPerMassFlowSquared { get; init; }
    [ZonalConfigurationField(ThermalQuantityUnit.KilopascalsPerMassFlowSquared, ZonalConfigurationMutability.ResetRequired, 0.0, 1000000.0, "AssumedEngineeringDesign")]
    public required double InletResistanceKpaPerMassFlowSquared { get; init; }
    /// <summary>
    /// Both efficiency fractions have a floor of 1.0E-6, which keeps zero out, and a cap of 1.0.
    /// </summary>
    [ZonalConfigurationField(ThermalQuantityUnit.Ratio, ZonalConfigurationMutability.ResetRequired, 1.0E-6, 1.0, "AssumedEngineeringDesign")]
    public required double HydraulicEfficiencyFraction { get; init; }
    [ZonalConfigurationField(ThermalQuantityUnit.Ratio, ZonalConfigurationMutability.ResetRequired, 1.0E-6, 1.0, "AssumedEngineeringDesign")]
    public required double MotorEfficiencyFraction { get; init; }
    [ZonalConfigurationField(ThermalQuantityUnit.KilogramsPerSecond, ZonalConfigurationMutability.ResetRequired, 1.0E-6, 1000.0, "AssumedEngineeringDesign")]
    public required double MaximumModeledMassFlowKgPerSecond { get; init; }
    [ZonalConfigurationField(ThermalQuantityUnit.KelvinDifference, ZonalConfigurationMutability.ResetRequired, 0.001, 100.0, "AssumedEngineeringDesign")]
    public required double MinimumLiquidSubcoolingKelvin { get; init; }
}
