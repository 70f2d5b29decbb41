/*
 * Holds the hydraulic parameters of the main feedwater pump and of a spray branch as two sealed,
 * immutable records. Every property is a required, init-only double, so each value must be set in
 * the object initializer and cannot change afterwards. Each property carries a
 * ZonalConfigurationField attribute giving its ThermalQuantityUnit, the ResetRequired mutability
 * and a provenance text. Two pump properties also declare numeric limits. The records hold no
 * logic or checks beyond these declarations.
 */
using Sollania.Contracts.Thermal;

namespace Sollania.Contracts.Zonal;

/// <summary>
/// Declares the main-feedwater pump hydraulic model: reference density, shutoff and rated operating points, suction, discharge-line,
/// economizer and valve resistances, static elevation, check-valve cracking pressure, start and stop ramps, pressure-sufficient
/// margins, hydraulic and motor efficiencies, shutoff shaft power, motor no-load loss share, modelled flow limit and minimum liquid subcooling.
/// </summary>
public sealed record ZonalFeedwaterPumpingConfiguration
{
    /// <summary>
    /// Density is the only value here that ties mass to volume, so it is what turns pressure into
    /// head: at 1000 kg/m³ and standard gravity, 98.1 kPa corresponds to 10 m of water.
    /// </summary>
    [ZonalConfigurationField(ThermalQuantityUnit.KilogramsPerCubicMetre, ZonalConfigurationMutability.ResetRequired, "AssumedEngineeringDesign")]                                          public required double ReferenceWaterDensityKgPerCubicMetre { get; init; }
    /// <summary>
    /// The shutoff and rated pressures give two points of the pump curve, one at zero flow and one
    /// at RatedMassFlowKgPerSecond. Their attributes declare no numeric limits.
    /// </summary>
    [ZonalConfigurationField(ThermalQuantityUnit.KilopascalsDifference, ZonalConfigurationMutability.ResetRequired, "AssumedEngineeringDesign")]                                         public required double ShutoffDifferentialPressureKpa { get; init; }
    [ZonalConfigurationField(ThermalQuantityUnit.KilogramsPerSecond, ZonalConfigurationMutability.ResetRequired, "AssumedEngineeringDesign")]                                           public required double RatedMassFlowKgPerSecond { get; init; }
    [ZonalConfigurationField(ThermalQuantityUnit.KilopascalsDifference, ZonalConfigurationMutability.ResetRequired, "AssumedEngineeringDesign")]                                        public required double RatedDifferentialPressureKpa { get; init; }
    /// <summary>
    /// A resistance in kPa per (kg/s)² means a loss that grows with the square of flow. A
    /// coefficient of 0.5 at 10 kg/s gives 0.5 × 10² = 50 kPa, and doubling the flow quadruples the
    /// drop.
    /// </summary>
    [ZonalConfigurationField(ThermalQuantityUnit.KilopascalsPerMassFlowSquared, ZonalConfigurationMutability.ResetRequired, "AssumedEngineeringDesign")]                                 public required double SuctionResistanceKpaPerMassFlowSquared { get; init; }
    [ZonalConfigurationField(ThermalQuantityUnit.KilopascalsPerMassFlowSquared, ZonalConfigurationMutability.ResetRequired, "AssumedEngineeringDesign")]                         public required double DischargeLineResistanceKpaPerMassFlowSquared { get; init; }
    [ZonalConfigurationField(ThermalQuantityUnit.KilopascalsPerMassFlowSquared, ZonalConfigurationMutability.ResetRequired, "AssumedEngineeringDesign")]                       public required double EconomizerResistanceKpaPerMassFlowSquared { get; init; }
    /// <summary>
    /// This is the valve resistance at full opening only; the record holds no value for partly open
    /// positions.
    /// </summary>
    [ZonalConfigurationField(ThermalQuantityUnit.KilopascalsPerMassFlowSquared, ZonalConfigurationMutability.ResetRequired, "AssumedEngineeringDesign")]                           public required double ValveFullOpenResistanceKpaPerMassFlowSquared { get; init; }
    /// <summary>
    /// Elevation is given in metres, not kPa, so it becomes a pressure only through a density such
    /// as ReferenceWaterDensityKgPerCubicMetre.
    /// </summary>
    [ZonalConfigurationField(ThermalQuantityUnit.Metres, ZonalConfigurationMutability.ResetRequired, "AssumedEngineeringDesign")]                                                    public required double StaticElevationMetres { get; init; }
    [ZonalConfigurationField(ThermalQuantityUnit.KilopascalsDifference, ZonalConfigurationMutability.ResetRequired, "AssumedEngineeringDesign")]                                       public required double CheckValveCrackingPressureKpa { get; init; }
    /// <summary>
    /// Start and stop ramps are separate durations, so the two directions can take different times.
    /// </summary>
    [ZonalConfigurationField(ThermalQuantityUnit.Seconds, ZonalConfigurationMutability.ResetRequired, "AssumedEngineeringDesign")]                                                        public required double StartRampSeconds { get; init; }
    [ZonalConfigurationField(ThermalQuantityUnit.Seconds, ZonalConfigurationMutability.ResetRequired, "AssumedEngineeringDesign")]                                                         public required double StopRampSeconds { get; init; }
    /// <summary>
    /// There are two distinct margins in kPa, one for the on side and one for the off side of the
    /// pressure-sufficient state.
    /// </summary>
    [ZonalConfigurationField(ThermalQuantityUnit.KilopascalsDifference, ZonalConfigurationMutability.ResetRequired, "AssumedEngineeringDesign")]                                        public required double PressureSufficientOnMarginKpa { get; init; }
    [ZonalConfigurationField(ThermalQuantityUnit.KilopascalsDifference, ZonalConfigurationMutability.ResetRequired, "AssumedEngineeringDesign")]                                        public required double PressureSufficientOffMarginKpa { get; init; }
    /// <summary>
    /// Both efficiencies are fractions without declared limits. In these units, hydraulic power in
    /// kW equals mass flow times differential pressure divided by density: 20 kg/s × 1000 kPa /
    /// 1000 kg/m³ = 20 kW.
    /// </summary>
    [ZonalConfigurationField(ThermalQuantityUnit.Fraction, ZonalConfigurationMutability.ResetRequired, "AssumedEngineeringDesign")]                                                      public required double HydraulicEfficiencyFraction { get; init; }
    [ZonalConfigurationField(ThermalQuantityUnit.Fraction, ZonalConfigurationMutability.ResetRequired, "AssumedEngineeringDesign")]                                                      public required double MotorEfficiencyFraction { get; init; }
    /// <summary>
    /// This attribute passes two numeric limits, 0.000001 and 100000000 kW, before the description.
    /// The relation to rated shaft power is stated only in the description text, not as a number.
    /// </summary>
    [ZonalConfigurationField(ThermalQuantityUnit.Kilowatts, ZonalConfigurationMutability.ResetRequired, 0.000001, 100000000.0, "AssumedEngineeringDesign: nominal-speed zero-flow shaft power; must not exceed rated shaft power.")] public required double ShutoffShaftPowerKw { get; init; }
    /// <summary>
    /// The declared limits of 0.01 and 0.99 exclude both 0 and 1, so the share lies strictly
    /// between none and all of the rated motor losses.
    /// </summary>
    [ZonalConfigurationField(ThermalQuantityUnit.Fraction, ZonalConfigurationMutability.ResetRequired, 0.01, 0.99, "AssumedEngineeringDesign: fraction of rated motor losses assigned to the speed-dependent no-load component.")] public required double MotorNoLoadLossFraction { get; init; }
    /// <summary>
    /// This is distinct from RatedMassFlowKgPerSecond: the rated value is an operating point, while
    /// this one names the modelled flow limit.
    /// </summary>
    [ZonalConfigurationField(ThermalQuantityUnit.KilogramsPerSecond, ZonalConfigurationMutability.ResetRequired, "AssumedEngineeringDesign")]                                           public required double MaximumModeledMassFlowKgPerSecond { get; init; }
    /// <summary>
    /// Subcooling is a kelvin difference, measured below the liquid's saturation temperature.
    /// </summary>
    [ZonalConfigurationField(ThermalQuantityUnit.KelvinDifference, ZonalConfigurationMutability.ResetRequired, "AssumedEngineeringDesign")]                                            public required double MinimumLiquidSubcoolingKelvin { get; init; }
}

