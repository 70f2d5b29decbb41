/*
 * Defines the shared vocabulary of the Sankey model. Enums classify circuits, flows, nodes,
 * styles, data quality and frame state, and two static classes hold the string constants that name
 * each flow and node. No enum sets explicit values, so each member's number is its position from
 * zero, and the first member is what an unset field reads as. Identifiers are plain strings, so
 * code that looks up a flow or node matches the string value, not the constant's name, and a few
 * values are shared between a flow and a node.
 */
#nullable disable

namespace Sollania.Visualization.Sankey.Model;

/// <summary>
/// Quantities an annotation can carry; MassFlow is 0, so an unassigned SankeyAnnotationKind field
/// reads as MassFlow.
/// </summary>
public enum SankeyAnnotationKind
{
    MassFlow,
    Pressure,
    Temperature,
    SpecificEnthalpy,
    VaporQuality,
    AuxiliaryPower,
}

/// <summary>
/// Hot is 0 and therefore the default; adding members at the end keeps existing numbers, while
/// inserting one earlier shifts every later member's value.
/// </summary>
public enum SankeyCircuit
{
    Hot,
    SteamWater,
    Return,
    External
}

/// <summary>
/// Valid is the zero member, so a default-initialized field reports Valid until code sets
/// Unavailable or Invalid.
/// </summary>
public enum SankeyDataQuality
{
    Valid,
    Unavailable,
    Invalid,
}

/// <summary>
/// Closed is the zero, default member. A numeric cast from SankeyDataQuality would misplace
/// members: Unavailable is 1 there, but 1 here is Warning, and only Invalid lines up at 2, so
/// conversions between the two have to match by name.
/// </summary>
public enum SankeyDiagnosticState
{
    Closed,
    Warning,
    Invalid,
    Unavailable,
}

/// <summary>
/// Fourteen flow classes, numbered by position from ChemicalInput at 0 to Residual at 13; an unset
/// field reads as ChemicalInput.
/// </summary>
public enum SankeyFlowClass
{
    ChemicalInput,
    ReleasedChemical,
    UnreleasedChemical,
    HotGasPassThrough,
    SteamWaterHeatTransfer,
    InternalRecovery,
    EnvironmentNet,
    StackExhaust,
    SteamWaterEnthalpy,
    DrumMetalExchange,
    AppliedHeat,
    Storage,
    DrumMetalStorage,
    Residual
}

/// <summary>
/// Internal is the zero member, so a flow whose boundary role is never assigned counts as Internal
/// rather than as a boundary input or output.
/// </summary>
public enum SankeyFlowBoundaryRole
{
    Internal,
    BoundaryInput,
    BoundaryOutput,
    Diagnostic,
}

/// <summary>
/// Available is the default, so a freshly created value reports an available frame until it is set
/// to Unavailable or Faulted.
/// </summary>
public enum SankeyFrameState
{
    Available,
    Unavailable,
    Faulted,
}

/// <summary>
/// Node kinds by position, Source at 0 through Diagnostic at 5.
/// </summary>
public enum SankeyNodeKind
{
    Source,
    Process,
    HeatExchanger,
    Sink,
    Storage,
    Diagnostic
}

/// <summary>
/// Eleven style keys from FuelChemical at 0 to Unavailable at 10; Unavailable is the last member,
/// not the default, so an unset field reads as FuelChemical.
/// </summary>
public enum SankeySemanticStyle
{
    FuelChemical,
    HotGas,
    LiquidWater,
    WetSteam,
    SuperheatedSteam,
    DrumMetal,
    InternalRecovery,
    PhysicalLoss,
    Storage,
    Residual,
    Unavailable
}

/// <summary>
/// ThermalDistribution is the zero member and the default view.
/// </summary>
public enum SankeyViewMode
{
    ThermalDistribution,
    SteamWaterEnthalpy
}

