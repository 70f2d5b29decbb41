/*
 * Checks fuel, furnace-zone, net-radiation, convective-zone and superheater snapshots, adding
 * every violation to a shared error builder instead of stopping at the first one. Each method
 * first checks identities, signs and ranges, then recomputes derived powers and compares them with
 * the stored ones, either with RequireNear within AbsoluteTolerance or by passing the recomputed
 * imbalance to ValidateResidual with the stored residual. Zone methods work down through trains,
 * banks, stages and nodes, and each passes a dotted path so an error names the exact field. The
 * checks do not depend on one another, so their order only sets the order of the reported errors.
 */
using System.Collections.Immutable;
using Sollania.Contracts.Thermal;
using Sollania.Contracts.Zonal;

namespace Sollania.Engine.Validation;

public static partial class ZonalSnapshotValidator
{
    private static void ValidateFuel(FuelCombustionSnapshot value, string path, ImmutableArray<ZonalSnapshotValidationError>.Builder errors)
    {
        // Unspecified is a defined enum member but is still rejected, while Enum.IsDefined catches
        // integers cast into the enum that match no member.
        if (value.FuelId == CombustionFuelId.Unspecified || !Enum.IsDefined(value.FuelId))
            AddIdentity(errors, $"{path}.FuelId", "FuelId must identify a configured fuel branch.");
        RequireNonNegative(value.MassFlowKgPerSecond, $"{path}.MassFlowKgPerSecond", errors);
        RequirePositive(value.LowerHeatingValueAsReceivedKjPerKg, $"{path}.LowerHeatingValueAsReceivedKjPerKg", errors);
        RequireNonNegative(value.ChemicalPowerKw, $"{path}.ChemicalPowerKw", errors);
        RequireNonNegative(value.ReleasedPowerKw, $"{path}.ReleasedPowerKw", errors);
        RequireNonNegative(value.UnreleasedPowerKw, $"{path}.UnreleasedPowerKw", errors);
        RequireFraction(value.NominalReleaseEfficiencyFraction, $"{path}.NominalReleaseEfficiencyFraction", errors);
        RequireFraction(value.TargetReleaseEfficiencyFraction, $"{path}.TargetReleaseEfficiencyFraction", errors);
        RequireFraction(value.DynamicReleaseEfficiencyFraction, $"{path}.DynamicReleaseEfficiencyFraction", errors);
        if (!Enum.IsDefined(value.DominantReleaseEfficiencyLimitingFactor))
            AddIdentity(errors, $"{path}.DominantReleaseEfficiencyLimitingFactor", "Fuel release-efficiency limiting factor is invalid.");
        RequireNonNegative(value.StoichiometricAirMassFlowKgPerSecond, $"{path}.StoichiometricAirMassFlowKgPerSecond", errors);
        RequireNonNegative(value.ActualAirMassFlowKgPerSecond, $"{path}.ActualAirMassFlowKgPerSecond", errors);
        // ExcessAirRatio must be present exactly when the fuel needs stoichiometric air. With 0
        // kg/s stoichiometric air and a ratio of 1.2 the snapshot fails, and with 3 kg/s and no
        // ratio it also fails.
        if (value.StoichiometricAirMassFlowKgPerSecond > 0d)
        {
            if (value.ExcessAirRatio is { } excessAirRatio) RequireNonNegative(excessAirRatio, $"{path}.ExcessAirRatio", errors);
            else Add(errors, ZonalSnapshotErrorCode.ValueInconsistent, $"{path}.ExcessAirRatio", "must be defined when fuel requires air.");
        }
        else if (value.ExcessAirRatio is not null)
        {
            Add(errors, ZonalSnapshotErrorCode.ValueInconsistent, $"{path}.ExcessAirRatio", "must be null without fuel.");
        }
        // Chemical power is mass flow times heating value, and kJ/kg times kg/s gives kW. For
        // example 0.5 kg/s at 20000 kJ/kg must report about 10000 kW.
        RequireNear(value.MassFlowKgPerSecond * value.LowerHeatingValueAsReceivedKjPerKg, value.ChemicalPowerKw,
            $"{path}.ChemicalPowerKw", errors, AbsoluteTolerance);
        // Released power uses the dynamic efficiency, not the nominal or target one. With 0.9 and
        // 10000 kW chemical power the snapshot must report about 9000 kW released.
        RequireNear(value.DynamicReleaseEfficiencyFraction * value.ChemicalPowerKw, value.ReleasedPowerKw,
            $"{path}.ReleasedPowerKw", errors, AbsoluteTolerance);
        // The recomputed imbalance is chemical minus released minus unreleased power. For example
        // 10000 - 9000 - 1000 gives 0, and this is checked against the stored BalanceResidual.
        ValidateResidual(value.BalanceResidual,
            value.ChemicalPowerKw - value.ReleasedPowerKw - value.UnreleasedPowerKw,
            $"{path}.BalanceResidual", errors);
    }

