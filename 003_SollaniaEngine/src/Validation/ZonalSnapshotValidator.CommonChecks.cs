/*
 * Checks zonal thermal snapshots for internal consistency by recomputing derived values from their
 * inputs and comparing them with what each snapshot publishes. Failures are appended as
 * ZonalSnapshotValidationError entries, each with a dotted property path, to a builder owned by
 * the caller; nothing throws. Per-object validators for zones, stages, envelopes, nodes, streams
 * and balances call shared primitives such as RequireNear, RequireNonNegative and RatioOrNull, and
 * every error is finally written through Add. Two reflection walkers, ValidateFiniteTree and
 * ValidateRequiredTree, check a whole object graph generically for non-finite doubles and missing
 * required members. The range and tolerance primitives ignore non-finite inputs, so only the
 * finite-tree walk reports them.
 */
using System.Collections.Immutable;
using System.Reflection;
using System.Runtime.CompilerServices;
using Sollania.Contracts.Thermal;
using Sollania.Contracts.Zonal;

namespace Sollania.Engine.Validation;

public static partial class ZonalSnapshotValidator
{
    /// <summary>
    /// Compares a published steam-water longitudinal balance with flows and powers that the caller
    /// computed separately. The mass residual must equal input minus output minus accumulation,
    /// e.g. 10 − 9.5 − 0.3 = 0.2 kg/s. The energy residual is checked the same way through
    /// ValidateResidual. Errors accumulate, and no failed check stops the later ones.
    /// </summary>
    private static void ValidateExpectedLongitudinalBalance(
        SteamWaterLongitudinalBalanceSnapshot value,
        double inputMassFlowKgPerSecond,
        double outputMassFlowKgPerSecond,
        double massAccumulationRateKgPerSecond,
        double inputPowerKw,
        double outputPowerKw,
        double energyAccumulationRateKw,
        double minimumReferencePowerKw,
        string path,
        ImmutableArray<ZonalSnapshotValidationError>.Builder errors)
    {
        // Only the published values get sign checks. The caller's expected arguments are used only
        // as the reference side of the comparisons below.
        RequireNonNegative(value.InputMassFlowKgPerSecond,
            $"{path}.InputMassFlowKgPerSecond", errors);
        RequireNonNegative(value.OutputMassFlowKgPerSecond,
            $"{path}.OutputMassFlowKgPerSecond", errors);
        // Each published flow and power is matched to the caller's value with AbsoluteTolerance,
        // scaled by magnitude as RequireNear does.
        RequireNear(
            inputMassFlowKgPerSecond,
            value.InputMassFlowKgPerSecond,
            $"{path}.InputMassFlowKgPerSecond",
            errors,
            AbsoluteTolerance);
        RequireNear(
            outputMassFlowKgPerSecond,
            value.OutputMassFlowKgPerSecond,
            $"{path}.OutputMassFlowKgPerSecond",
            errors,
            AbsoluteTolerance);
        RequireNear(
            massAccumulationRateKgPerSecond,
            value.MassAccumulationRateKgPerSecond,
            $"{path}.MassAccumulationRateKgPerSecond",
            errors,
            AbsoluteTolerance);
        RequireNear(
            inputMassFlowKgPerSecond - outputMassFlowKgPerSecond -
                massAccumulationRateKgPerSecond,
            value.MassResidualKgPerSecond,
            $"{path}.MassResidualKgPerSecond",
            errors,
            AbsoluteTolerance);
        RequireNear(
            inputPowerKw,
            value.InputPowerKw,
            $"{path}.InputPowerKw",
            errors,
            AbsoluteTolerance);
        RequireNear(
            outputPowerKw,
            value.OutputPowerKw,
            $"{path}.OutputPowerKw",
            errors,
            AbsoluteTolerance);
        RequireNear(
            energyAccumulationRateKw,
            value.EnergyAccumulationRateKw,
            $"{path}.EnergyAccumulationRateKw",
            errors,
            AbsoluteTolerance);
        // The reference power is floored at the minimum so the relative residual has a usable
        // denominator. With input 0.2 kW and a 1 kW minimum the expected reference is 1 kW; with
        // input −500 kW it is 500 kW.
        RequireNear(
            Math.Max(Math.Abs(inputPowerKw), minimumReferencePowerKw),
            value.EnergyResidual.ReferencePowerKw,
            $"{path}.EnergyResidual.ReferencePowerKw",
            errors,
            AbsoluteTolerance);
        ValidateResidual(
            value.EnergyResidual,
            inputPowerKw - outputPowerKw - energyAccumulationRateKw,
            $"{path}.EnergyResidual",
            errors);
    }


