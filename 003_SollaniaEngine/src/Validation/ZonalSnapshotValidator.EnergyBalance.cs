/*
 * Checks that a plant snapshot's energy-balance section matches the per-zone figures elsewhere in
 * the same snapshot and is consistent with its own sums. Combustion, steam-water heat, environment
 * exchange, exhaust and storage terms are each compared within AbsoluteTolerance. They are then
 * combined into a residual power checked by ValidateResidual, converted to step energy using
 * MacroStepSeconds, and followed by the efficiency checks. Every check reports through the shared
 * errors builder, keyed by a dotted field path.
 */
using System.Collections.Immutable;
using Sollania.Contracts.Zonal;
namespace Sollania.Engine.Validation;
public static partial class ZonalSnapshotValidator
{
    private static void ValidateEnergyBalance(ZonalPlantSnapshot snapshot, ImmutableArray<ZonalSnapshotValidationError>.Builder errors)
    {
        ZonalEnergyBalanceSnapshot energy = snapshot.EnergyBalance;
        // Enum.IsDefined catches a BoundaryId cast from an integer with no named member.
        if (!Enum.IsDefined(energy.BoundaryId)) AddIdentity(errors, "EnergyBalance.BoundaryId", "The energy boundary identity is invalid.");
        RequireNear(snapshot.Combustion.TotalChemicalPowerKw, energy.ChemicalInputPowerKw, "EnergyBalance.ChemicalInputPowerKw", errors, AbsoluteTolerance);
        RequireNear(snapshot.Combustion.TotalReleasedPowerKw, energy.ReleasedChemicalPowerKw, "EnergyBalance.ReleasedChemicalPowerKw", errors, AbsoluteTolerance);
        RequireNear(snapshot.Combustion.TotalUnreleasedPowerKw, energy.UnreleasedChemicalPowerKw, "EnergyBalance.UnreleasedChemicalPowerKw", errors, AbsoluteTolerance);
        // The same ChemicalInputPowerKw path as the first check is used here, so one wrong input
        // value can be reported twice. For example, 80 kW released plus 20 kW unreleased must be
        // near 100 kW of input.
        RequireNear(energy.ReleasedChemicalPowerKw + energy.UnreleasedChemicalPowerKw, energy.ChemicalInputPowerKw, "EnergyBalance.ChemicalInputPowerKw", errors, AbsoluteTolerance);
        SteamWaterHeatTransferSnapshot heat = energy.SteamWaterHeatTransfer;
        RequireNear(snapshot.SteamWaterSystem.AppliedEvaporationPowerKw, heat.AppliedEvaporationPowerKw, "EnergyBalance.SteamWaterHeatTransfer.AppliedEvaporationPowerKw", errors, AbsoluteTolerance);
        RequireNear(snapshot.ConvectiveZone2.SuperheaterTrain.TotalMetalToSteamPowerKw, heat.SuperheaterTrainMetalToSteamPowerKw, "EnergyBalance.SteamWaterHeatTransfer.SuperheaterTrainMetalToSteamPowerKw", errors, AbsoluteTolerance);
        RequireNear(snapshot.HeatRecovery.Feedback.AppliedToFeedwaterPowerKw, heat.AppliedFeedwaterPreheatPowerKw, "EnergyBalance.SteamWaterHeatTransfer.AppliedFeedwaterPreheatPowerKw", errors, AbsoluteTolerance);
        RequireNear(heat.AppliedEvaporationPowerKw + heat.SuperheaterTrainMetalToSteamPowerKw + heat.AppliedFeedwaterPreheatPowerKw, heat.TotalGrossHeatTransferPowerKw, "EnergyBalance.SteamWaterHeatTransfer.TotalGrossHeatTransferPowerKw", errors, AbsoluteTolerance);
        // Loss is summed from four sources, the stack shell included, but heat gain comes only
        // from the furnace and convective zones.
        double lossFromZones = snapshot.FurnaceZone1.Common.Balance.EnvironmentLossKw + snapshot.ConvectiveZone2.Common.Balance.EnvironmentLossKw + snapshot.HeatRecovery.Balance.EnvironmentLossKw + snapshot.Stack.ShellEnvironmentLossKw;
        RequireNear(lossFromZones, energy.HotSideDirectEnvironmentLossPowerKw, "EnergyBalance.HotSideDirectEnvironmentLossPowerKw", errors, AbsoluteTolerance);
        double gainFromZones = snapshot.FurnaceZone1.Common.Balance.EnvironmentHeatGainKw + snapshot.ConvectiveZone2.Common.Balance.EnvironmentHeatGainKw;
        RequireNear(gainFromZones, energy.HotSideDirectEnvironmentHeatGainPowerKw, "EnergyBalance.HotSideDirectEnvironmentHeatGainPowerKw", errors, AbsoluteTolerance);
        // Net power is loss minus gain, so 50 kW lost and 10 kW gained gives 40 kW. A net gain
        // gives a negative value.
        RequireNear(energy.HotSideDirectEnvironmentLossPowerKw - energy.HotSideDirectEnvironmentHeatGainPowerKw, energy.HotSideDirectEnvironmentNetPowerKw, "EnergyBalance.HotSideDirectEnvironmentNetPowerKw", errors, AbsoluteTolerance);
        RequireNear(snapshot.Stack.ExhaustEnthalpyFlowKw, energy.StackExhaustSensiblePowerKw, "EnergyBalance.StackExhaustSensiblePowerKw", errors, AbsoluteTolerance);
        double storageFromSelectedEnergies = snapshot.FurnaceZone1.Common.Balance.StorageRateKw + snapshot.ConvectiveZone2.Common.Balance.StorageRateKw + snapshot.HeatRecovery.Balance.StorageRateKw + snapshot.Stack.ShellStorageRateKw + snapshot.HeatRecovery.Feedback.StorageRateKw;
        RequireNear(storageFromSelectedEnergies, energy.HotSideAndRecoveryStorageRateKw, "EnergyBalance.HotSideAndRecoveryStorageRateKw", errors, AbsoluteTolerance);
        // Unreleased chemical power is subtracted because it is part of ChemicalInputPowerKw but
        // never enters the gas. Fan motor loss is subtracted from fan electrical power, leaving
        // only the share that reaches the flow.
        double residualPower = energy.ChemicalInputPowerKw + energy.AirInletSensiblePowerKw + energy.FanElectricalPowerKw - energy.FanMotorLossPowerKw - energy.UnreleasedChemicalPowerKw - heat.TotalGrossHeatTransferPowerKw - energy.HotSideDirectEnvironmentNetPowerKw - energy.StackExhaustSensiblePowerKw - energy.HotSideAndRecoveryStorageRateKw;
        ValidateResidual(energy.InstantaneousResidual, residualPower, "EnergyBalance.InstantaneousResidual", errors);
        // Power in kW times seconds gives kJ, so a 2 kW residual over a 10 s step must be near 20
        // kJ.
        RequireNear(energy.InstantaneousResidual.PowerKw * snapshot.MacroStepSeconds, energy.StepResidualEnergyKj, "EnergyBalance.StepResidualEnergyKj", errors, AbsoluteTolerance);
        // The furnace zone's minimum reference power is passed on to the efficiency checks.
        ValidateEfficiencies(energy, snapshot.FurnaceZone1.Common.Balance.MinimumReferencePowerKw, errors);
    }
}