    /// <summary>
    /// Returns the chemical-power-weighted mean of the value the selector picks from each fuel.
    /// Fuels of 100 kW at 0.9 and 300 kW at 0.5 give (90 + 150) / 400 = 0.6. The result is null for
    /// an empty array or a total chemical power of zero, so no division by zero takes place.
    /// </summary>
    private static double? WeightedFuelEfficiencyOrNull(
        ImmutableArray<FuelCombustionSnapshot> fuels,
        Func<FuelCombustionSnapshot, double> selector)
    {
        var chemicalPowerKw = fuels.Sum(static fuel => fuel.ChemicalPowerKw);
        return chemicalPowerKw > 0d
            ? fuels.Sum(fuel => fuel.ChemicalPowerKw * selector(fuel)) / chemicalPowerKw
            : null;
    }

    private static void ValidateFurnaceZone(FurnaceZoneSnapshot value, ImmutableArray<ZonalSnapshotValidationError>.Builder errors)
    {
        // Path prefixes are fixed to FurnaceZone1, because this method validates only that one
        // zone id.
        ValidateZone(value.Common, ThermalZoneId.FurnaceZone1, "FurnaceZone1.Common", errors);
        RequireNonNegative(value.WaterwallsMetalToWaterPowerKw, "FurnaceZone1.WaterwallsMetalToWaterPowerKw", errors);
        RequireNonNegative(value.EnvelopeEnvironmentLossPowerKw, "FurnaceZone1.EnvelopeEnvironmentLossPowerKw", errors);
        RequireNonNegative(value.EnvelopeEnvironmentHeatGainPowerKw, "FurnaceZone1.EnvelopeEnvironmentHeatGainPowerKw", errors);
        // Net envelope power is loss minus gain, both already required to be non-negative. A loss
        // of 50 kW and a gain of 10 kW must report a net of about 40 kW.
        RequireNear(value.EnvelopeEnvironmentLossPowerKw - value.EnvelopeEnvironmentHeatGainPowerKw,
            value.EnvelopeEnvironmentNetPowerKw, "FurnaceZone1.EnvelopeEnvironmentNetPowerKw", errors, AbsoluteTolerance);
        // In the furnace all useful heat to steam comes through the waterwalls, so metal-to-water
        // power must match the zone balance figure.
        RequireNear(value.WaterwallsMetalToWaterPowerKw, value.Common.Balance.UsefulHeatToSteamKw,
            "FurnaceZone1.Common.Balance.UsefulHeatToSteamKw", errors, AbsoluteTolerance);
        ValidateNetRadiation(value.NetRadiation, errors);
        ValidateNode(value.WaterwallsMetalNode, ThermalNodeId.WaterwallsMetal, "FurnaceZone1.WaterwallsMetalNode", errors);
        ValidateNode(value.EnvelopeNode, ThermalNodeId.FurnaceEnvelope, "FurnaceZone1.EnvelopeNode", errors);
        // Storage rates are held both on the zone and on each node snapshot, and the two copies
        // must agree.
        RequireNear(value.WaterwallsMetalStorageRateKw, value.WaterwallsMetalNode.StorageRateKw,
            "FurnaceZone1.WaterwallsMetalNode.StorageRateKw", errors, AbsoluteTolerance);
        RequireNear(value.EnvelopeStorageRateKw, value.EnvelopeNode.StorageRateKw,
            "FurnaceZone1.EnvelopeNode.StorageRateKw", errors, AbsoluteTolerance);
        // The gas side loses heat by net radiation and by convection to both the waterwalls and
        // the envelope. Whatever is left after these, taken from the drop in gas enthalpy, is the
        // expected gas residual.
        ValidateResidual(value.GasBalanceResidual, value.Common.GasIn.EnthalpyFlowKw - value.Common.GasOut.EnthalpyFlowKw
            - value.NetRadiation.TotalNetPowerFromGasKw - value.WaterwallsConvectiveNetPowerFromGasKw
            - value.EnvelopeConvectiveNetPowerFromGasKw, "FurnaceZone1.GasBalanceResidual", errors);
        // The waterwall metal gains radiative and convective power from the gas and loses it to
        // water and to storage in the metal.
        ValidateResidual(value.WaterwallsMetalBalanceResidual, value.WaterwallsRadiativeNetPowerFromGasKw
            + value.WaterwallsConvectiveNetPowerFromGasKw - value.WaterwallsMetalToWaterPowerKw - value.WaterwallsMetalStorageRateKw,
            "FurnaceZone1.WaterwallsMetalBalanceResidual", errors);
        // The envelope balance mirrors the waterwall one, with the net environment power taking
        // the place of heat passed to water.
        ValidateResidual(value.EnvelopeBalanceResidual, value.EnvelopeRadiativeNetPowerFromGasKw
            + value.EnvelopeConvectiveNetPowerFromGasKw - value.EnvelopeEnvironmentNetPowerKw - value.EnvelopeStorageRateKw,
            "FurnaceZone1.EnvelopeBalanceResidual", errors);
        // The external residual is only a copy of the common zone balance residual, so it is
        // compared with that value and not recomputed.
        ValidateResidual(value.ExternalBalanceResidual, value.Common.Balance.Residual.PowerKw,
            "FurnaceZone1.ExternalBalanceResidual", errors);
    }