    /// <summary>
    /// Recomputes each published efficiency fraction from the balance that holds it. Every fraction
    /// except the steam-water utilization divides by ChemicalInputPowerKw; the utilization divides
    /// by ReleasedChemicalPowerKw. Through RatioOrNull, a denominator whose magnitude is below
    /// minimumReferencePowerKw means the fraction must be published as null. With a chemical input
    /// of 0.5 kW and a 1 kW minimum, all chemical-based fractions must be null, while 950/1000
    /// gives a combustion release efficiency of 0.95.
    /// </summary>
    private static void ValidateEfficiencies(
        ZonalEnergyBalanceSnapshot balance,
        double minimumReferencePowerKw,
        ImmutableArray<ZonalSnapshotValidationError>.Builder errors)
    {
        var efficiency = balance.Efficiencies;
        RequireNullableNear(
            RatioOrNull(
                balance.ReleasedChemicalPowerKw,
                balance.ChemicalInputPowerKw,
                minimumReferencePowerKw),
            efficiency.CombustionReleaseEfficiencyFraction,
            "EnergyBalance.Efficiencies.CombustionReleaseEfficiencyFraction",
            errors);
        RequireNullableNear(
            RatioOrNull(
                balance.SteamWaterHeatTransfer.TotalGrossHeatTransferPowerKw,
                balance.ReleasedChemicalPowerKw,
                minimumReferencePowerKw),
            efficiency.ReleasedHeatToSteamWaterUtilizationFraction,
            "EnergyBalance.Efficiencies.ReleasedHeatToSteamWaterUtilizationFraction",
            errors);
        RequireNullableNear(
            RatioOrNull(
                balance.UnreleasedChemicalPowerKw,
                balance.ChemicalInputPowerKw,
                minimumReferencePowerKw),
            efficiency.UnreleasedChemicalFraction,
            "EnergyBalance.Efficiencies.UnreleasedChemicalFraction",
            errors);
        RequireNullableNear(
            RatioOrNull(
                balance.HotSideDirectEnvironmentLossPowerKw,
                balance.ChemicalInputPowerKw,
                minimumReferencePowerKw),
            efficiency.HotSideDirectEnvironmentLossFraction,
            "EnergyBalance.Efficiencies.HotSideDirectEnvironmentLossFraction",
            errors);
        RequireNullableNear(
            RatioOrNull(
                balance.HotSideDirectEnvironmentHeatGainPowerKw,
                balance.ChemicalInputPowerKw,
                minimumReferencePowerKw),
            efficiency.HotSideDirectEnvironmentHeatGainFraction,
            "EnergyBalance.Efficiencies.HotSideDirectEnvironmentHeatGainFraction",
            errors);
        RequireNullableNear(
            RatioOrNull(
                balance.HotSideDirectEnvironmentNetPowerKw,
                balance.ChemicalInputPowerKw,
                minimumReferencePowerKw),
            efficiency.HotSideDirectEnvironmentNetFraction,
            "EnergyBalance.Efficiencies.HotSideDirectEnvironmentNetFraction",
            errors);
        RequireNullableNear(
            RatioOrNull(
                balance.StackExhaustSensiblePowerKw,
                balance.ChemicalInputPowerKw,
                minimumReferencePowerKw),
            efficiency.StackExhaustSensibleFraction,
            "EnergyBalance.Efficiencies.StackExhaustSensibleFraction",
            errors);
        RequireNullableNear(
            RatioOrNull(
                balance.HotSideAndRecoveryStorageRateKw,
                balance.ChemicalInputPowerKw,
                minimumReferencePowerKw),
            efficiency.HotSideAndRecoveryStorageFraction,
            "EnergyBalance.Efficiencies.HotSideAndRecoveryStorageFraction",
            errors);
        // The residual power is signed, so this fraction can be negative. None of these fractions
        // gets a range check here.
        RequireNullableNear(
            RatioOrNull(
                balance.InstantaneousResidual.PowerKw,
                balance.ChemicalInputPowerKw,
                minimumReferencePowerKw),
            efficiency.BalanceResidualFraction,
            "EnergyBalance.Efficiencies.BalanceResidualFraction",
            errors);
    }

    /// <summary>
    /// Validates the direct-efficiency window. The window may not exceed 15 simulated seconds. When
    /// the efficiency is unavailable it must be null and nothing else is compared. When it is
    /// available, the window must be full, the chemical energy large enough and the ratio present
    /// before UsefulEnergyKj / ChemicalInputEnergyKj is compared.
    /// </summary>
    private static void ValidateDirectBoilerEfficiency(
        DirectBoilerEfficiencyWindowSnapshot value,
        double minimumReferencePowerKw,
        ImmutableArray<ZonalSnapshotValidationError>.Builder errors)
    {
        RequireNonNegative(
            value.ChemicalInputEnergyKj,
            "DirectBoilerEfficiency.ChemicalInputEnergyKj",
            errors);
        RequireNonNegative(
            value.EffectiveWindowDurationSeconds,
            "DirectBoilerEfficiency.EffectiveWindowDurationSeconds",
            errors);
        // Durations up to 15 plus AbsoluteTolerance pass this cap.
        if (value.EffectiveWindowDurationSeconds > 15.0 + AbsoluteTolerance)
        {
            Add(
                errors,
                ZonalSnapshotErrorCode.ValueOutOfRange,
                "DirectBoilerEfficiency.EffectiveWindowDurationSeconds",
                "Direct-efficiency window duration cannot exceed 15 simulated seconds.");
        }

        if (!value.IsAvailable)
        {
            if (value.EfficiencyFraction.HasValue)
            {
                Add(
                    errors,
                    ZonalSnapshotErrorCode.ValueInconsistent,
                    "DirectBoilerEfficiency.EfficiencyFraction",
                    "Unavailable direct efficiency must be published as null.");
            }
            return;
        }

        // The energy threshold is the minimum reference power held for the full 15 s, since kW × s
        // = kJ; with a 1 kW minimum, at least 15 kJ of chemical input is needed. A window short by
        // more than the tolerance also fails. All three conditions share one error on the
        // DirectBoilerEfficiency path and end the checks.
        if (!value.EfficiencyFraction.HasValue ||
            value.EffectiveWindowDurationSeconds + AbsoluteTolerance < 15.0 ||
            value.ChemicalInputEnergyKj < minimumReferencePowerKw * 15.0)
        {
            Add(
                errors,
                ZonalSnapshotErrorCode.ValueInconsistent,
                "DirectBoilerEfficiency",
                "Available direct efficiency requires a complete window, sufficient chemical energy, and a finite ratio.");
            return;
        }

        // The expected value always has a value at this point, and the published fraction is
        // already known to have one. RequireNullableNear therefore reduces to a tolerance
        // comparison.
        RequireNullableNear(
            value.UsefulEnergyKj / value.ChemicalInputEnergyKj,
            value.EfficiencyFraction,
            "DirectBoilerEfficiency.EfficiencyFraction",
            errors);
    }

