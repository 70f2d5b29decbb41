/*
 * Checks the combustion and attemperator sections of a zonal plant snapshot. Each section must be
 * consistent internally and also agree with related parts of the plant: per-fuel branches against
 * combustion totals, and spray admission against the superheater train and, where it supplies the
 * spray, the feedwater pump. Findings are appended to a builder owned by the caller, so one call
 * can report several problems. Only an empty fuel list cuts the combustion checks short; the
 * attemperator cross-checks run whenever their inputs are present.
 */
using System.Collections.Immutable;
using Sollania.Contracts.Thermal;
using Sollania.Contracts.Zonal;

namespace Sollania.Engine.Validation;

public static partial class ZonalSnapshotValidator
{
    /// <summary>
    /// Every fuel is checked on its own, then the totals must be the sums over the fuels: power,
    /// air, the power-weighted efficiencies and the excess-air ratio of the summed air flows.
    /// </summary>
    private static void ValidateCombustion(ZonalCombustionSnapshot value, ImmutableArray<ZonalSnapshotValidationError>.Builder errors)
    {
        // A default array would throw on enumeration, so nothing else is checked without it.
        if (value.Fuels.IsDefault || value.Fuels.IsEmpty)
        {
            // Returning here means none of the totals, air or balance checks are reported for this
            // snapshot.
            Add(errors, ZonalSnapshotErrorCode.CollectionInvalid, "Combustion.Fuels", "At least one fuel branch is required.");
            return;
        }

        // Each branch gets an indexed path such as Combustion.Fuels[2], so findings point at the
        // exact branch.
        for (int index = 0; index < value.Fuels.Length; index++)
            ValidateFuel(value.Fuels[index], $"Combustion.Fuels[{index}]", errors);
        // Duplicates are found by comparing the distinct count with the length. For example, ids
        // A, B, A give 2 ≠ 3, which produces one identity finding however many repeats there are.
        if (value.Fuels.Select(static fuel => fuel.FuelId).Distinct().Count() != value.Fuels.Length)
            AddIdentity(errors, "Combustion.Fuels", "Each fuel branch may appear once.");
        var fuels = value.Fuels;
        RequireNear(fuels.Sum(static fuel => fuel.ChemicalPowerKw), value.TotalChemicalPowerKw, "Combustion.TotalChemicalPowerKw", errors, AbsoluteTolerance);
        RequireNear(fuels.Sum(static fuel => fuel.ReleasedPowerKw), value.TotalReleasedPowerKw, "Combustion.TotalReleasedPowerKw", errors, AbsoluteTolerance);
        // The expected unreleased power is the difference of the reported totals, for example 1000
        // kW chemical minus 920 kW released gives 80 kW.
        RequireNear(value.TotalChemicalPowerKw - value.TotalReleasedPowerKw, value.TotalUnreleasedPowerKw, "Combustion.TotalUnreleasedPowerKw", errors, AbsoluteTolerance);
        // All three total efficiencies go through the same weighting helper, which can yield null,
        // and each is compared with a nullable total.
        RequireNullableNear(WeightedFuelEfficiencyOrNull(fuels, static fuel => fuel.NominalReleaseEfficiencyFraction), value.TotalNominalReleaseEfficiencyFraction, "Combustion.TotalNominalReleaseEfficiencyFraction", errors);
        RequireNullableNear(WeightedFuelEfficiencyOrNull(fuels, static fuel => fuel.TargetReleaseEfficiencyFraction), value.TotalTargetReleaseEfficiencyFraction, "Combustion.TotalTargetReleaseEfficiencyFraction", errors);
        RequireNullableNear(WeightedFuelEfficiencyOrNull(fuels, static fuel => fuel.DynamicReleaseEfficiencyFraction), value.TotalDynamicReleaseEfficiencyFraction, "Combustion.TotalDynamicReleaseEfficiencyFraction", errors);
        if (!Enum.IsDefined(value.TotalDominantReleaseEfficiencyLimitingFactor))
            AddIdentity(errors, "Combustion.TotalDominantReleaseEfficiencyLimitingFactor", "Total release-efficiency limiting factor is invalid.");
        RequirePositive(value.CombustionAirInletTemperatureKelvin, "Combustion.CombustionAirInletTemperatureKelvin", errors);
        RequirePositive(value.CombustionAirTemperatureKelvin, "Combustion.CombustionAirTemperatureKelvin", errors);
        RequireNonNegative(value.CombustionAirPreheatPowerKw, "Combustion.CombustionAirPreheatPowerKw", errors);
        // The air totals are plain sums. The excess-air ratio below is then taken from these
        // summed flows rather than averaged over fuels: branches with 1.1/1.0 and 3.0/2.5 kg/s
        // give 4.1/3.5 ≈ 1.171, not 1.15.
        RequireNear(fuels.Sum(static fuel => fuel.ActualAirMassFlowKgPerSecond), value.ActualAirMassFlowKgPerSecond, "Combustion.ActualAirMassFlowKgPerSecond", errors, AbsoluteTolerance);
        RequireNear(fuels.Sum(static fuel => fuel.StoichiometricAirMassFlowKgPerSecond), value.StoichiometricAirMassFlowKgPerSecond, "Combustion.StoichiometricAirMassFlowKgPerSecond", errors, AbsoluteTolerance);
        // As for each fuel, the ratio exists exactly when air is required.
        RequireNullableNear(value.StoichiometricAirMassFlowKgPerSecond > 0d
                ? value.ActualAirMassFlowKgPerSecond / value.StoichiometricAirMassFlowKgPerSecond
                : null,
            value.ExcessAirRatio, "Combustion.ExcessAirRatio", errors);
        // The oxygen fraction is optional and is range-checked only when present.
        if (value.DryOxygenMoleFraction is { } oxygen)
            RequireFraction(oxygen, "Combustion.DryOxygenMoleFraction", errors);
        ValidateHotGas(value.GasOut, "Combustion.GasOut", errors);
        // Chemical power splits into released and unreleased power; the released power and the air
        // sensible enthalpy together form the sensible enthalpy of the product gas.
        ValidateResidual(value.SourceBalanceResidual,
            value.TotalChemicalPowerKw - value.TotalReleasedPowerKw - value.TotalUnreleasedPowerKw,
            "Combustion.SourceBalanceResidual", errors);
        // The reported residual is checked against the recomputed sensible balance. For example,
        // 900 kW released plus 50 kW air sensible enthalpy against 950 kW of gas enthalpy flow
        // gives 0.
        ValidateResidual(value.SensibleBalanceResidual,
            value.TotalReleasedPowerKw + value.AirSensibleEnthalpyPowerKw - value.GasOut.EnthalpyFlowKw,
            "Combustion.SensibleBalanceResidual", errors);
        // Clamp findings are attributed to the combustion-source stage.
        ValidateClamps(value.Clamps, "Combustion.Clamps", ThermalStageId.CombustionSource, errors);
    }