    private static void ValidateNetRadiation(
        NetRadiativeExchangeSnapshot value,
        ImmutableArray<ZonalSnapshotValidationError>.Builder errors)
    {
        // The NetRadiation path is hard-coded to FurnaceZone1, so this check is meant for the
        // furnace snapshot alone.
        if (value.StageId != ThermalStageId.FurnaceNetRadiation)
            AddIdentity(errors, "FurnaceZone1.NetRadiation.StageId", "StageId must identify furnace net radiation.");
        ValidateNetRadiativeDestination(value.Waterwalls, ThermalStageId.WaterwallsEvaporator1,
            ThermalNodeId.WaterwallsMetal, "FurnaceZone1.NetRadiation.Waterwalls", errors);
        ValidateNetRadiativeDestination(value.Envelope, ThermalStageId.FurnaceEnvelope,
            ThermalNodeId.FurnaceEnvelope, "FurnaceZone1.NetRadiation.Envelope", errors);
        // The totals must equal the sums over the two destinations, waterwalls and envelope.
        // Absorbed and returned totals are checked the same way.
        RequireNear(value.TotalNetPowerFromGasKw, value.Waterwalls.AppliedNetPowerFromGasKw
            + value.Envelope.AppliedNetPowerFromGasKw, "FurnaceZone1.NetRadiation.TotalNetPowerFromGasKw", errors, AbsoluteTolerance);
        RequireNear(value.TotalAbsorbedFromGasPowerKw, value.Waterwalls.AbsorbedFromGasPowerKw
            + value.Envelope.AbsorbedFromGasPowerKw, "FurnaceZone1.NetRadiation.TotalAbsorbedFromGasPowerKw", errors, AbsoluteTolerance);
        RequireNear(value.TotalReturnedToGasPowerKw, value.Waterwalls.ReturnedToGasPowerKw
            + value.Envelope.ReturnedToGasPowerKw, "FurnaceZone1.NetRadiation.TotalReturnedToGasPowerKw", errors, AbsoluteTolerance);
        // This residual is recomputed from the same sum that the line above compares within
        // tolerance. A stored residual that does not match this sum is passed to ValidateResidual.
        ValidateResidual(value.DestinationSumResidual, value.TotalNetPowerFromGasKw - value.Waterwalls.AppliedNetPowerFromGasKw
            - value.Envelope.AppliedNetPowerFromGasKw, "FurnaceZone1.NetRadiation.DestinationSumResidual", errors);
    }