    /// <summary>
    /// Validates one thermal zone: its identity, both gas endpoints, the zone balance, its
    /// comparable fractions and its clamp list. The gas endpoints must map onto the balance: inlet
    /// enthalpy flow must equal balance input power, and outlet enthalpy flow must equal downstream
    /// power.
    /// </summary>
    private static void ValidateZone(
        ThermalZoneSnapshot value,
        ThermalZoneId expectedZoneId,
        string path,
        ImmutableArray<ZonalSnapshotValidationError>.Builder errors)
    {
        // An identity mismatch is recorded, but validation goes on, so a zone in the wrong slot
        // still has its contents checked.
        if (value.ZoneId != expectedZoneId)
        {
            AddIdentity(errors, $"{path}.ZoneId", $"ZoneId must be {expectedZoneId}.");
        }

        ValidateHotGas(value.GasIn, $"{path}.GasIn", errors);
        ValidateHotGas(value.GasOut, $"{path}.GasOut", errors);
        ValidateBalance(value.Balance, $"{path}.Balance", errors);
        // These two endpoint mappings use GasEndpointMappingTolerance rather than
        // AbsoluteTolerance.
        RequireNear(value.GasIn.EnthalpyFlowKw, value.Balance.InputPowerKw,
            $"{path}.Balance.InputPowerKw", errors, GasEndpointMappingTolerance);
        RequireNear(value.GasOut.EnthalpyFlowKw, value.Balance.DownstreamPowerKw,
            $"{path}.Balance.DownstreamPowerKw", errors,
            GasEndpointMappingTolerance);
        ValidateFractions(value.ComparableFractions, value.Balance,
            $"{path}.ComparableFractions", errors);
        // Passing null as the stage id limits the clamp check to the list being present.
        ValidateClamps(value.Clamps, $"{path}.Clamps", null, errors);
        RequireNonNegative(value.InternalSubstepCount,
            $"{path}.InternalSubstepCount", errors);
        RequireNonNegative(value.InternalIterationCount,
            $"{path}.InternalIterationCount", errors);
    }

    /// <summary>
    /// Mirrors ValidateZone for a stage, with three differences. The stage balance goes through
    /// ValidateStageBalance, which includes a residual check. Active clamps must carry this stage's
    /// id. No comparable fractions are checked.
    /// </summary>
    private static void ValidateStage(
        ThermalStageSnapshot value,
        ThermalStageId expectedStageId,
        string path,
        ImmutableArray<ZonalSnapshotValidationError>.Builder errors)
    {
        if (value.StageId != expectedStageId)
        {
            AddIdentity(
                errors,
                $"{path}.StageId",
                $"StageId must be {expectedStageId}.");
        }

        ValidateHotGas(value.GasIn, $"{path}.GasIn", errors);
        ValidateHotGas(value.GasOut, $"{path}.GasOut", errors);
        ValidateStageBalance(value.Balance, $"{path}.Balance", errors);
        RequireNear(
            value.GasIn.EnthalpyFlowKw,
            value.Balance.InputPowerKw,
            $"{path}.Balance.InputPowerKw",
            errors,
            GasEndpointMappingTolerance);
        RequireNear(
            value.GasOut.EnthalpyFlowKw,
            value.Balance.DownstreamPowerKw,
            $"{path}.Balance.DownstreamPowerKw",
            errors,
            GasEndpointMappingTolerance);
        ValidateClamps(
            value.Clamps,
            $"{path}.Clamps",
            expectedStageId,
            errors);
        RequireNonNegative(
            value.InternalSubstepCount,
            $"{path}.InternalSubstepCount",
            errors);
        RequireNonNegative(
            value.InternalIterationCount,
            $"{path}.InternalIterationCount",
            errors);
    }

    /// <summary>
    /// Validates a thermal envelope: its node, non-negative powers and a closed energy balance. The
    /// published storage rate must match the node's. The residual must equal input − net
    /// environment − storage − reemitted, e.g. 100 − 8 − 2 − 85 = 5 kW.
    /// </summary>
    private static void ValidateEnvelope(
        ThermalEnvelopeSnapshot value,
        ThermalNodeId expectedNodeId,
        string path,
        ImmutableArray<ZonalSnapshotValidationError>.Builder errors)
    {
        ValidateNode(value.Node, expectedNodeId, $"{path}.Node", errors);
        RequireNonNegative(value.InputPowerKw, $"{path}.InputPowerKw", errors);
        RequireNonNegative(
            value.EnvironmentLossKw,
            $"{path}.EnvironmentLossKw",
            errors);
        RequireNonNegative(
            value.EnvironmentHeatGainKw,
            $"{path}.EnvironmentHeatGainKw",
            errors);
        // No tolerance is passed, so RequireNear's default of 1e-9 applies to loss minus gain.
        RequireNear(
            value.EnvironmentLossKw - value.EnvironmentHeatGainKw,
            value.EnvironmentNetPowerKw,
            $"{path}.EnvironmentNetPowerKw",
            errors);
        RequireNonNegative(
            value.ReemittedDownstreamPowerKw,
            $"{path}.ReemittedDownstreamPowerKw",
            errors);
        RequireNear(
            value.StorageRateKw,
            value.Node.StorageRateKw,
            $"{path}.StorageRateKw",
            errors,
            AbsoluteTolerance);
        ValidateResidual(
            value.Residual,
            value.InputPowerKw -
                value.EnvironmentNetPowerKw -
                value.StorageRateKw -
                value.ReemittedDownstreamPowerKw,
            $"{path}.Residual",
            errors);
    }