/// <summary>
/// Const string keys for the flows. A const value is copied into each assembly that uses it at
/// compile time, so changing a value means rebuilding those assemblies, and the values, not the
/// member names, are what matching code compares.
/// </summary>
public static class SankeyFlowIds
{
    public const string BaseFuelChemical = "base-fuel-chemical";
    public const string AssistFuelChemical = "assist-fuel-chemical";
    public const string ChemicalReleased = "chemical-released";
    public const string ChemicalUnreleased = "chemical-unreleased";
    public const string CombustionHotGas = "combustion-hot-gas";
    public const string FurnaceHotGas = "furnace-hot-gas";
    public const string FinalToPrimarySuperheaterHotGas = "final-to-primary-superheater-hot-gas";
    public const string PrimarySuperheaterHotGas = "primary-superheater-hot-gas";
    public const string ConvectiveToRecoveryFirst = "convective-to-recovery-first";
    public const string RecoveryFirstToSecond = "recovery-first-to-second";
    public const string RecoverySecondToStack = "recovery-second-to-stack";
    public const string Evaporator1HeatTransfer = "evaporator-1-heat-transfer";
    public const string Evaporator2HeatTransfer = "evaporator-2-heat-transfer";
    public const string PrimarySuperheaterGasToMetal = "primary-superheater-gas-to-metal";
    public const string PrimarySuperheaterMetalToSteam = "primary-superheater-metal-to-steam";
    public const string PrimarySuperheaterMetalStorage = "primary-superheater-metal-storage";
    public const string FinalSuperheaterGasToMetal = "final-superheater-gas-to-metal";
    public const string FinalSuperheaterMetalToSteam = "final-superheater-metal-to-steam";
    public const string FinalSuperheaterMetalStorage = "final-superheater-metal-storage";
    public const string PrimaryToInterstageSteam = "primary-to-interstage-steam";
    public const string InterstageToFinalSteam = "interstage-to-final-steam";
    public const string SeparationToPrimarySteam = "separation-to-primary-steam";
    public const string FinalToProcessSteam = "final-to-process-steam";
    public const string EconomizerRecovered = "economizer-recovered";
    public const string AirPreheaterRecovered = "air-preheater-recovered";
    public const string FeedwaterPreheatApplied = "feedwater-preheat-applied";
    public const string CombustionAirPreheatApplied = "combustion-air-preheat-applied";
    /// <summary>
    /// The environment ids end in -net and StackExhaust below is stack-exhaust-sensible, so the
    /// strings carry suffixes the member names lack; refer to the constant instead of retyping a
    /// string from its name.
    /// </summary>
    public const string FurnaceEnvironment = "furnace-environment-net";
    public const string ConvectiveEnvironment = "convective-environment-net";
    public const string RecoveryEnvironment = "recovery-environment-net";
    public const string StackEnvironment = "stack-environment-net";
    public const string StackExhaust = "stack-exhaust-sensible";
    public const string FurnaceStorage = "furnace-storage";
    public const string Evaporator2MetalStorage = "evaporator-2-metal-storage";
    public const string ConvectiveStorage = "convective-storage";
    public const string EconomizerLineStorage = "economizer-line-storage";
    public const string AirPreheaterLineStorage = "air-preheater-line-storage";
    public const string StackStorage = "stack-storage";
    public const string RecoveryFeedbackStorage = "recovery-feedback-storage";
    /// <summary>
    /// Residual (instantaneous-residual) and LongitudinalResidual (longitudinal-global-residual)
    /// are different strings, so the two residual flows never share a key.
    /// </summary>
    public const string Residual = "instantaneous-residual";
    /// <summary>
    /// LongitudinalRawFeedwater has exactly the same string as the node of the same name in
    /// SankeyNodeIds, so flow and node ids cannot share one string-keyed lookup without collisions.
    /// </summary>
    public const string LongitudinalRawFeedwater = "longitudinal-raw-feedwater";
    public const string LongitudinalAppliedFeedwater = "longitudinal-applied-feedwater";
    public const string LongitudinalWetSteamWithdrawal = "longitudinal-wet-steam-withdrawal";
    public const string LongitudinalSeparatorToPrimarySuperheater = "longitudinal-separator-to-primary-superheater";
    public const string LongitudinalSeparatedLiquidReturn = "longitudinal-separated-liquid-return";
    public const string LongitudinalPrimarySuperheaterOut = "longitudinal-primary-superheater-out";
    /// <summary>
    /// spray-to-attemperator is distinct from longitudinal-spray-water, the string used by the
    /// longitudinal flow and node of that name.
    /// </summary>
    public const string SprayToAttemperator = "spray-to-attemperator";
    /// <summary>
    /// Same string as SankeyNodeIds.LongitudinalSprayWater.
    /// </summary>
    public const string LongitudinalSprayWater = "longitudinal-spray-water";
    public const string LongitudinalAttemperatorOut = "longitudinal-attemperator-out";
    public const string LongitudinalFinalSuperheaterOut = "longitudinal-final-superheater-out";
    public const string LongitudinalHeaderIn = "longitudinal-header-in";
    public const string LongitudinalFactoryOut = "longitudinal-factory-out";
    public const string LongitudinalDrumSafetyOut = "longitudinal-drum-safety-out";
    public const string LongitudinalSuperheaterSafetyOut = "longitudinal-superheater-safety-out";
    public const string LongitudinalBlowdownOut = "longitudinal-blowdown-out";
    public const string LongitudinalEconomizerHeat = "longitudinal-economizer-heat";
    public const string LongitudinalEvaporator1Heat = "longitudinal-evaporator-1-heat";
    public const string LongitudinalEvaporator2Heat = "longitudinal-evaporator-2-heat";
    public const string LongitudinalPrimarySuperheaterHeat = "longitudinal-primary-superheater-heat";
    public const string LongitudinalFinalSuperheaterHeat = "longitudinal-final-superheater-heat";
    public const string LongitudinalInventoryToDrumMetal = "longitudinal-inventory-to-drum-metal";
    public const string LongitudinalDrumMetalEnvironment = "longitudinal-drum-metal-environment";
    /// <summary>
    /// Same string as SankeyNodeIds.LongitudinalDrumMetalStorage.
    /// </summary>
    public const string LongitudinalDrumMetalStorage = "longitudinal-drum-metal-storage";
    public const string LongitudinalInventoryStorage = "longitudinal-inventory-storage";
    public const string LongitudinalHeaderStorage = "longitudinal-header-storage";
    public const string LongitudinalResidual = "longitudinal-global-residual";
}