    private static void ValidateNetRadiativeDestination(
        NetRadiativeDestinationSnapshot value,
        ThermalStageId expectedStageId,
        ThermalNodeId expectedNodeId,
        string path,
        ImmutableArray<ZonalSnapshotValidationError>.Builder errors)
    {
        if (value.DestinationStageId != expectedStageId)
            AddIdentity(errors, $"{path}.DestinationStageId", "Radiative destination stage identity is invalid.");
        if (value.DestinationNodeId != expectedNodeId)
            AddIdentity(errors, $"{path}.DestinationNodeId", "Radiative destination node identity is invalid.");
        RequireNonNegative(value.EffectiveExchangeAreaSquareMetres, $"{path}.EffectiveExchangeAreaSquareMetres", errors);
        // Absorbed and returned power split the applied net power by sign. An applied net of 40 kW
        // gives 40 absorbed and 0 returned, while -30 kW gives 0 absorbed and 30 returned.
        RequireNear(value.AbsorbedFromGasPowerKw, Math.Max(value.AppliedNetPowerFromGasKw, 0d),
            $"{path}.AbsorbedFromGasPowerKw", errors, AbsoluteTolerance);
        RequireNear(value.ReturnedToGasPowerKw, Math.Max(-value.AppliedNetPowerFromGasKw, 0d),
            $"{path}.ReturnedToGasPowerKw", errors, AbsoluteTolerance);
        // The constitutive residual is the part of the requested exchange that was not applied. A
        // request of 120 kW with 100 kW applied gives 20 kW.
        ValidateResidual(value.ConstitutiveResidual, value.RequestedNetPowerFromGasKw - value.AppliedNetPowerFromGasKw,
            $"{path}.ConstitutiveResidual", errors);
        // Clamps are checked against the destination's own stage id, so a clamp carrying another
        // stage id is reported.
        ValidateClamps(value.Clamps, $"{path}.Clamps", expectedStageId, errors);
    }

