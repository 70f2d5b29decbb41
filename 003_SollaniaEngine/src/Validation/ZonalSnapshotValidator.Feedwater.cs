/*
 * Checks that a simulated plant snapshot agrees with itself: feedwater pumping, the feedwater
 * source and tank, the attemperator water supply and its control, and the zonal gas and energy
 * chain. Each check appends a ZonalSnapshotValidationError to a shared builder instead of
 * throwing, so one pass can report many faults, and several checks can report on the same field.
 * Validate is the public entry point. It runs structural tree checks first and stops if any
 * required field is missing. It then runs the per-section validators and finally checks that gas
 * leaving each zone matches gas entering the next one.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using Sollania.Contracts.Lifecycle;
using Sollania.Contracts.Snapshots;
using Sollania.Contracts.Zonal;

namespace Sollania.Engine.Validation;

public static partial class ZonalSnapshotValidator
{
    /// <summary>
    /// Checks the pump against itself and against the RawFeedwater stream of the longitudinal
    /// energy block, which is the inventory inlet the pump must feed. A failed check does not stop
    /// the ones after it.
    /// </summary>
    private static void ValidateFeedwaterPumping(FeedwaterPumpingSnapshot pump, ZonalPlantSnapshot snapshot, ImmutableArray<ZonalSnapshotValidationError>.Builder errors)
    {
        FeedwaterHydraulicSnapshot h = pump.Hydraulics;
        SteamEnergyStreamSnapshot selected = snapshot.SteamWaterLongitudinalEnergy.RawFeedwater;
        RequireNonNegative(h.TotalMassFlowKgPerSecond, "FeedwaterPumping.Hydraulics.TotalMassFlowKgPerSecond", errors);
        // Total flow is main delivery plus the spray branch. For example, 4.0 kg/s delivered and
        // 0.5 kg/s sprayed must give 4.5 kg/s total, within AbsoluteTolerance.
        RequireNear(h.MassFlowKgPerSecond + h.Spray.MassFlowKgPerSecond, h.TotalMassFlowKgPerSecond, "FeedwaterPumping.Hydraulics.TotalMassFlowKgPerSecond", errors, AbsoluteTolerance);
        // NPSH is only enforced while something flows. Available head must reach required head
        // plus margin, with GasEndpointMappingTolerance as slack. A required head of 3 m with a
        // 0.5 m margin needs about 3.5 m available.
        if (h.TotalMassFlowKgPerSecond > 0 && h.NpshAvailableMetres + GasEndpointMappingTolerance < h.NpshRequiredMetres + h.NpshMarginMetres)
        {
            Add(errors, ZonalSnapshotErrorCode.ValueInconsistent, "FeedwaterPumping.Hydraulics.NpshAvailableMetres", "Accepted flow must retain the required NPSH margin.");
        }

        // The same split holds for mass over the step: pumped mass must equal delivered plus
        // sprayed mass.
        RequireNear(pump.DeliveredMassKg + pump.SprayedMassKg, pump.PumpedMassKg, "FeedwaterPumping.PumpedMassKg", errors, AbsoluteTolerance);
        if (pump.NormalizedSpeedFraction is < 0.0 or > 1.0 || pump.ValveOpeningUsedFraction is < 0.0 or > 1.0)
        {
            // Both the speed and valve range failures are reported under the
            // NormalizedSpeedFraction field.
            FeedwaterPumpingInconsistent("NormalizedSpeedFraction", "Pump speed and valve opening must be normalized.", errors);
        }

        // HasMaterialFlow must be true exactly when main flow is strictly positive. A state
        // outside the liquid domain may not report flow, and negative flow fails on its own.
        if (h.MassFlowKgPerSecond < 0.0 || h.HasMaterialFlow != (h.MassFlowKgPerSecond > 0.0) || (!h.IsWithinDomain && h.HasMaterialFlow))
        {
            FeedwaterPumpingInconsistent("Hydraulics.MassFlowKgPerSecond", "An invalid liquid domain cannot deliver water.", errors);
        }

        // Only a true flag is checked. It needs an operational pump, positive speed and a margin
        // greater than zero. A false PressureSufficient is never questioned here.
        if (pump.PressureSufficient && (!pump.IsOperational || pump.NormalizedSpeedFraction <= 0.0 || h.PressureMarginKpa is not > 0.0))
        {
            FeedwaterPumpingInconsistent("PressureSufficient", "Pressure availability requires an operational pump with a positive hydraulic margin.", errors);
        }

        // Main flow, which excludes spray, must equal the inventory inlet flow within a fixed
        // 1e-10 kg/s.
        if (Math.Abs(h.MassFlowKgPerSecond - selected.State.MassFlowKgPerSecond) > 1e-10)
        {
            FeedwaterPumpingInconsistent("Hydraulics.MassFlowKgPerSecond", "Pump delivery and inventory inlet flows must agree.", errors);
        }

        // With flow, a delivery enthalpy must be present, and it must match the inlet stream's
        // specific enthalpy. A null value fails here.
        if (h.HasMaterialFlow && (h.DeliverySpecificEnthalpyKjPerKg is null || Math.Abs(h.DeliverySpecificEnthalpyKjPerKg.Value - selected.State.SpecificEnthalpyKjPerKg) > GasEndpointMappingTolerance))
        {
            FeedwaterPumpingInconsistent("Hydraulics.DeliverySpecificEnthalpyKjPerKg", "Inventory must receive pump delivery enthalpy exactly once.", errors);
        }

        // This check runs even at zero flow: the drum pressure used by the hydraulics must equal
        // the inlet stream pressure.
        if (Math.Abs(h.DrumPressureUsedKpaAbsolute - selected.State.PressureKpaAbsolute) > GasEndpointMappingTolerance)
        {
            FeedwaterPumpingInconsistent("Hydraulics.DrumPressureUsedKpaAbsolute", "Hydraulics must use the accepted inlet-pressure boundary.", errors);
        }

        // Enforces the power chain. Hydraulic power is non-negative and no greater than shaft or
        // water power. Shaft power is no greater than electrical power, and electrical power
        // equals shaft power plus motor loss. For example, 10 kW at the shaft with 1 kW of motor
        // loss needs 11 kW electrical. Zero total flow forces zero hydraulic, water and elevation
        // power, and zero speed forces zero shaft and electrical power.
        if (h.HydraulicPowerKw < 0 || h.ShaftPowerKw < h.HydraulicPowerKw || h.WaterPowerKw < h.HydraulicPowerKw || h.PumpDissipationPowerKw < 0 ||
            h.ElectricalPowerKw < h.ShaftPowerKw || h.MotorLossPowerKw < 0 || Math.Abs(h.ElectricalPowerKw - h.ShaftPowerKw - h.MotorLossPowerKw) > GasEndpointMappingTolerance ||
            (h.TotalMassFlowKgPerSecond == 0 && (h.HydraulicPowerKw != 0 || h.WaterPowerKw != 0 || h.ElevationPowerKw != 0)) ||
            (pump.NormalizedSpeedFraction == 0 && (h.ShaftPowerKw != 0 || h.ElectricalPowerKw != 0)) ||
            Math.Abs(h.ElectricalEnergyResidualKw) > GasEndpointMappingTolerance)
        {
            FeedwaterPumpingInconsistent("Hydraulics.ElectricalPowerKw", "Pump electrical, shaft and hydraulic power boundaries are inconsistent.", errors);
        }

        // Shaft power splits into water power plus pump dissipation. The next two calls require
        // the published shaft residual to be near zero and also equal to that same difference, so
        // a mismatched residual is caught either way.
        RequireNear(h.WaterPowerKw + h.PumpDissipationPowerKw, h.ShaftPowerKw, "FeedwaterPumping.Hydraulics.ShaftPowerKw", errors, AbsoluteTolerance);
        RequireNear(0, h.ShaftEnergyResidualKw, "FeedwaterPumping.Hydraulics.ShaftEnergyResidualKw", errors, AbsoluteTolerance);
        RequireNear(h.ShaftPowerKw - h.WaterPowerKw - h.PumpDissipationPowerKw, h.ShaftEnergyResidualKw, "FeedwaterPumping.Hydraulics.ShaftEnergyResidualKw", errors, AbsoluteTolerance);
        // This check needs positive flow and both enthalpies. Water power is total flow times the
        // enthalpy rise, less the source elevation power. For example, 5 kg/s × (420 − 418) kJ/kg
        // − 1 kW gives 9 kW.
        if (h.TotalMassFlowKgPerSecond > 0 && h.DischargeSpecificEnthalpyKjPerKg is { } discharge && h.SourceSpecificEnthalpyKjPerKg is { } source)
        {
            RequireNear(h.TotalMassFlowKgPerSecond * (discharge - source) - h.SourceElevationPowerKw, h.WaterPowerKw, "FeedwaterPumping.Hydraulics.WaterPowerKw", errors, AbsoluteTolerance);
        }

        // The step energies follow the same balances as the powers: each is non-negative, shaft
        // energy equals water plus dissipation, and electrical energy equals shaft plus motor
        // loss.
        RequireNonNegative(pump.HydraulicEnergyKj, "FeedwaterPumping.HydraulicEnergyKj", errors);
        RequireNonNegative(pump.WaterEnergyKj, "FeedwaterPumping.WaterEnergyKj", errors);
        RequireNonNegative(pump.PumpDissipationEnergyKj, "FeedwaterPumping.PumpDissipationEnergyKj", errors);
        RequireNonNegative(pump.ShaftEnergyKj, "FeedwaterPumping.ShaftEnergyKj", errors);
        RequireNonNegative(pump.ElectricalEnergyKj, "FeedwaterPumping.ElectricalEnergyKj", errors);
        RequireNonNegative(pump.MotorLossEnergyKj, "FeedwaterPumping.MotorLossEnergyKj", errors);
        RequireNear(pump.WaterEnergyKj + pump.PumpDissipationEnergyKj, pump.ShaftEnergyKj, "FeedwaterPumping.ShaftEnergyKj", errors, AbsoluteTolerance);
        RequireNear(pump.ShaftEnergyKj + pump.MotorLossEnergyKj, pump.ElectricalEnergyKj, "FeedwaterPumping.ElectricalEnergyKj", errors, AbsoluteTolerance);
        // With flow, a pressure residual must be present and within 1e-6 kPa. A null residual is
        // treated as unclosed.
        if (h.HasMaterialFlow && (h.HydraulicResidualKpa is not { } pressureResidual || Math.Abs(pressureResidual) > 1e-6))
        {
            FeedwaterPumpingInconsistent("Hydraulics.HydraulicResidualKpa", "Accepted feedwater flow must close its pressure balance.", errors);
        }

        // At positive total flow, both the circuit residual and the pump residual must exist and
        // be within tolerance. The next check applies the circuit limit whenever a value is
        // present, even at zero flow, so a large circuit residual at positive flow produces two
        // errors.
        if (h.TotalMassFlowKgPerSecond > 0 && (h.CircuitEnergyResidualKw is not { } totalResidual || Math.Abs(totalResidual) > GasEndpointMappingTolerance || h.PumpEnergyResidualKw is not { } pumpResidual || Math.Abs(pumpResidual) > GasEndpointMappingTolerance))
        {
            FeedwaterPumpingInconsistent("Hydraulics.CircuitEnergyResidualKw", "Accepted common-pump flow must close its water and external-dissipation energy balances.", errors);
        }

        if (h.CircuitEnergyResidualKw is { } residual && Math.Abs(residual) > GasEndpointMappingTolerance)
        {
            FeedwaterPumpingInconsistent("Hydraulics.CircuitEnergyResidualKw", "The pump circuit must close its energy balance, including at zero flow.", errors);
        }
    }

    private static void ValidateFeedwaterSource(EngineSnapshot snapshot, ImmutableArray<ZonalSnapshotValidationError>.Builder errors)
    {
        FeedwaterSourceSnapshot? source = snapshot.FeedwaterSource;
        // With no feedwater source in the engine snapshot, none of the source checks apply.
        if (source is null)
        {
            return;
        }

        // The structural tree checks use "FeedwaterSource" as the root path. The checks below run
        // even if these report errors.
        ValidateFiniteTree(source, "FeedwaterSource", errors, 0);
        ValidateRequiredTree(source, "FeedwaterSource", errors, 0);
        if (!Enum.IsDefined(source.Kind))
        {
            Add(errors, ZonalSnapshotErrorCode.ValueInconsistent, "FeedwaterSource", "Unknown source kind.");
        }
        FeedwaterTankSnapshot? tank = snapshot.FeedwaterTank;
        // A tank that is present must be active exactly when FiniteTank is the selected kind. A
        // missing tank skips this check.
        if (tank is not null && tank.IsActive != (source.Kind == FeedwaterSourceKind.FiniteTank))
        {
            Add(errors, ZonalSnapshotErrorCode.ValueInconsistent, "FeedwaterSource", "Only the selected source can supply the pump.");
        }

        FeedwaterPumpingSnapshot? pump = snapshot.FeedwaterPumping;
        // The pump must have used the source's mixture temperature, and its total flow must equal
        // the source's total flow.
        if (pump is not null)
        {
            RequireNear(pump.SourceTemperatureUsedKelvin, source.MixtureTemperatureKelvin, "FeedwaterSource.MixtureTemperatureKelvin", errors, AbsoluteTolerance);
            RequireNear(pump.Hydraulics.TotalMassFlowKgPerSecond, source.TotalMassFlowKgPerSecond, "FeedwaterSource.TotalMassFlowKgPerSecond", errors, AbsoluteTolerance);
        }

        // A local configured source blends return and makeup branches. Selected mass is step ×
        // flow; 0.02 s × 5 kg/s gives 0.1 kg, which the two branch masses must sum to. Enthalpy is
        // that mass times the mixture specific enthalpy. Solids use ppm × 1e-6, so 0.1 kg at 200
        // ppm is 2e-5 kg.
        if (source.Kind == FeedwaterSourceKind.LocalConfigured && source.LocalReturn is not null && source.LocalMakeup is not null)
        {
            double selectedMassKg = source.StepSeconds * source.TotalMassFlowKgPerSecond;
            RequireNear(selectedMassKg, source.LocalReturn.MassKg + source.LocalMakeup.MassKg, "FeedwaterSource.MassKg", errors, AbsoluteTolerance);
            RequireNear(selectedMassKg * source.MixtureSpecificEnthalpyKjPerKg, source.LocalReturn.EnthalpyKj + source.LocalMakeup.EnthalpyKj, "FeedwaterSource.EnthalpyKj", errors, AbsoluteTolerance);
            RequireNear(selectedMassKg * source.MixtureSolidsPpm * 1e-6, source.LocalReturn.SolidsKg + source.LocalMakeup.SolidsKg, "FeedwaterSource.SolidsKg", errors, AbsoluteTolerance);
            foreach (FeedwaterTankInventorySnapshot branch in new[] { source.LocalReturn, source.LocalMakeup })
            {
                RequireNonNegative(branch.MassKg, "FeedwaterSource.MassKg", errors);
                RequireNonNegative(branch.EnthalpyKj, "FeedwaterSource.EnthalpyKj", errors);
                RequireNonNegative(branch.SolidsKg, "FeedwaterSource.SolidsKg", errors);
            }
        }
    }

    /// <summary>
    /// Checks a tank's mass, enthalpy and solids balance over one step, built from seven inventory
    /// snapshots.
    /// </summary>
    private static void ValidateFeedwaterTank(FeedwaterTankSnapshot t, ImmutableArray<ZonalSnapshotValidationError>.Builder errors)
    {
        ValidateFiniteTree(t, "FeedwaterTank", errors, 0);
        ValidateRequiredTree(t, "FeedwaterTank", errors, 0);
        // The balances below need all seven inventories, so they are skipped if any of them is
        // null.
        if (t.Before is null || t.After is null || t.Return is null || t.Makeup is null || t.Withdrawal is null || t.Vent is null || t.Overflow is null)
        {
            return;
        }

        foreach (FeedwaterTankInventorySnapshot inventory in new[] { t.Before, t.After, t.Return, t.Makeup, t.Withdrawal, t.Vent, t.Overflow })
        {
            RequireNonNegative(inventory.MassKg, "FeedwaterTank.MassKg", errors);
            RequireNonNegative(inventory.EnthalpyKj, "FeedwaterTank.EnthalpyKj", errors);
            RequireNonNegative(inventory.SolidsKg, "FeedwaterTank.SolidsKg", errors);
            // Within each transfer, the solids mass cannot exceed the liquid mass that carries it.
            if (inventory.SolidsKg > inventory.MassKg) Add(errors, ZonalSnapshotErrorCode.ValueInconsistent, "FeedwaterTank", "Solids exceed transported liquid.");
        }

        // Inflows are before, return and makeup. Outflows are withdrawal, vent, overflow and what
        // remains after. Energy also subtracts HeatLossKj. Solids leave vent out because vent
        // solids must be exactly zero, which is checked below.
        double massResidual = t.Before.MassKg + t.Return.MassKg + t.Makeup.MassKg - t.Withdrawal.MassKg - t.Vent.MassKg - t.Overflow.MassKg - t.After.MassKg;
        double energyResidual = t.Before.EnthalpyKj + t.Return.EnthalpyKj + t.Makeup.EnthalpyKj - t.Withdrawal.EnthalpyKj - t.Vent.EnthalpyKj - t.Overflow.EnthalpyKj - t.HeatLossKj - t.After.EnthalpyKj;
        double solidsResidual = t.Before.SolidsKg + t.Return.SolidsKg + t.Makeup.SolidsKg - t.Withdrawal.SolidsKg - t.Overflow.SolidsKg - t.After.SolidsKg;
        double stepSeconds = t.StepSeconds;
        // The step must lie in [0, 0.02] s. Mass and solids tolerances scale with the step, while
        // energy uses a fixed 1e-6 kJ. A 0.01 s step allows only 1e-12 kg of solids residual, and
        // a zero step demands exact mass and solids closure. The tank's published residuals are
        // held to the same limits.
        if (stepSeconds is < 0.0 or > 0.02 || Math.Abs(massResidual) > GasEndpointMappingTolerance * stepSeconds || Math.Abs(energyResidual) > 1e-6 || Math.Abs(solidsResidual) > 1e-10 * stepSeconds || t.Vent.SolidsKg != 0 ||
            Math.Abs(t.MassResidualKg) > GasEndpointMappingTolerance * stepSeconds || Math.Abs(t.EnergyResidualKj) > 1e-6 || Math.Abs(t.SolidsResidualKg) > 1e-10 * stepSeconds)
        {
            Add(errors, ZonalSnapshotErrorCode.ValueInconsistent, "FeedwaterTank", "Tank inventory and accepted transfers must close M/H/solids.");
        }

        // Concentration after the step is solids over mass × 1e6. For example, 0.002 kg in 10 kg
        // gives 200 ppm.
        RequireNear(t.After.SolidsKg / t.After.MassKg * 1e6, t.SolidsPpm, "FeedwaterTank.SolidsPpm", errors, AbsoluteTolerance);
        RequireNonNegative(t.AvailableMassKg, "FeedwaterTank.AvailableMassKg", errors);
    }

    private static void ValidateWaterSupply(EngineSnapshot snapshot, ImmutableArray<ZonalSnapshotValidationError>.Builder errors)
    {
        var attemperator = snapshot.Attemperator;
        var zonalPlant = snapshot.ZonalPlant;
        // Supply checks need both the attemperator and the zonal plant block.
        if (attemperator is null || zonalPlant is null)
        {
            return;
        }

        AttemperatorWaterSupplySnapshot supply = attemperator.WaterSupply;
        CondensatePressurizationSnapshot pressurization = supply.Pressurization;
        // condenserSelected drives the rest of this method. The source must match the one recorded
        // in the energy block, and pressurization must be active exactly in condenser mode.
        bool condenserSelected = supply.Source == AttemperatorWaterSupplySource.DrumSteamCondenser;
        if (!Enum.IsDefined(supply.Source) || supply.Source != zonalPlant.SteamWaterLongitudinalEnergy.WaterSupplySource || pressurization.IsActive != condenserSelected)
            Add(errors, ZonalSnapshotErrorCode.ValueInconsistent, "Attemperator.WaterSupply", "Selected source and equipment activity must agree with the accepted energy boundary.");
        // The attemperator's admitted flow, water enthalpy and nozzle-pressure flag must all
        // mirror the supply block.
        RequireNear(attemperator.AdmittedWaterMassFlowKgPerSecond, supply.AdmittedMassFlowKgPerSecond, "Attemperator.WaterSupply", errors, AbsoluteTolerance);
        RequireNullableNear(attemperator.WaterSpecificEnthalpyKjPerKg, supply.SpecificEnthalpyKjPerKg, "Attemperator.WaterSupply", errors);
        if (attemperator.NozzlePressureSufficient != supply.NozzlePressureSufficient)
            Add(errors, ZonalSnapshotErrorCode.ValueInconsistent, "Attemperator.WaterSupply", "Nozzle pressure must refer to the selected supply.");

        // The condenser block is required whenever the attemperator exists, even if the condenser
        // is not selected.
        if (snapshot.SweetwaterCondenser is not { } condenser)
        {
            Add(errors, ZonalSnapshotErrorCode.ValueInconsistent, "Attemperator.WaterSupply", "The root condenser equipment block is required with the attemperator.");
            return;
        }

        ValidateFiniteTree(condenser, "SweetwaterCondenser", errors, 0);
        if (condenser.IsActive != condenserSelected)
            Add(errors, ZonalSnapshotErrorCode.ValueInconsistent, "Attemperator.WaterSupply", "Condenser activity must follow the selected source, including at zero demand.");
        // Outside condenser mode, the condenser and pressurization blocks must compare equal to
        // their types' default value. No further supply checks apply in that case.
        if (!condenserSelected)
        {
            if (condenser != default || pressurization != default)
                Add(errors, ZonalSnapshotErrorCode.ValueInconsistent, "Attemperator.WaterSupply", "Unselected equipment must be inactive, with zero transfers and unavailable properties.");
            return;
        }

        SteamWaterLongitudinalEnergySnapshot energy = zonalPlant.SteamWaterLongitudinalEnergy;
        // In condenser mode, extracted steam, condensate, admitted water and pressurization flow
        // must all agree. Condenser heat and pressurization power must match the energy block.
        RequireNear(condenser.ExtractedSteamMassFlowKgPerSecond, condenser.CondensateMassFlowKgPerSecond, "Attemperator.WaterSupply", errors, AbsoluteTolerance);
        RequireNear(condenser.CondensateMassFlowKgPerSecond, supply.AdmittedMassFlowKgPerSecond, "Attemperator.WaterSupply", errors, AbsoluteTolerance);
        RequireNear(pressurization.MassFlowKgPerSecond, supply.AdmittedMassFlowKgPerSecond, "Attemperator.WaterSupply", errors, AbsoluteTolerance);
        RequireNear(condenser.HeatToFeedwaterKw, energy.CondenserHeatToFeedwaterKw, "Attemperator.WaterSupply", errors, AbsoluteTolerance);
        RequireNear(pressurization.ElectricalPowerKw, energy.CondensatePressurizationElectricalPowerKw, "Attemperator.WaterSupply", errors, AbsoluteTolerance);
        // The energy block counts motor loss and elevation power together as external loss.
        RequireNear(pressurization.MotorLossPowerKw + pressurization.ElevationPowerKw, energy.CondensatePressurizationExternalLossPowerKw, "Attemperator.WaterSupply", errors, AbsoluteTolerance);
        // Electrical power splits into water power plus motor loss, and the step energies split
        // the same way.
        RequireNear(pressurization.WaterPowerKw + pressurization.MotorLossPowerKw, pressurization.ElectricalPowerKw, "Attemperator.WaterSupply", errors, AbsoluteTolerance);
        RequireNear(pressurization.WaterEnergyKj + pressurization.MotorLossEnergyKj, pressurization.ElectricalEnergyKj, "Attemperator.WaterSupply", errors, AbsoluteTolerance);
        RequireNonNegative(pressurization.SuppliedMassKg, "Attemperator.WaterSupply", errors);
        RequireNonNegative(pressurization.ElectricalEnergyKj, "Attemperator.WaterSupply", errors);
        // Pressurization is available exactly when flow is positive. While unavailable, it must
        // publish no nozzle pressure and no electrical power.
        if (pressurization.IsAvailable != (pressurization.MassFlowKgPerSecond > 0.0) || (!pressurization.IsAvailable && (pressurization.NozzleInletPressureKpaAbsolute is not null || pressurization.ElectricalPowerKw != 0.0)))
            Add(errors, ZonalSnapshotErrorCode.ValueInconsistent, "Attemperator.WaterSupply", "Unavailable algebraic pressurization cannot publish invented pressure or idle power.");
        // Available pressurization needs a nozzle inlet pressure above zero and a
        // sufficient-pressure flag.
        if (pressurization.IsAvailable && (pressurization.NozzleInletPressureKpaAbsolute is not > 0.0 || !supply.NozzlePressureSufficient))
            Add(errors, ZonalSnapshotErrorCode.ValueInconsistent, "Attemperator.WaterSupply", "Admitted liquid requires an available finite nozzle pressure.");
        // In condenser mode, the main pump's spray branch must show zero flow, zero requested
        // opening and zero attempted flow.
        if (snapshot.FeedwaterPumping is { } pump && (pump.Hydraulics.Spray.MassFlowKgPerSecond != 0.0 || pump.Hydraulics.Spray.RequestedOpeningFraction != 0.0 || pump.Hydraulics.Spray.AttemptedMassFlowKgPerSecond != 0.0))
            Add(errors, ZonalSnapshotErrorCode.ValueInconsistent, "Attemperator.WaterSupply", "The main pump has no spray branch demand in condenser mode.");
    }


    private static void ValidateAttemperatorControl(EngineSnapshot snapshot, ImmutableArray<ZonalSnapshotValidationError>.Builder errors)
    {
        AttemperatorControlSnapshot? control = snapshot.Attemperator?.Control;
        if (control is null)
        {
            return;
        }

        // The attemperator is known to be non-null here, because control was read through it.
        var attemperator = snapshot.Attemperator!;
        // Enums must be defined values, all three opening fractions must lie in [0, 1], and the
        // setpoint must lie between 273.15 K and 1073.15 K.
        if (!Enum.IsDefined(control.State) || !Enum.IsDefined(control.ActiveLimit) || !Enum.IsDefined(control.SetpointStatus) ||
            control.ManualOpeningCommandFraction is < 0.0 or > 1.0 || control.RequestedOpeningFraction is < 0.0 or > 1.0 || control.DynamicOpeningFraction is < 0.0 or > 1.0 ||
            control.TemperatureSetpointKelvin is < 273.15 or > 1073.15)
        {
            Add(errors, ZonalSnapshotErrorCode.ValueOutOfRange, "Attemperator.Control", "Invalid operational state, command or setpoint.");
        }

        // Measured, filtered and error temperatures must all be present exactly when a measurement
        // is available.
        if (control.MeasurementAvailable != control.MeasurementTemperatureKelvin.HasValue ||
            control.MeasurementAvailable != control.FilteredTemperatureKelvin.HasValue ||
            control.MeasurementAvailable != control.ErrorKelvin.HasValue)
            Add(errors, ZonalSnapshotErrorCode.ValueInconsistent, "Attemperator.Control", "Measurement, filter and error availability must agree.");
        RequireNear(attemperator.RequestedOpeningFraction, control.DynamicOpeningFraction, "Attemperator.Control.DynamicOpeningFraction", errors, AbsoluteTolerance);
        // A closing demand needs a negative error and one of the closing or release limits. A null
        // error never counts, because `is < 0.0` fails on null.
        bool closingDemand = control.ErrorKelvin is < 0.0 &&
            control.ActiveLimit is
                AttemperatorControlLimit.IntegrativeCloseSafety or
                AttemperatorControlLimit.IntegrativeCloseRate or
                AttemperatorControlLimit.IntegrativeCloseAuthority or
                AttemperatorControlLimit.IntegrativeRelease or
                AttemperatorControlLimit.FirstCloseRate or
                AttemperatorControlLimit.FirstCloseAuthority or
                AttemperatorControlLimit.FirstFreshCloseReversal;
        // Enabled integral action needs both enable commands, a measurement and a Running
        // lifecycle. The active limit must also be an authority limit, or there must be a closing
        // demand.
        if (control.IntegralActionEnabled &&
            (!attemperator.EnabledCommand || !control.PidEnabledCommand || !control.MeasurementAvailable ||
             snapshot.Lifecycle != EngineLifecycleState.Running ||
             (control.ActiveLimit is not (AttemperatorControlLimit.OpenAuthority or AttemperatorControlLimit.CloseAuthority) && !closingDemand)))
            Add(errors, ZonalSnapshotErrorCode.ValueInconsistent, "Attemperator.Control", "Integral action requires running authority and an admissible direction at the active limit.");
        // Evidence must be retained exactly when at least one step has run and the engine is no
        // longer Running. At step 0, retention is always inconsistent.
        if (control.PhysicalEvidenceRetained != (snapshot.StepIndex > 0 && snapshot.Lifecycle != EngineLifecycleState.Running))
            Add(errors, ZonalSnapshotErrorCode.ValueInconsistent, "Attemperator.Control", "Retained evidence must follow the accepted step and lifecycle.");
    }

    /// <summary>
    /// Returns every error found, in the order the checks run. An empty array means the snapshot
    /// passed.
    /// </summary>
    public static ImmutableArray<ZonalSnapshotValidationError> Validate(ZonalPlantSnapshot? snapshot)
    {
        var errors = ImmutableArray.CreateBuilder<ZonalSnapshotValidationError>();

        if (snapshot is null)
        {
            // A null snapshot yields one SnapshotRequired error with an empty field path.
            Add(errors, ZonalSnapshotErrorCode.SnapshotRequired, string.Empty, "ZonalPlantSnapshot is required.");
            return errors.ToImmutable();
        }

        ValidateFiniteTree(snapshot, string.Empty, errors, 0);
        ValidateRequiredTree(snapshot, string.Empty, errors, 0);
        // If any required field is missing, validation stops after the tree checks, so the section
        // checks never run against absent sub-blocks.
        if (errors.Any(error => error.Code == ZonalSnapshotErrorCode.FieldRequired))
        {
            return errors.ToImmutable();
        }

        // The macro step must be positive, and the substep and iteration counters may be zero but
        // not negative.
        RequirePositive(snapshot.MacroStepSeconds, nameof(snapshot.MacroStepSeconds), errors);
        RequireNonNegative(snapshot.TotalInternalSubstepCount, nameof(snapshot.TotalInternalSubstepCount), errors);
        RequireNonNegative(snapshot.PredictorCorrectorIterationCount, nameof(snapshot.PredictorCorrectorIterationCount), errors);
        // The air-gas network is optional; the other sections are always validated.
        if (snapshot.AirGasNetwork is { } airGas)
        {
            ValidateAirGas(airGas, errors);
        }
        ValidateCombustion(snapshot.Combustion, errors);
        ValidateFurnaceZone(snapshot.FurnaceZone1, errors);
        ValidateConvectiveZone(snapshot.ConvectiveZone2, errors);
        ValidateSteamWater(snapshot.SteamWaterSystem, errors);
        // Evaporator 2 power as seen by the convective zone must equal the figure in the
        // steam-water system.
        RequireNear(
            snapshot.ConvectiveZone2.Evaporator2MetalToWaterPowerKw,
            snapshot.SteamWaterSystem.Evaporator2PowerKw,
            $"{nameof(snapshot.SteamWaterSystem)}.{nameof(snapshot.SteamWaterSystem.Evaporator2PowerKw)}",
            errors,
            AbsoluteTolerance);
        ValidateSteamPath(snapshot.SteamPath, errors);
        // The convective zone's superheater train is checked against the steam path's view of the
        // same train.
        ValidateSuperheaterTrainProjection(
            snapshot.ConvectiveZone2.SuperheaterTrain,
            snapshot.SteamPath.SuperheaterTrain,
            errors);
        ValidateHeatRecovery(snapshot.HeatRecovery, errors);
        ValidateStack(snapshot.Stack, errors);
        // Efficiency is checked against the furnace balance's minimum reference power.
        ValidateDirectBoilerEfficiency(
            snapshot.DirectBoilerEfficiency,
            snapshot.FurnaceZone1.Common.Balance.MinimumReferencePowerKw,
            errors);
        ValidateEnergyBalance(snapshot, errors);
        if (snapshot.SteamWaterLongitudinalEnergy is null)
            AddRequired(errors, nameof(ZonalPlantSnapshot.SteamWaterLongitudinalEnergy));
        else
            ValidateSteamWaterLongitudinalEnergy(snapshot, errors);
        // Gas endpoints are chained in order: combustion out to furnace in, furnace out to
        // convective in, and convective out to heat-recovery in. The furnace input power must also
        // equal the combustion outlet enthalpy flow.
        RequireEqual(
            snapshot.Combustion.GasOut,
            snapshot.FurnaceZone1.Common.GasIn,
            $"{nameof(snapshot.FurnaceZone1)}.{nameof(snapshot.FurnaceZone1.Common)}.{nameof(snapshot.FurnaceZone1.Common.GasIn)}",
            errors);
        RequireNear(
            snapshot.Combustion.GasOut.EnthalpyFlowKw,
            snapshot.FurnaceZone1.Common.Balance.InputPowerKw,
            $"{nameof(snapshot.FurnaceZone1)}.{nameof(snapshot.FurnaceZone1.Common)}.{nameof(snapshot.FurnaceZone1.Common.Balance)}.{nameof(snapshot.FurnaceZone1.Common.Balance.InputPowerKw)}",
            errors,
            GasEndpointMappingTolerance);
        RequireEqual(
            snapshot.FurnaceZone1.Common.GasOut,
            snapshot.ConvectiveZone2.Common.GasIn,
            $"{nameof(snapshot.ConvectiveZone2)}.{nameof(snapshot.ConvectiveZone2.Common)}.{nameof(snapshot.ConvectiveZone2.Common.GasIn)}",
            errors);
        RequireEqual(
            snapshot.ConvectiveZone2.Common.GasOut,
            snapshot.HeatRecovery.GasIn,
            $"{nameof(snapshot.HeatRecovery)}.{nameof(snapshot.HeatRecovery.GasIn)}",
            errors);
        // Under this boundary, gas between heat recovery and the stack only has to match in mass
        // flow. For enthalpy, heat-recovery outlet plus air sensible power plus fan power net of
        // motor loss must equal stack inlet plus combustion outlet, less released power and the
        // heat recovered into combustion air.
        if (snapshot.EnergyBalance.BoundaryId == ZonalEnergyBoundaryId.FuelAirAndFanToWorkingFluidHeatTransfer)
        {
            RequireNear(
                snapshot.HeatRecovery.GasOut.MassFlowKgPerSecond,
                snapshot.Stack.ShellStage.GasIn.MassFlowKgPerSecond,
                $"{nameof(snapshot.Stack)}.{nameof(snapshot.Stack.ShellStage)}.{nameof(snapshot.Stack.ShellStage.GasIn)}.{nameof(snapshot.Stack.ShellStage.GasIn.MassFlowKgPerSecond)}",
                errors,
                AbsoluteTolerance);
            RequireNear(
                snapshot.HeatRecovery.GasOut.EnthalpyFlowKw + snapshot.EnergyBalance.AirInletSensiblePowerKw +
                snapshot.EnergyBalance.FanElectricalPowerKw - snapshot.EnergyBalance.FanMotorLossPowerKw,
                snapshot.Stack.ShellStage.GasIn.EnthalpyFlowKw + snapshot.Combustion.GasOut.EnthalpyFlowKw -
                snapshot.Combustion.TotalReleasedPowerKw - snapshot.HeatRecovery.Feedback.AppliedToCombustionAirPowerKw,
                "AirGas.FanAndAirEnthalpyBalance",
                errors,
                GasEndpointMappingTolerance);
        }
        else
        {
            // Under any other boundary, the heat-recovery outlet and stack inlet gas states must
            // be equal as a whole.
            RequireEqual(
                snapshot.HeatRecovery.GasOut,
                snapshot.Stack.ShellStage.GasIn,
                $"{nameof(snapshot.Stack)}.{nameof(snapshot.Stack.ShellStage)}.{nameof(snapshot.Stack.ShellStage.GasIn)}",
                errors);
        }

        return errors.ToImmutable();
    }
}
