/*
 * Records one step of the steam-water inventory update and turns it into mass and energy balance
 * diagnostics. The internal constructor combines the before and after inventory states, the
 * predictor-corrector coupling result, the boundary flows and the drum metal result. It copies
 * flows from these inputs, turns state differences into rates by dividing by stepSeconds, and
 * splits the net vapor mass change into evaporation and recondensation. Several ThermalResidual
 * values compare inflow power terms with outflow power terms. Every value is fixed at
 * construction, so the record is a read-only snapshot of the step.
 */
using System.Collections.Immutable;
using Sollania.Contracts.Thermal;

namespace Sollania.Engine.Simulation.Zonal.Coupling;

public sealed record SteamWaterInventoryResult
{
    internal SteamWaterInventoryResult(
        SteamWaterInventoryState stateBefore,
        SteamWaterInventoryState stateAfter,
        SteamWaterPredictorCorrectorResult coupling,
        SteamWaterInventoryBoundary boundary,
        double stepSeconds,
        double appliedEvaporationPowerKw,
        double rejectedEvaporationPowerKw,
        double feedwaterSpecificEnthalpyKjPerKg,
        double appliedBlowdownMassFlowKgPerSecond,
        DrumMetalCouplingResult drumMetal,
        double saturatedLiquidSpecificEnthalpyKjPerKg,
        double saturatedVaporSpecificEnthalpyKjPerKg,
        ImmutableArray<ThermalClamp> clamps,
        double minimumBalanceReferencePowerKw)
    {
        StateBefore = stateBefore;
        StateAfter = stateAfter;
        Coupling = coupling;
        Boundary = boundary;
        // The per-evaporator and requested powers come from the coupling's pending application
        // values, while the applied and rejected powers come from the caller;
        // EvaporationApplicationResidual checks that these agree.
        Evaporator1PowerKw = coupling.Evaporator1PendingApplicationPowerKw;
        Evaporator2PowerKw = coupling.Evaporator2PendingApplicationPowerKw;
        RequestedEvaporationPowerKw = coupling.TotalEvaporationPendingApplicationPowerKw;
        AppliedEvaporationPowerKw = appliedEvaporationPowerKw;
        RejectedEvaporationPowerKw = rejectedEvaporationPowerKw;
        AppliedEvaporationEnergyKj = appliedEvaporationPowerKw * stepSeconds;
        SuperheaterMetalToSteamPowerKw = coupling.SuperheaterMetalToSteamPowerKw;
        // Fixed at zero: superheater metal-to-steam power counts toward useful power below but
        // appears in none of the inventory energy residuals.
        SuperheaterInventoryApplicationPowerKw = 0.0;
        SteamSystemUsefulPowerKw =
            appliedEvaporationPowerKw + SuperheaterMetalToSteamPowerKw;
        FeedwaterMassFlowKgPerSecond = boundary.FeedwaterMassFlowKgPerSecond;
        FeedwaterSpecificEnthalpyKjPerKg = feedwaterSpecificEnthalpyKjPerKg;
        RequestedBlowdownMassFlowKgPerSecond = boundary.RequestedBlowdownMassFlowKgPerSecond;
        AppliedBlowdownMassFlowKgPerSecond = appliedBlowdownMassFlowKgPerSecond;
        // Heat lost by blowdown relative to feedwater: for example, 2 kg/s × (800 − 450) kJ/kg
        // gives 700 kW.
        BlowdownNetHeatLossPowerKw = appliedBlowdownMassFlowKgPerSecond *
                                     (saturatedLiquidSpecificEnthalpyKjPerKg -
                                      feedwaterSpecificEnthalpyKjPerKg);
        RequestedHeaderSteamFlowKgPerSecond = boundary.RequestedHeaderSteamFlowKgPerSecond;
        DeliveredHeaderSteamFlowKgPerSecond = coupling.AvailableSteamFlowKgPerSecond;
        DeliveredProcessVaporMassFlowKgPerSecond = coupling.AvailableVaporFlowKgPerSecond;
        DeliveredCarryoverLiquidMassFlowKgPerSecond =
            coupling.Separation.CarryoverLiquidMassFlowKgPerSecond;
        GrossWetSteamWithdrawalMassFlowKgPerSecond =
            coupling.Separation.Input.WetSteamIn.MassFlowKgPerSecond;
        SeparatedLiquidReturnMassFlowKgPerSecond =
            coupling.Separation.SeparatedLiquidReturnMassFlowKgPerSecond;
        DeliveredSafetySteamFlowKgPerSecond = boundary.SafetySteamMassFlowKgPerSecond;
        DrySteamExtractionMassFlowKgPerSecond = boundary.DrySteamExtractionMassFlowKgPerSecond;
        // Dry extraction is valued at saturated vapor enthalpy, the same basis as safety steam.
        DrySteamExtractionEnthalpyFlowKw = DrySteamExtractionMassFlowKgPerSecond *
                                           saturatedVaporSpecificEnthalpyKjPerKg;
        // Counts delivered header flow from the coupling rather than the gross wet steam drawn
        // into separation.
        TotalSteamWithdrawalMassFlowKgPerSecond =
            DeliveredHeaderSteamFlowKgPerSecond +
            DeliveredSafetySteamFlowKgPerSecond +
            DrySteamExtractionMassFlowKgPerSecond;
        // Clamped at zero, so over-delivery is never reported: requested 10 and delivered 12 gives
        // 0, not −2.
        HeaderSteamShortfallKgPerSecond = Math.Max(
            0.0,
            RequestedHeaderSteamFlowKgPerSecond - DeliveredHeaderSteamFlowKgPerSecond);
        DrumMetal = drumMetal;
        // Rates are finite differences over the step; stepSeconds must be nonzero, because a zero
        // step makes these double divisions infinite or NaN.
        EnergyAccumulationRateKw =
            (stateAfter.StoredInternalEnergyKj - stateBefore.StoredInternalEnergyKj) /
            stepSeconds;
        MassAccumulationRateKgPerSecond =
            (stateAfter.TotalMassKg - stateBefore.TotalMassKg) / stepSeconds;

        // Only vapor leaving the inventory is counted here (process vapor, safety steam and dry
        // extraction); carryover liquid is excluded.
        var vaporWithdrawnMass = (DeliveredProcessVaporMassFlowKgPerSecond +
                                  DeliveredSafetySteamFlowKgPerSecond +
                                  DrySteamExtractionMassFlowKgPerSecond) * stepSeconds;
        // Vapor change plus vapor withdrawn gives the vapor produced by phase change: vapor 100 →
        // 98 kg with 5 kg withdrawn gives 3 kg, which over a 1 s step is 3 kg/s of evaporation.
        var vaporMassBalance =
            stateAfter.VaporMassKg - stateBefore.VaporMassKg + vaporWithdrawnMass;
        // At most one of evaporation and recondensation is nonzero, since each keeps only its own
        // sign of the balance.
        InternalEvaporationMassFlowKgPerSecond =
            Math.Max(0.0, vaporMassBalance / stepSeconds);
        InternalRecondensationMassFlowKgPerSecond =
            Math.Max(0.0, -vaporMassBalance / stepSeconds);
        NetPhaseChangeMassFlowKgPerSecond =
            InternalEvaporationMassFlowKgPerSecond -
            InternalRecondensationMassFlowKgPerSecond;

        // Despite its name, this is the signed net inflow: feed and returned liquid are added, and
        // blowdown, wet steam, safety steam and dry extraction are subtracted.
        var massOut = FeedwaterMassFlowKgPerSecond +
                      SeparatedLiquidReturnMassFlowKgPerSecond -
                      AppliedBlowdownMassFlowKgPerSecond -
                      GrossWetSteamWithdrawalMassFlowKgPerSecond -
                      DeliveredSafetySteamFlowKgPerSecond -
                      DrySteamExtractionMassFlowKgPerSecond;
        // Zero when the inventory's mass change matches the net boundary flow.
        MassResidualKgPerSecond = MassAccumulationRateKgPerSecond - massOut;

        var feedEnthalpyFlow =
            FeedwaterMassFlowKgPerSecond * FeedwaterSpecificEnthalpyKjPerKg;
        // Blowdown leaves at saturated liquid enthalpy, matching the enthalpy used for
        // BlowdownEnthalpyFlowKw below.
        BlowdownSpecificEnthalpyKjPerKg = saturatedLiquidSpecificEnthalpyKjPerKg;
        // With no process steam stream the value is 0; it is only reported and takes no part in
        // the residuals.
        ProcessSteamEnthalpyFlowKw =
            coupling.Separation.ProcessSteam?.EnthalpyFlowKw ?? 0.0;
        GrossWetSteamEnthalpyFlowKw = coupling.Separation.Input.WetSteamIn.EnthalpyFlowKw;
        SeparatedLiquidReturnEnthalpyFlowKw =
            coupling.Separation.ReturnedLiquidEnthalpyFlowKw;
        SafetySteamEnthalpyFlowKw = DeliveredSafetySteamFlowKgPerSecond *
                                    saturatedVaporSpecificEnthalpyKjPerKg;
        BlowdownEnthalpyFlowKw = AppliedBlowdownMassFlowKgPerSecond *
                                 saturatedLiquidSpecificEnthalpyKjPerKg;
        // This balance covers the inventory alone, so heat passed to the drum metal counts as an
        // outflow through InventoryToDrumMetalPowerKw.
        EnergyResidual = ThermalResidual.FromPowerTerms(
            AppliedEvaporationPowerKw +
            feedEnthalpyFlow +
            SeparatedLiquidReturnEnthalpyFlowKw,
            EnergyAccumulationRateKw +
            BlowdownEnthalpyFlowKw +
            GrossWetSteamEnthalpyFlowKw +
            SafetySteamEnthalpyFlowKw +
            DrySteamExtractionEnthalpyFlowKw +
            drumMetal.InventoryToDrumMetalPowerKw,
            minimumBalanceReferencePowerKw);
        // Widens the boundary to inventory plus drum metal, so the inventory-to-metal transfer is
        // replaced by metal storage rate and metal-to-environment loss.
        CombinedEnergyResidual = ThermalResidual.FromPowerTerms(
            AppliedEvaporationPowerKw +
            feedEnthalpyFlow +
            SeparatedLiquidReturnEnthalpyFlowKw,
            EnergyAccumulationRateKw +
            drumMetal.DrumMetalStorageRateKw +
            BlowdownEnthalpyFlowKw +
            GrossWetSteamEnthalpyFlowKw +
            SafetySteamEnthalpyFlowKw +
            DrySteamExtractionEnthalpyFlowKw +
            drumMetal.DrumMetalToEnvironmentPowerKw,
            minimumBalanceReferencePowerKw);
        // Requested evaporation power should equal applied plus rejected power, so none is lost or
        // counted twice.
        EvaporationApplicationResidual = ThermalResidual.FromPowerTerms(
            RequestedEvaporationPowerKw,
            AppliedEvaporationPowerKw + RejectedEvaporationPowerKw,
            minimumBalanceReferencePowerKw);
        // Compares the superheater metal-to-steam power in the coupling with the superheater
        // train's steam enthalpy rise.
        SuperheaterExclusionResidual = ThermalResidual.FromPowerTerms(
            SuperheaterMetalToSteamPowerKw,
            coupling.ConvectiveZone.SuperheaterTrain.SteamEnthalpyRisePowerKw,
            minimumBalanceReferencePowerKw);
        // Zero when the cumulative applied-energy counter in the states grew by exactly this
        // step's applied evaporation energy.
        CumulativeApplicationResidualKj = stateAfter.CumulativeAppliedEvaporationEnergyKj -
                                          stateBefore.CumulativeAppliedEvaporationEnergyKj -
                                          AppliedEvaporationEnergyKj;
        Clamps = clamps;
    }