    private static void ValidateConvectiveZone(ConvectiveZoneSnapshot value, ImmutableArray<ZonalSnapshotValidationError>.Builder errors)
    {
        ValidateZone(value.Common, ThermalZoneId.ConvectiveZone2, "ConvectiveZone2.Common", errors);
        ValidateSuperheaterTrain(value.SuperheaterTrain, "ConvectiveZone2.SuperheaterTrain", errors);
        ValidateStage(value.Evaporator2, ThermalStageId.ConvectiveEvaporator2, "ConvectiveZone2.Evaporator2", errors);
        // Evaporator 2 is heated only by convection, so its convective power must equal its
        // gas-to-metal power.
        RequireNear(value.Evaporator2ConvectivePowerKw, value.Evaporator2GasToMetalPowerKw,
            "ConvectiveZone2.Evaporator2ConvectivePowerKw", errors, AbsoluteTolerance);
        RequireNonNegative(value.Evaporator2GasToMetalPowerKw, "ConvectiveZone2.Evaporator2GasToMetalPowerKw", errors);
        RequireNonNegative(value.Evaporator2MetalToWaterPowerKw, "ConvectiveZone2.Evaporator2MetalToWaterPowerKw", errors);
        RequireNear(value.Evaporator2MetalToWaterPowerKw, value.Evaporator2.Balance.UsefulTransferredPowerKw,
            "ConvectiveZone2.Evaporator2.Balance.UsefulTransferredPowerKw", errors, AbsoluteTolerance);
        RequireNear(value.Evaporator2MetalStorageRateKw, value.Evaporator2.Balance.StorageRateKw,
            "ConvectiveZone2.Evaporator2.Balance.StorageRateKw", errors, AbsoluteTolerance);
        ValidateNode(value.Evaporator2MetalNode, ThermalNodeId.Evaporator2Metal,
            "ConvectiveZone2.Evaporator2MetalNode", errors);
        RequireNear(value.Evaporator2MetalStorageRateKw, value.Evaporator2MetalNode.StorageRateKw,
            "ConvectiveZone2.Evaporator2MetalNode.StorageRateKw", errors, AbsoluteTolerance);
        ValidateResidual(value.Evaporator2MetalBalanceResidual,
            value.Evaporator2GasToMetalPowerKw - value.Evaporator2MetalToWaterPowerKw - value.Evaporator2MetalStorageRateKw,
            "ConvectiveZone2.Evaporator2MetalBalanceResidual", errors);
        // Useful heat to steam in this zone comes from two sources, the superheater train's
        // metal-to-steam power and the evaporator's metal-to-water power.
        RequireNear(value.SuperheaterTrain.TotalMetalToSteamPowerKw + value.Evaporator2MetalToWaterPowerKw,
            value.Common.Balance.UsefulHeatToSteamKw, "ConvectiveZone2.Common.Balance.UsefulHeatToSteamKw", errors, AbsoluteTolerance);
        ValidateEnvelope(value.Envelope, ThermalNodeId.ConvectiveEnvelope, "ConvectiveZone2.Envelope", errors);
        // Zone storage is the sum of the storage in the superheater metal, the evaporator metal
        // and the envelope.
        RequireNear(value.SuperheaterTrain.TotalMetalStorageRateKw + value.Evaporator2MetalStorageRateKw + value.Envelope.StorageRateKw,
            value.Common.Balance.StorageRateKw, "ConvectiveZone2.Common.Balance.StorageRateKw", errors, AbsoluteTolerance);
        // The gas path is chained: the zone inlet gas enters the superheater train, and the
        // train's outlet gas must be the evaporator's inlet gas.
        RequireEqual(value.Common.GasIn, value.SuperheaterTrain.GasIn, "ConvectiveZone2.SuperheaterTrain.GasIn", errors);
        RequireEqual(value.SuperheaterTrain.GasOut, value.Evaporator2.GasIn, "ConvectiveZone2.Evaporator2.GasIn", errors);
    }