    /// <summary>
    /// A node needs only the expected id, a temperature above 0 K and non-negative stored energy.
    /// </summary>
    private static void ValidateNode(
        ThermalNodeSnapshot value,
        ThermalNodeId expectedNodeId,
        string path,
        ImmutableArray<ZonalSnapshotValidationError>.Builder errors)
    {
        if (value.NodeId != expectedNodeId)
        {
            AddIdentity(errors, $"{path}.NodeId", $"NodeId must be {expectedNodeId}.");
        }

        RequirePositive(
            value.TemperatureKelvin,
            $"{path}.TemperatureKelvin",
            errors);
        RequireNonNegative(value.StoredEnergyKj, $"{path}.StoredEnergyKj", errors);
    }

    /// <summary>
    /// Validates a steam or water stream. HasMaterialFlow must agree with
    /// SteamStreamSnapshot.IsMaterialFlowObservable for the mass flow. ObservableTemperatureKelvin
    /// must equal TemperatureKelvin when flow is observable and be null otherwise. Vapor quality is
    /// optional, but when present it must lie in [0, 1].
    /// </summary>
    private static void ValidateSteam(
        SteamStreamSnapshot value,
        string path,
        ImmutableArray<ZonalSnapshotValidationError>.Builder errors)
    {
        RequireNonNegative(
            value.MassFlowKgPerSecond,
            $"{path}.MassFlowKgPerSecond",
            errors);
        RequirePositive(
            value.PressureKpaAbsolute,
            $"{path}.PressureKpaAbsolute",
            errors);
        RequirePositive(
            value.TemperatureKelvin,
            $"{path}.TemperatureKelvin",
            errors);
        bool hasMaterialFlow = SteamStreamSnapshot.IsMaterialFlowObservable(
            value.MassFlowKgPerSecond);
        if (value.HasMaterialFlow != hasMaterialFlow)
        {
            AddInconsistent(
                errors,
                $"{path}.HasMaterialFlow",
                $"{path}.HasMaterialFlow must reflect positive mass flow.");
        }

        // The expected value is built from the recomputed flag, not the published one, so a stream
        // with a wrong HasMaterialFlow can fail here as well.
        RequireNullableNear(
            hasMaterialFlow ? value.TemperatureKelvin : null,
            value.ObservableTemperatureKelvin,
            $"{path}.ObservableTemperatureKelvin",
            errors);
        RequireNonNegative(
            value.SpecificEnthalpyKjPerKg,
            $"{path}.SpecificEnthalpyKjPerKg",
            errors);
        if (value.VaporQualityFraction is not null)
        {
            RequireFraction(
                value.VaporQualityFraction.Value,
                $"{path}.VaporQualityFraction",
                errors);
        }
    }

    /// <summary>
    /// Validates a hot-gas stream. Enthalpy flow must equal mass flow × specific enthalpy, e.g. 2
    /// kg/s × 500 kJ/kg = 1000 kW. A stream with exactly zero mass flow must sit at the canonical
    /// inactive state: 298.15 K with zero specific enthalpy, zero enthalpy flow and zero
    /// heat-capacity rate.
    /// </summary>
    private static void ValidateHotGas(
        HotGasStreamSnapshot value,
        string path,
        ImmutableArray<ZonalSnapshotValidationError>.Builder errors)
    {
        RequireNonNegative(
            value.MassFlowKgPerSecond,
            $"{path}.MassFlowKgPerSecond",
            errors);
        RequirePositive(value.TemperatureKelvin, $"{path}.TemperatureKelvin", errors);
        // Specific enthalpy has no sign rule, so being finite is its only requirement here. A
        // failure is reported as inconsistent rather than as ValueNonFinite.
        if (!double.IsFinite(value.SpecificEnthalpyKjPerKg))
        {
            AddInconsistent(
                errors,
                $"{path}.SpecificEnthalpyKjPerKg",
                "Material enthalpy must be finite.");
        }

        RequireNonNegative(
            value.HeatCapacityRateKwPerKelvin,
            $"{path}.HeatCapacityRateKwPerKelvin",
            errors);
        RequireNear(
            value.MassFlowKgPerSecond * value.SpecificEnthalpyKjPerKg,
            value.EnthalpyFlowKw,
            $"{path}.EnthalpyFlowKw",
            errors,
            AbsoluteTolerance);
        // These are exact comparisons, not tolerance checks: a zero-flow stream at 298.150001 K
        // fails.
        bool inactiveStreamIsCanonical = value.TemperatureKelvin == 298.15 &&
            value.SpecificEnthalpyKjPerKg == 0.0 &&
            value.EnthalpyFlowKw == 0.0;
        if (value.MassFlowKgPerSecond == 0.0 &&
            (!inactiveStreamIsCanonical ||
                value.HeatCapacityRateKwPerKelvin != 0.0))
        {
            Add(
                errors,
                ZonalSnapshotErrorCode.ValueInconsistent,
                path,
                "An inactive hot-gas stream must use the 298.15 K datum with zero specific enthalpy, enthalpy flow and heat-capacity rate.");
        }
        ValidateComposition(value.Composition, $"{path}.Composition", errors);
    }

