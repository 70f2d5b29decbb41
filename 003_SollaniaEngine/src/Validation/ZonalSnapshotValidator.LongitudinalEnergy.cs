/*
 * Checks the steam-water longitudinal energy boundary of a zonal snapshot and appends every
 * finding to the shared errors builder instead of throwing, so all checks run even after the first
 * failure. ValidateSteamWaterLongitudinalEnergy first checks identities, references and sign
 * rules, then sends each of the fifteen named streams through ValidateEnergyStream. After that it
 * checks that values copied into the boundary agree with the SteamWaterSystem, HeatRecovery,
 * ConvectiveZone2 and SteamPath sections. Last, it rebuilds each unit's mass and energy balance
 * from stream flows and checks that the per-unit residuals add up to the global one.
 */
using System.Collections.Immutable;
using Sollania.Contracts.Zonal;

namespace Sollania.Engine.Validation;

/// <summary>
/// Explicit invariant gate for ETL, canonical serialization, cockpit hydration, and
/// regression assertions. The validator sees a snapshot; it never reconstructs solver
/// state to make a broken snapshot appear valid.
/// </summary>
public static partial class ZonalSnapshotValidator
{
    /// <summary>
    /// Reads only the snapshot and writes only to the errors builder, with no early return, so the
    /// order of the steps below changes only the order in which errors appear, never which errors
    /// are found.
    /// </summary>
    private static void ValidateSteamWaterLongitudinalEnergy(ZonalPlantSnapshot snapshot, ImmutableArray<ZonalSnapshotValidationError>.Builder errors)
    {
        var boundary = snapshot.SteamWaterLongitudinalEnergy;
        // The generic Enum.IsDefined rejects any value that is not a declared member, such as an
        // integer cast into the enum, so a corrupt source is reported instead of flowing into
        // later checks.
        if (!Enum.IsDefined(boundary.WaterSupplySource))
        {
            AddIdentity(errors, "SteamWaterLongitudinalEnergy.WaterSupplySource", "Unknown water supply source.");
        }

        // These flows and powers may be zero but never negative; the checks against zero when the
        // condenser is inactive come later and are applied separately.
        RequireNonNegative(boundary.CondenserHeatToFeedwaterKw, "SteamWaterLongitudinalEnergy.CondenserHeatToFeedwaterKw", errors);
        RequireNonNegative(boundary.CondenserSteamExtractionMassFlowKgPerSecond, "SteamWaterLongitudinalEnergy.CondenserSteamExtractionMassFlowKgPerSecond", errors);
        RequireNonNegative(boundary.CondenserSteamExtractionEnthalpyFlowKw, "SteamWaterLongitudinalEnergy.CondenserSteamExtractionEnthalpyFlowKw", errors);
        RequireNonNegative(boundary.CondensatePressurizationElectricalPowerKw, "SteamWaterLongitudinalEnergy.CondensatePressurizationElectricalPowerKw", errors);
        RequireNonNegative(boundary.CondensatePressurizationExternalLossPowerKw, "SteamWaterLongitudinalEnergy.CondensatePressurizationExternalLossPowerKw", errors);
        // The condenser's own mass and energy residuals must vanish within AbsoluteTolerance; they
        // are also added into the global residual sums further down.
        RequireNear(0d, boundary.CondenserMassResidualKgPerSecond, "SteamWaterLongitudinalEnergy.CondenserMassResidualKgPerSecond", errors, AbsoluteTolerance);
        RequireNear(0d, boundary.CondenserEnergyResidualKw, "SteamWaterLongitudinalEnergy.CondenserEnergyResidualKw", errors, AbsoluteTolerance);
        // Condenser heat must equal applied feedwater mass flow times the rise from
        // post-economizer to applied specific enthalpy, e.g. 10 kg/s × (500 − 480) kJ/kg = 200 kW;
        // the mismatch is reported under the post-economizer enthalpy, the value derived from this
        // relation.
        RequireNear(
            boundary.CondenserHeatToFeedwaterKw,
            boundary.AppliedFeedwater.State.MassFlowKgPerSecond * (boundary.AppliedFeedwater.State.SpecificEnthalpyKjPerKg - boundary.PostEconomizerFeedwaterSpecificEnthalpyKjPerKg),
            "SteamWaterLongitudinalEnergy.PostEconomizerFeedwaterSpecificEnthalpyKjPerKg", errors, AbsoluteTolerance);
        // With the condenser off, the four power terms listed must be zero; the extraction mass
        // flow keeps only its non-negative check from above.
        if (!boundary.CondenserActive)
        {
            RequireNear(0d, boundary.CondenserHeatToFeedwaterKw, "SteamWaterLongitudinalEnergy.CondenserHeatToFeedwaterKw", errors, AbsoluteTolerance);
            RequireNear(0d, boundary.CondenserSteamExtractionEnthalpyFlowKw, "SteamWaterLongitudinalEnergy.CondenserSteamExtractionEnthalpyFlowKw", errors, AbsoluteTolerance);
            RequireNear(0d, boundary.CondensatePressurizationElectricalPowerKw, "SteamWaterLongitudinalEnergy.CondensatePressurizationElectricalPowerKw", errors, AbsoluteTolerance);
            RequireNear(0d, boundary.CondensatePressurizationExternalLossPowerKw, "SteamWaterLongitudinalEnergy.CondensatePressurizationExternalLossPowerKw", errors, AbsoluteTolerance);
        }

        // Only one boundary identity is accepted, so a snapshot carrying any other boundary
        // definition fails here even if its numbers balance.
        if (boundary.BoundaryId != SteamWaterEnergyBoundaryId.RawFeedwaterAndAppliedHeatToFactoryAndExternalSinks)
        {
            AddIdentity(errors, "SteamWaterLongitudinalEnergy.BoundaryId", "The longitudinal steam-water energy boundary identity is invalid.");
        }

        // Pins the embedded reference to the single accepted enthalpy reference, IAPWS-IF97 native
        // V1.
        if (boundary.Reference.Id != SteamEnergyReferenceId.IapwsIf97NativeV1)
        {
            AddIdentity(errors, "SteamWaterLongitudinalEnergy.Reference.Id", "The longitudinal energy reference identity is invalid.");
        }

        // Together with the check above, this pins the boundary-level ReferenceId as well; each
        // stream is later compared against this ReferenceId, not against Reference.Id.
        if (boundary.ReferenceId != boundary.Reference.Id)
        {
            AddIdentity(errors, "SteamWaterLongitudinalEnergy.ReferenceId", "The boundary reference must match Reference.Id.");
        }

        // The reference text fields are required; null, empty and whitespace-only values all count
        // as missing.
        if (string.IsNullOrWhiteSpace(boundary.Reference.Version))
        {
            AddRequired(errors, "SteamWaterLongitudinalEnergy.Reference.Version");
        }

        if (string.IsNullOrWhiteSpace(boundary.Reference.Description))
        {
            AddRequired(errors, "SteamWaterLongitudinalEnergy.Reference.Description");
        }

        if (string.IsNullOrWhiteSpace(boundary.Reference.PropertyModel))
        {
            AddRequired(errors, "SteamWaterLongitudinalEnergy.Reference.PropertyModel");
        }

        // The reference specific enthalpy must be zero, which is what lets enthalpy flows be
        // formed below as plain mass flow times specific enthalpy with no offset.
        RequireNear(0d, boundary.Reference.ReferenceSpecificEnthalpyKjPerKg, "SteamWaterLongitudinalEnergy.Reference.ReferenceSpecificEnthalpyKjPerKg", errors, AbsoluteTolerance);

        // Pairs each of the fifteen boundary streams with the StreamId it must carry and the path
        // fragment used in its error messages; a stream added to the boundary is not checked by
        // ValidateEnergyStream unless it is also listed here.
        var expectedIds = new (string Path, SteamEnergyStreamSnapshot Stream, SteamEnergyStreamId Id)[]
        {
            ("SprayWater", boundary.SprayWater, SteamEnergyStreamId.SprayWater),
            ("RawFeedwater", boundary.RawFeedwater, SteamEnergyStreamId.RawFeedwater),
            ("AppliedFeedwater", boundary.AppliedFeedwater, SteamEnergyStreamId.AppliedFeedwater),
            ("WetSteamWithdrawal", boundary.WetSteamWithdrawal, SteamEnergyStreamId.WetSteamWithdrawal),
            ("SeparatorSteamOut", boundary.SeparatorSteamOut, SteamEnergyStreamId.SeparatorSteamOut),
            ("SeparatedLiquidReturn", boundary.SeparatedLiquidReturn, SteamEnergyStreamId.SeparatedLiquidReturn),
            ("PrimarySuperheaterIn", boundary.PrimarySuperheaterIn, SteamEnergyStreamId.PrimarySuperheaterIn),
            ("PrimarySuperheaterOut", boundary.PrimarySuperheaterOut, SteamEnergyStreamId.PrimarySuperheaterOut),
            ("AttemperatorOut", boundary.AttemperatorOut, SteamEnergyStreamId.AttemperatorOut),
            ("FinalSuperheaterOut", boundary.FinalSuperheaterOut, SteamEnergyStreamId.FinalSuperheaterOut),
            ("HeaderIn", boundary.HeaderIn, SteamEnergyStreamId.HeaderIn),
            ("FactoryOut", boundary.FactoryOut, SteamEnergyStreamId.FactoryOut),
            ("DrumSafetyOut", boundary.DrumSafetyOut, SteamEnergyStreamId.DrumSafetyOut),
            ("SuperheaterSafetyOut", boundary.SuperheaterSafetyOut, SteamEnergyStreamId.SuperheaterSafetyOut),
            ("BlowdownOut", boundary.BlowdownOut, SteamEnergyStreamId.BlowdownOut)
        };
        foreach (var expected in expectedIds)
        {
            // Each stream is checked against boundary.ReferenceId, so a stream whose reference
            // differs from the boundary's is reported even when both are otherwise valid.
            ValidateEnergyStream(expected.Stream, expected.Id, boundary.ReferenceId, $"SteamWaterLongitudinalEnergy.{expected.Path}", errors);
        }

        // Applied heat and metal-to-steam powers must not be negative; they enter the unit
        // balances below only as inflows.
        RequireNonNegative(boundary.EconomizerAppliedHeatPowerKw, "SteamWaterLongitudinalEnergy.EconomizerAppliedHeatPowerKw", errors);
        RequireNonNegative(boundary.Evaporator1AppliedHeatPowerKw, "SteamWaterLongitudinalEnergy.Evaporator1AppliedHeatPowerKw", errors);
        RequireNonNegative(boundary.Evaporator2AppliedHeatPowerKw, "SteamWaterLongitudinalEnergy.Evaporator2AppliedHeatPowerKw", errors);
        RequireNonNegative(boundary.PrimarySuperheaterMetalToSteamPowerKw, "SteamWaterLongitudinalEnergy.PrimarySuperheaterMetalToSteamPowerKw", errors);
        RequireNonNegative(boundary.FinalSuperheaterMetalToSteamPowerKw, "SteamWaterLongitudinalEnergy.FinalSuperheaterMetalToSteamPowerKw", errors);
        RequireNonNegative(boundary.SuperheaterTrainMetalToSteamPowerKw, "SteamWaterLongitudinalEnergy.SuperheaterTrainMetalToSteamPowerKw", errors);
        // The superheater train total must equal the sum of its two banks, e.g. 300 kW + 200 kW =
        // 500 kW.
        RequireNear(boundary.PrimarySuperheaterMetalToSteamPowerKw + boundary.FinalSuperheaterMetalToSteamPowerKw, boundary.SuperheaterTrainMetalToSteamPowerKw, "SteamWaterLongitudinalEnergy.SuperheaterTrainMetalToSteamPowerKw", errors, AbsoluteTolerance);
        RequireNonNegative(boundary.DrumMetalEnvironmentLossPowerKw, "SteamWaterLongitudinalEnergy.DrumMetalEnvironmentLossPowerKw", errors);
        RequireNonNegative(boundary.DrumMetalEnvironmentHeatGainPowerKw, "SteamWaterLongitudinalEnergy.DrumMetalEnvironmentHeatGainPowerKw", errors);
        // Net drum metal environment power is loss minus gain, e.g. 12 − 2 = 10 kW, so a negative
        // net means the environment heats the drum metal.
        RequireNear(boundary.DrumMetalEnvironmentLossPowerKw - boundary.DrumMetalEnvironmentHeatGainPowerKw, boundary.DrumMetalEnvironmentNetPowerKw, "SteamWaterLongitudinalEnergy.DrumMetalEnvironmentNetPowerKw", errors, AbsoluteTolerance);
        // From here the boundary's copies of values held in other snapshot sections must agree
        // with those sections; the error path always names the boundary field.
        RequireNear(snapshot.HeatRecovery.Feedback.AppliedToFeedwaterPowerKw, boundary.EconomizerAppliedHeatPowerKw, "SteamWaterLongitudinalEnergy.EconomizerAppliedHeatPowerKw", errors, AbsoluteTolerance);
        RequireNear(snapshot.SteamWaterSystem.Evaporator1PowerKw, boundary.Evaporator1AppliedHeatPowerKw, "SteamWaterLongitudinalEnergy.Evaporator1AppliedHeatPowerKw", errors, AbsoluteTolerance);
        RequireNear(snapshot.SteamWaterSystem.Evaporator2PowerKw, boundary.Evaporator2AppliedHeatPowerKw, "SteamWaterLongitudinalEnergy.Evaporator2AppliedHeatPowerKw", errors, AbsoluteTolerance);
        RequireNear(snapshot.ConvectiveZone2.SuperheaterTrain.PrimarySuperheater.MetalToSteamPowerKw, boundary.PrimarySuperheaterMetalToSteamPowerKw, "SteamWaterLongitudinalEnergy.PrimarySuperheaterMetalToSteamPowerKw", errors, AbsoluteTolerance);
        RequireNear(snapshot.ConvectiveZone2.SuperheaterTrain.FinalSuperheater.MetalToSteamPowerKw, boundary.FinalSuperheaterMetalToSteamPowerKw, "SteamWaterLongitudinalEnergy.FinalSuperheaterMetalToSteamPowerKw", errors, AbsoluteTolerance);
        RequireNear(snapshot.ConvectiveZone2.SuperheaterTrain.TotalMetalToSteamPowerKw, boundary.SuperheaterTrainMetalToSteamPowerKw, "SteamWaterLongitudinalEnergy.SuperheaterTrainMetalToSteamPowerKw", errors, AbsoluteTolerance);
        RequireNear(snapshot.SteamWaterSystem.InventoryToDrumMetalPowerKw, boundary.InventoryToDrumMetalPowerKw, "SteamWaterLongitudinalEnergy.InventoryToDrumMetalPowerKw", errors, AbsoluteTolerance);
        RequireNear(snapshot.SteamWaterSystem.DrumMetalStorageRateKw, boundary.DrumMetalStorageRateKw, "SteamWaterLongitudinalEnergy.DrumMetalStorageRateKw", errors, AbsoluteTolerance);
        RequireNear(snapshot.SteamWaterSystem.DrumMetalEnvironmentLossPowerKw, boundary.DrumMetalEnvironmentLossPowerKw, "SteamWaterLongitudinalEnergy.DrumMetalEnvironmentLossPowerKw", errors, AbsoluteTolerance);
        RequireNear(snapshot.SteamWaterSystem.DrumMetalEnvironmentHeatGainPowerKw, boundary.DrumMetalEnvironmentHeatGainPowerKw, "SteamWaterLongitudinalEnergy.DrumMetalEnvironmentHeatGainPowerKw", errors, AbsoluteTolerance);
        RequireNear(snapshot.SteamWaterSystem.DrumMetalEnvironmentNetPowerKw, boundary.DrumMetalEnvironmentNetPowerKw, "SteamWaterLongitudinalEnergy.DrumMetalEnvironmentNetPowerKw", errors, AbsoluteTolerance);
        RequireNear(snapshot.SteamWaterSystem.DrumMetalBalanceResidual.PowerKw, boundary.DrumMetalBalanceResidual.PowerKw, "SteamWaterLongitudinalEnergy.DrumMetalBalanceResidual.PowerKw", errors, AbsoluteTolerance);
        RequireNear(snapshot.SteamWaterSystem.CombinedEnergyResidual.PowerKw, boundary.InventoryAndDrumMetalEnergyResidual.PowerKw, "SteamWaterLongitudinalEnergy.InventoryAndDrumMetalEnergyResidual.PowerKw", errors, AbsoluteTolerance);
        RequireNear(snapshot.SteamWaterSystem.EnergyAccumulationRateKw, boundary.InventoryEnergyAccumulationRateKw, "SteamWaterLongitudinalEnergy.InventoryEnergyAccumulationRateKw", errors, AbsoluteTolerance);
        // The sign is flipped on purpose: the inventory balance mass residual must be the negative
        // of the SteamWaterSystem mass residual, e.g. 0.01 kg/s there means −0.01 kg/s here.
        RequireNear(-snapshot.SteamWaterSystem.MassResidualKgPerSecond, boundary.InventoryBalance.MassResidualKgPerSecond, "SteamWaterLongitudinalEnergy.InventoryBalance.MassResidualKgPerSecond", errors, AbsoluteTolerance);
        RequireNear(snapshot.SteamWaterSystem.EnergyResidual.PowerKw, boundary.InventoryBalance.EnergyResidual.PowerKw, "SteamWaterLongitudinalEnergy.InventoryBalance.EnergyResidual.PowerKw", errors, AbsoluteTolerance);
        // Blowdown net heat loss is the blowdown enthalpy flow minus the blowdown mass valued at
        // applied feedwater enthalpy, e.g. 1200 kW − 1 kg/s × 500 kJ/kg = 700 kW; this error is
        // reported under the SteamWaterSystem path.
        RequireNear(
            boundary.BlowdownOut.EnthalpyFlowKw - boundary.BlowdownOut.State.MassFlowKgPerSecond * boundary.AppliedFeedwater.State.SpecificEnthalpyKjPerKg,
            snapshot.SteamWaterSystem.BlowdownNetHeatLossPowerKw, "SteamWaterSystem.BlowdownNetHeatLossPowerKw", errors, AbsoluteTolerance);
        RequireNear(snapshot.SteamPath.Separation.InletMassFlowKgPerSecond, boundary.WetSteamWithdrawal.State.MassFlowKgPerSecond, "SteamWaterLongitudinalEnergy.WetSteamWithdrawal.State.MassFlowKgPerSecond", errors, AbsoluteTolerance);
        RequireNear(snapshot.SteamPath.Separation.SeparatedLiquidReturnMassFlowKgPerSecond, boundary.SeparatedLiquidReturn.State.MassFlowKgPerSecond, "SteamWaterLongitudinalEnergy.SeparatedLiquidReturn.State.MassFlowKgPerSecond", errors, AbsoluteTolerance);
        // RequireSteamNear compares whole steam states; the separator steam outlet must match the
        // superheater train inlet.
        RequireSteamNear(snapshot.SteamPath.SuperheaterTrain.SteamIn, boundary.SeparatorSteamOut.State, "SteamWaterLongitudinalEnergy.SeparatorSteamOut.State", errors);
        RequireSteamNear(snapshot.SteamPath.SuperheaterTrain.PrimarySuperheater.SteamIn, boundary.PrimarySuperheaterIn.State, "SteamWaterLongitudinalEnergy.PrimarySuperheaterIn.State", errors);
        RequireSteamNear(snapshot.SteamPath.SuperheaterTrain.PrimarySuperheater.SteamOut, boundary.PrimarySuperheaterOut.State, "SteamWaterLongitudinalEnergy.PrimarySuperheaterOut.State", errors);
        // The attemperator outlet must match the steam between the two superheater banks, which
        // places spray mixing between primary and final banks.
        RequireSteamNear(snapshot.SteamPath.SuperheaterTrain.SteamBetweenBanks, boundary.AttemperatorOut.State, "SteamWaterLongitudinalEnergy.AttemperatorOut.State", errors);
        RequireSteamNear(snapshot.SteamPath.SuperheaterTrain.FinalSuperheater.SteamOut, boundary.FinalSuperheaterOut.State, "SteamWaterLongitudinalEnergy.FinalSuperheaterOut.State", errors);
        // Train metal-to-steam power must equal final outlet minus primary inlet minus spray
        // enthalpy flow, e.g. 3000 − 2400 − 100 = 500 kW; the spray is subtracted because it
        // enters the train without passing over metal.
        RequireNear(
            boundary.FinalSuperheaterOut.EnthalpyFlowKw - boundary.PrimarySuperheaterIn.EnthalpyFlowKw - boundary.SprayWater.EnthalpyFlowKw,
            snapshot.SteamPath.SuperheaterTrain.TotalMetalToSteamPowerKw, "SteamPath.SuperheaterTrain.TotalMetalToSteamPowerKw", errors, AbsoluteTolerance);
        RequireNear(snapshot.SteamPath.Separation.ProcessMassFlowKgPerSecond, boundary.SeparatorSteamOut.State.MassFlowKgPerSecond, "SteamWaterLongitudinalEnergy.SeparatorSteamOut.State.MassFlowKgPerSecond", errors, AbsoluteTolerance);
        RequireNear(snapshot.SteamPath.Process.HeaderInletMassFlowKgPerSecond, boundary.HeaderIn.State.MassFlowKgPerSecond, "SteamWaterLongitudinalEnergy.HeaderIn.State.MassFlowKgPerSecond", errors, AbsoluteTolerance);
        RequireNear(snapshot.SteamPath.Process.FactoryWaterMassFlowKgPerSecond, boundary.FactoryOut.State.MassFlowKgPerSecond, "SteamWaterLongitudinalEnergy.FactoryOut.State.MassFlowKgPerSecond", errors, AbsoluteTolerance);
        // The factory outlet state must match the header's pressure, temperature and vapor
        // quality; quality is nullable and so goes through RequireNullableNear.
        RequireNear(snapshot.SteamPath.Process.HeaderPressureKpaAbsolute, boundary.FactoryOut.State.PressureKpaAbsolute, "SteamWaterLongitudinalEnergy.FactoryOut.State.PressureKpaAbsolute", errors, AbsoluteTolerance);
        RequireNear(snapshot.SteamPath.Process.HeaderTemperatureKelvin, boundary.FactoryOut.State.TemperatureKelvin, "SteamWaterLongitudinalEnergy.FactoryOut.State.TemperatureKelvin", errors, AbsoluteTolerance);
        RequireNullableNear(snapshot.SteamPath.Process.HeaderVaporQualityFraction, boundary.FactoryOut.State.VaporQualityFraction, "SteamWaterLongitudinalEnergy.FactoryOut.State.VaporQualityFraction", errors);
        // Drum and superheater safety outlets must match the safety sections in both mass flow and
        // energy flow.
        RequireNear(snapshot.SteamPath.Safety.DeliveredMassFlowKgPerSecond, boundary.DrumSafetyOut.State.MassFlowKgPerSecond, "SteamWaterLongitudinalEnergy.DrumSafetyOut.State.MassFlowKgPerSecond", errors, AbsoluteTolerance);
        RequireNear(snapshot.SteamPath.Safety.EnergyFlowKw, boundary.DrumSafetyOut.EnthalpyFlowKw, "SteamWaterLongitudinalEnergy.DrumSafetyOut.EnthalpyFlowKw", errors, AbsoluteTolerance);
        RequireNear(snapshot.SteamPath.SuperheaterSafety.DeliveredMassFlowKgPerSecond, boundary.SuperheaterSafetyOut.State.MassFlowKgPerSecond, "SteamWaterLongitudinalEnergy.SuperheaterSafetyOut.State.MassFlowKgPerSecond", errors, AbsoluteTolerance);
        RequireNear(snapshot.SteamPath.SuperheaterSafety.EnergyFlowKw, boundary.SuperheaterSafetyOut.EnthalpyFlowKw, "SteamWaterLongitudinalEnergy.SuperheaterSafetyOut.EnthalpyFlowKw", errors, AbsoluteTolerance);
        RequireNear(snapshot.SteamWaterSystem.AppliedBlowdownMassFlowKgPerSecond, boundary.BlowdownOut.State.MassFlowKgPerSecond, "SteamWaterLongitudinalEnergy.BlowdownOut.State.MassFlowKgPerSecond", errors, AbsoluteTolerance);

        // All unit balances below use the furnace zone 1 minimum reference power as their
        // tolerance, not AbsoluteTolerance.
        var tolerance = snapshot.FurnaceZone1.Common.Balance.MinimumReferencePowerKw;
        // Economizer: raw feedwater plus economizer heat in, applied feedwater out, no
        // accumulation; condenser heat is taken off the outlet so heat added by the condenser is
        // not credited to the economizer.
        ValidateExpectedLongitudinalBalance(boundary.EconomizerBalance, boundary.RawFeedwater.State.MassFlowKgPerSecond, boundary.AppliedFeedwater.State.MassFlowKgPerSecond, 0d,
            boundary.RawFeedwater.EnthalpyFlowKw + boundary.EconomizerAppliedHeatPowerKw, boundary.AppliedFeedwater.EnthalpyFlowKw - boundary.CondenserHeatToFeedwaterKw, 0d, tolerance, "SteamWaterLongitudinalEnergy.EconomizerBalance", errors);
        // Inventory: applied feedwater and separated liquid return in; wet steam, drum safety,
        // blowdown and condenser extraction out; evaporator heats add energy, drum metal transfer
        // removes it, and inventory mass and energy may accumulate.
        ValidateExpectedLongitudinalBalance(boundary.InventoryBalance,
            boundary.AppliedFeedwater.State.MassFlowKgPerSecond + boundary.SeparatedLiquidReturn.State.MassFlowKgPerSecond,
            boundary.WetSteamWithdrawal.State.MassFlowKgPerSecond + boundary.DrumSafetyOut.State.MassFlowKgPerSecond + boundary.BlowdownOut.State.MassFlowKgPerSecond + boundary.CondenserSteamExtractionMassFlowKgPerSecond,
            boundary.InventoryMassAccumulationRateKgPerSecond,
            boundary.AppliedFeedwater.EnthalpyFlowKw + boundary.Evaporator1AppliedHeatPowerKw + boundary.Evaporator2AppliedHeatPowerKw + boundary.SeparatedLiquidReturn.EnthalpyFlowKw,
            boundary.WetSteamWithdrawal.EnthalpyFlowKw + boundary.DrumSafetyOut.EnthalpyFlowKw + boundary.BlowdownOut.EnthalpyFlowKw + boundary.CondenserSteamExtractionEnthalpyFlowKw + boundary.InventoryToDrumMetalPowerKw,
            boundary.InventoryEnergyAccumulationRateKw,
            tolerance, "SteamWaterLongitudinalEnergy.InventoryBalance", errors);
        // Separator: wet steam splits into steam outlet plus liquid return, with no storage in
        // mass or energy.
        ValidateExpectedLongitudinalBalance(boundary.SeparatorBalance, boundary.WetSteamWithdrawal.State.MassFlowKgPerSecond, boundary.SeparatorSteamOut.State.MassFlowKgPerSecond + boundary.SeparatedLiquidReturn.State.MassFlowKgPerSecond, 0d,
            boundary.WetSteamWithdrawal.EnthalpyFlowKw, boundary.SeparatorSteamOut.EnthalpyFlowKw + boundary.SeparatedLiquidReturn.EnthalpyFlowKw, 0d, tolerance, "SteamWaterLongitudinalEnergy.SeparatorBalance", errors);
        // Primary superheater: inlet plus metal-to-steam power equals outlet, mass unchanged.
        ValidateExpectedLongitudinalBalance(boundary.PrimarySuperheaterBalance, boundary.PrimarySuperheaterIn.State.MassFlowKgPerSecond, boundary.PrimarySuperheaterOut.State.MassFlowKgPerSecond, 0d,
            boundary.PrimarySuperheaterIn.EnthalpyFlowKw + boundary.PrimarySuperheaterMetalToSteamPowerKw, boundary.PrimarySuperheaterOut.EnthalpyFlowKw, 0d, tolerance, "SteamWaterLongitudinalEnergy.PrimarySuperheaterBalance", errors);
        // Attemperator: primary outlet and spray water mix into one outlet, conserving mass and
        // enthalpy flow.
        ValidateExpectedLongitudinalBalance(boundary.AttemperatorBalance, boundary.PrimarySuperheaterOut.State.MassFlowKgPerSecond + boundary.SprayWater.State.MassFlowKgPerSecond, boundary.AttemperatorOut.State.MassFlowKgPerSecond, 0d,
            boundary.PrimarySuperheaterOut.EnthalpyFlowKw + boundary.SprayWater.EnthalpyFlowKw, boundary.AttemperatorOut.EnthalpyFlowKw, 0d, tolerance, "SteamWaterLongitudinalEnergy.AttemperatorBalance", errors);
        // Final superheater: attemperator outlet plus metal power equals final outlet.
        ValidateExpectedLongitudinalBalance(boundary.FinalSuperheaterBalance, boundary.AttemperatorOut.State.MassFlowKgPerSecond, boundary.FinalSuperheaterOut.State.MassFlowKgPerSecond, 0d,
            boundary.AttemperatorOut.EnthalpyFlowKw + boundary.FinalSuperheaterMetalToSteamPowerKw, boundary.FinalSuperheaterOut.EnthalpyFlowKw, 0d, tolerance, "SteamWaterLongitudinalEnergy.FinalSuperheaterBalance", errors);
        // Post-final split: final outlet divides between the header and the superheater safety
        // outlet.
        ValidateExpectedLongitudinalBalance(boundary.PostFinalSuperheaterSplitBalance, boundary.FinalSuperheaterOut.State.MassFlowKgPerSecond, boundary.HeaderIn.State.MassFlowKgPerSecond + boundary.SuperheaterSafetyOut.State.MassFlowKgPerSecond, 0d,
            boundary.FinalSuperheaterOut.EnthalpyFlowKw, boundary.HeaderIn.EnthalpyFlowKw + boundary.SuperheaterSafetyOut.EnthalpyFlowKw, 0d, tolerance, "SteamWaterLongitudinalEnergy.PostFinalSuperheaterSplitBalance", errors);
        // Header is the only steam-path unit here allowed to accumulate mass and energy.
        ValidateExpectedLongitudinalBalance(boundary.HeaderBalance, boundary.HeaderIn.State.MassFlowKgPerSecond, boundary.FactoryOut.State.MassFlowKgPerSecond, boundary.HeaderMassAccumulationRateKgPerSecond,
            boundary.HeaderIn.EnthalpyFlowKw, boundary.FactoryOut.EnthalpyFlowKw, boundary.HeaderEnergyAccumulationRateKw, tolerance, "SteamWaterLongitudinalEnergy.HeaderBalance", errors);
        // Global: only streams crossing the outer boundary appear, so internal streams cancel;
        // external spray enters through its own fields rather than the SprayWater stream,
        // condensate pressurization power enters and its external loss leaves, and inventory, drum
        // metal and header storage form the accumulation.
        ValidateExpectedLongitudinalBalance(boundary.GlobalBalance,
            boundary.RawFeedwater.State.MassFlowKgPerSecond + boundary.ExternalSprayMassFlowKgPerSecond,
            boundary.FactoryOut.State.MassFlowKgPerSecond + boundary.DrumSafetyOut.State.MassFlowKgPerSecond + boundary.SuperheaterSafetyOut.State.MassFlowKgPerSecond + boundary.BlowdownOut.State.MassFlowKgPerSecond,
            boundary.InventoryMassAccumulationRateKgPerSecond + boundary.HeaderMassAccumulationRateKgPerSecond,
            boundary.RawFeedwater.EnthalpyFlowKw + boundary.ExternalSprayEnthalpyFlowKw + boundary.CondensatePressurizationElectricalPowerKw + boundary.EconomizerAppliedHeatPowerKw + boundary.Evaporator1AppliedHeatPowerKw + boundary.Evaporator2AppliedHeatPowerKw + boundary.SuperheaterTrainMetalToSteamPowerKw,
            boundary.FactoryOut.EnthalpyFlowKw + boundary.DrumSafetyOut.EnthalpyFlowKw + boundary.SuperheaterSafetyOut.EnthalpyFlowKw + boundary.BlowdownOut.EnthalpyFlowKw + boundary.DrumMetalEnvironmentNetPowerKw + boundary.CondensatePressurizationExternalLossPowerKw,
            boundary.InventoryEnergyAccumulationRateKw + boundary.DrumMetalStorageRateKw + boundary.HeaderEnergyAccumulationRateKw,
            tolerance, "SteamWaterLongitudinalEnergy.GlobalBalance", errors);
        // The condenser mass residual plus every unit mass residual must equal the global mass
        // residual; drum metal carries no mass and so has no term here.
        RequireNear(
            boundary.CondenserMassResidualKgPerSecond + boundary.EconomizerBalance.MassResidualKgPerSecond + boundary.InventoryBalance.MassResidualKgPerSecond + boundary.SeparatorBalance.MassResidualKgPerSecond + boundary.PrimarySuperheaterBalance.MassResidualKgPerSecond + boundary.AttemperatorBalance.MassResidualKgPerSecond + boundary.FinalSuperheaterBalance.MassResidualKgPerSecond + boundary.PostFinalSuperheaterSplitBalance.MassResidualKgPerSecond + boundary.HeaderBalance.MassResidualKgPerSecond,
            boundary.GlobalBalance.MassResidualKgPerSecond, "SteamWaterLongitudinalEnergy.GlobalBalance.MassResidualKgPerSecond", errors, AbsoluteTolerance);
        // The energy sum adds the drum metal residual too, since drum metal exchanges energy with
        // the inventory and environment.
        RequireNear(
            boundary.CondenserEnergyResidualKw + boundary.EconomizerBalance.EnergyResidual.PowerKw + boundary.InventoryBalance.EnergyResidual.PowerKw + boundary.DrumMetalBalanceResidual.PowerKw + boundary.SeparatorBalance.EnergyResidual.PowerKw + boundary.PrimarySuperheaterBalance.EnergyResidual.PowerKw + boundary.AttemperatorBalance.EnergyResidual.PowerKw + boundary.FinalSuperheaterBalance.EnergyResidual.PowerKw + boundary.PostFinalSuperheaterSplitBalance.EnergyResidual.PowerKw + boundary.HeaderBalance.EnergyResidual.PowerKw,
            boundary.GlobalBalance.EnergyResidual.PowerKw, "SteamWaterLongitudinalEnergy.GlobalBalance.EnergyResidual.PowerKw", errors, AbsoluteTolerance);
        // Drum metal residual is inventory-to-metal power minus net environment power minus
        // storage rate, e.g. 50 − 10 − 38 = 2 kW.
        ValidateResidual(boundary.DrumMetalBalanceResidual, boundary.InventoryToDrumMetalPowerKw - boundary.DrumMetalEnvironmentNetPowerKw - boundary.DrumMetalStorageRateKw, "SteamWaterLongitudinalEnergy.DrumMetalBalanceResidual", errors);
        // The combined residual must be the inventory energy residual plus the drum metal
        // residual.
        ValidateResidual(boundary.InventoryAndDrumMetalEnergyResidual, boundary.InventoryBalance.EnergyResidual.PowerKw + boundary.DrumMetalBalanceResidual.PowerKw, "SteamWaterLongitudinalEnergy.InventoryAndDrumMetalEnergyResidual", errors);
    }