    private static void ValidateSuperheaterTrain(
        SuperheaterTrainSnapshot value,
        string path,
        ImmutableArray<ZonalSnapshotValidationError>.Builder errors)
    {
        ValidateSuperheaterBank(value.PrimarySuperheater, ThermalStageId.PrimarySuperheater, $"{path}.PrimarySuperheater", errors);
        ValidateSuperheaterBank(value.FinalSuperheater, ThermalStageId.FinalSuperheater, $"{path}.FinalSuperheater", errors);
        RequireNonNegative(value.AttemperatorWaterMassFlowKgPerSecond, $"{path}.AttemperatorWaterMassFlowKgPerSecond", errors);
        // Attemperator water joins the steam between the two banks. For example 40 kg/s leaving
        // the primary bank plus 2 kg/s of spray gives about 42 kg/s between the banks.
        RequireNear(value.PrimarySuperheater.SteamOut.MassFlowKgPerSecond + value.AttemperatorWaterMassFlowKgPerSecond,
            value.SteamBetweenBanks.MassFlowKgPerSecond, $"{path}.AttemperatorMassBalance", errors, AbsoluteTolerance);
        // The same mixing point is checked for energy: primary outlet enthalpy flow plus spray
        // enthalpy flow must equal mass flow times specific enthalpy between the banks.
        RequireNear(value.PrimarySuperheater.SteamOut.MassFlowKgPerSecond * value.PrimarySuperheater.SteamOut.SpecificEnthalpyKjPerKg
            + value.AttemperatorWaterEnthalpyFlowKw, value.SteamBetweenBanks.MassFlowKgPerSecond * value.SteamBetweenBanks.SpecificEnthalpyKjPerKg,
            $"{path}.AttemperatorEnergyBalance", errors, AbsoluteTolerance);
        ValidateHotGas(value.GasIn, $"{path}.GasIn", errors);
        ValidateHotGas(value.GasBetweenBanks, $"{path}.GasBetweenBanks", errors);
        ValidateHotGas(value.GasOut, $"{path}.GasOut", errors);
        ValidateSteam(value.SteamIn, $"{path}.SteamIn", errors);
        ValidateSteam(value.SteamBetweenBanks, $"{path}.SteamBetweenBanks", errors);
        ValidateSteam(value.SteamOut, $"{path}.SteamOut", errors);
        ValidateNode(value.PrimaryMetalNode, ThermalNodeId.PrimarySuperheaterMetal, $"{path}.PrimaryMetalNode", errors);
        ValidateNode(value.FinalMetalNode, ThermalNodeId.FinalSuperheaterMetal, $"{path}.FinalMetalNode", errors);
        RequireNonNegative(value.TotalGasToMetalPowerKw, $"{path}.TotalGasToMetalPowerKw", errors);
        RequireNonNegative(value.TotalMetalToSteamPowerKw, $"{path}.TotalMetalToSteamPowerKw", errors);
        RequireNonNegative((long)value.SolverIterationCount, $"{path}.SolverIterationCount", errors);
        // A result that did not converge is reported, even when all its balances happen to agree.
        if (!value.Converged) AddInconsistent(errors, $"{path}.Converged", "Only a converged superheater-train result may be published.");
        RequireNear(value.PrimarySuperheater.GasToMetalPowerKw + value.FinalSuperheater.GasToMetalPowerKw,
            value.TotalGasToMetalPowerKw, $"{path}.TotalGasToMetalPowerKw", errors, AbsoluteTolerance);
        RequireNear(value.PrimarySuperheater.MetalToSteamPowerKw + value.FinalSuperheater.MetalToSteamPowerKw,
            value.TotalMetalToSteamPowerKw, $"{path}.TotalMetalToSteamPowerKw", errors, AbsoluteTolerance);
        RequireNear(value.PrimarySuperheater.MetalStorageRateKw + value.FinalSuperheater.MetalStorageRateKw,
            value.TotalMetalStorageRateKw, $"{path}.TotalMetalStorageRateKw", errors, AbsoluteTolerance);
        // The train total storage must match both the per-bank figures and the two metal node
        // snapshots.
        RequireNear(value.TotalMetalStorageRateKw, value.PrimaryMetalNode.StorageRateKw + value.FinalMetalNode.StorageRateKw,
            $"{path}.MetalNodes.StorageRateKw", errors, AbsoluteTolerance);
        RequireNear(value.TotalMetalToSteamPowerKw, value.Balance.UsefulTransferredPowerKw,
            $"{path}.Balance.UsefulTransferredPowerKw", errors, AbsoluteTolerance);
        RequireNear(value.TotalMetalStorageRateKw, value.Balance.StorageRateKw, $"{path}.Balance.StorageRateKw", errors, AbsoluteTolerance);
        RequireNear(value.GasIn.EnthalpyFlowKw - value.GasOut.EnthalpyFlowKw,
            value.GasEnthalpyDropPowerKw, $"{path}.GasEnthalpyDropPowerKw", errors, AbsoluteTolerance);
        // The steam enthalpy rise leaves out the spray water's own enthalpy flow, so only heat
        // taken from the metal is counted.
        RequireNear(value.SteamOut.MassFlowKgPerSecond * value.SteamOut.SpecificEnthalpyKjPerKg
            - value.SteamIn.MassFlowKgPerSecond * value.SteamIn.SpecificEnthalpyKjPerKg
            - value.AttemperatorWaterEnthalpyFlowKw, value.SteamEnthalpyRisePowerKw,
            $"{path}.SteamEnthalpyRisePowerKw", errors, AbsoluteTolerance);
        // The gas crosses the final bank first and the primary bank after it, while the steam
        // flows the other way, from primary to final. These four equalities fix that order.
        RequireEqual(value.GasIn, value.FinalSuperheater.Thermal.GasIn, $"{path}.FinalSuperheater.Thermal.GasIn", errors);
        RequireEqual(value.FinalSuperheater.Thermal.GasOut, value.GasBetweenBanks, $"{path}.GasBetweenBanks", errors);
        RequireEqual(value.GasBetweenBanks, value.PrimarySuperheater.Thermal.GasIn, $"{path}.PrimarySuperheater.Thermal.GasIn", errors);
        RequireEqual(value.PrimarySuperheater.Thermal.GasOut, value.GasOut, $"{path}.GasOut", errors);
        // Steam states are matched with RequireSteamNear and not RequireEqual, so small
        // differences within its tolerance are accepted.
        RequireSteamNear(value.SteamIn, value.PrimarySuperheater.SteamIn, $"{path}.PrimarySuperheater.SteamIn", errors);
        RequireSteamNear(value.SteamBetweenBanks, value.FinalSuperheater.SteamIn, $"{path}.FinalSuperheater.SteamIn", errors);
        RequireSteamNear(value.FinalSuperheater.SteamOut, value.SteamOut, $"{path}.SteamOut", errors);
        // Across the whole train the only mass added is the spray. For example 40 kg/s of inlet
        // steam plus 2 kg/s of spray must give about 42 kg/s at the outlet.
        RequireNear(value.SteamIn.MassFlowKgPerSecond + value.AttemperatorWaterMassFlowKgPerSecond,
            value.SteamOut.MassFlowKgPerSecond, $"{path}.SteamOut.MassFlowKgPerSecond", errors, AbsoluteTolerance);
        // Inlet and outlet pressure must match within AbsoluteTolerance, so no pressure drop is
        // accepted across the train.
        RequireNear(value.SteamIn.PressureKpaAbsolute, value.SteamOut.PressureKpaAbsolute,
            $"{path}.SteamOut.PressureKpaAbsolute", errors, AbsoluteTolerance);
        // These three residuals have an expected value of default, which is 0, so each stored
        // residual is checked against zero.
        ValidateResidual(value.CouplingResidual, default, $"{path}.CouplingResidual", errors);
        ValidateResidual(value.GasContinuityResidual, default, $"{path}.GasContinuityResidual", errors);
        ValidateResidual(value.SteamContinuityResidual, default, $"{path}.SteamContinuityResidual", errors);
        ValidateResidual(value.GasExtractionResidual, value.TotalGasToMetalPowerKw - value.GasEnthalpyDropPowerKw,
            $"{path}.GasExtractionResidual", errors);
        ValidateResidual(value.SteamHeatingResidual, value.TotalMetalToSteamPowerKw - value.SteamEnthalpyRisePowerKw,
            $"{path}.SteamHeatingResidual", errors);
        ValidateResidual(value.OverallBalanceResidual, value.Balance.Residual.PowerKw, $"{path}.OverallBalanceResidual", errors);
        // Passing default as the expected stage stands in for a per-clamp stage check here. The
        // check below reports active clamps whose stage id is neither superheater bank.
        ValidateClamps(value.Clamps, $"{path}.Clamps", default, errors);
        if (value.Clamps.Any(clamp => clamp.IsActive && clamp.StageId is not (ThermalStageId.PrimarySuperheater
            or ThermalStageId.FinalSuperheater)))
        {
            AddIdentity(errors, $"{path}.Clamps", "Train clamps must identify PrimarySuperheater or FinalSuperheater.");
        }
        // The train's clamps must be the primary bank's clamps followed by the final bank's, in
        // that order. With primary [a] and final [b, c] the train must hold [a, b, c], and [b, c,
        // a] is reported. SequenceEqual compares the elements with the clamp type's default
        // equality.
        var expectedClamps = value.PrimarySuperheater.Thermal.Clamps.Concat(value.FinalSuperheater.Thermal.Clamps).ToArray();
        if (!value.Clamps.SequenceEqual(expectedClamps))
        {
            AddInconsistent(errors, $"{path}.Clamps", "Train clamps must be the ordered concatenation of the Primary and Final bank clamps.");
        }
    }

