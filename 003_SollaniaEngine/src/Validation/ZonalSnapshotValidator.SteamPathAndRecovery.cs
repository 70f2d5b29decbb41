/*
 * Checks the steam-water system, steam path, heat-recovery train and stack of a zonal snapshot,
 * and compares an expected superheater train with an actual one field by field. Every method
 * shares one error builder and passes a dotted path string naming the field, so findings from all
 * sections collect in one place. Checks keep running after a failed check; the one exception is
 * heat recovery, which stops when its stage list is not exactly two entries long. Many checks
 * rebuild a total, a difference or a balance from its parts and compare that against the stored
 * field.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using Sollania.Contracts.Thermal;
using Sollania.Contracts.Zonal;

namespace Sollania.Engine.Validation;

public static partial class ZonalSnapshotValidator
{
    /// <summary>
    /// Gas states are compared with RequireEqual, steam states with RequireSteamNear, and powers,
    /// flows and metal temperatures with RequireNear and AbsoluteTolerance. Each call gets its own
    /// path, so one mismatched field yields a finding under that path.
    /// </summary>
    private static void ValidateSuperheaterTrainProjection(
        SuperheaterTrainSnapshot expected,
        SuperheaterTrainSnapshot actual,
        ImmutableArray<ZonalSnapshotValidationError>.Builder errors)
    {
        // The three gas states (inlet, between banks, outlet) go through RequireEqual with no
        // tolerance argument, unlike the steam states and powers below.
        RequireEqual(expected.GasIn, actual.GasIn, "SteamPath.SuperheaterTrain.GasIn", errors);
        RequireEqual(
            expected.GasBetweenBanks,
            actual.GasBetweenBanks,
            "SteamPath.SuperheaterTrain.GasBetweenBanks",
            errors);
        RequireEqual(expected.GasOut, actual.GasOut, "SteamPath.SuperheaterTrain.GasOut", errors);
        // Steam states at the same three points, inlet, between the banks and outlet, go through
        // RequireSteamNear.
        RequireSteamNear(
            expected.SteamIn,
            actual.SteamIn,
            "SteamPath.SuperheaterTrain.SteamIn",
            errors);
        RequireSteamNear(
            expected.SteamBetweenBanks,
            actual.SteamBetweenBanks,
            "SteamPath.SuperheaterTrain.SteamBetweenBanks",
            errors);
        RequireSteamNear(
            expected.SteamOut,
            actual.SteamOut,
            "SteamPath.SuperheaterTrain.SteamOut",
            errors);
        // The train totals are compared as stored values and are not rebuilt from the two banks
        // here, so a total that disagrees with its bank values is not reported by this method.
        RequireNear(
            expected.TotalGasToMetalPowerKw,
            actual.TotalGasToMetalPowerKw,
            "SteamPath.SuperheaterTrain.TotalGasToMetalPowerKw",
            errors,
            AbsoluteTolerance);
        RequireNear(
            expected.TotalMetalToSteamPowerKw,
            actual.TotalMetalToSteamPowerKw,
            "SteamPath.SuperheaterTrain.TotalMetalToSteamPowerKw",
            errors,
            AbsoluteTolerance);
        RequireNear(
            expected.TotalMetalStorageRateKw,
            actual.TotalMetalStorageRateKw,
            "SteamPath.SuperheaterTrain.TotalMetalStorageRateKw",
            errors,
            AbsoluteTolerance);
        // Each bank is compared in full by ValidateSuperheaterBankProjection, which adds the
        // bank's name to the path, for example
        // "SteamPath.SuperheaterTrain.FinalSuperheater.SteamOut".
        ValidateSuperheaterBankProjection(
            expected.PrimarySuperheater,
            actual.PrimarySuperheater,
            "SteamPath.SuperheaterTrain.PrimarySuperheater",
            errors);
        ValidateSuperheaterBankProjection(
            expected.FinalSuperheater,
            actual.FinalSuperheater,
            "SteamPath.SuperheaterTrain.FinalSuperheater",
            errors);
        // Attemperator water flows are compared on both sides with the same absolute tolerance as
        // the powers.
        RequireNear(
            expected.AttemperatorWaterMassFlowKgPerSecond,
            actual.AttemperatorWaterMassFlowKgPerSecond,
            "SteamPath.SuperheaterTrain.AttemperatorWaterMassFlowKgPerSecond",
            errors,
            AbsoluteTolerance);
        RequireNear(
            expected.AttemperatorWaterEnthalpyFlowKw,
            actual.AttemperatorWaterEnthalpyFlowKw,
            "SteamPath.SuperheaterTrain.AttemperatorWaterEnthalpyFlowKw",
            errors,
            AbsoluteTolerance);
        // Only the temperature of each metal node is compared; other fields of the node are not
        // checked here.
        RequireNear(
            expected.PrimaryMetalNode.TemperatureKelvin,
            actual.PrimaryMetalNode.TemperatureKelvin,
            "SteamPath.SuperheaterTrain.PrimaryMetalNode.TemperatureKelvin",
            errors,
            AbsoluteTolerance);
        RequireNear(
            expected.FinalMetalNode.TemperatureKelvin,
            actual.FinalMetalNode.TemperatureKelvin,
            "SteamPath.SuperheaterTrain.FinalMetalNode.TemperatureKelvin",
            errors,
            AbsoluteTolerance);
        // Iteration count, convergence flag and clamp list must all match exactly. SequenceEqual
        // is order-sensitive, so the same clamps listed in another order still count as a
        // mismatch, and any of the three differences yields one combined finding on the train
        // path.
        if (expected.SolverIterationCount != actual.SolverIterationCount
            || expected.Converged != actual.Converged
            || !expected.Clamps.SequenceEqual(actual.Clamps))
        {
            AddInconsistent(
                errors,
                "SteamPath.SuperheaterTrain",
                "The steam-path projection must preserve train solver and clamp diagnostics.");
        }
    }

    /// <summary>
    /// Compares one superheater bank. The caller's path is used as a prefix, so one method serves
    /// both the primary and the final bank.
    /// </summary>
    private static void ValidateSuperheaterBankProjection(
        SuperheaterBankSnapshot expected,
        SuperheaterBankSnapshot actual,
        string path,
        ImmutableArray<ZonalSnapshotValidationError>.Builder errors)
    {
        // Only the gas states inside Thermal are compared; no other member of the bank's Thermal
        // is checked in this method.
        RequireEqual(expected.Thermal.GasIn, actual.Thermal.GasIn, path + ".Thermal.GasIn", errors);
        RequireEqual(expected.Thermal.GasOut, actual.Thermal.GasOut, path + ".Thermal.GasOut", errors);
        // The remaining checks cover steam states and five power terms, including the latent and
        // sensible parts of the steam heating, all at AbsoluteTolerance.
        RequireSteamNear(expected.SteamIn, actual.SteamIn, path + ".SteamIn", errors);
        RequireSteamNear(expected.SteamOut, actual.SteamOut, path + ".SteamOut", errors);
        RequireNear(
            expected.GasToMetalPowerKw,
            actual.GasToMetalPowerKw,
            path + ".GasToMetalPowerKw",
            errors,
            AbsoluteTolerance);
        RequireNear(
            expected.MetalToSteamPowerKw,
            actual.MetalToSteamPowerKw,
            path + ".MetalToSteamPowerKw",
            errors,
            AbsoluteTolerance);
        RequireNear(
            expected.MetalStorageRateKw,
            actual.MetalStorageRateKw,
            path + ".MetalStorageRateKw",
            errors,
            AbsoluteTolerance);
        RequireNear(
            expected.LatentHeatingPowerKw,
            actual.LatentHeatingPowerKw,
            path + ".LatentHeatingPowerKw",
            errors,
            AbsoluteTolerance);
        RequireNear(
            expected.SensibleSuperheatingPowerKw,
            actual.SensibleSuperheatingPowerKw,
            path + ".SensibleSuperheatingPowerKw",
            errors,
            AbsoluteTolerance);
    }

    /// <summary>
    /// Checks one steam-water snapshot for sign and range, then checks that each derived total,
    /// difference and residual agrees with the fields it is built from.
    /// </summary>
    private static void ValidateSteamWater(
        SteamWaterSystemSnapshot value,
        ImmutableArray<ZonalSnapshotValidationError>.Builder errors)
    {
        // Both evaporator powers are checked for sign first, before their sum is compared against
        // the stored total.
        RequireNonNegative(
            value.Evaporator1PowerKw,
            "SteamWaterSystem.Evaporator1PowerKw",
            errors);
        RequireNonNegative(
            value.Evaporator2PowerKw,
            "SteamWaterSystem.Evaporator2PowerKw",
            errors);
        // Example: evaporator powers of 40 and 25 must give a TotalEvaporationPowerKw within
        // tolerance of 65.
        RequireNear(
            value.Evaporator1PowerKw + value.Evaporator2PowerKw,
            value.TotalEvaporationPowerKw,
            "SteamWaterSystem.TotalEvaporationPowerKw",
            errors,
            AbsoluteTolerance);
        RequireNonNegative(
            value.RequestedEvaporationPowerKw,
            "SteamWaterSystem.RequestedEvaporationPowerKw",
            errors);
        RequireNonNegative(
            value.AppliedEvaporationPowerKw,
            "SteamWaterSystem.AppliedEvaporationPowerKw",
            errors);
        RequireNonNegative(
            value.RejectedEvaporationPowerKw,
            "SteamWaterSystem.RejectedEvaporationPowerKw",
            errors);
        // Requested power must split into applied plus rejected. For example, 100 requested must
        // match 70 applied plus 30 rejected. The finding is filed under the rejected field's path,
        // not under the requested field.
        RequireNear(
            value.RequestedEvaporationPowerKw,
            value.AppliedEvaporationPowerKw + value.RejectedEvaporationPowerKw,
            "SteamWaterSystem.RejectedEvaporationPowerKw",
            errors,
            AbsoluteTolerance);
        // The residual is checked against requested minus applied minus rejected, which is 100 −
        // 70 − 30 = 0 in the example above, so a consistent split expects a residual near zero.
        ValidateResidual(
            value.EvaporationApplicationResidual,
            value.RequestedEvaporationPowerKw
                - value.AppliedEvaporationPowerKw
                - value.RejectedEvaporationPowerKw,
            "SteamWaterSystem.EvaporationApplicationResidual",
            errors);
        RequireNonNegative(
            value.InternalEvaporationMassFlowKgPerSecond,
            "SteamWaterSystem.InternalEvaporationMassFlowKgPerSecond",
            errors);
        RequireNonNegative(
            value.InternalRecondensationMassFlowKgPerSecond,
            "SteamWaterSystem.InternalRecondensationMassFlowKgPerSecond",
            errors);
        // Net phase change is evaporation minus recondensation, so it may be negative. For
        // example, 2.0 evaporating and 2.5 recondensing gives −0.5, even though both inputs must
        // be non-negative.
        RequireNear(
            value.InternalEvaporationMassFlowKgPerSecond
                - value.InternalRecondensationMassFlowKgPerSecond,
            value.NetPhaseChangeMassFlowKgPerSecond,
            "SteamWaterSystem.NetPhaseChangeMassFlowKgPerSecond",
            errors,
            AbsoluteTolerance);
        RequireNonNegative(
            value.AvailableDrumWithdrawalMassFlowKgPerSecond,
            "SteamWaterSystem.AvailableDrumWithdrawalMassFlowKgPerSecond",
            errors);
        RequireNonNegative(
            value.AppliedBlowdownMassFlowKgPerSecond,
            "SteamWaterSystem.AppliedBlowdownMassFlowKgPerSecond",
            errors);
        // Total inventory must be strictly positive, while liquid inventory may be zero, as in an
        // all-vapour state.
        RequirePositive(value.TotalInventoryMassKg, "SteamWaterSystem.TotalInventoryMassKg", errors);
        RequireNonNegative(value.LiquidInventoryMassKg, "SteamWaterSystem.LiquidInventoryMassKg", errors);
        // Liquid inventory equal to total inventory passes; only a strictly greater liquid mass is
        // reported.
        if (value.LiquidInventoryMassKg > value.TotalInventoryMassKg)
        {
            AddInconsistent(
                errors,
                "SteamWaterSystem.LiquidInventoryMassKg",
                "Liquid inventory cannot exceed total inventory.");
        }

        RequirePositive(value.PressureKpaAbsolute, "SteamWaterSystem.PressureKpaAbsolute", errors);
        RequirePositive(value.TemperatureKelvin, "SteamWaterSystem.TemperatureKelvin", errors);
        RequireFraction(value.VaporQualityFraction, "SteamWaterSystem.VaporQualityFraction", errors);
        RequireNonNegative(value.StoredEnergyKj, "SteamWaterSystem.StoredEnergyKj", errors);
        // The drum metal node is checked against the DrumMetal node id, and its own storage rate
        // must then match the system-level field.
        ValidateNode(value.DrumMetalNode, ThermalNodeId.DrumMetal, "SteamWaterSystem.DrumMetalNode", errors);
        RequireNear(
            value.DrumMetalStorageRateKw,
            value.DrumMetalNode.StorageRateKw,
            "SteamWaterSystem.DrumMetalNode.StorageRateKw",
            errors,
            AbsoluteTolerance);
        RequireNonNegative(
            value.DrumMetalEnvironmentLossPowerKw,
            "SteamWaterSystem.DrumMetalEnvironmentLossPowerKw",
            errors);
        RequireNonNegative(
            value.DrumMetalEnvironmentHeatGainPowerKw,
            "SteamWaterSystem.DrumMetalEnvironmentHeatGainPowerKw",
            errors);
        // Net environment power is loss minus gain. For example, a loss of 8 and a gain of 3 gives
        // 5, and DrumMetalToEnvironmentPowerKw must then also be 5.
        RequireNear(
            value.DrumMetalEnvironmentLossPowerKw - value.DrumMetalEnvironmentHeatGainPowerKw,
            value.DrumMetalEnvironmentNetPowerKw,
            "SteamWaterSystem.DrumMetalEnvironmentNetPowerKw",
            errors,
            AbsoluteTolerance);
        RequireNear(
            value.DrumMetalToEnvironmentPowerKw,
            value.DrumMetalEnvironmentNetPowerKw,
            "SteamWaterSystem.DrumMetalToEnvironmentPowerKw",
            errors,
            AbsoluteTolerance);
        // InventoryToDrumMetalPowerKw is split by sign. A value of 12 means wall cooling of 12 and
        // metal return of 0; a value of −5 means cooling of 0 and return of 5.
        RequireNear(
            Math.Max(value.InventoryToDrumMetalPowerKw, 0.0d),
            value.DrumWallCoolingPowerKw,
            "SteamWaterSystem.DrumWallCoolingPowerKw",
            errors,
            AbsoluteTolerance);
        RequireNear(
            Math.Max(-value.InventoryToDrumMetalPowerKw, 0.0d),
            value.DrumMetalReturnPowerKw,
            "SteamWaterSystem.DrumMetalReturnPowerKw",
            errors,
            AbsoluteTolerance);
        // The condensation-equivalent flow is optional; when it is absent, no check is made on it.
        if (value.DrumWallCondensationEquivalentMassFlowKgPerSecond is { } condensationFlow)
        {
            RequireNonNegative(
                condensationFlow,
                "SteamWaterSystem.DrumWallCondensationEquivalentMassFlowKgPerSecond",
                errors);
        }

        // The drum metal balance is inflow from inventory, minus loss to the environment, minus
        // storage. For example, 12 − 5 − 7 gives an expected residual of 0.
        ValidateResidual(
            value.DrumMetalBalanceResidual,
            value.InventoryToDrumMetalPowerKw
                - value.DrumMetalToEnvironmentPowerKw
                - value.DrumMetalStorageRateKw,
            "SteamWaterSystem.DrumMetalBalanceResidual",
            errors);
        // Null is passed in place of a recomputed value, because no balance for the inventory
        // energy residual is rebuilt in this method.
        ValidateResidual(value.EnergyResidual, null, "SteamWaterSystem.EnergyResidual", errors);
        // The combined residual must equal the sum of the two residual powers. For example, 0.01
        // and −0.004 give 0.006.
        ValidateResidual(
            value.CombinedEnergyResidual,
            value.EnergyResidual.PowerKw + value.DrumMetalBalanceResidual.PowerKw,
            "SteamWaterSystem.CombinedEnergyResidual",
            errors);
    }

    /// <summary>
    /// Checks the steam path in order: separation, superheater train, both safety valves, process
    /// header and factory line, then flue-gas measurement. Sign and range checks are mixed with
    /// balance checks on the header.
    /// </summary>
    private static void ValidateSteamPath(
        IntegratedSteamPathSnapshot value,
        ImmutableArray<ZonalSnapshotValidationError>.Builder errors)
    {
        // The separation flows are only checked for sign. Inlet flow is not compared against
        // carryover, returned liquid or process flow here.
        RequireNonNegative(
            value.Separation.InletMassFlowKgPerSecond,
            "SteamPath.Separation.InletMassFlowKgPerSecond",
            errors);
        RequireFraction(
            value.Separation.InletVaporQualityFraction,
            "SteamPath.Separation.InletVaporQualityFraction",
            errors);
        RequireNonNegative(
            value.Separation.CarryoverLiquidMassFlowKgPerSecond,
            "SteamPath.Separation.CarryoverLiquidMassFlowKgPerSecond",
            errors);
        RequireNonNegative(
            value.Separation.SeparatedLiquidReturnMassFlowKgPerSecond,
            "SteamPath.Separation.SeparatedLiquidReturnMassFlowKgPerSecond",
            errors);
        RequireNonNegative(
            value.Separation.ProcessMassFlowKgPerSecond,
            "SteamPath.Separation.ProcessMassFlowKgPerSecond",
            errors);
        // Post-demister quality is optional, and it is range-checked only when present.
        if (value.Separation.PostDemisterVaporQualityFraction is { } postQuality)
        {
            RequireFraction(
                postQuality,
                "SteamPath.Separation.PostDemisterVaporQualityFraction",
                errors);
        }

        // The train gets its own validation under the SteamPath prefix. The drum safety snapshot
        // and the superheater safety snapshot then share ValidateSteamSafety, with different
        // paths.
        ValidateSuperheaterTrain(value.SuperheaterTrain, "SteamPath.SuperheaterTrain", errors);
        ValidateSteamSafety(value.Safety, "SteamPath.Safety", errors);
        ValidateSteamSafety(
            value.SuperheaterSafety,
            "SteamPath.SuperheaterSafety",
            errors);
        RequireNonNegative(
            value.Process.RequestedValveOpening,
            "SteamPath.Process.RequestedValveOpening",
            errors);
        RequireNonNegative(
            value.Process.EffectiveValveOpening,
            "SteamPath.Process.EffectiveValveOpening",
            errors);
        RequirePositive(
            value.Process.HeaderPressureKpaAbsolute,
            "SteamPath.Process.HeaderPressureKpaAbsolute",
            errors);
        RequirePositive(
            value.Process.HeaderTemperatureKelvin,
            "SteamPath.Process.HeaderTemperatureKelvin",
            errors);
        RequirePositive(
            value.Process.FactoryBoundaryPressureKpaAbsolute,
            "SteamPath.Process.FactoryBoundaryPressureKpaAbsolute",
            errors);
        RequirePositive(value.Process.HeaderMassKg, "SteamPath.Process.HeaderMassKg", errors);
        RequirePositive(
            value.Process.HeaderStoredInternalEnergyKj,
            "SteamPath.Process.HeaderStoredInternalEnergyKj",
            errors);
        RequireNonNegative(
            value.Process.HeaderDryAirMassKg,
            "SteamPath.Process.HeaderDryAirMassKg",
            errors);
        RequireNonNegative(
            value.Process.HeaderDryAirStoredInternalEnergyKj,
            "SteamPath.Process.HeaderDryAirStoredInternalEnergyKj",
            errors);
        RequireNonNegative(
            value.Process.HeaderWaterVaporMassKg,
            "SteamPath.Process.HeaderWaterVaporMassKg",
            errors);
        RequireNonNegative(
            value.Process.HeaderCondensedWaterMassKg,
            "SteamPath.Process.HeaderCondensedWaterMassKg",
            errors);
        RequireNonNegative(
            value.Process.HeaderInletMassFlowKgPerSecond,
            "SteamPath.Process.HeaderInletMassFlowKgPerSecond",
            errors);
        RequireNonNegative(
            value.Process.FactoryMassFlowKgPerSecond,
            "SteamPath.Process.FactoryMassFlowKgPerSecond",
            errors);
        RequireNonNegative(
            value.Process.FactoryWaterMassFlowKgPerSecond,
            "SteamPath.Process.FactoryWaterMassFlowKgPerSecond",
            errors);
        RequireNonNegative(
            value.Process.FactoryDryAirMassFlowKgPerSecond,
            "SteamPath.Process.FactoryDryAirMassFlowKgPerSecond",
            errors);
        // The factory flow must equal water plus dry air, for example 1.2 + 0.3 = 1.5, but only
        // when one of the parts is positive. With both parts at zero the sum check is skipped, so
        // the total is then only checked for sign.
        if (value.Process.FactoryWaterMassFlowKgPerSecond > 0.0d
            || value.Process.FactoryDryAirMassFlowKgPerSecond > 0.0d)
        {
            RequireNear(
                value.Process.FactoryWaterMassFlowKgPerSecond
                    + value.Process.FactoryDryAirMassFlowKgPerSecond,
                value.Process.FactoryMassFlowKgPerSecond,
                "SteamPath.Process.FactoryMassFlowKgPerSecond",
                errors,
                GasEndpointMappingTolerance);
        }

        // The line pressure drop is header pressure minus boundary pressure. For example, 800 −
        // 780 must give FactoryLinePressureDropKpa near 20.
        RequireNear(
            value.Process.HeaderPressureKpaAbsolute
                - value.Process.FactoryBoundaryPressureKpaAbsolute,
            value.Process.FactoryLinePressureDropKpa,
            "SteamPath.Process.FactoryLinePressureDropKpa",
            errors,
            AbsoluteTolerance);
        // The header residuals are compared against zero. Mass and line-law residuals use
        // GasEndpointMappingTolerance, while the energy residuals use the literal tolerances
        // below.
        RequireNear(
            0.0d,
            value.Process.HeaderMassBalanceResidualKgPerSecond,
            "SteamPath.Process.HeaderMassBalanceResidualKgPerSecond",
            errors,
            GasEndpointMappingTolerance);
        // The header energy residual gets a fixed tolerance of 0.025, and the total energy
        // residual after it gets 0.05. These values are written out here rather than taken from
        // AbsoluteTolerance.
        RequireNear(
            0.0d,
            value.Process.HeaderEnergyBalanceResidualKw,
            "SteamPath.Process.HeaderEnergyBalanceResidualKw",
            errors,
            0.025d);
        RequireNear(
            0.0d,
            value.Process.HeaderDryAirMassBalanceResidualKgPerSecond,
            "SteamPath.Process.HeaderDryAirMassBalanceResidualKgPerSecond",
            errors,
            GasEndpointMappingTolerance);
        RequireNear(
            0.0d,
            value.Process.HeaderTotalEnergyBalanceResidualKw,
            "SteamPath.Process.HeaderTotalEnergyBalanceResidualKw",
            errors,
            0.05d);
        RequireNear(
            0.0d,
            value.Process.FactoryLineLawResidualKpa,
            "SteamPath.Process.FactoryLineLawResidualKpa",
            errors,
            GasEndpointMappingTolerance);
        // Wet and dry flue-gas flows are each checked for sign only. Their relation to each other
        // is not compared here.
        RequireNonNegative(
            value.FlueGasMeasurement.WetGasMassFlowKgPerSecond,
            "SteamPath.FlueGasMeasurement.WetGasMassFlowKgPerSecond",
            errors);
        RequireNonNegative(
            value.FlueGasMeasurement.DryGasMassFlowKgPerSecond,
            "SteamPath.FlueGasMeasurement.DryGasMassFlowKgPerSecond",
            errors);
    }

    /// <summary>
    /// Checks one safety-valve snapshot: four flow and opening values for sign, then an
    /// inactive-state rule that applies when the valve has no runtime connection.
    /// </summary>
    private static void ValidateSteamSafety(
        SteamSafetySnapshot value,
        string path,
        ImmutableArray<ZonalSnapshotValidationError>.Builder errors)
    {
        RequireNonNegative(value.EffectiveOpening, path + ".EffectiveOpening", errors);
        RequireNonNegative(value.CapacityMassFlowKgPerSecond, path + ".CapacityMassFlowKgPerSecond", errors);
        RequireNonNegative(value.DeliveredMassFlowKgPerSecond, path + ".DeliveredMassFlowKgPerSecond", errors);
        RequireNonNegative(value.EnergyFlowKw, path + ".EnergyFlowKw", errors);
        // A disconnected valve must report no latch, no manual override, and exact zeros for
        // opening, capacity, delivered flow and energy. The comparisons use != 0.0 with no
        // tolerance, so a leftover opening of 1e-9 is already reported.
        if (!value.IsRuntimeConnected
            && (value.PressureLatchOpen
                || value.ManualOverrideActive
                || value.EffectiveOpening != 0.0d
                || value.CapacityMassFlowKgPerSecond != 0.0d
                || value.DeliveredMassFlowKgPerSecond != 0.0d
                || value.EnergyFlowKw != 0.0d))
        {
            AddInconsistent(errors, path, "A safety-valve snapshot without runtime authority must remain explicitly inactive.");
        }
    }

    /// <summary>
    /// Checks the two-stage recovery train: the order enum, the gas ends, the stage identities in
    /// series, the gas continuity between stages, the power totals, and finally the feedback split.
    /// </summary>
    private static void ValidateHeatRecovery(
        HeatRecoveryTrainSnapshot value,
        ImmutableArray<ZonalSnapshotValidationError>.Builder errors)
    {
        // An undefined order is reported but does not stop the method. Its stages are later
        // compared against the default-filled id array from the switch below.
        if (!Enum.IsDefined(typeof(HeatRecoverySeriesOrder), value.SeriesOrder))
        {
            AddIdentity(errors, "HeatRecovery.SeriesOrder", "Recovery order is not defined.");
        }

        ValidateHotGas(value.GasIn, "HeatRecovery.GasIn", errors);
        ValidateHotGas(value.GasOut, "HeatRecovery.GasOut", errors);
        ValidateStageBalance(value.Balance, "HeatRecovery.Balance", errors);
        ValidateClamps(value.Clamps, "HeatRecovery.Clamps", null, errors);

        // The early return is needed because the code below indexes OrderedStages[0] and [1]
        // directly. A default, empty or longer array would otherwise throw or skip stages.
        if (value.OrderedStages.IsDefault || value.OrderedStages.Length != 2)
        {
            Add(
                errors,
                ZonalSnapshotErrorCode.CollectionInvalid,
                "HeatRecovery.OrderedStages",
                "The serial recovery train must contain exactly two stage entries.");
            return;
        }

        // The series order decides which stage id is expected at each position. For example,
        // EconomizerThenAirPreheater expects stage 0 to be the Economizer and stage 1 to be the
        // AirPreheater.
        var expectedStageIds = value.SeriesOrder switch
        {
            HeatRecoverySeriesOrder.AirPreheaterThenEconomizer => new[]
            {
                ThermalStageId.AirPreheater,
                ThermalStageId.Economizer
            },
            HeatRecoverySeriesOrder.EconomizerThenAirPreheater => new[]
            {
                ThermalStageId.Economizer,
                ThermalStageId.AirPreheater
            },
            _ => new ThermalStageId[2]
        };
        // Each stage is checked against the id expected for its position, with an indexed path
        // such as "HeatRecovery.OrderedStages[1]".
        for (var index = 0; index < value.OrderedStages.Length; index++)
        {
            ValidateRecoveryStage(
                value.OrderedStages[index],
                expectedStageIds[index],
                $"HeatRecovery.OrderedStages[{index}]",
                errors);
        }

        // Gas must flow without a gap: train inlet equals stage 0 inlet, stage 0 outlet equals
        // stage 1 inlet, and stage 1 outlet equals train outlet. All three are exact RequireEqual
        // comparisons.
        RequireEqual(
            value.GasIn,
            value.OrderedStages[0].Thermal.GasIn,
            "HeatRecovery.OrderedStages[0].Thermal.GasIn",
            errors);
        RequireEqual(
            value.OrderedStages[0].Thermal.GasOut,
            value.OrderedStages[1].Thermal.GasIn,
            "HeatRecovery.OrderedStages[1].Thermal.GasIn",
            errors);
        RequireEqual(value.OrderedStages[1].Thermal.GasOut, value.GasOut, "HeatRecovery.GasOut", errors);
        // The stored total must match the sum of both stages. For example, 300 and 200 give 500,
        // and the train balance's useful power must then match that total too.
        RequireNear(
            value.OrderedStages.Sum(stage => stage.RecoveredToColdSidePowerKw),
            value.TotalRecoveredToColdSidePowerKw,
            "HeatRecovery.TotalRecoveredToColdSidePowerKw",
            errors,
            AbsoluteTolerance);
        RequireNear(
            value.TotalRecoveredToColdSidePowerKw,
            value.Balance.UsefulTransferredPowerKw,
            "HeatRecovery.Balance.UsefulTransferredPowerKw",
            errors,
            AbsoluteTolerance);
        // Feedback is checked last, after the stage-id checks have reported any misplaced or
        // repeated stage.
        ValidateRecoveryFeedback(value, errors);
    }

    /// <summary>
    /// Checks one recovery stage against its expected stage id. This includes the line node, whose
    /// id is chosen from that stage id.
    /// </summary>
    private static void ValidateRecoveryStage(
        HeatRecoveryStageSnapshot value,
        ThermalStageId expectedStageId,
        string path,
        ImmutableArray<ZonalSnapshotValidationError>.Builder errors)
    {
        ValidateStage(value.Thermal, expectedStageId, path + ".Thermal", errors);
        RequireFraction(value.EffectivenessFraction, path + ".EffectivenessFraction", errors);
        RequireNonNegative(value.ColdSideMassFlowKgPerSecond, path + ".ColdSideMassFlowKgPerSecond", errors);
        RequirePositive(value.ColdSideInletTemperatureKelvin, path + ".ColdSideInletTemperatureKelvin", errors);
        RequirePositive(value.ColdSideOutletTemperatureKelvin, path + ".ColdSideOutletTemperatureKelvin", errors);
        RequireNonNegative(value.RecoveredToColdSidePowerKw, path + ".RecoveredToColdSidePowerKw", errors);
        RequireNear(
            value.RecoveredToColdSidePowerKw,
            value.Thermal.Balance.UsefulTransferredPowerKw,
            path + ".RecoveredToColdSidePowerKw",
            errors,
            AbsoluteTolerance);
        // Any expected id other than Economizer maps to the air-preheater line node, including the
        // default ids used for an undefined order.
        var expectedLineNodeId = expectedStageId == ThermalStageId.Economizer
            ? ThermalNodeId.EconomizerLine
            : ThermalNodeId.AirPreheaterLine;
        ValidateNode(value.LineNode, expectedLineNodeId, path + ".LineNode", errors);
        // A disabled stage must pass gas through unchanged and recover near-zero power. An enabled
        // stage has no extra check here.
        if (!value.IsEnabled)
        {
            RequireEqual(value.Thermal.GasIn, value.Thermal.GasOut, path + ".Thermal.GasOut", errors);
            RequireNear(0.0d, value.RecoveredToColdSidePowerKw, path + ".RecoveredToColdSidePowerKw", errors, AbsoluteTolerance);
        }
    }

    /// <summary>
    /// Checks that the feedback split agrees with the stages and the train total, and that
    /// recovered minus applied minus stored power balances.
    /// </summary>
    private static void ValidateRecoveryFeedback(
        HeatRecoveryTrainSnapshot recovery,
        ImmutableArray<ZonalSnapshotValidationError>.Builder errors)
    {
        var feedback = recovery.Feedback;
        RequireNonNegative(
            feedback.RecoveredToFeedwaterPowerKw,
            "HeatRecovery.Feedback.RecoveredToFeedwaterPowerKw",
            errors);
        RequireNonNegative(
            feedback.RecoveredToCombustionAirPowerKw,
            "HeatRecovery.Feedback.RecoveredToCombustionAirPowerKw",
            errors);
        RequireNonNegative(
            feedback.AppliedToFeedwaterPowerKw,
            "HeatRecovery.Feedback.AppliedToFeedwaterPowerKw",
            errors);
        RequireNonNegative(
            feedback.AppliedToCombustionAirPowerKw,
            "HeatRecovery.Feedback.AppliedToCombustionAirPowerKw",
            errors);
        RequireNonNegative(
            feedback.FeedwaterStoredEnergyKj,
            "HeatRecovery.Feedback.FeedwaterStoredEnergyKj",
            errors);
        RequireNonNegative(
            feedback.CombustionAirStoredEnergyKj,
            "HeatRecovery.Feedback.CombustionAirStoredEnergyKj",
            errors);

        // The earlier checks report a duplicated or missing stage id as errors; a stage that is
        // not found is then left out of these comparisons.
        var feedwaterStage = recovery.OrderedStages
            .FirstOrDefault(stage => stage.Thermal.StageId == ThermalStageId.Economizer);
        var processAirStage = recovery.OrderedStages
            .FirstOrDefault(stage => stage.Thermal.StageId == ThermalStageId.AirPreheater);
        if (feedwaterStage is not null)
        {
            RequireNear(
                feedwaterStage.RecoveredToColdSidePowerKw,
                feedback.RecoveredToFeedwaterPowerKw,
                "HeatRecovery.Feedback.RecoveredToFeedwaterPowerKw",
                errors,
                AbsoluteTolerance);
        }
        if (processAirStage is not null)
        {
            RequireNear(
                processAirStage.RecoveredToColdSidePowerKw,
                feedback.RecoveredToCombustionAirPowerKw,
                "HeatRecovery.Feedback.RecoveredToCombustionAirPowerKw",
                errors,
                AbsoluteTolerance);
        }
        // The two feedback targets must add up to the train total. This check runs even when a
        // stage lookup above found nothing.
        RequireNear(
            feedback.RecoveredToFeedwaterPowerKw + feedback.RecoveredToCombustionAirPowerKw,
            recovery.TotalRecoveredToColdSidePowerKw,
            "HeatRecovery.TotalRecoveredToColdSidePowerKw",
            errors,
            AbsoluteTolerance);
        // Example: recovered 300 + 200, minus applied 280 + 190, minus storage 30, gives an
        // expected residual of 0.
        ValidateResidual(
            feedback.BalanceResidual,
            feedback.RecoveredToFeedwaterPowerKw
                + feedback.RecoveredToCombustionAirPowerKw
                - feedback.AppliedToFeedwaterPowerKw
                - feedback.AppliedToCombustionAirPowerKw
                - feedback.StorageRateKw,
            "HeatRecovery.Feedback.BalanceResidual",
            errors);
    }

    /// <summary>
    /// Checks the stack against fixed identities, the StackShell stage and node and the
    /// StackExhaust id, then checks that its summary fields mirror the shell stage's balance and
    /// outlet gas.
    /// </summary>
    private static void ValidateStack(
        StackSystemSnapshot value,
        ImmutableArray<ZonalSnapshotValidationError>.Builder errors)
    {
        ValidateStage(value.ShellStage, ThermalStageId.StackShell, "Stack.ShellStage", errors);
        // Only the exhaust id is checked here; no exhaust stage snapshot is validated in this
        // method.
        if (value.ExhaustStageId != ThermalStageId.StackExhaust)
        {
            AddIdentity(errors, "Stack.ExhaustStageId", "The chimney exhaust must remain the final StackExhaust stage.");
        }

        ValidateNode(value.ShellNode, ThermalNodeId.StackShell, "Stack.ShellNode", errors);
        RequireNonNegative(value.ShellEnvironmentLossKw, "Stack.ShellEnvironmentLossKw", errors);
        // The stack's loss, storage and exhaust enthalpy are each compared against the matching
        // value in the shell stage, all at AbsoluteTolerance.
        RequireNear(
            value.ShellEnvironmentLossKw,
            value.ShellStage.Balance.EnvironmentLossKw,
            "Stack.ShellEnvironmentLossKw",
            errors,
            AbsoluteTolerance);
        RequireNear(
            value.ShellStorageRateKw,
            value.ShellStage.Balance.StorageRateKw,
            "Stack.ShellStorageRateKw",
            errors,
            AbsoluteTolerance);
        RequireNear(
            value.ExhaustEnthalpyFlowKw,
            value.ShellStage.GasOut.EnthalpyFlowKw,
            "Stack.ExhaustEnthalpyFlowKw",
            errors,
            AbsoluteTolerance);
        // The stack residual is checked against the shell stage's own residual power, not against
        // a balance rebuilt from the stack fields.
        ValidateResidual(
            value.BalanceResidual,
            value.ShellStage.Balance.Residual.PowerKw,
            "Stack.BalanceResidual",
            errors);
    }
}