    /// <summary>
    /// Each of the six mass fractions must lie in [0, 1], and together they must sum to 1 within
    /// FractionTolerance. For example, 0.15 + 0.08 + 0.70 + 0.05 + 0.0 + 0.02 = 1.00 passes. A
    /// failed sum is reported on the composition path itself, not on a member.
    /// </summary>
    private static void ValidateComposition(
        GasCompositionSnapshot value,
        string path,
        ImmutableArray<ZonalSnapshotValidationError>.Builder errors)
    {
        var fractions = new[]
        {
            (nameof(value.CarbonDioxideMassFraction), value.CarbonDioxideMassFraction),
            (nameof(value.WaterVaporMassFraction), value.WaterVaporMassFraction),
            (nameof(value.NitrogenMassFraction), value.NitrogenMassFraction),
            (nameof(value.OxygenMassFraction), value.OxygenMassFraction),
            (nameof(value.SulfurDioxideMassFraction), value.SulfurDioxideMassFraction),
            (nameof(value.EntrainedAshMassFraction), value.EntrainedAshMassFraction)
        };
        foreach (var fraction in fractions)
        {
            RequireFraction(fraction.Item2, $"{path}.{fraction.Item1}", errors);
        }

        // One non-finite fraction makes the whole sum non-finite, and RequireNear then skips the
        // comparison.
        RequireNear(
            1.0,
            fractions.Sum(fraction => fraction.Item2),
            path,
            errors,
            FractionTolerance);
    }

    /// <summary>
    /// Checks only signs and a positive minimum reference power on a zone balance.
    /// ValidateFractions later uses MinimumReferencePowerKw as its availability threshold.
    /// </summary>
    private static void ValidateBalance(
        ThermalPowerBalance value,
        string path,
        ImmutableArray<ZonalSnapshotValidationError>.Builder errors)
    {
        RequireNonNegative(value.InputPowerKw, $"{path}.InputPowerKw", errors);
        RequireNonNegative(
            value.UsefulHeatToSteamKw,
            $"{path}.UsefulHeatToSteamKw",
            errors);
        RequireNonNegative(
            value.EnvironmentLossKw,
            $"{path}.EnvironmentLossKw",
            errors);
        RequireNonNegative(
            value.EnvironmentHeatGainKw,
            $"{path}.EnvironmentHeatGainKw",
            errors);
        RequireNonNegative(value.DownstreamPowerKw, $"{path}.DownstreamPowerKw", errors);
        RequirePositive(
            value.MinimumReferencePowerKw,
            $"{path}.MinimumReferencePowerKw",
            errors);
    }

    /// <summary>
    /// A stage balance closes when input − useful − loss − storage − downstream equals the
    /// published residual power, e.g. 500 − 300 − 10 − 5 − 180 = 5 kW. StorageRateKw has no sign
    /// check, so it may take either sign.
    /// </summary>
    private static void ValidateStageBalance(
        ThermalStagePowerBalanceSnapshot value,
        string path,
        ImmutableArray<ZonalSnapshotValidationError>.Builder errors)
    {
        RequireNonNegative(value.InputPowerKw, $"{path}.InputPowerKw", errors);
        RequireNonNegative(
            value.UsefulTransferredPowerKw,
            $"{path}.UsefulTransferredPowerKw",
            errors);
        RequireNonNegative(
            value.EnvironmentLossKw,
            $"{path}.EnvironmentLossKw",
            errors);
        RequireNonNegative(
            value.DownstreamPowerKw,
            $"{path}.DownstreamPowerKw",
            errors);
        ValidateResidual(
            value.Residual,
            value.InputPowerKw -
                value.UsefulTransferredPowerKw -
                value.EnvironmentLossKw -
                value.StorageRateKw -
                value.DownstreamPowerKw,
            $"{path}.Residual",
            errors);
    }

    /// <summary>
    /// Checks a residual's internal arithmetic. The reference power must be positive, and Relative
    /// must equal PowerKw / ReferencePowerKw: a PowerKw of 5 with a reference of 500 needs a
    /// Relative of 0.01. When the caller supplies an expected power, PowerKw must match it.
    /// </summary>
    private static void ValidateResidual(
        ThermalResidual value,
        double? expectedPowerKw,
        string path,
        ImmutableArray<ZonalSnapshotValidationError>.Builder errors)
    {
        RequirePositive(
            value.ReferencePowerKw,
            $"{path}.ReferencePowerKw",
            errors);
        // A zero, negative or NaN reference skips the relative comparison instead of dividing by
        // it; the first two have already been reported above.
        if (value.ReferencePowerKw > 0)
        {
            RequireNear(
                value.PowerKw / value.ReferencePowerKw,
                value.Relative,
                $"{path}.Relative",
                errors,
                AbsoluteTolerance);
        }

        // A null expected power checks only the residual's internal ratio, not its value.
        if (expectedPowerKw is not null)
        {
            RequireNear(
                expectedPowerKw.Value,
                value.PowerKw,
                $"{path}.PowerKw",
                errors,
                AbsoluteTolerance);
        }
    }