    private static void ValidateSuperheaterBank(
        SuperheaterBankSnapshot value,
        ThermalStageId expectedStageId,
        string path,
        ImmutableArray<ZonalSnapshotValidationError>.Builder errors)
    {
        ValidateStage(value.Thermal, expectedStageId, $"{path}.Thermal", errors);
        ValidateSteam(value.SteamIn, $"{path}.SteamIn", errors);
        ValidateSteam(value.SteamOut, $"{path}.SteamOut", errors);
        RequireNonNegative(value.GasToMetalPowerKw, $"{path}.GasToMetalPowerKw", errors);
        RequireNonNegative(value.MetalToSteamPowerKw, $"{path}.MetalToSteamPowerKw", errors);
        RequireNonNegative(value.LatentHeatingPowerKw, $"{path}.LatentHeatingPowerKw", errors);
        RequireNonNegative(value.SensibleSuperheatingPowerKw, $"{path}.SensibleSuperheatingPowerKw", errors);
        // A bank's gas-to-metal power is the gas enthalpy drop across its own stage, so any heat
        // the gas loses that goes elsewhere shows up here.
        RequireNear(value.GasToMetalPowerKw, value.Thermal.GasIn.EnthalpyFlowKw - value.Thermal.GasOut.EnthalpyFlowKw,
            $"{path}.GasToMetalPowerKw", errors, AbsoluteTolerance);
        RequireNear(value.MetalToSteamPowerKw, value.Thermal.Balance.UsefulTransferredPowerKw,
            $"{path}.MetalToSteamPowerKw", errors, AbsoluteTolerance);
        RequireNear(value.MetalStorageRateKw, value.Thermal.Balance.StorageRateKw, $"{path}.MetalStorageRateKw", errors, AbsoluteTolerance);
        // Metal-to-steam power splits into latent heating and sensible superheating. For example
        // 500 kW made up of 100 kW latent and 400 kW sensible passes, but the error path names
        // only the sensible field.
        RequireNear(value.MetalToSteamPowerKw, value.LatentHeatingPowerKw + value.SensibleSuperheatingPowerKw,
            $"{path}.SensibleSuperheatingPowerKw", errors, AbsoluteTolerance);
        RequireNear(value.SteamOut.MassFlowKgPerSecond * value.SteamOut.SpecificEnthalpyKjPerKg
            - value.SteamIn.MassFlowKgPerSecond * value.SteamIn.SpecificEnthalpyKjPerKg, value.SteamEnthalpyRisePowerKw,
            $"{path}.SteamEnthalpyRisePowerKw", errors, AbsoluteTolerance);
        // A single bank adds no mass, because spray water enters only between the banks.
        RequireNear(value.SteamIn.MassFlowKgPerSecond, value.SteamOut.MassFlowKgPerSecond,
            $"{path}.SteamOut.MassFlowKgPerSecond", errors, AbsoluteTolerance);
        RequireNear(value.SteamIn.PressureKpaAbsolute, value.SteamOut.PressureKpaAbsolute,
            $"{path}.SteamOut.PressureKpaAbsolute", errors, AbsoluteTolerance);
        // Three separate residuals cover the gas side, the steam side and the metal. Together they
        // show which side of the bank fails to close its energy balance.
        ValidateResidual(value.GasBalanceResidual, value.Thermal.GasIn.EnthalpyFlowKw - value.Thermal.GasOut.EnthalpyFlowKw
            - value.GasToMetalPowerKw, $"{path}.GasBalanceResidual", errors);
        ValidateResidual(value.SteamBalanceResidual, value.MetalToSteamPowerKw - value.SteamEnthalpyRisePowerKw,
            $"{path}.SteamBalanceResidual", errors);
        ValidateResidual(value.MetalBalanceResidual, value.GasToMetalPowerKw - value.MetalToSteamPowerKw - value.MetalStorageRateKw,
            $"{path}.MetalBalanceResidual", errors);
        ValidateResidual(value.OverallBalanceResidual, value.Thermal.Balance.Residual.PowerKw,
            $"{path}.OverallBalanceResidual", errors);
    }
}