    /// <summary>
    /// Checks one stream's identity, its reference, its steam state, and that its stored enthalpy
    /// flow matches its state.
    /// </summary>
    private static void ValidateEnergyStream(SteamEnergyStreamSnapshot value, SteamEnergyStreamId expectedId, SteamEnergyReferenceId expectedReferenceId, string path, ImmutableArray<ZonalSnapshotValidationError>.Builder errors)
    {
        // The error message interpolates the expected enum name so the report says which StreamId
        // was required.
        if (value.StreamId != expectedId)
        {
            AddIdentity(errors, path + ".StreamId", $"StreamId must be {expectedId}.");
        }

        // The expected reference is passed in by the caller, so this rule ties each stream to the
        // reference of the boundary that owns it.
        if (value.ReferenceId != expectedReferenceId)
        {
            AddIdentity(errors, path + ".ReferenceId", "The stream reference must match the owning longitudinal boundary.");
        }

        // The state is checked through ValidateSteam under the stream's own path before its fields
        // are used in the product below.
        ValidateSteam(value.State, path + ".State", errors);
        // Enthalpy flow must equal mass flow times specific enthalpy, e.g. 2 kg/s × 2800 kJ/kg =
        // 5600 kW, which relies on the zero reference enthalpy checked by the caller.
        RequireNear(value.State.MassFlowKgPerSecond * value.State.SpecificEnthalpyKjPerKg, value.EnthalpyFlowKw, path + ".EnthalpyFlowKw", errors, AbsoluteTolerance);
    }
}