    /// <summary>
    /// Compares a zone's published comparable fractions with ratios recomputed from its balance.
    /// Availability must match InputPowerKw ≥ MinimumReferencePowerKw: input 50 kW with a 100 kW
    /// minimum means unavailable, and then all six fractions must be null. When available, each
    /// fraction must be present and equal its component divided by input power, e.g. 400/1000 = 0.4
    /// for useful heat.
    /// </summary>
    private static void ValidateFractions(
        ThermalComparableFractionsSnapshot value,
        ThermalPowerBalance balance,
        string path,
        ImmutableArray<ZonalSnapshotValidationError>.Builder errors)
    {
        bool available = balance.InputPowerKw >=
            balance.MinimumReferencePowerKw;
        if (value.IsAvailable != available)
        {
            AddInconsistent(
                errors,
                $"{path}.IsAvailable",
                "Fraction availability does not match the configured minimum denominator.");
        }

        var fractions = new[]
        {
            value.UsefulHeatFraction,
            value.LossFraction,
            value.EnvironmentHeatGainFraction,
            value.EnvironmentNetFraction,
            value.StorageFraction,
            value.PassThroughFraction
        };
        // Branching follows the published IsAvailable, not the recomputed value. A mismatch
        // reported above therefore still has its fractions judged against what was published.
        if (!value.IsAvailable)
        {
            if (fractions.Any(fraction => fraction is not null))
            {
                AddInconsistent(
                    errors,
                    path,
                    "Unavailable comparable fractions must all be null.");
            }
            return;
        }

        // A single missing fraction is reported once, as a required field on the whole path, and
        // ends the checks before any ratio is compared.
        if (fractions.Any(fraction => fraction is null))
        {
            AddRequired(errors, path);
            return;
        }

        // The null-forgiving operators rely on the all-present check just above.
        RequireNear(
            balance.UsefulHeatToSteamKw / balance.InputPowerKw,
            value.UsefulHeatFraction!.Value,
            $"{path}.UsefulHeatFraction",
            errors,
            AbsoluteTolerance);
        RequireNear(
            balance.EnvironmentLossKw / balance.InputPowerKw,
            value.LossFraction!.Value,
            $"{path}.LossFraction",
            errors,
            AbsoluteTolerance);
        RequireNear(
            balance.EnvironmentHeatGainKw / balance.InputPowerKw,
            value.EnvironmentHeatGainFraction!.Value,
            $"{path}.EnvironmentHeatGainFraction",
            errors,
            AbsoluteTolerance);
        RequireNear(
            balance.EnvironmentNetPowerKw / balance.InputPowerKw,
            value.EnvironmentNetFraction!.Value,
            $"{path}.EnvironmentNetFraction",
            errors,
            AbsoluteTolerance);
        RequireNear(
            balance.StorageRateKw / balance.InputPowerKw,
            value.StorageFraction!.Value,
            $"{path}.StorageFraction",
            errors,
            AbsoluteTolerance);
        RequireNear(
            balance.DownstreamPowerKw / balance.InputPowerKw,
            value.PassThroughFraction!.Value,
            $"{path}.PassThroughFraction",
            errors,
            AbsoluteTolerance);
    }

    /// <summary>
    /// A default, uninitialized ImmutableArray counts as missing, while an empty one is valid.
    /// Without a stage id, only presence is checked. With one, every active clamp must name that
    /// stage, and inactive clamps may carry any id.
    /// </summary>
    private static void ValidateClamps(
        ImmutableArray<ThermalClamp> clamps,
        string path,
        ThermalStageId? expectedStageId,
        ImmutableArray<ZonalSnapshotValidationError>.Builder errors)
    {
        if (clamps.IsDefault)
        {
            Add(
                errors,
                ZonalSnapshotErrorCode.CollectionInvalid,
                path,
                "Clamp collection must be present, even when empty.");
            return;
        }

        if (expectedStageId is null)
        {
            return;
        }

        for (int index = 0; index < clamps.Length; index++)
        {
            if (clamps[index].IsActive &&
                clamps[index].StageId != expectedStageId.Value)
            {
                AddIdentity(
                    errors,
                    $"{path}[{index}].StageId",
                    "Stage clamp identity does not match its owning stage.");
            }
        }
    }