/// <summary>
/// Declares the spray-branch hydraulics: line, regulation and nozzle resistances, elevation, check-valve cracking pressure,
/// minimum liquid subcooling and minimum nozzle differential pressure.
/// </summary>
public sealed record ZonalSprayBranchConfiguration
{
    /// <summary>
    /// Line, regulation and nozzle resistances share the quadratic unit, so where one flow passes
    /// all three their drops add. Coefficients 0.2, 0.3 and 0.5 at 4 kg/s give (0.2 + 0.3 + 0.5) ×
    /// 16 = 16 kPa.
    /// </summary>
    [ZonalConfigurationField(ThermalQuantityUnit.KilopascalsPerMassFlowSquared, ZonalConfigurationMutability.ResetRequired, "AssumedEngineeringDesign")] public required double LineResistanceKpaPerMassFlowSquared { get; init; }
    [ZonalConfigurationField(ThermalQuantityUnit.KilopascalsPerMassFlowSquared, ZonalConfigurationMutability.ResetRequired, "AssumedEngineeringDesign")] public required double RegulationResistanceKpaPerMassFlowSquared { get; init; }
    [ZonalConfigurationField(ThermalQuantityUnit.KilopascalsPerMassFlowSquared, ZonalConfigurationMutability.ResetRequired, "AssumedEngineeringDesign")] public required double NozzleResistanceKpaPerMassFlowSquared { get; init; }
    /// <summary>
    /// Like the pump's elevation this is in metres, and the branch record has no density of its
    /// own.
    /// </summary>
    [ZonalConfigurationField(ThermalQuantityUnit.Metres, ZonalConfigurationMutability.ResetRequired, "AssumedEngineeringDesign")] public required double ElevationMetres { get; init; }
    [ZonalConfigurationField(ThermalQuantityUnit.KilopascalsDifference, ZonalConfigurationMutability.ResetRequired, "AssumedEngineeringDesign")] public required double CheckValveCrackingPressureKpa { get; init; }
    [ZonalConfigurationField(ThermalQuantityUnit.KelvinDifference, ZonalConfigurationMutability.ResetRequired, "AssumedEngineeringDesign")] public required double MinimumLiquidSubcoolingKelvin { get; init; }
    /// <summary>
    /// This minimum nozzle pressure is a separate value from the branch's check-valve cracking
    /// pressure, though both are kPa differences.
    /// </summary>
    [ZonalConfigurationField(ThermalQuantityUnit.KilopascalsDifference, ZonalConfigurationMutability.ResetRequired, "AssumedEngineeringDesign")] public required double MinimumNozzleDifferentialPressureKpa { get; init; }
}