/// <summary>
/// Const string keys for the nodes, compiled into consumers like the flow ids. Several names read
/// differently from their values: Combustion is combustion-release, Furnace is furnace-zone-1,
/// Stack is stack-shell, Chimney is stack-exhaust and Process is process-header.
/// </summary>
public static class SankeyNodeIds
{
    public const string BaseFuel = "fuel-base";
    public const string AssistFuel = "fuel-assist";
    public const string ChemicalInput = "chemical-input";
    public const string Combustion = "combustion-release";
    public const string Furnace = "furnace-zone-1";
    public const string HotFinalSuperheater = "hot-final-superheater";
    public const string HotPrimarySuperheater = "hot-primary-superheater";
    public const string PrimarySuperheaterMetal = "primary-superheater-metal";
    public const string FinalSuperheaterMetal = "final-superheater-metal";
    public const string HotEvaporator2 = "hot-evaporator-2";
    public const string HotEconomizer = "hot-economizer";
    public const string HotAirPreheater = "hot-air-preheater";
    public const string Stack = "stack-shell";
    /// <summary>
    /// stack-exhaust differs from the flow id SankeyFlowIds.StackExhaust, stack-exhaust-sensible,
    /// only by its missing suffix, so the two must not be treated as interchangeable.
    /// </summary>
    public const string Chimney = "stack-exhaust";
    public const string UnreleasedChemical = "unreleased-chemical";
    public const string Environment = "environment";
    public const string HotStorage = "hot-storage";
    public const string RecoveryFeedback = "recovery-feedback";
    public const string Feedwater = "feedwater";
    public const string WaterEconomizer = "water-economizer";
    public const string DrumEvaporator1 = "drum-evaporator-1";
    public const string WaterEvaporator2 = "water-evaporator-2";
    public const string Separation = "steam-separation";
    public const string SteamPrimarySuperheater = "steam-primary-superheater";
    public const string SprayWater = "spray-water";
    /// <summary>
    /// Equal to SankeyFlowIds.LongitudinalSprayWater; LongitudinalRawFeedwater and
    /// LongitudinalDrumMetalStorage here likewise equal their flow counterparts.
    /// </summary>
    public const string LongitudinalSprayWater = "longitudinal-spray-water";
    public const string SteamAttemperator = "steam-attemperator";
    public const string SteamFinalSuperheater = "steam-final-superheater";
    public const string Process = "process-header";
    /// <summary>
    /// energy-residual here versus instantaneous-residual for the flow; LongitudinalResidual below
    /// is longitudinal-residual versus the flow's longitudinal-global-residual, so no residual node
    /// shares a string with a residual flow.
    /// </summary>
    public const string Residual = "energy-residual";
    public const string LongitudinalRawFeedwater = "longitudinal-raw-feedwater";
    public const string LongitudinalEconomizer = "longitudinal-economizer";
    public const string LongitudinalInventory = "longitudinal-inventory";
    public const string LongitudinalSeparator = "longitudinal-separator";
    public const string LongitudinalPrimarySuperheater = "longitudinal-primary-superheater";
    public const string LongitudinalAttemperator = "longitudinal-attemperator";
    public const string LongitudinalFinalSuperheater = "longitudinal-final-superheater";
    public const string LongitudinalPostFinalSuperheaterSplit = "longitudinal-post-final-superheater-split";
    public const string LongitudinalHeader = "longitudinal-header";
    public const string LongitudinalFactory = "longitudinal-factory";
    public const string LongitudinalAppliedHeat = "longitudinal-applied-heat";
    public const string LongitudinalEnvironment = "longitudinal-environment";
    public const string LongitudinalDrumMetal = "longitudinal-drum-metal";
    public const string LongitudinalDrumMetalStorage = "longitudinal-drum-metal-storage";
    public const string LongitudinalDrumSafety = "longitudinal-drum-safety";
    public const string LongitudinalSuperheaterSafety = "longitudinal-superheater-safety";
    public const string LongitudinalBlowdown = "longitudinal-blowdown";
    public const string LongitudinalStorage = "longitudinal-storage";
    public const string LongitudinalBalance = "longitudinal-balance";
    public const string LongitudinalResidual = "longitudinal-residual";
}