    /// <summary>
    /// Walks the public, readable, non-indexed instance properties by reflection and reports NaN or
    /// infinite doubles as ValueNonFinite. Paths are built by Join from the prefix and property
    /// name, with [index] appended for collection items. A nullable double that holds a value boxes
    /// to double and is checked; a null one is skipped.
    /// </summary>
    private static void ValidateFiniteTree(
        object instance,
        string prefix,
        ImmutableArray<ZonalSnapshotValidationError>.Builder errors,
        int depth)
    {
        // The depth cap bounds recursion on deep or cyclic graphs. Anything past it is left
        // unchecked, with no error.
        if (depth > 12)
        {
            return;
        }

        foreach (var property in instance.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
        {
            // Write-only and indexer properties are skipped because GetValue cannot read them
            // without arguments.
            if (!property.CanRead || property.GetIndexParameters().Length != 0)
            {
                continue;
            }

            object? value;
            try
            {
                // A getter that throws surfaces from reflection as TargetInvocationException. It
                // is recorded, and the walk moves on to the next property.
                value = property.GetValue(instance);
            }
            catch (TargetInvocationException)
            {
                AddInconsistent(
                    errors,
                    Join(prefix, property.Name),
                    "Computed contract property could not be evaluated.");
                continue;
            }
            string propertyPath = Join(prefix, property.Name);
            if (value is double scalar)
            {
                if (!double.IsFinite(scalar))
                {
                    Add(
                        errors,
                        ZonalSnapshotErrorCode.ValueNonFinite,
                        propertyPath,
                        $"{propertyPath} must be finite.");
                }
            }
            else if (value is System.Collections.IEnumerable enumerable and not string)
            {
                // Strings are excluded above because they enumerate as chars. Items are recursed
                // into without the ShouldRecurse filter, and null items are skipped. Either
                // exception raised during enumeration is reported as an uninitialized collection,
                // such as a default ImmutableArray.
                try
                {
                    int index = 0;
                    foreach (var item in enumerable)
                    {
                        if (item is not null)
                        {
                            ValidateFiniteTree(
                                item,
                                $"{propertyPath}[{index}]",
                                errors,
                                depth + 1);
                        }
                        index++;
                    }
                }
                catch (InvalidOperationException)
                {
                    Add(
                        errors,
                        ZonalSnapshotErrorCode.CollectionInvalid,
                        propertyPath,
                        $"{propertyPath} is not initialized.");
                }
                catch (NullReferenceException)
                {
                    Add(
                        errors,
                        ZonalSnapshotErrorCode.CollectionInvalid,
                        propertyPath,
                        $"{propertyPath} is not initialized.");
                }
            }
            else if (
                value is not null &&
                ShouldRecurse(property.PropertyType))
            {
                // A non-collection object is entered only when ShouldRecurse accepts its declared
                // property type.
                ValidateFiniteTree(value, propertyPath, errors, depth + 1);
            }
        }
    }

    /// <summary>
    /// Walks the same property graph as ValidateFiniteTree but reports missing values. A null
    /// property counts as missing only when its type is a reference type, it is declared with the
    /// required modifier (RequiredMemberAttribute) and Nullability reports its read state as
    /// NotNull. Null collection items are always reported, whatever their annotation. Getters that
    /// throw are skipped without an error.
    /// </summary>
    private static void ValidateRequiredTree(
        object instance,
        string prefix,
        ImmutableArray<ZonalSnapshotValidationError>.Builder errors,
        int depth)
    {
        if (depth > 12)
        {
            return;
        }

        foreach (var property in instance.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
        {
            if (!property.CanRead || property.GetIndexParameters().Length != 0)
            {
                continue;
            }

            object? value;
            try
            {
                value = property.GetValue(instance);
            }
            catch (TargetInvocationException)
            {
                continue;
            }
            string propertyPath = Join(prefix, property.Name);
            // A required member of value type is never reported, since it cannot be null.
            bool isRequired = !property.PropertyType.IsValueType &&
                CustomAttributeExtensions.IsDefined(property, typeof(RequiredMemberAttribute)) &&
                Nullability.Create(property).ReadState == NullabilityState.NotNull;
            if (value is null)
            {
                if (isRequired)
                {
                    AddRequired(errors, propertyPath);
                }
            }
            else if (value is System.Collections.IEnumerable enumerable and not string)
            {
                try
                {
                    int index = 0;
                     foreach (var item in enumerable)
                    {
                        string itemPath = $"{propertyPath}[{index}]";
                        if (item is null)
                        {
                            AddRequired(errors, itemPath);
                        }
                        else
                        {
                            ValidateRequiredTree(
                                item,
                                itemPath,
                                errors,
                                depth + 1);
                        }

                        index++;
                    }
                }
                catch (InvalidOperationException)
                {
                    Add(
                        errors,
                        ZonalSnapshotErrorCode.CollectionInvalid,
                        propertyPath,
                        $"{propertyPath} is not initialized.");
                }
                catch (NullReferenceException)
                {
                    Add(
                        errors,
                        ZonalSnapshotErrorCode.CollectionInvalid,
                        propertyPath,
                        $"{propertyPath} is not initialized.");
                }
            }
            else if (ShouldRecurse(property.PropertyType))
            {
                // No null test is needed here because the null case was handled by the first
                // branch.
                ValidateRequiredTree(value, propertyPath, errors, depth + 1);
            }
        }
    }

    /// <summary>
    /// Limits recursion to types whose namespace begins with Sollania.Contracts, so platform types
    /// such as Nullable are not entered. Strings, primitives and enums are excluded even inside
    /// that namespace.
    /// </summary>
    private static bool ShouldRecurse(Type type)
    {
        return type != typeof(string) &&
            !type.IsPrimitive &&
            !type.IsEnum &&
            type.Namespace is not null &&
            type.Namespace.StartsWith("Sollania.Contracts", StringComparison.Ordinal);
    }

    /// <summary>
    /// Equality uses HotGasStreamSnapshot's own != operator, so that type decides what counts as
    /// equal.
    /// </summary>
    private static void RequireEqual(
        HotGasStreamSnapshot expected,
        HotGasStreamSnapshot actual,
        string path,
        ImmutableArray<ZonalSnapshotValidationError>.Builder errors)
    {
        if (expected != actual)
        {
            AddInconsistent(
                errors,
                path,
                $"{path} must equal the complete upstream gas-stream snapshot.");
        }
    }

    /// <summary>
    /// Compares two steam streams field by field with AbsoluteTolerance. Only HasMaterialFlow is
    /// compared exactly, and the nullable fields must agree on presence.
    /// </summary>
    private static void RequireSteamNear(
        SteamStreamSnapshot expected,
        SteamStreamSnapshot actual,
        string path,
        ImmutableArray<ZonalSnapshotValidationError>.Builder errors)
    {
        RequireNear(
            expected.MassFlowKgPerSecond,
            actual.MassFlowKgPerSecond,
            $"{path}.MassFlowKgPerSecond",
            errors,
            AbsoluteTolerance);
        RequireNear(
            expected.PressureKpaAbsolute,
            actual.PressureKpaAbsolute,
            $"{path}.PressureKpaAbsolute",
            errors,
            AbsoluteTolerance);
        RequireNear(
            expected.TemperatureKelvin,
            actual.TemperatureKelvin,
            $"{path}.TemperatureKelvin",
            errors,
            AbsoluteTolerance);
        if (expected.HasMaterialFlow != actual.HasMaterialFlow)
        {
            AddInconsistent(
                errors,
                $"{path}.HasMaterialFlow",
                $"{path}.HasMaterialFlow is inconsistent.");
        }

        RequireNullableNear(
            expected.ObservableTemperatureKelvin,
            actual.ObservableTemperatureKelvin,
            $"{path}.ObservableTemperatureKelvin",
            errors);
        RequireNear(
            expected.SpecificEnthalpyKjPerKg,
            actual.SpecificEnthalpyKjPerKg,
            $"{path}.SpecificEnthalpyKjPerKg",
            errors,
            AbsoluteTolerance);
        RequireNullableNear(
            expected.VaporQualityFraction,
            actual.VaporQualityFraction,
            $"{path}.VaporQualityFraction",
            errors);
    }

    /// <summary>
    /// Skips the comparison when either side is NaN or infinite. Otherwise the tolerance is
    /// relativeTolerance × max(1, |expected|, |actual|), so it acts as an absolute bound near zero
    /// and a relative one for larger values. With 1e-9, 1000 against 1000.0000005 gives a tolerance
    /// of 1e-6 and a difference of 5e-7, which passes. The message prints both values in round-trip
    /// format.
    /// </summary>
    private static void RequireNear(
        double expected,
        double actual,
        string path,
        ImmutableArray<ZonalSnapshotValidationError>.Builder errors,
        double relativeTolerance = 1e-9)
    {
        if (!double.IsFinite(expected) || !double.IsFinite(actual))
        {
            return;
        }

        double tolerance = relativeTolerance *
            Math.Max(1.0, Math.Max(Math.Abs(expected), Math.Abs(actual)));
        if (Math.Abs(expected - actual) > tolerance)
        {
            AddInconsistent(
                errors,
                path,
                $"{path} is inconsistent: expected {expected:R}, actual {actual:R}.");
        }
    }

    /// <summary>
    /// Presence must match. Two nulls pass, and two values are compared with AbsoluteTolerance.
    /// </summary>
    private static void RequireNullableNear(
        double? expected,
        double? actual,
        string path,
        ImmutableArray<ZonalSnapshotValidationError>.Builder errors)
    {
        if (expected.HasValue != actual.HasValue)
        {
            AddInconsistent(
                errors,
                path,
                $"{path} is inconsistent: expected {(expected.HasValue ? expected.Value.ToString("R") : "null")}, " +
                $"actual {(actual.HasValue ? actual.Value.ToString("R") : "null")}.");
        }
        else if (expected.HasValue)
        {
            RequireNear(expected.Value, actual!.Value, path, errors, AbsoluteTolerance);
        }
    }

    /// <summary>
    /// Returns numerator / denominator unless the denominator's magnitude is below the minimum: 0.5
    /// against a 1 kW minimum gives null, while −2 gives a ratio. Because the comparison is
    /// negated, a NaN denominator yields a NaN ratio rather than null, and RequireNear then skips
    /// it.
    /// </summary>
    private static double? RatioOrNull(
        double numerator,
        double denominator,
        double minimumReferencePowerKw)
    {
        return !(Math.Abs(denominator) < minimumReferencePowerKw)
            ? numerator / denominator
            : null;
    }

    /// <summary>
    /// Both bounds are inclusive, so 0 and 1 pass. Non-finite values pass silently here.
    /// </summary>
    private static void RequireFraction(
        double value,
        string path,
        ImmutableArray<ZonalSnapshotValidationError>.Builder errors)
    {
        if (double.IsFinite(value) && value is < 0.0 or > 1.0)
        {
            AddRange(errors, path, $"{path} must be between 0 and 1 inclusive.");
        }
    }

    /// <summary>
    /// Zero fails. NaN and infinities pass silently, leaving them to the finite-tree walk.
    /// </summary>
    private static void RequirePositive(
        double value,
        string path,
        ImmutableArray<ZonalSnapshotValidationError>.Builder errors)
    {
        if (double.IsFinite(value) && value <= 0.0)
        {
            AddRange(errors, path, $"{path} must be greater than zero.");
        }
    }

    private static void RequireNonNegative(
        double value,
        string path,
        ImmutableArray<ZonalSnapshotValidationError>.Builder errors)
    {
        if (double.IsFinite(value) && value < 0.0)
        {
            AddRange(
                errors,
                path,
                $"{path} must be greater than or equal to zero.");
        }
    }

    /// <summary>
    /// Integer overload: with no non-finite case, only negativity is tested.
    /// </summary>
    private static void RequireNonNegative(
        long value,
        string path,
        ImmutableArray<ZonalSnapshotValidationError>.Builder errors)
    {
        if (value < 0) AddRange(errors, path, $"{path} must be greater than or equal to zero.");
    }

    /// <summary>
    /// These helpers only fix the error code for each kind of failure; each one ends in Add.
    /// </summary>
    private static void AddRequired(
        ImmutableArray<ZonalSnapshotValidationError>.Builder errors,
        string path) =>
        Add(errors, ZonalSnapshotErrorCode.FieldRequired, path, $"{path} is required.");

    private static void AddRange(
        ImmutableArray<ZonalSnapshotValidationError>.Builder errors,
        string path,
        string message) =>
        Add(errors, ZonalSnapshotErrorCode.ValueOutOfRange, path, message);

    private static void AddIdentity(
        ImmutableArray<ZonalSnapshotValidationError>.Builder errors,
        string path,
        string message) =>
        Add(errors, ZonalSnapshotErrorCode.IdentityInvalid, path, message);

    private static void AddInconsistent(
        ImmutableArray<ZonalSnapshotValidationError>.Builder errors,
        string path,
        string message) =>
        Add(errors, ZonalSnapshotErrorCode.ValueInconsistent, path, message);

    /// <summary>
    /// Appends in call order with no de-duplication, so one bad value can produce several errors
    /// under different paths.
    /// </summary>
    private static void Add(
        ImmutableArray<ZonalSnapshotValidationError>.Builder errors,
        ZonalSnapshotErrorCode code,
        string path,
        string message) =>
        errors.Add(new ZonalSnapshotValidationError(code, path, message));
}