    /// <summary>
    /// The attemperator mixes at constant pressure, so steam out is steam in plus the admitted
    /// water in mass and enthalpy. The same admission must appear in the superheater train, and
    /// when the pump's spray branch is the source, in its hydraulics.
    /// </summary>
    private static void ValidateAttemperator(
        AttemperatorSnapshot value,
        FeedwaterPumpingSnapshot? pump,
        ZonalPlantSnapshot plant,
        ImmutableArray<ZonalSnapshotValidationError>.Builder errors)
    {
        RequireFraction(value.RequestedOpeningFraction, "Attemperator.RequestedOpeningFraction", errors);
        RequireFraction(value.EffectiveOpeningFraction, "Attemperator.EffectiveOpeningFraction", errors);
        RequireNonNegative(value.AttemptedWaterMassFlowKgPerSecond, "Attemperator.AttemptedWaterMassFlowKgPerSecond", errors);
        RequireNonNegative(value.AdmittedWaterMassFlowKgPerSecond, "Attemperator.AdmittedWaterMassFlowKgPerSecond", errors);
        RequireNonNegative(value.AdmissionEvaluationCount, "Attemperator.AdmissionEvaluationCount", errors);
        RequireNonNegative(value.TotalHydraulicEvaluationCount, "Attemperator.TotalHydraulicEvaluationCount", errors);
        double admitted = value.AdmittedWaterMassFlowKgPerSecond;
        // Admitted water needs an enthalpy; without flow the enthalpy flow is exactly zero.
        if (admitted > 0d && value.WaterSpecificEnthalpyKjPerKg is null)
            AddInconsistent(errors, "Attemperator.WaterSpecificEnthalpyKjPerKg", "Admitted spray water requires an enthalpy.");
        // With no flow, the expected enthalpy flow is exactly zero. With flow but no enthalpy, the
        // expected value becomes NaN, and the missing enthalpy has already been reported just
        // above.
        RequireNear(admitted > 0d ? admitted * (value.WaterSpecificEnthalpyKjPerKg ?? double.NaN) : 0d,
            value.WaterEnthalpyFlowKw, "Attemperator.WaterEnthalpyFlowKw", errors, AbsoluteTolerance);
        // Mass balance of the mixing point: for example, 10 kg/s of steam plus 0.4 kg/s of spray
        // must leave as 10.4 kg/s.
        RequireNear(value.SteamIn.MassFlowKgPerSecond + admitted, value.SteamOut.MassFlowKgPerSecond,
            "Attemperator.SteamOut.MassFlowKgPerSecond", errors, AbsoluteTolerance);
        // Energy balance at constant pressure. For example, 10 × 3400 + 0.4 × 600 = 34240 kW
        // requires the outlet at 34240/10.4 ≈ 3292.3 kJ/kg, which is why the finding names the
        // outlet specific enthalpy.
        RequireNear(value.SteamIn.MassFlowKgPerSecond * value.SteamIn.SpecificEnthalpyKjPerKg + value.WaterEnthalpyFlowKw,
            value.SteamOut.MassFlowKgPerSecond * value.SteamOut.SpecificEnthalpyKjPerKg,
            "Attemperator.SteamOut.SpecificEnthalpyKjPerKg", errors, AbsoluteTolerance);
        // Each of the three reported residuals must be near zero on its own.
        RequireNear(0d, value.MassResidualKgPerSecond, "Attemperator.MassResidualKgPerSecond", errors, AbsoluteTolerance);
        RequireNear(0d, value.EnergyResidualKw, "Attemperator.EnergyResidualKw", errors, AbsoluteTolerance);
        RequireNear(0d, value.PressureResidualKpa, "Attemperator.PressureResidualKpa", errors, AbsoluteTolerance);
        // Admitted spray may not cool below the floor nor exceed the thermal water limit.
        if (admitted > 0d && value.SteamOut.TemperatureKelvin + GasEndpointMappingTolerance < value.MinimumOutletTemperatureKelvin)
            AddInconsistent(errors, "Attemperator.SteamOut.TemperatureKelvin", "Admitted spray cannot cool the steam below the minimum outlet temperature.");
        // The limit is checked only when one is reported, with both a relative and an absolute
        // allowance. For example, a 2.0 kg/s limit tolerates up to 2.0·(1+t)+t.
        if (value.MaximumThermalWaterMassFlowKgPerSecond is { } maximum && admitted > maximum * (1d + GasEndpointMappingTolerance) + GasEndpointMappingTolerance)
            AddInconsistent(errors, "Attemperator.AdmittedWaterMassFlowKgPerSecond", "Admitted spray exceeds the thermal water limit.");

        // The superheater train must record the same spray mass, enthalpy flow and final
        // temperature that the attemperator reports.
        SuperheaterTrainSnapshot train = plant.SteamPath.SuperheaterTrain;
        RequireNear(train.AttemperatorWaterMassFlowKgPerSecond, admitted, "Attemperator.AdmittedWaterMassFlowKgPerSecond", errors, AbsoluteTolerance);
        RequireNear(train.AttemperatorWaterEnthalpyFlowKw, value.WaterEnthalpyFlowKw, "Attemperator.WaterEnthalpyFlowKw", errors, AbsoluteTolerance);
        // The attemperator's final steam temperature must match the final superheater outlet
        // temperature.
        RequireNear(train.FinalSuperheater.SteamOut.TemperatureKelvin, value.FinalSteamTemperatureKelvin, "Attemperator.FinalSteamTemperatureKelvin", errors, AbsoluteTolerance);

        // The pump-branch checks apply only when a pump snapshot exists and the spray is drawn
        // from pump discharge. Any other source ends validation here.
        if (pump is null || value.WaterSupply.Source != AttemperatorWaterSupplySource.FeedwaterPumpDischarge)
            return;
        SprayHydraulicSnapshot spray = pump.Hydraulics.Spray;
        // The allowance scales with flows above 1 kg/s. At 5 kg/s admitted, it is five times
        // AbsoluteTolerance.
        if (Math.Abs(spray.MassFlowKgPerSecond - admitted) > AbsoluteTolerance * Math.Max(1d, admitted))
            WaterSupplyInconsistent("The admitted spray must be the pump spray-branch delivery.", errors);
        if (Math.Abs(spray.EffectiveOpeningFraction - value.EffectiveOpeningFraction) > AbsoluteTolerance)
            WaterSupplyInconsistent("The effective spray opening must be the pump spray-branch opening.", errors);
        // Both sides hold a boolean, so this must match exactly.
        if (spray.NozzlePressureSufficient != value.NozzlePressureSufficient)
            WaterSupplyInconsistent("Nozzle pressure sufficiency must come from the pump spray branch.", errors);
        // This check runs only with flow. A missing enthalpy on either side counts as a mismatch,
        // and the tolerance grows with the magnitude of the water enthalpy.
        if (admitted > 0d && (spray.SpecificEnthalpyKjPerKg is not { } sprayEnthalpy || value.WaterSpecificEnthalpyKjPerKg is not { } waterEnthalpy ||
                Math.Abs(sprayEnthalpy - waterEnthalpy) > AbsoluteTolerance * Math.Max(1d, Math.Abs(waterEnthalpy))))
            WaterSupplyInconsistent("Admitted spray enthalpy must be the pump spray-branch enthalpy.", errors);
    }
}