    public SteamWaterInventoryState StateBefore { get; }
    public SteamWaterInventoryState StateAfter { get; }
    public SteamWaterPredictorCorrectorResult Coupling { get; }
    public SteamWaterInventoryBoundary Boundary { get; }
    public double Evaporator1PowerKw { get; }
    public double Evaporator2PowerKw { get; }
    public double RequestedEvaporationPowerKw { get; }
    public double AppliedEvaporationPowerKw { get; }
    public double RejectedEvaporationPowerKw { get; }
    public double AppliedEvaporationEnergyKj { get; }
    public double SuperheaterMetalToSteamPowerKw { get; }
    public double SuperheaterInventoryApplicationPowerKw { get; }
    public double SteamSystemUsefulPowerKw { get; }
    public double FeedwaterMassFlowKgPerSecond { get; }
    public double FeedwaterSpecificEnthalpyKjPerKg { get; }
    public double RequestedBlowdownMassFlowKgPerSecond { get; }
    public double AppliedBlowdownMassFlowKgPerSecond { get; }
    public double BlowdownEnthalpyFlowKw { get; }
    public double BlowdownSpecificEnthalpyKjPerKg { get; }
    public double BlowdownNetHeatLossPowerKw { get; }
    public double RequestedHeaderSteamFlowKgPerSecond { get; }
    public double DeliveredHeaderSteamFlowKgPerSecond { get; }
    public double DeliveredProcessVaporMassFlowKgPerSecond { get; }
    public double DeliveredCarryoverLiquidMassFlowKgPerSecond { get; }
    public double GrossWetSteamWithdrawalMassFlowKgPerSecond { get; }
    public double SeparatedLiquidReturnMassFlowKgPerSecond { get; }
    public double DeliveredSafetySteamFlowKgPerSecond { get; }
    public double TotalSteamWithdrawalMassFlowKgPerSecond { get; }
    public double DrySteamExtractionMassFlowKgPerSecond { get; }
    public double DrySteamExtractionEnthalpyFlowKw { get; }
    public double HeaderSteamShortfallKgPerSecond { get; }
    /// <summary>
    /// Internal, unlike the flat public values, because its terms are already folded into the
    /// residuals above.
    /// </summary>
    internal DrumMetalCouplingResult DrumMetal { get; }
    public double EnergyAccumulationRateKw { get; }
    public double MassAccumulationRateKgPerSecond { get; }
    public double InternalEvaporationMassFlowKgPerSecond { get; }
    public double InternalRecondensationMassFlowKgPerSecond { get; }
    public double NetPhaseChangeMassFlowKgPerSecond { get; }
    public double ProcessSteamEnthalpyFlowKw { get; }
    public double GrossWetSteamEnthalpyFlowKw { get; }
    public double SeparatedLiquidReturnEnthalpyFlowKw { get; }
    public double SafetySteamEnthalpyFlowKw { get; }
    public double MassResidualKgPerSecond { get; }
    public ThermalResidual EnergyResidual { get; }
    public ThermalResidual CombinedEnergyResidual { get; }
    public ThermalResidual EvaporationApplicationResidual { get; }
    public ThermalResidual SuperheaterExclusionResidual { get; }
    public double CumulativeApplicationResidualKj { get; }
    public ImmutableArray<ThermalClamp> Clamps { get; }
}
