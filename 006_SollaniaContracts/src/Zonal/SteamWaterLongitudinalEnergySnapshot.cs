namespace Sollania.Contracts.Zonal;

using Sollania.Contracts.Thermal;

/// <summary>
/// Complete fixed-stage energy accounts for one drum economizer, superheater
/// train, attemperator, and header interval.
/// </summary>
public sealed record SteamWaterLongitudinalEnergySnapshot
{
    /// <summary>
    /// Selected non-condensed attemperator water source.
    /// </summary>
    public required AttemperatorWaterSupplySource WaterSupplySource { get; init; }

    /// <summary>
    /// Specific enthalpy of feedwater immediately after the economizer phase.
    /// </summary>
    public required double PostEconomizerFeedwaterSpecificEnthalpyKjPerKg { get; init; }

    /// <summary>
    /// Surface heat added to selected condensed spray in the surface condenser.
    /// </summary>
    public required double CondenserHeatToFeedwaterKw { get; init; }

    /// <summary>
    /// Turbine-extraction sink credited with the condensed spray mass.
    /// </summary>
    public required double CondenserSteamExtractionMassFlowKgPerSecond { get; init; }

    /// <summary>
    /// Turbine-extraction sink credited with the condensed spray enthalpy.
    /// </summary>
    public required double CondenserSteamExtractionEnthalpyFlowKw { get; init; }

    /// <summary>
    /// Pump electrical input charged to the selected condensed spray.
    /// </summary>
    public required double CondensatePressurizationElectricalPowerKw { get; init; }

    /// <summary>
    /// Spray-specific external environment loss from feedwater-pump work.
    /// </summary>
    public required double CondensatePressurizationExternalLossPowerKw { get; init; }

    /// <summary>
    /// Whether the condensed source bypasses raw, pre-economizer external spray.
    /// </summary>
    public bool CondenserActive => WaterSupplySource == AttemperatorWaterSupplySource.DrumSteamCondenser;

    /// <summary>
    /// External attemperator spray mass. Raw condenser flow never enters this selector.
    /// </summary>
    public double ExternalSprayMassFlowKgPerSecond => CondenserActive ? 0d : SprayWater.State.MassFlowKgPerSecond;

    /// <summary>
    /// External attemperator spray enthalpy flow.
    /// </summary>
    public double ExternalSprayEnthalpyFlowKw => CondenserActive ? 0d : SprayWater.EnthalpyFlowKw;

    /// <summary>
    /// Condenser extraction mass minus the selected external-spray accounting stream.
    /// It is zero by construction; raw condenser flow has no aggregate-boundary entry.
    /// </summary>
    public double CondenserMassResidualKgPerSecond =>
        CondenserSteamExtractionMassFlowKgPerSecond - (CondenserActive ? SprayWater.State.MassFlowKgPerSecond : 0d);

    /// <summary>
    /// Condenser energy equation residual: extraction enthalpy, pump power, and
    /// selected source enthalpy minus surface heat and the explicit pump-loss
    /// sink. It is zero by construction and is not external aggregate exchange.
    /// </summary>
    public double CondenserEnergyResidualKw =>
        CondenserSteamExtractionEnthalpyFlowKw
        + CondensatePressurizationElectricalPowerKw
        - CondenserHeatToFeedwaterKw
        - (CondenserActive ? SprayWater.EnthalpyFlowKw : 0d)
        - CondensatePressurizationExternalLossPowerKw;

    /// <summary>
    /// Source-to-factory energy residual in kilowatts, when available.
    /// </summary>
    public required double? SourceToFactoryEnergyResidualKw { get; init; }

    /// <summary>
    /// Energy boundary identifier.
    /// </summary>
    public required SteamWaterEnergyBoundaryId BoundaryId { get; init; }

    /// <summary>
    /// Saturation, density, and enthalpy reference identity.
    /// </summary>
    public required SteamEnergyReferenceSnapshot Reference { get; init; }

    /// <summary>
    /// Pressure/temperature reference identifier.
    /// </summary>
    public required SteamEnergyReferenceId ReferenceId { get; init; }

    /// <summary>
    /// Attemperator spray water.
    /// </summary>
    public required SteamEnergyStreamSnapshot SprayWater { get; init; }

    /// <summary>
    /// Boiler feedwater before applying economizer heat.
    /// </summary>
    public required SteamEnergyStreamSnapshot RawFeedwater { get; init; }

    /// <summary>
    /// Feedwater mixed with actual economizer heat.
    /// </summary>
    public required SteamEnergyStreamSnapshot AppliedFeedwater { get; init; }

    /// <summary>
    /// Drum wet-steam extraction.
    /// </summary>
    public required SteamEnergyStreamSnapshot WetSteamWithdrawal { get; init; }

    /// <summary>
    /// Saturated separator steam outlet.
    /// </summary>
    public required SteamEnergyStreamSnapshot SeparatorSteamOut { get; init; }

    /// <summary>
    /// Separated droplets returned to the drum pool.
    /// </summary>
    public required SteamEnergyStreamSnapshot SeparatedLiquidReturn { get; init; }

    /// <summary>
    /// Primary superheater inlet.
    /// </summary>
    public required SteamEnergyStreamSnapshot PrimarySuperheaterIn { get; init; }

    /// <summary>
    /// Primary superheater outlet.
    /// </summary>
    public required SteamEnergyStreamSnapshot PrimarySuperheaterOut { get; init; }

    /// <summary>
    /// Primary attemperator outlet and final-superheater inlet.
    /// </summary>
    public required SteamEnergyStreamSnapshot AttemperatorOut { get; init; }

    /// <summary>
    /// Final superheater outlet; zero when the two-surface train is bypassed.
    /// </summary>
    public required SteamEnergyStreamSnapshot FinalSuperheaterOut { get; init; }

    /// <summary>
    /// Shared pre-split header.
    /// </summary>
    public required SteamEnergyStreamSnapshot HeaderIn { get; init; }

    /// <summary>
    /// Factory-bound final steam.
    /// </summary>
    public required SteamEnergyStreamSnapshot FactoryOut { get; init; }

    /// <summary>
    /// Drum-safety discharge.
    /// </summary>
    public required SteamEnergyStreamSnapshot DrumSafetyOut { get; init; }

    /// <summary>
    /// Superheater-safety discharge.
    /// </summary>
    public required SteamEnergyStreamSnapshot SuperheaterSafetyOut { get; init; }

    /// <summary>
    /// Drum continuous blowdown.
    /// </summary>
    public required SteamEnergyStreamSnapshot BlowdownOut { get; init; }

    /// <summary>
    /// Economizer heat transferred to feedwater.
    /// </summary>
    public required double EconomizerAppliedHeatPowerKw { get; init; }

    /// <summary>
    /// Evaporator one heat applied to wet steam.
    /// </summary>
    public required double Evaporator1AppliedHeatPowerKw { get; init; }

    /// <summary>
    /// Evaporator two heat applied to wet steam.
    /// </summary>
    public required double Evaporator2AppliedHeatPowerKw { get; init; }

    /// <summary>
    /// Retained primary metal-to-active-steam power.
    /// </summary>
    public required double PrimarySuperheaterMetalToSteamPowerKw { get; init; }

    /// <summary>
    /// Retained final metal-to-active-steam power.
    /// </summary>
    public required double FinalSuperheaterMetalToSteamPowerKw { get; init; }

    /// <summary>
    /// Superheater-train metal-to-steam transfer power.
    /// </summary>
    public required double SuperheaterTrainMetalToSteamPowerKw { get; init; }

    /// <summary>
    /// Saturated steam-water inventory transfer to drum metal.
    /// </summary>
    public required double InventoryToDrumMetalPowerKw { get; init; }

    /// <summary>
    /// Positive when drum metal storage accumulates.
    /// </summary>
    public required double DrumMetalStorageRateKw { get; init; }

    /// <summary>
    /// Drum-metal loss excluded from metal-to-active inventory transfer.
    /// </summary>
    public required double DrumMetalEnvironmentLossPowerKw { get; init; }

    /// <summary>
    /// Drum-metal environment heat gain.
    /// </summary>
    public required double DrumMetalEnvironmentHeatGainPowerKw { get; init; }

    /// <summary>
    /// Net drum-metal environment exchange rate.
    /// </summary>
    public required double DrumMetalEnvironmentNetPowerKw { get; init; }

    /// <summary>
    /// Drum metal equation residual.
    /// </summary>
    public required ThermalResidual DrumMetalBalanceResidual { get; init; }

    /// <summary>
    /// Combined drum inventory and metal equation residual.
    /// </summary>
    public required ThermalResidual InventoryAndDrumMetalEnergyResidual { get; init; }

    /// <summary>
    /// Storage rate of drum steam-water inventory thermal content.
    /// </summary>
    public required double InventoryEnergyAccumulationRateKw { get; init; }

    /// <summary>
    /// Storage rate of the shared header thermal content.
    /// </summary>
    public required double HeaderEnergyAccumulationRateKw { get; init; }

    /// <summary>
    /// Drum inventory mass-storage rate.
    /// </summary>
    public required double InventoryMassAccumulationRateKgPerSecond { get; init; }

    /// <summary>
    /// Header mass-storage rate.
    /// </summary>
    public required double HeaderMassAccumulationRateKgPerSecond { get; init; }

    /// <summary>
    /// Economizer fixed-stage conservation balance.
    /// </summary>
    public required SteamWaterLongitudinalBalanceSnapshot EconomizerBalance { get; init; }

    /// <summary>
    /// Drum inventory fixed-stage conservation balance.
    /// </summary>
    public required SteamWaterLongitudinalBalanceSnapshot InventoryBalance { get; init; }

    /// <summary>
    /// Separator fixed-stage conservation balance.
    /// </summary>
    public required SteamWaterLongitudinalBalanceSnapshot SeparatorBalance { get; init; }

    /// <summary>
    /// Primary-heater fixed-stage conservation balance.
    /// </summary>
    public required SteamWaterLongitudinalBalanceSnapshot PrimarySuperheaterBalance { get; init; }

    /// <summary>
    /// Attemperator fixed-stage conservation balance.
    /// </summary>
    public required SteamWaterLongitudinalBalanceSnapshot AttemperatorBalance { get; init; }

    /// <summary>
    /// Final-heater fixed-stage conservation balance.
    /// </summary>
    public required SteamWaterLongitudinalBalanceSnapshot FinalSuperheaterBalance { get; init; }

    /// <summary>
    /// Superheater-safety split fixed-stage conservation balance.
    /// </summary>
    public required SteamWaterLongitudinalBalanceSnapshot PostFinalSuperheaterSplitBalance { get; init; }

    /// <summary>
    /// Header fixed-stage conservation balance.
    /// </summary>
    public required SteamWaterLongitudinalBalanceSnapshot HeaderBalance { get; init; }

    /// <summary>
    /// Combined inventory, metal, fixed-stage, and header aggregate-account residual.
    /// </summary>
    public required SteamWaterLongitudinalBalanceSnapshot GlobalBalance { get; init; }
}
