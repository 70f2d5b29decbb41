/*
 * Renders one engine snapshot per GUI timer tick onto the form. GuiTimer_Tick takes the snapshot
 * and derives display quantities from it. It then writes labels, bars and gauges for each visible
 * panel, drives indicator lights and mimic alarm styling by edge detection, feeds any open scope
 * windows, and shows filtered timing figures. Values come from the zonal plant model when it is
 * present, and otherwise from process core fields or neutral defaults such as 0, NaN or null.
 * Latched fields such as LevelAlarmOn, PressureAlarmOn and FshLightOn persist across ticks, so
 * messages and alarm triggers fire on transitions and _mimicAlarmVisualStateDirty forces a
 * one-tick restyle of mimic alarm labels.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Sollania.Contracts.Lifecycle;
using Sollania.Contracts.Snapshots;
using Sollania.Contracts.Thermal;
using Sollania.Contracts.Zonal;

namespace Sollania;

public partial class MainForm
{
    /// <summary>
    /// Pure polling path: GUI reads already-built snapshots.
    /// </summary>
    private void GuiTimer_Tick(object sender, EventArgs e)
    {
        // The stopwatch runs until the Stop call near the end of the tick. The GUI time shown
        // therefore includes snapshot reading, every panel update, scope routing and the telemetry
        // window refresh.
        var guiProcessSw = System.Diagnostics.Stopwatch.StartNew();

        // Only one snapshot is taken per tick, and every value below is read from it, so all
        // panels of one tick are drawn from a single consistent set of values.
        EngineSnapshot s = GetEngineSnapshot();
        var interlocks = s.AlarmsAndInterlocks;

        // This runs before any panel is written, so anything it changes on the controls is already
        // in place when the panels below are rendered.
        SynchronizeUiControlsFromEngineSnapshot(s);
        // On a fault, the log is ensured here at the start of the tick and the result is ignored.
        // The same call is repeated at the end of the tick, where its returned text is appended to
        // the status strip.
        if (s.Lifecycle == EngineLifecycleState.Faulted && s.Fault is not null)
            EnsureFaultLog(s);

        var limits = s.OperatingLimits;
        var act = s.Actuators;
        var modes = s.ControlModes;
        var dryCore = s.Process;
        var diag = s.Diagnostics;
        // zonal may be null. Each read from it below uses a null-conditional with a fallback: the
        // matching process core (dryCore) field, 0.0, NaN or null. This lets the panels still
        // render when the zonal model is absent.
        var zonal = s.ZonalPlant;

        #region variable render for styling
        // Atmospheric pressure is used both to convert the zonal absolute pressure to gauge and as
        // the argument to the telemetry window update at the end of the tick.
        double pressureBar = limits.AtmospherePressureBar;
        double qWaterCommand = act.WaterFeedEffective;
        double qPurge = act.WaterPurgeCommand;
        // The value is floored at 1e-12 so the global quality bar division never divides by zero
        // when the instrument maximum is configured as 0.
        double referenceInventory = Math.Max(1e-12, limits.GlobalQualityInstrumentMaximumFraction);
        double referenceLevelRelative = limits.WaterLevelCenterFraction;
        double referenceSpan = limits.WaterLevelControlSpanFraction;
        double alarmTopMm = limits.WaterLevelAlarmMaximumMm;
        double alarmBottomMm = limits.WaterLevelAlarmMinimumMm;
        double steamInstrumentKgS = limits.SteamFlowInstrumentMaximumKgPerSecond;
        double productionInstrumentKgS = limits.ProductionFlowInstrumentMaximumKgPerSecond;
        double maxBaseFuelFlowKgPerSecond = limits.MaximumBaseFuelFlowKgPerSecond;
        double maxAssistFuelFlowKgPerSecond = limits.MaximumAssistFuelFlowKgPerSecond;
        double baseFuelFlowEffectiveKgPerSecond = act.BaseFuelFlowEffectiveKgPerSecond;
        double assistFuelFlowEffectiveKgPerSecond = act.AssistFuelFlowEffectiveKgPerSecond;
        FuelKind baseFuelKind = limits.BaseFuelKind;
        FuelKind assistFuelKind = limits.AssistFuelKind;
        // FirstOrDefault yields null when no fuel with this id exists, and the null-conditional
        // yields null when zonal is null. Later reads use ?? 0.0, so a missing fuel contributes no
        // power and no heating value.
        FuelCombustionSnapshot? primaryFuel = zonal?.Combustion.Fuels.FirstOrDefault(fuel => fuel.FuelId == CombustionFuelId.BaseFuel);
        FuelCombustionSnapshot? assistFuel = zonal?.Combustion.Fuels.FirstOrDefault(fuel => fuel.FuelId == CombustionFuelId.AssistFuel);
        // Stages are found by StageId in the ordered list. A missing stage leaves economizer or
        // airPreheater null, and the presence flags and temperature reads below are written to
        // tolerate that.
        HeatRecoveryStageSnapshot? economizer = zonal?.HeatRecovery.OrderedStages
            .FirstOrDefault(stage => stage.Thermal.StageId == ThermalStageId.Economizer);
        HeatRecoveryStageSnapshot? airPreheater = zonal?.HeatRecovery.OrderedStages
            .FirstOrDefault(stage => stage.Thermal.StageId == ThermalStageId.AirPreheater);
        // A lifted comparison with null is false, so a missing zonal model, a missing stage or
        // zero flow all count as absent. econPresent needs both the gas side and the water side
        // flowing, and it guards the effectiveness and pinch readouts.
        bool econGasesPresent = economizer?.Thermal.GasIn.MassFlowKgPerSecond > 0.0;
        bool econWaterPresent = economizer?.ColdSideMassFlowKgPerSecond > 0.0;
        bool econPresent = econGasesPresent && econWaterPresent;
        bool aphGasesPresent = airPreheater?.Thermal.GasIn.MassFlowKgPerSecond > 0.0;
        bool aphAirPresent = airPreheater?.ColdSideMassFlowKgPerSecond > 0.0;
        bool aphPresent = aphGasesPresent && aphAirPresent;
        bool stackGasesPresent = zonal?.Stack.ShellStage.GasOut.MassFlowKgPerSecond > 0.0;
        // The flame counts as present once released combustion power reaches
        // FlameIndicatorMinimumReleasedPowerKw. Without the zonal model the power is 0.0, which
        // counts as no flame unless that threshold is at most zero.
        bool flamePresent = (zonal?.Combustion.TotalReleasedPowerKw ?? 0.0)
            >= FlameIndicatorMinimumReleasedPowerKw;
        bool waterFlashingDetected = zonal?.SteamPath.DrumLevel.FlashingDeviationHigh ?? false;
        double basePowerKw = primaryFuel?.ChemicalPowerKw ?? 0.0;
        double assistPowerKw = assistFuel?.ChemicalPowerKw ?? 0.0;
        double factoryFlowKgPerSecond = zonal?.SteamPath.Process.FactoryMassFlowKgPerSecond
            ?? dryCore.FactorySteamFlowKgPerSecond;
        double safetyFlowKgPerSecond = zonal?.SteamPath.Safety.DeliveredMassFlowKgPerSecond
            ?? dryCore.SafetyFlowKgPerSecond;
        double superheaterSafetyFlowKgPerSecond = zonal?.SteamPath.SuperheaterSafety.DeliveredMassFlowKgPerSecond
            ?? dryCore.SuperheaterSafetyFlowKgPerSecond;
        double pressureGaugeBar = zonal is null ? dryCore.PressureGaugeBar
            : zonal.SteamWaterSystem.PressureKpaAbsolute / 100.0 - pressureBar;
        double steamQuality = zonal?.SteamWaterSystem.VaporQualityFraction ?? dryCore.GlobalQuality;
        // GetValueOrDefault turns a null core outlet quality into 0.0 instead of carrying null
        // into the formatting and bar scaling below.
        double outletQuality = zonal?.SteamPath.Separation.PostDemisterVaporQualityFraction
            ?? dryCore.OutletQuality.GetValueOrDefault();
        double totalMassKg = zonal?.SteamWaterSystem.TotalInventoryMassKg ?? dryCore.TotalMassKg;
        double liquidMassKg = zonal?.SteamWaterSystem.LiquidInventoryMassKg ?? dryCore.LiquidMassKg;
        double internalEvaporationKgPerSecond = zonal?.SteamWaterSystem.InternalEvaporationMassFlowKgPerSecond ?? 0.0;
        // The storage rate is the net phase-change rate minus what the drum can give up, plus
        // separator carryover. Example: 2.0 kg/s net phase change, 1.8 kg/s available withdrawal
        // and 0.05 kg/s carryover give 0.25 kg/s. Without the zonal model it is 0.0.
        double inventoryStorageKgPerSecond = zonal is null
            ? 0.0
            : zonal.SteamWaterSystem.NetPhaseChangeMassFlowKgPerSecond
                - zonal.SteamWaterSystem.AvailableDrumWithdrawalMassFlowKgPerSecond
                + zonal.SteamPath.Separation.CarryoverLiquidMassFlowKgPerSecond;
        double internalRecondensationKgPerSecond = zonal?.SteamWaterSystem.InternalRecondensationMassFlowKgPerSecond ?? 0.0;
        double economizerWaterOutCelsius = KelvinToCelsius(economizer?.ColdSideOutletTemperatureKelvin);
        double totalSimulationSeconds = s.SimulationTimeSeconds;
        double rollingSimAverageMicroseconds = s.Performance.RecentAverageStepMicroseconds;
        // This is null without the zonal model. The efficiency panel treats null the same way as a
        // non-finite or out-of-range value.
        double? efficiency = zonal?.DirectBoilerEfficiency.EfficiencyFraction;

        double fuvBaseEff = act.FuelValveBaseEffective;
        double fuvAssistEff = act.FuelValveAssistEffective;
        double? comb_eta = zonal?.EnergyBalance.Efficiencies.CombustionReleaseEfficiencyFraction;
        double qToWater_kJs = zonal?.SteamWaterSystem.AppliedEvaporationPowerKw ?? 0.0;
        double qCombTotal_kJs = zonal?.Combustion.TotalChemicalPowerKw ?? 0.0;
        double totalReleasedCombustionPowerKw = zonal?.Combustion.TotalReleasedPowerKw ?? 0.0;
        // This is the full-fire reference for the combustion bar: for each fuel, maximum flow
        // times as-received lower heating value times nominal release efficiency, with the two
        // products summed. Example: 0.1 kg/s × 40000 kJ/kg × 0.98 gives 3920 kJ/s for base, plus 0
        // for an absent assist fuel.
        double maxCombustionPowerKw = maxBaseFuelFlowKgPerSecond
                * (primaryFuel?.LowerHeatingValueAsReceivedKjPerKg ?? 0.0)
                * (primaryFuel?.NominalReleaseEfficiencyFraction ?? 0.0)
            + maxAssistFuelFlowKgPerSecond
                * (assistFuel?.LowerHeatingValueAsReceivedKjPerKg ?? 0.0)
                * (assistFuel?.NominalReleaseEfficiencyFraction ?? 0.0);
        // Sums the mass flow of every fuel entry in the combustion snapshot, so the total covers
        // base and assist together. It is 0.0 without the zonal model.
        double totalFuelFlowKgPerSecond = zonal?.Combustion.Fuels.Sum(fuel => fuel.MassFlowKgPerSecond) ?? 0.0;
        // The ratio stays null without the zonal model, and FormatSteamToFuelRatio receives that
        // null in the production panel. With the model, header inlet steam flow is set against the
        // summed total fuel flow.
        double? steamToFuelRatio = zonal is null ? null
            : CalculateSteamToFuelRatio(
                zonal.SteamPath.Process.HeaderInletMassFlowKgPerSecond,
                totalFuelFlowKgPerSecond);
        double mdotAir_kgps = zonal?.Combustion.ActualAirMassFlowKgPerSecond ?? 0.0;
        double chEff = zonal?.Combustion.GasOut.HeatCapacityRateKwPerKelvin ?? 0.0;
        double? lambda = zonal?.Combustion.ExcessAirRatio;
        double efficonReadingCelsius = KelvinToCelsius(zonal?.Combustion.GasOut.TemperatureKelvin);
        double photoReadingCelsius = KelvinToCelsius(zonal?.FurnaceZone1.Common.GasOut.TemperatureKelvin);
        double phoenixReadingCelsius = KelvinToCelsius(zonal?.ConvectiveZone2.SuperheaterTrain.GasOut.TemperatureKelvin);
        double m3n_d = zonal?.SteamPath.FlueGasMeasurement.DryGasMassFlowKgPerSecond ?? 0.0;
        double m3n_w = zonal?.SteamPath.FlueGasMeasurement.WetGasMassFlowKgPerSecond ?? 0.0;
        // Volume flows fall back to NaN rather than 0.0, so the combustion panel can tell an
        // unavailable reading from zero flow by using double.IsFinite.
        double vdot_m3s = zonal?.SteamPath.FlueGasMeasurement.ActualWetVolumeFlowCubicMetresPerSecond ?? double.NaN;
        double vdot_m3n_s = zonal?.SteamPath.FlueGasMeasurement.NormalWetVolumeFlowCubicMetresPerSecond ?? double.NaN;
        double fuelMoisture = act.FuelMoistureFraction;
        // NaN times 100 stays NaN, so a missing measurement survives the percent conversion. The
        // combustion panel's IsNaN checks then show it as N/A, and it is also routed to the scope
        // as NaN.
        double o2DryPct = (zonal?.SteamPath.FlueGasMeasurement.MeasuredOxygenDryMoleFraction ?? double.NaN) * 100.0;
        double co2DryPct = (zonal?.SteamPath.FlueGasMeasurement.RawCarbonDioxideDryMoleFraction ?? double.NaN) * 100.0;
        // The type pattern fails on null, which gives NaN. Otherwise the value is converted by
        // subtracting 273.15; for example, 723.15 K gives 450.0 °C.
        double superheatOutletCelsius = zonal?.SteamPath.SuperheaterTrain.SteamOut.ObservableTemperatureKelvin is double shOutK
            ? shOutK - 273.15
            : double.NaN;
        // Both superheater ends need an observable temperature. The difference needs no offset
        // because a Kelvin difference equals a Celsius difference; for example, 723.15 K out and
        // 573.15 K in give 150.0.
        double superheatApproachCelsius =
            zonal?.SteamPath.SuperheaterTrain.SteamOut.ObservableTemperatureKelvin is double shOutK2
            && zonal.SteamPath.SuperheaterTrain.SteamIn.ObservableTemperatureKelvin is double shInK2
            ? shOutK2 - shInK2
            : double.NaN;
        double zone1EnvelopeReadingCelsius = KelvinToCelsius(zonal?.FurnaceZone1.EnvelopeNode.TemperatureKelvin);
        // With no stack gas flow the reading is NaN rather than a stale temperature. The mimic and
        // the StackTemp scope sample test stackGasesPresent instead of this value.
        double stackIndicatedCelsius = stackGasesPresent
            ? KelvinToCelsius(zonal?.Stack.ShellStage.GasOut.TemperatureKelvin)
            : double.NaN;
        double drumTemperatureCelsius = KelvinToCelsius(zonal?.SteamWaterSystem.TemperatureKelvin);
        double economizerGasInCelsius = KelvinToCelsius(economizer?.Thermal.GasIn.TemperatureKelvin);
        double economizerGasOutCelsius = KelvinToCelsius(economizer?.Thermal.GasOut.TemperatureKelvin);
        double economizerWaterInCelsius = KelvinToCelsius(economizer?.ColdSideInletTemperatureKelvin);
        double economizerRecoveredKw = economizer?.RecoveredToColdSidePowerKw ?? 0.0;
        double airPreheaterRecoveredKw = airPreheater?.RecoveredToColdSidePowerKw ?? 0.0;
        double airPreheaterGasInCelsius = KelvinToCelsius(airPreheater?.Thermal.GasIn.TemperatureKelvin);
        double airPreheaterGasOutCelsius = KelvinToCelsius(airPreheater?.Thermal.GasOut.TemperatureKelvin);
        double airPreheaterAirInCelsius = KelvinToCelsius(airPreheater?.ColdSideInletTemperatureKelvin);
        double airPreheaterAirOutCelsius = KelvinToCelsius(airPreheater?.ColdSideOutletTemperatureKelvin);
        // A rise reading counts as valid only with cold-side flow and a finite outlet temperature.
        // An invalid reading later turns on the mimic alarm styling and shows N/A for the water
        // outlet and air outlet labels.
        bool waterTemperatureRiseInstrumentValid = econWaterPresent && double.IsFinite(economizerWaterOutCelsius);
        bool airTemperatureRiseInstrumentValid = aphAirPresent && double.IsFinite(airPreheaterAirOutCelsius);
        double separatorCapacityKgPerSecond = zonal?.SteamPath.Separation.SoudersBrownCapacityKgPerSecond ?? 0.0;
        double productionFlowKgPerSecond = zonal?.SteamPath.Process.FactoryMassFlowKgPerSecond
            ?? dryCore.FactorySteamFlowKgPerSecond;
        double carryoverKgPerSecond = zonal?.SteamPath.Separation.CarryoverLiquidMassFlowKgPerSecond
            ?? dryCore.CarryoverLiquidKgPerSecond;
        // The shortage is what the drum can give up beyond what the header and the safety valve
        // take, floored at zero. Example: 2.0 kg/s available minus 1.5 header minus 0.2 safety
        // gives 0.3 kg/s. A negative result shows as 0.000.
        double deliveryShortageKgPerSecond = Math.Max(0.0,
            (zonal?.SteamWaterSystem.AvailableDrumWithdrawalMassFlowKgPerSecond
             ?? dryCore.AvailableDrumWithdrawalKgPerSecond)
            - (zonal?.SteamPath.Process.HeaderInletMassFlowKgPerSecond ?? dryCore.HeaderInletFlowKgPerSecond)
            - safetyFlowKgPerSecond);

        // Header pressure is shown as absolute: kPa divided by 100, so 850 kPa gives 8.500 bar.
        // The process core header pressure is the fallback.
        double hdrPressureBarDisplay = zonal is not null
            ? zonal.SteamPath.Process.HeaderPressureKpaAbsolute / 100.0
            : dryCore.HeaderPressureBar;
        // The line drop is header absolute pressure minus the factory line sink pressure taken
        // from the startup configuration, converted from kPa to bar. Example: 850 kPa minus 800
        // kPa gives 0.500 bar.
        double hdrLineDeltaBarDisplay = zonal is not null
            ? (zonal.SteamPath.Process.HeaderPressureKpaAbsolute
               - _startupZonalConfiguration.SteamOutletSystem.FactoryLine.SinkPressureKpaAbsolute) / 100.0
            : diag.HeaderLinePressureDropBar;
        #endregion

        #region Clamp rendering preparation
        // Header mass flows for the consumption panel are gathered here. Each one falls back to
        // the matching process core value.
        double headerMassFlowOut = zonal?.SteamPath.Process.HeaderInletMassFlowKgPerSecond ?? dryCore.HeaderInletFlowKgPerSecond;
        double headerMassFlowIn = zonal?.SteamPath.Process.FactoryMassFlowKgPerSecond ?? dryCore.FactorySteamFlowKgPerSecond;
        // A missing zonal model or stage maps to ImmutableArray.Empty. A default ImmutableArray
        // would throw when enumerated, so the explicit Empty keeps the clamp labels usable.
        ImmutableArray<ThermalClamp> furnaceClamps = zonal?.Combustion.Clamps ?? ImmutableArray<ThermalClamp>.Empty;
        ImmutableArray<ThermalClamp> superHeaterClamps = zonal?.ConvectiveZone2.SuperheaterTrain.Clamps ?? ImmutableArray<ThermalClamp>.Empty;
        ImmutableArray<ThermalClamp> evaporatorClamps = zonal?.ConvectiveZone2.Evaporator2.Clamps ?? ImmutableArray<ThermalClamp>.Empty;
        ImmutableArray<ThermalClamp> wallClamps = zonal?.FurnaceZone1.Common.Clamps ?? ImmutableArray<ThermalClamp>.Empty;
        ImmutableArray<ThermalClamp> economizerClamps = economizer?.Thermal.Clamps ?? ImmutableArray<ThermalClamp>.Empty;
        ImmutableArray<ThermalClamp> airPreheaterClamps = airPreheater?.Thermal.Clamps ?? ImmutableArray<ThermalClamp>.Empty;
        ImmutableArray<ThermalClamp> stackClamps = zonal?.Stack.ShellStage.Clamps ?? ImmutableArray<ThermalClamp>.Empty;
        #endregion

        #region tds preparation
        // Dome height is volume over area, both from the startup configuration. It is the divisor
        // for the tube level fraction, and that division is guarded by a positive-height check in
        // the water level panel.
        double drumDomeHeight_m = _startupZonalConfiguration.DrumLevelDynamics.DomeVolumeCubicMetres
            / _startupZonalConfiguration.DrumLevelDynamics.DomeAreaSquareMetres;
        // The core level is converted from millimetres to metres so that the displacement and the
        // tube scaling below work in one unit.
        double trueLevel_m = zonal?.SteamPath.DrumLevel.TrueLevelMetres ?? (dryCore.WaterLevelTrueMm / 1000.0);
        double indicatedLevel_m = zonal?.SteamPath.DrumLevel.IndicatedLevelMetres ?? (dryCore.WaterLevelIndicatedMm / 1000.0);
        // This is positive when the indicated level reads above the true level. It drives the
        // tube's secondary (False) marker.
        double displacement_m = indicatedLevel_m - trueLevel_m;
        double tdsPpm = s.Tds.Ppm;
        double tdsCond = s.Tds.ConductivityMicroSiemensPerCm;
        double tdsQblowEff = s.Tds.BlowdownEffectiveKgPerSecond;
        double tdsQblowSS = s.Tds.BlowdownEquilibriumKgPerSecond;
        double tdsQa = s.Tds.FeedKgPerSecond;
        double tdsCryOut = s.Tds.CarryoverKgPerSecond;
        #endregion

        // Flows are converted for presentation using the presented fuel configurations. The same
        // converted values feed the fuel valve labels, gauges, mimic and scope, so they all agree
        // on units.
        double fuelFlowBaseDisplay = PresentBaseFuelFlow(baseFuelFlowEffectiveKgPerSecond);
        double fuelFlowAssistDisplay = PresentAssistFuelFlow(assistFuelFlowEffectiveKgPerSecond);
        string fuelFlowBaseUnit = FuelFlowPresentation.UnitText(_presentedBaseFuelConfiguration);
        string fuelFlowAssistUnit = FuelFlowPresentation.UnitText(_presentedAssistFuelConfiguration);

        #region Update GUI

        if (TemperatureGaugePanel.Visible)
        {
            // Maps the reading linearly from the display range onto 0..Maximum. Example: a 0..600
            // °C display with Maximum 1000 and a reading of 450 °C gives 750.
            TemperatureGauge.Value = (superheatOutletCelsius - TemperatureGauge.DisplayMinimum)
                / (TemperatureGauge.DisplayMaximum - TemperatureGauge.DisplayMinimum) * TemperatureGauge.Maximum;
        }

        if (ThermalDutiesPanel.Visible)
        {
            // Without the zonal model the duties default to 0.0, so the panel shows 0.0 rather
            // than N/A.
            double evaporator1DutyKw = zonal?.SteamWaterSystem.Evaporator1PowerKw ?? 0.0;
            double evaporator2DutyKw = zonal?.SteamWaterSystem.Evaporator2PowerKw ?? 0.0;
            double superheaterDutyKw = zonal?.SteamPath.SuperheaterTrain.TotalMetalToSteamPowerKw ?? 0.0;
            // The total is read from the energy balance rather than summed from the three duties
            // shown next to it.
            double totalDutyKw = zonal?.EnergyBalance.SteamWaterHeatTransfer
                .TotalGrossHeatTransferPowerKw ?? 0.0;

            Evaporator1DutyLabel.Text = $"{evaporator1DutyKw:F1}[kJ/s]";
            Evaporator2DutyLabel.Text = $"{evaporator2DutyKw:F1}[kJ/s]";
            SuperheaterDutyLabel.Text = $"{superheaterDutyKw:F1}[kJ/s]";
            TotalWorkingFluidDutyLabel.Text = $"{totalDutyKw:F1}[kJ/s]";
        }
        // q_eRecovered_kW — finite-rate recovered duty of the active economiser.
        if (EconomizerPanel.Visible)
        {
            EconHotInPressureLabel.Text = FormatAirGasPressure(zonal?.AirGasNetwork, "ECO-G-IN");
            EconHotOutPressureLabel.Text = FormatAirGasPressure(zonal?.AirGasNetwork, "ECO-G-OUT");
            // The pinch is the smaller of the hot-end difference (gas in minus water out) and the
            // cold-end difference (gas out minus water in). Example: 600 − 450 = 150 K and 460 −
            // 420 = 40 K give 40. Kelvin differences equal Celsius ones, so the °C label holds.
            double? economizerStagePinchKelvin = !econPresent || economizer is null ? null
                : Math.Min(
                    economizer.Thermal.GasIn.TemperatureKelvin - economizer.ColdSideOutletTemperatureKelvin,
                    economizer.Thermal.GasOut.TemperatureKelvin - economizer.ColdSideInletTemperatureKelvin);
            double totalRecoveredKw = zonal?.HeatRecovery.TotalRecoveredToColdSidePowerKw ?? 0.0;
            // Numerics are read from the active configuration here, while the dome and line sink
            // values above come from the startup configuration.
            double balanceReferenceKw = GetActiveZonalConfiguration().Numerics.MinimumBalanceReferencePowerKw;
            EconRecoveredDutyLabel.Text = $"{economizerRecoveredKw:F1}[kJ/s]";
            EconHotInTemperatureLabel.Text = econGasesPresent
                ? $"{economizerGasInCelsius:F1}[°C]" : "N/A";
            EconHotOutTemperatureLabel.Text = econGasesPresent
                ? $"{economizerGasOutCelsius:F1}[°C]" : "N/A";
            EconColdInTemperatureLabel.Text = econWaterPresent
                ? $"{economizerWaterInCelsius:F1}[°C]" : "N/A";
            EconColdOutTemperatureLabel.Text = econWaterPresent
                ? $"{KelvinToCelsius(economizer?.ColdSideOutletTemperatureKelvin):F1}[°C]" : "N/A";
            // The null-forgiving operator holds because econPresent is false whenever economizer
            // is null.
            EconEffectivenessLabel.Text = econPresent
                ? $"{economizer!.EffectivenessFraction:P1}" : "N/A";
            EconMinimumApproachLabel.Text = economizerStagePinchKelvin is double cghPinch
                ? $"{cghPinch:F1}[°C]" : "N/A";
            EconRecoveryShareLabel.Text = FormatHeatRecoveryFraction(
                economizerRecoveredKw, totalRecoveredKw, balanceReferenceKw);
        }
        // Global steam quality and post-demister outlet quality.
        if (QualityPanel.Visible)
        {
            int qualityBarValue;

            // Quality is divided by the instrument maximum, clamped to 0..1, then scaled by the
            // bar maximum and rounded. Example: quality 0.02 with a maximum of 0.05 and a bar
            // Maximum of 100 gives 40.
            qualityBarValue = (int)Math.Round(Math.Clamp(steamQuality / referenceInventory, 0.0, 1.0) * QualityGlobalBar.Maximum);
            QualityGlobalBar.Value = Math.Clamp(qualityBarValue, QualityGlobalBar.Minimum, QualityGlobalBar.Maximum);
            
            // Outlet quality maps 0.8 to 0 and 1.0 to the bar maximum. Example: 0.95 gives 0.15 /
            // 0.2 = 0.75, which is 75 on a 100 bar. Values below 0.8 go negative and are clamped
            // to the minimum on the next line.
            qualityBarValue = (int)Math.Round((outletQuality - 0.8) / 0.2 * QualityOutletBar.Maximum);
            QualityOutletBar.Value = Math.Clamp(qualityBarValue, QualityOutletBar.Minimum, QualityOutletBar.Maximum);

            // The three format sections force a plus sign on positive approaches, a minus sign on
            // negative ones, and no sign on exactly zero.
            SHxoutLabel.Text = double.IsFinite(superheatApproachCelsius)
                ? $"{superheatApproachCelsius:+0.000;-0.000;0.000}[°C]" : "N/A";
            QualityGlobalLabel.Text = $"{steamQuality:F5}";
            QualityOutletLabel.Text = $"{outletQuality:F3}";
        }
        if (FuelMoisturePanel.Visible)
        {
            MoistureValueLabel.Text = $"{fuelMoisture:P2}";

            // The tooltip text is rebuilt every tick so that the effective moisture it quotes
            // follows the snapshot.
            SetDynamicToolTip(MoistureKnob,
                $"Relative change from configured moisture ({limits.BaseFuelConfiguredMoistureFraction:P2}).\r\n" +
                $"Range: -10% to +10% relative; not percentage points.\r\n" +
                $"Effective moisture: {fuelMoisture:P2}.");
        }
        if (CombustionPanel.Visible)
        {
            ZonalFlueGasMeasurementConfiguration flueGasMeasurement
                = GetActiveZonalConfiguration().FlueGasMeasurement;
            // The pressure in the tooltip comes from the zonal snapshot and interpolates as an
            // empty string when zonal is null. The reference conditions come from the active
            // configuration.
            SetDynamicToolTip(LastFgVdotLabel,
                $"Wet flue gas volume flow (includes water vapor).\r\n" +
                $"m³/s: actual gas temperature and {zonal?.SteamPath.FlueGasMeasurement.ActualPressureKpaAbsolute:G} kPa absolute at ST-TOP.\r\n" +
                $"Nm³/s: reference conditions {flueGasMeasurement.ReferenceTemperatureKelvin:G} K " +
                $"({flueGasMeasurement.ReferenceTemperatureKelvin - 273.15:G} °C), {flueGasMeasurement.ReferencePressureKpaAbsolute:G} kPa absolute.");
            SetDynamicToolTip(LastFgMdotLabel,
                "Flue gas mass flow [kg/s].\r\n" +
                "d = dry gas: excludes water vapor.\r\n" +
                "w = wet gas: includes water vapor.\r\n" +
                "Both values exclude entrained ash.");
            LastFgMdotLabel.Text = $"{m3n_d:F3}[kg/s]d\r\n{m3n_w:F3}[kg/s]w";
            // Both volume flows must be finite, so the NaN fallback used without the zonal model
            // shows the N/A text.
            LastFgVdotLabel.Text = (double.IsFinite(vdot_m3s) && double.IsFinite(vdot_m3n_s))
                ? $"{vdot_m3s:F3}[m³/s]\r\n{vdot_m3n_s:F3}[Nm³/s]"
                : $"N/A (not available)";

            ChEffLabel.Text = $"{chEff:F2}[kJ/s·°C]";

            LastO2DryLabel.Text = (!double.IsNaN(o2DryPct)) ? $"{o2DryPct:F3}[%]" : "N/A";
            LastCO2DryLabel.Text = (!double.IsNaN(co2DryPct)) ? $"{co2DryPct:F3}[%]" : "N/A";
        }
        if (PowerPanel.Visible)
        {
            FuelPowerLabel.Text = $"{qCombTotal_kJs:F1}[kJ/s]";
            EtaCombLabel.Text = comb_eta.HasValue ? $"{comb_eta.Value:P1}" : "N/A";
            QToWaterLabel.Text = $"{qToWater_kJs:F1}[kJ/s]";
            LambdaEffLabel.Text = lambda.HasValue ? $"{lambda:F2}" : "N/A";
            // The ratio is scaled to the bar range, rounded and then clamped, so a ratio outside
            // 0..1 cannot set an out-of-range bar value. Example: a ratio of 0.8 gives 80 on a 100
            // bar.
            var qwBarValue = (int)Math.Round(SafeRatio(qToWater_kJs, qCombTotal_kJs) * QtoWaterBar.Maximum);
            QtoWaterBar.Value = Math.Clamp(qwBarValue, QtoWaterBar.Minimum, QtoWaterBar.Maximum);
            QCombLabel.Text = $"{totalReleasedCombustionPowerKw:F1}[kJ/s]";
            MdotFuelLabel.Text = $"{totalFuelFlowKgPerSecond:F4}[kg/s]";
            MdotAirLabel.Text = $"{mdotAir_kgps:F3}[kg/s]";
            // The combustion bar compares released power with the full-fire reference computed
            // earlier. A ratio of 0.5 fills half the bar.
            var bvBarValue = (int)Math.Round(SafeRatio(totalReleasedCombustionPowerKw, maxCombustionPowerKw) * QCombBar.Maximum);
            QCombBar.Value = Math.Clamp(bvBarValue, QCombBar.Minimum, QCombBar.Maximum);
        }
        // This is read outside the panel check because the scope routing near the end samples it
        // whether or not the panel is shown. The assist air flow below is handled the same way.
        double feedbackBaseAirFlowDisplay = act.BaseAirFlowVolumetricM3PerSecond;
        if (AirValvePanel.Visible) { AirFlowLabel.Text = $"{feedbackBaseAirFlowDisplay:F2}[m³/s]"; }

        double feedbackAssistAirFlowDisplay = act.AssistAirFlowVolumetricM3PerSecond;
        if (AirValveAssistPanel.Visible) { AirFlowAssistLabel.Text = $"{feedbackAssistAirFlowDisplay:F2}[m³/s]"; }


        if (BoilerEnergyLossesPanel.Visible)
        {
            double furnaceEnvelopeLossKw = zonal?.FurnaceZone1.Common.Balance.EnvironmentLossKw ?? 0.0;
            double economizerEnvelopeLossKw = zonal?.ConvectiveZone2.Common.Balance.EnvironmentLossKw ?? 0.0;
            double zoneEnvelopeLossKw = furnaceEnvelopeLossKw + economizerEnvelopeLossKw;
            double drumMetalEnvironmentLossKw = zonal?.SteamWaterSystem.DrumMetalEnvironmentLossPowerKw ?? 0.0;
            double stackEnvironmentLossKw = zonal?.Stack.ShellEnvironmentLossKw ?? 0.0;
            double stackExhaustLossKw = zonal?.Stack.ExhaustEnthalpyFlowKw ?? 0.0;
            double stackLossKw = stackEnvironmentLossKw + stackExhaustLossKw;
            double blowdownHeatLossKw = zonal?.SteamWaterSystem.BlowdownNetHeatLossPowerKw ?? 0.0;
            double unreleasedCombustionEnergyKw = zonal?.Combustion.TotalUnreleasedPowerKw ?? 0.0;
            // The total is the sum of the five shown loss components. The stack loss already
            // combines shell environment loss and exhaust enthalpy flow.
            double totalBoilerEnergyLossKw = zoneEnvelopeLossKw + drumMetalEnvironmentLossKw
                + stackLossKw + blowdownHeatLossKw + unreleasedCombustionEnergyKw;
            bool lossesAsPercentages = LossesUnitCheckBox.Checked;

            // Each loss is passed the total chemical input power as its common reference, together
            // with the checkbox choice of unit.
            TotalBoilerEnergyLossLabel.Text = FormatBoilerEnergyLoss(
                totalBoilerEnergyLossKw, qCombTotal_kJs, lossesAsPercentages);
            ZoneEnvelopeLossLabel.Text = FormatBoilerEnergyLoss(
                zoneEnvelopeLossKw, qCombTotal_kJs, lossesAsPercentages);
            DrumMetalEnvironmentLossLabel.Text = FormatBoilerEnergyLoss(
                drumMetalEnvironmentLossKw, qCombTotal_kJs, lossesAsPercentages);
            StackExhaustLossLabel.Text = FormatBoilerEnergyLoss(
                stackLossKw, qCombTotal_kJs, lossesAsPercentages);
            BlowdownHeatLossLabel.Text = FormatBoilerEnergyLoss(
                blowdownHeatLossKw, qCombTotal_kJs, lossesAsPercentages);
            UnreleasedChemicalEnergyLabel.Text = FormatBoilerEnergyLoss(
                unreleasedCombustionEnergyKw, qCombTotal_kJs, lossesAsPercentages);
        }

        // Storage rate is a quasi-static residual of the subordinate current elements.
        // It is not an independent mass-inventory odometer.
        if (ProductionPanel.Visible)
        {
            SteamAccumRateLabel.Text = $"{inventoryStorageKgPerSecond:F3}[kg/s]";
            // The highlight appears only above Epsilon, so rounding noise near zero does not
            // colour the label. Otherwise assigning BackColor resets the label to the form colour.
            CarryoverLabel.BackColor = carryoverKgPerSecond > Epsilon ? Color.Khaki : BackColor;
            CarryoverLabel.Text = $"{carryoverKgPerSecond:F3}[kg/s]";
            // The production bar uses internal evaporation against the production instrument
            // maximum, clamped to the bar range.
            int bvqBarValue = (int)Math.Round(SafeRatio(internalEvaporationKgPerSecond, productionInstrumentKgS) * ProdRateBar.Maximum);
            ProdRateBar.Value = Math.Clamp(bvqBarValue, ProdRateBar.Minimum, ProdRateBar.Maximum);
            ProdRateLabel.Text = $"{internalEvaporationKgPerSecond:F3}[kg/s]";
            SteamRecondLabel.BackColor = internalRecondensationKgPerSecond > Epsilon ? Color.Khaki : BackColor;
            SteamRecondLabel.Text = $"{internalRecondensationKgPerSecond:F3}[kg/s]";
            SteamDeliverableLabel.BackColor = separatorCapacityKgPerSecond < Epsilon ? Color.LightCoral : BackColor;
            SteamDeliverableLabel.Text = $"{separatorCapacityKgPerSecond:F3}[kg/s]";
            SteamShortfallLabel.BackColor = deliveryShortageKgPerSecond > Epsilon ? Color.LightCoral : BackColor;
            SteamShortfallLabel.Text = $"{deliveryShortageKgPerSecond:F3}[kg/s]";
            SteamDeliveredLabel.BackColor = productionFlowKgPerSecond < Epsilon ? Color.LightCoral : BackColor;
            // 1 kg/s is 3600 kg/h, which is 3.6 t/h. Example: 2.5 kg/s shows as 9.00 t/h.
            SteamDeliveredLabel.Text = $"{productionFlowKgPerSecond:F3}[kg/s]\r\n{productionFlowKgPerSecond * 3.6:F2}[t/h]";
            SteamToFuelRatioLabel.Text = FormatSteamToFuelRatio(steamToFuelRatio);
        }

        if (DirectBoilerEfficiencyPanel.Visible)
        {
            // Efficiency counts only when it is present, finite and within 0..1, and anything else
            // sends NaN to the gauge. Example: 0.85 with a gauge Maximum of 100 gives 85.
            bool efficiencyValid = efficiency is double efficiencyFraction
                && double.IsFinite(efficiencyFraction)
                && efficiencyFraction >= 0.0 && efficiencyFraction <= 1.0;

            DirectBoilerEfficiencyGauge.Value = efficiencyValid
                ? efficiency!.Value * DirectBoilerEfficiencyGauge.Maximum
                : double.NaN;
            DirectBoilerEfficiencyPanelLabel.Text = "Boiler Efficiency (η)";
        }

        if (TransientPanel.Visible)
        {
            // These are energy accumulation rates in kJ/s. Each one defaults to 0.0 when its zonal
            // node or recovery stage is missing.
            Zone1EnvelopeStorageRateLabel.Text = $"{zonal?.FurnaceZone1.EnvelopeNode.StorageRateKw ?? 0.0:F1}[kJ/s]";
            Zone2EnvelopeStorageRateLabel.Text = $"{zonal?.ConvectiveZone2.Envelope.Node.StorageRateKw ?? 0.0:F1}[kJ/s]";
            Zone1WaterwallsMetalStorageRateLabel.Text = $"{zonal?.FurnaceZone1.WaterwallsMetalNode.StorageRateKw ?? 0.0:F1}[kJ/s]";
            Evaporator2MetalStorageRateLabel.Text = $"{zonal?.ConvectiveZone2.Evaporator2MetalStorageRateKw ?? 0.0:F1}[kJ/s]";
            SteamWaterInventoryStorageRateLabel.Text
                = $"{zonal?.SteamWaterSystem.EnergyAccumulationRateKw ?? 0.0:F1}[kJ/s]";
            DrumMetalStorageRateLabel.Text = $"{zonal?.SteamWaterSystem.DrumMetalStorageRateKw ?? 0.0:F1}[kJ/s]";
            EconomizerLineStorageRateLabel.Text = $"{economizer?.LineNode.StorageRateKw ?? 0.0:F1}[kJ/s]";
            AirPreheaterLineStorageRateLabel.Text = $"{airPreheater?.LineNode.StorageRateKw ?? 0.0:F1}[kJ/s]";
            StackShellStorageRateLabel.Text = $"{zonal?.Stack.ShellNode.StorageRateKw ?? 0.0:F1}[kJ/s]";
        }

        // Millimetre levels are computed outside the panel check because the level alarm below and
        // the scope samples use them on every tick.
        double drumLevelTrueMm = trueLevel_m * 1000;
        double drumLevelIndicMm = indicatedLevel_m * 1000;
        int drumLevelBarValue;
        if (WaterLevelPanel.Visible)
        {
            LiquidMassLabel.Text = $"{liquidMassKg:F1}[kg]";
            TotalMassLabel.Text = $"{totalMassKg:F1}[kg]";

            WaterTrueLevelLabel.Text = $"{drumLevelTrueMm:F1}[mm]";
            WaterIndicLevelLabel.Text = $"{drumLevelIndicMm:F1}[mm]";

            // This is the true level as a fraction of the dome height, clamped to 0..1. A
            // non-positive height gives 0.0 instead of dividing.
            double levelFraction = drumDomeHeight_m > 0.0
                ? Math.Clamp(trueLevel_m / drumDomeHeight_m, 0.0, 1.0) : 0.0;
            double steamComponent = Math.Max(SupplyIndicatorOnMassFlowKgPerSecond, referenceSpan);
            // The tube value is the deviation from the level centre in units of the divisor.
            // Example: fraction 0.55, centre 0.50 and divisor 0.10 give 0.5, which is half of the
            // tube Maximum. Fractions below the centre give negative values.
            double referenceRelative = (levelFraction - referenceLevelRelative) / steamComponent;
            drumLevelBarValue = (int)Math.Round(referenceRelative * WaterLevelTube.Maximum);
            WaterLevelTube.Value = drumLevelBarValue;
            // The secondary marker shows indicated minus true level relative to the divisor times
            // the dome height. Example: 0.01 m displacement, divisor 0.10 and a 1.0 m dome give
            // 0.1, one tenth of FalseMaximum.
            double fineRelative = drumDomeHeight_m > 0.0
                ? displacement_m / (steamComponent * drumDomeHeight_m) : 0.0;
            drumLevelBarValue = (int)Math.Round(fineRelative * WaterLevelTube.FalseMaximum);
            WaterLevelTube.FalseValue = drumLevelBarValue;
        }

        // The low and high branches both need the interlock flag and a true level past its alarm
        // limit. LevelAlarmOn latches, so the message and audible trigger fire once per excursion,
        // and a swing from low straight to high raises no second one. The red label is reapplied
        // every tick.
        if (interlocks.WaterLevelOutsideOperatingRange && drumLevelTrueMm < alarmBottomMm)
        {
            if (!LevelAlarmOn)
            {
                LevelAlarmOn = true;
                SetStatusStrip("Water level too low!", false);
                LevelAlarm.Trigger(true);
            }

            WaterTrueLevelLabel.BackColor = Color.LightCoral;
        }
        else if (interlocks.WaterLevelOutsideOperatingRange && drumLevelTrueMm > alarmTopMm)
        {
            if (!LevelAlarmOn)
            {
                LevelAlarmOn = true;
                SetStatusStrip("Water level too high!", false);
                LevelAlarm.Trigger(true);
            }

            WaterTrueLevelLabel.BackColor = Color.LightCoral;
        }
        else if (LevelAlarmOn)
        {
            // This clears only a latched alarm, so "Water level normal" is written once on the way
            // out rather than every tick. The interlock flag may still be set here while the level
            // is back inside both limits.
            LevelAlarmOn = false;
            WaterTrueLevelLabel.BackColor = BackColor;
            SetStatusStrip("Water level normal", false);
        }
        // FshLightOn mirrors the light, so activation, the status message and ResetWarning each
        // happen only on a change of the flashing flag.
        if (waterFlashingDetected)
        {
            if (!FshLightOn)
            {
                FshLightOn = true;
                FshLight.Active = true;
                SetStatusStrip("Water flashing detected!", false);
            }
        }
        else
        {
            if (FshLightOn)
            {
                FshLightOn = false;
                FshLight.ResetWarning();
            }
        }
        // Steam generation below the threshold turns the flow label coral, and crossing back above
        // restores the form colour. Both happen only on a transition of GenLightOn.
        if (internalEvaporationKgPerSecond >= GenerationIndicatorMinimumEvaporationMassFlowKgPerSecond)
        {
            if (!GenLightOn)
            {
                GenLightOn = true;
                GenLight.Trigger(false);
                SteamFlowLabel.BackColor = BackColor;
            }
        }
        else
        {
            if (GenLightOn)
            {
                GenLight.ResetWarning();
                SteamFlowLabel.BackColor = Color.LightCoral;
                GenLightOn = false;
            }
        }

        // Read-only projection of the same snapshot; the panel owns no process state.
        EngineRemotePlantSnapshot remotePlant = s.RemotePlant;
        // The outlet connection overlay is updated on every tick, whether or not the consumption
        // panel is shown.
        UpdateRemotePlantOutletConnectionOverlay(remotePlant.ConnectionState);
        if (ConsumptionPanel.Visible)
        {
            HeaderMdotOutText.Text = $"{headerMassFlowIn:F3} kg/s";
            HeaderMdotInText.Text = $"{headerMassFlowOut:F3} kg/s";
            HeaderLineDeltaPLabel.Text = $"{hdrLineDeltaBarDisplay:F3}[bar]";
            HeaderBackPressureLabel.Text = $"{hdrPressureBarDisplay:F3}[bar]";
            SteamFlowLabel.Text = $"{factoryFlowKgPerSecond:F3}[kg/s]";
            RemotePlantConnectionLabel.Text = $"Remote plant: {remotePlant.ConnectionState}";
            FactoryBoundaryPressureLabel.Text
                = $"Factory boundary: {remotePlant.ActiveBoundaryPressureKpaAbsolute:F3} kPa abs";
            FactoryBoundaryAuthorityLabel.Text = FormatFactoryConsumer(remotePlant.BoundaryAuthority);
            // The tooltip shows the last visible connection error when one exists, and the fixed
            // explanation when it is null.
            SetDynamicToolTip(RemotePlantConnectionLabel,
                remotePlant.LastVisibleError
                ?? "Named-pipe connection state. A stale session blocks physics until coherent reconnection or explicit detach.");
        }

        // The tonnes-per-hour figure is reused by the outflow gauge, the consumption valve label,
        // the mimic and the scope.
        double steamFlowTph = factoryFlowKgPerSecond * 3.6;
        // The gauge scales against DisplayMaximum alone, so its range implicitly starts at zero.
        // Example: 9 t/h on an 18 t/h display with Maximum 100 gives 50.
        if (SteamOutflowGaugePanel.Visible) { SteamOutflowGauge.Value = steamFlowTph / SteamOutflowGauge.DisplayMaximum * SteamOutflowGauge.Maximum; }
        if (ClampsPanel.Visible)
        {
            SetZonalClampLabel(ClampFlameLabel, furnaceClamps);
            SetZonalClampLabel(ClampSuperLabel, superHeaterClamps);
            SetZonalClampLabel(ClampEvapLabel, evaporatorClamps);
            SetZonalClampLabel(ClampWallLabel, wallClamps);
            SetZonalClampLabel(ClampEconLabel, economizerClamps);
            SetZonalClampLabel(ClampAirPreLabel, airPreheaterClamps);
            SetZonalClampLabel(ClampStackLabel, stackClamps);
        }
        if (FuelFlowGaugePanel.Visible)
        {
            FuelFlowGauge.Value = fuelFlowBaseDisplay / FuelFlowGauge.DisplayMaximum * FuelFlowGauge.Maximum;
        }

        if (FuelFlowGaugeAssistPanel.Visible)
        {
            FuelFlowAssistGauge.Value = fuelFlowAssistDisplay / FuelFlowAssistGauge.DisplayMaximum * FuelFlowAssistGauge.Maximum;
        }

        if (PressureGaugePanel.Visible)
        {
            // The span is floored at Epsilon so equal display limits do not divide by zero.
            // Example: a 0..20 bar display reading 10 bar gauge with Maximum 100 gives 50.
            double pressureRangeBar = Math.Max(Epsilon, PressureGauge.DisplayMaximum - PressureGauge.DisplayMinimum);
            PressureGauge.Value = (pressureGaugeBar - PressureGauge.DisplayMinimum) / pressureRangeBar * PressureGauge.Maximum;
        }

        // q_aphRecovered_kW — finite-rate recovered duty of the active air preheater.
        if (AirPreheaterPanel.Visible)
        {
            AphHotInPressureLabel.Text = FormatAirGasPressure(zonal?.AirGasNetwork, "APH-G-IN");
            AphHotOutPressureLabel.Text = FormatAirGasPressure(zonal?.AirGasNetwork, "APH-G-OUT");
            // This is the same two-end pinch as for the economizer, with air on the cold side. It
            // is null when either side has no flow or the stage is missing, and then shows as N/A.
            double? phxStagePinchKelvin = !aphPresent || airPreheater is null ? null
                : Math.Min(
                    airPreheater.Thermal.GasIn.TemperatureKelvin - airPreheater.ColdSideOutletTemperatureKelvin,
                    airPreheater.Thermal.GasOut.TemperatureKelvin - airPreheater.ColdSideInletTemperatureKelvin);
            double totalRecoveredKw = zonal?.HeatRecovery.TotalRecoveredToColdSidePowerKw ?? 0.0;
            double balanceReferenceKw = GetActiveZonalConfiguration().Numerics.MinimumBalanceReferencePowerKw;
            AphRecoveredDutyLabel.Text = $"{airPreheaterRecoveredKw:F1}[kJ/s]";
            AphHotInTemperatureLabel.Text = aphGasesPresent
                ? $"{airPreheaterGasInCelsius:F1}[°C]" : "N/A";
            AphHotOutTemperatureLabel.Text = aphGasesPresent
                ? $"{airPreheaterGasOutCelsius:F1}[°C]" : "N/A";
            AphColdInTemperatureLabel.Text = aphAirPresent
                ? $"{airPreheaterAirInCelsius:F1}[°C]" : "N/A";
            AphColdOutTemperatureLabel.Text = aphAirPresent
                ? $"{airPreheaterAirOutCelsius:F1}[°C]" : "N/A";
            AphEffectivenessLabel.Text = aphPresent
                ? $"{airPreheater!.EffectivenessFraction:P1}" : "N/A";
            AphMinimumApproachLabel.Text = phxStagePinchKelvin is double phxPinch
                ? $"{phxPinch:F1}[°C]" : "N/A";
            AphRecoveryShareLabel.Text = FormatHeatRecoveryFraction(
                airPreheaterRecoveredKw, totalRecoveredKw, balanceReferenceKw);
        }

        if (HeatRecoveryPanel.Visible)
        {
            double inletPowerKw = zonal?.HeatRecovery.Balance.InputPowerKw ?? 0.0;
            double totalRecoveredKw = zonal?.HeatRecovery.TotalRecoveredToColdSidePowerKw ?? 0.0;
            double economizerStageRecoveredKw = economizer?.RecoveredToColdSidePowerKw ?? 0.0;
            double airPreheaterStageRecoveredKw = airPreheater?.RecoveredToColdSidePowerKw ?? 0.0;
            // Applied recovered power adds what the recovery feedback puts into feedwater and into
            // combustion air. The panel shows it next to the total recovered power and the
            // feedback storage rate.
            double appliedRecoveredKw = zonal is null ? 0.0
                : zonal.HeatRecovery.Feedback.AppliedToFeedwaterPowerKw
                    + zonal.HeatRecovery.Feedback.AppliedToCombustionAirPowerKw;
            double feedbackStorageKw = zonal?.HeatRecovery.Feedback.StorageRateKw ?? 0.0;
            double stackExhaustSensibleKw = zonal?.Stack.ExhaustEnthalpyFlowKw ?? 0.0;
            double balanceReferenceKw = GetActiveZonalConfiguration().Numerics.MinimumBalanceReferencePowerKw;

            HeatRecoveryInletPowerLabel.Text = $"{inletPowerKw:F1}[kJ/s]";
            TotalRecoveredHeatPowerLabel.Text = $"{totalRecoveredKw:F1}[kJ/s]";
            // Each share passes the numerator, the denominator and the minimum balance reference
            // from the active configuration. The pairs are recovered over inlet, each stage over
            // total recovered, and recovered over chemical input.
            HeatRecoveryInletFractionLabel.Text = FormatHeatRecoveryFraction(
                totalRecoveredKw, inletPowerKw, balanceReferenceKw);
            EconomizerRecoveryShareLabel.Text = FormatHeatRecoveryFraction(
                economizerStageRecoveredKw, totalRecoveredKw, balanceReferenceKw);
            AirPreheaterRecoveryShareLabel.Text = FormatHeatRecoveryFraction(
                airPreheaterStageRecoveredKw, totalRecoveredKw, balanceReferenceKw);
            AppliedRecoveredHeatPowerLabel.Text = $"{appliedRecoveredKw:F1}[kJ/s]";
            RecoveryFeedbackStorageRateLabel.Text = $"{feedbackStorageKw:F1}[kJ/s]";
            RecoveryChemicalInputFractionLabel.Text = FormatHeatRecoveryFraction(
                totalRecoveredKw, qCombTotal_kJs, balanceReferenceKw);
            StackExhaustSensiblePowerLabel.Text = $"{stackExhaustSensibleKw:F1}[kJ/s]";
        }

        if (TdsPanel.Visible)
        {
            TdsCondLabel.Text = $"{tdsCond:F0}[µS/cm]";
            TdsQblowEffLabel.Text = $"{tdsQblowEff:F3}[kg/s]";
            TdsQblowSSLabel.Text = $"{tdsQblowSS:F3}[kg/s]";
            TdsQaLabel.Text = $"{tdsQa:F3}[kg/s]";
            TdsCarryoverLiqLabel.Text = $"{tdsCryOut:F3}[kg/s]";
            TdsPpmLabel.Text = $"{tdsPpm:F0}[ppm]";
        }
        // High TDS and low TDS both raise the same light. Its status message goes out once when
        // raised and once when cleared.
        if (interlocks.TdsHigh || interlocks.TdsLow)
        {
            if (!TdsLightOn)
            {
                TdsLightOn = true;
                TdsLight.Active = true;
                SetStatusStrip("TDS level alarm!", false);
            }
        }
        else
        {
            if (TdsLightOn)
            {
                TdsLightOn = false;
                TdsLight.ResetWarning();
                SetStatusStrip("TDS level normal", false);
            }
        }

        if (WaterFeedValvePanel.Visible)
        {
            WaterFeedLabel.Text = $"{qWaterCommand:F2}[kg/s]";
        }
        if (AttemperatorPanel.Visible)
        {
            RefreshAttemperatorLabels(s);
        }


        if (WaterPurgeValvePanel.Visible)
        {
            WaterPurgeLabel.Text = $"{qPurge:F3}[kg/s]";
        }

        if (ConsumptionValvePanel.Visible)
        {
            SteamFlowTHLabel.Text = $"{steamFlowTph:F2}[t/h]";
        }

        if (FuelValvePanel.Visible)
        {
            FuelFlowBaseLabel.Text = $"{fuelFlowBaseDisplay:F1}[{fuelFlowBaseUnit}]";
            EffOutBaseLabel.Text = $"{fuvBaseEff:P1}";
        }

        if (FuelValveAssistPanel.Visible)
        {
            FuelFlowAssistLabel.Text = $"{fuelFlowAssistDisplay:F1}[{fuelFlowAssistUnit}]";
            EffOutAssistLabel.Text = $"{fuvAssistEff:P1}";
        }

        if (AirFanPanel.Visible)
        {
            RefreshAirFan(s);
        }

        if (DraftFanPanel.Visible)
        {
            RefreshDraftFan(s);
        }

        // The flame light follows the released-power threshold computed near the top. FlmLightOn
        // prevents the light from being triggered or reset again on every tick.
        if (flamePresent)
        {
            if (!FlmLightOn)
            {
                FlmLightOn = true;
                FlmLight.Trigger(false);
            }
        }
        else
        {
            if (FlmLightOn)
            {
                FlmLight.ResetWarning();
                FlmLightOn = false;
            }
        }

        if (MimicPanel.Visible)
        {
            // Air and gas labels are updated even without the zonal model, while temperature
            // labels need it. Both presentations receive null as their second argument.
            var gvm = ZonalMimicAirGasPresentation.Create(s, null);
            MimicCanvas.UpdateLabelValues(gvm.Labels);

            if (zonal is not null)
            {
                var temperatureViewModel = ZonalMimicTemperaturePresentation.Create(s, null);
                MimicCanvas.UpdateLabelValues(temperatureViewModel.Labels);
            }

            // Neither fuel drives the mimic by identity. Configured OIL occupies the bag,
            // while every gas-capable fuel (including BIOGAS) shares the gas flame.
            switch (baseFuelKind)
            {
                // Natural gas and biogas drive the gas flame, and every other kind drives the bag
                // flame. Intensity is effective flow over maximum flow as a percentage clamped to
                // 0..100; for example, 0.05 of a 0.1 kg/s maximum gives 50.
                case FuelKind.NaturalGas:
                case FuelKind.Biogas:
                    float gfi = (float)Math.Clamp(100.0 * SafeRatio(baseFuelFlowEffectiveKgPerSecond, maxBaseFuelFlowKgPerSecond), 0.0, 100.0);
                    if (MimicCanvas.Gas_FlameEnabled)
                        MimicCanvas.SetGasFlameIntensity(gfi);
                    break;
                default:
                    float bfi = (float)Math.Clamp(100.0 * SafeRatio(baseFuelFlowEffectiveKgPerSecond, maxBaseFuelFlowKgPerSecond), 0.0, 100.0);
                    if (MimicCanvas.Bag_FlameEnabled)
                        MimicCanvas.SetBagFlameIntensity(bfi);
                    break;
            }

            // The assist fuel uses the same mapping. When both fuels map to one flame, that setter
            // is called twice in the tick, first with the base value and then with the assist
            // value.
            switch (assistFuelKind)
            {
                case FuelKind.NaturalGas:
                case FuelKind.Biogas:
                    float gfi2 = (float)Math.Clamp(100.0 * SafeRatio(assistFuelFlowEffectiveKgPerSecond, maxAssistFuelFlowKgPerSecond), 0.0, 100.0);
                    if (MimicCanvas.Gas_FlameEnabled)
                        MimicCanvas.SetGasFlameIntensity(gfi2);
                    break;
                default:
                    float bfi2 = (float)Math.Clamp(100.0 * SafeRatio(assistFuelFlowEffectiveKgPerSecond, maxAssistFuelFlowKgPerSecond), 0.0, 100.0);
                    if (MimicCanvas.Bag_FlameEnabled)
                        MimicCanvas.SetBagFlameIntensity(bfi2);
                    break;
            }

            // Labels mimic
            MimicCanvas.UpdateLabelValues(new (string, string)[]
            {
                ("STEAM_FLOW", $"Flow {steamFlowTph:0.00} t/h"),
                ("DOME_PRESSURE", $"Pressure {pressureGaugeBar:0.0} bar"),
                ("STEAM_SH_TEMP", double.IsFinite(superheatOutletCelsius)
                    ? $"Steam {superheatOutletCelsius:0} °C" : "Steam N/A"),
                ("STEAM_QUALITY", $"Quality {outletQuality:0.00}"),
                ("FUEL_FLOW1", $"Fuel {fuelFlowBaseDisplay:0.0} {fuelFlowBaseUnit}"),
                ("FUEL_FLOW2", $"Fuel {fuelFlowAssistDisplay:0.0} {fuelFlowAssistUnit}"),
                ("LAMBDA", lambda.HasValue ? $"Lambda {lambda:0.00}" : "Lambda N/A"),
                ("FUEL_MOISTURE", $"Moisture {fuelMoisture:P1}"),
                ("SECVALVE_FLOW1", $"Flow {safetyFlowKgPerSecond:0.00} kg/s"),
                ("SECVALVE_FLOW2", $"Flow {superheaterSafetyFlowKgPerSecond:0.00} kg/s"),
                ("STACK_TEMP", stackGasesPresent
                    ? $"Temp {stackIndicatedCelsius:0} °C" : "Temp N/A"),
                ("PURGE_FLOW", $"Flow {qPurge:0.0} kg/s"),
                ("FEEDWATER_FLOW", $"Flow {qWaterCommand:0.0} kg/s"),
                ("WATER_TDS", $"TDS {tdsPpm:0} ppm"),
                ("ECO_GITEMP", econGasesPresent ? $"Gas in {economizerGasInCelsius:0} °C" : "Gas in N/A"),
                ("ECO_GOTEMP", econGasesPresent ? $"Gas out {economizerGasOutCelsius:0} °C" : "Gas out N/A"),
                ("ECO_WITEMP", econWaterPresent ? $"Water in {economizerWaterInCelsius:0.0} °C" : "Water in N/A"),
                ("ECO_WOTEMP", waterTemperatureRiseInstrumentValid
                    ? $"Water out {economizerWaterOutCelsius:0.0} °C" : "Water out N/A"),
                ("APH_GITEMP", aphGasesPresent ? $"Gas in {airPreheaterGasInCelsius:0} °C" : "Gas in N/A"),
                ("APH_GOTEMP", aphGasesPresent ? $"Gas out {airPreheaterGasOutCelsius:0} °C" : "Gas out N/A"),
                ("APH_AITEMP", aphAirPresent ? $"Air in {airPreheaterAirInCelsius:0.0} °C" : "Air in N/A"),
                ("APH_AOTEMP", airTemperatureRiseInstrumentValid
                    ? $"Air out {airPreheaterAirOutCelsius:0.0} °C" : "Air out N/A")
            });
        }

        // Alarm visual changes only when an alarm or its mimic visibility changes.
        bool alarmLabelChanged = false;
        // When this flag is set on entry, every alarm block below restyles its mimic labels even
        // without a transition. It is cleared only after all of those blocks have run.
        bool fullAlarmResynchronization = _mimicAlarmVisualStateDirty;

        // PressureAlarmOn latches the alarm. The label is restyled only on a raise, a clear or a
        // forced resynchronization, and the audible trigger and message fire only on a raise.
        if (!interlocks.PressureOutsideOperatingRange)
        {
            bool pressureAlarmCleared = PressureAlarmOn;
            if (pressureAlarmCleared) PressureAlarmOn = false;

            if (pressureAlarmCleared || fullAlarmResynchronization)
            {
                if (MimicCanvas.TryGetLabel("DOME_PRESSURE", out var labelSpec) && labelSpec is not null)
                {
                    labelSpec.Blink = false;
                    // Alpha 100 makes the normal background translucent. The same colour restores
                    // the steam quality label further down.
                    labelSpec.BackColor = Color.FromArgb(100, 120, 216, 239);
                    alarmLabelChanged = true;
                }
            }
        }
        else
        {
            bool pressureAlarmRaised = !PressureAlarmOn;
            if (pressureAlarmRaised) PressureAlarmOn = true;

            if (pressureAlarmRaised || fullAlarmResynchronization)
            {
                if (MimicCanvas.TryGetLabel("DOME_PRESSURE", out var labelSpec) && labelSpec is not null)
                {
                    labelSpec.Blink = true;
                    labelSpec.BackColor = Color.LightCoral;
                    alarmLabelChanged = true;
                }
            }

            if (pressureAlarmRaised)
            {
                SetStatusStrip("Pressure outside operating limits!", false);
                PressureAlarm.Trigger(true);
            }
        }

        if (interlocks.SafetyValveOpen)
        {
            bool safetyValveAlarmRaised = !SafetyValveAlarmOn;
            if (safetyValveAlarmRaised)
            {
                SafetyValveAlarmOn = true;
                // A manually requested opening changes the message and skips the audible alarm,
                // while an overpressure opening triggers it.
                SetStatusStrip(s.Actuators.SafetyValveOpenRequested ? "Safety Valve OPENED manually" : "Safety Valve OPENED due to overpressure!", false);
                if (!s.Actuators.SafetyValveOpenRequested) SafetyValveAlarm.Trigger(true);
            }

            if (safetyValveAlarmRaised || fullAlarmResynchronization)
            {
                if (MimicCanvas.TryGetLabel("SECVALVE_FLOW1", out var labelSpec) && labelSpec is not null)
                    labelSpec.Visible = true;
                if (MimicCanvas.TryGetOverlayImage("STEAM_RELEASE1", out var imgSpec) && imgSpec is not null)
                    imgSpec.Visible = true;
                // The canvas is invalidated after the label and overlay visibility changes so the
                // steam release graphics are redrawn.
                MimicCanvas.Invalidate();
            }
        }
        else
        {
            bool safetyValveAlarmCleared = SafetyValveAlarmOn;
            if (safetyValveAlarmCleared)
            {
                SetStatusStrip("Safety Valve CLOSED", false);
                SafetyValveAlarmOn = false;
            }

            if (safetyValveAlarmCleared || fullAlarmResynchronization)
            {
                if (MimicCanvas.TryGetLabel("SECVALVE_FLOW1", out var labelSpec) && labelSpec is not null)
                    labelSpec.Visible = false;
                if (MimicCanvas.TryGetOverlayImage("STEAM_RELEASE1", out var imgSpec) && imgSpec is not null)
                    imgSpec.Visible = false;
                MimicCanvas.Invalidate();
            }
        }

        if (interlocks.SuperheaterSafetyValveOpen)
        {
            bool superheaterSafetyValveAlarmRaised = !SuperheaterSafetyValveAlarmOn;
            if (superheaterSafetyValveAlarmRaised)
            {
                SuperheaterSafetyValveAlarmOn = true;
                SetStatusStrip(s.Actuators.SuperheaterSafetyValveOpenRequested ? "Superheater Safety Valve OPENED manually" : "Superheater Safety Valve OPENED due to overpressure!", false);
                // The superheater valve shares SafetyValveAlarm with the drum valve. As there,
                // only an unrequested opening triggers it.
                if (!s.Actuators.SuperheaterSafetyValveOpenRequested) SafetyValveAlarm.Trigger(true);
            }

            if (superheaterSafetyValveAlarmRaised || fullAlarmResynchronization)
            {
                if (MimicCanvas.TryGetLabel("SECVALVE_FLOW2", out var labelSpec) && labelSpec is not null)
                    labelSpec.Visible = true;
                if (MimicCanvas.TryGetOverlayImage("STEAM_RELEASE2", out var imgSpec) && imgSpec is not null)
                    imgSpec.Visible = true;
                MimicCanvas.Invalidate();
            }
        }
        else
        {
            bool superheaterSafetyValveAlarmCleared = SuperheaterSafetyValveAlarmOn;
            if (superheaterSafetyValveAlarmCleared)
            {
                SetStatusStrip("Superheater Safety Valve CLOSED", false);
                SuperheaterSafetyValveAlarmOn = false;
            }

            if (superheaterSafetyValveAlarmCleared || fullAlarmResynchronization)
            {
                if (MimicCanvas.TryGetLabel("SECVALVE_FLOW2", out var labelSpec) && labelSpec is not null)
                    labelSpec.Visible = false;
                if (MimicCanvas.TryGetOverlayImage("STEAM_RELEASE2", out var imgSpec) && imgSpec is not null)
                    imgSpec.Visible = false;
                MimicCanvas.Invalidate();
            }
        }

        if (interlocks.SteamQualityLow)
        {
            bool qualityAlarmRaised = !QualityAlarmOn;
            if (qualityAlarmRaised) QualityAlarmOn = true;

            if (qualityAlarmRaised)
            {
                SetStatusStrip("Steam quality too low!", false);
                QualityAlarm.Trigger(true);
            }

            if (qualityAlarmRaised || fullAlarmResynchronization)
            {
                if (MimicCanvas.TryGetLabel("STEAM_QUALITY", out var labelSpec) && labelSpec is not null)
                {
                    labelSpec.Blink = true;
                    labelSpec.BackColor = Color.LightCoral;
                    alarmLabelChanged = true;
                }
            }
        }
        else
        {
            bool qualityAlarmCleared = QualityAlarmOn;
            if (qualityAlarmCleared)
            {
                SetStatusStrip("Steam quality restored", false);
                QualityAlarmOn = false;
            }

            if (qualityAlarmCleared || fullAlarmResynchronization)
            {
                if (MimicCanvas.TryGetLabel("STEAM_QUALITY", out var labelSpec) && labelSpec is not null)
                {
                    labelSpec.Blink = false;
                    labelSpec.BackColor = Color.FromArgb(100, 120, 216, 239);
                    alarmLabelChanged = true;
                }
            }
        }

        // The interlock counts only for a stage that exists and is enabled. With a null stage, the
        // comparison with true is false.
        bool airPreheaterTemperatureRiseLow = airPreheater?.IsEnabled == true && interlocks.AirPreheaterTemperatureRiseLow;

        // The air outlet label is styled as alarmed when the rise reading is invalid or the rise
        // is low. The stored flag is overwritten every tick, so the next tick compares against the
        // current value.
        bool airPreheaterAlarmVisual = !airTemperatureRiseInstrumentValid
            || airPreheaterTemperatureRiseLow;
        bool airPreheaterAlarmTransition = AirPreheaterOutletTemperatureAlarmOn != airPreheaterAlarmVisual;
        AirPreheaterOutletTemperatureAlarmOn = airPreheaterAlarmVisual;
        if (airPreheaterAlarmTransition || fullAlarmResynchronization)
        {
            alarmLabelChanged |= SetMimicLabelAlarmVisual(
                "APH_AOTEMP",
                airPreheaterAlarmVisual);
        }

        // Combustion air temperature styling uses only the low-rise interlock, not instrument
        // validity.
        bool combustionAirTemperatureAlarmVisual = airPreheaterTemperatureRiseLow;
        bool combustionAirTemperatureAlarmTransition = CombustionAirTemperatureAlarmOn != combustionAirTemperatureAlarmVisual;
        CombustionAirTemperatureAlarmOn = combustionAirTemperatureAlarmVisual;
        if (combustionAirTemperatureAlarmTransition || fullAlarmResynchronization)
        {
            alarmLabelChanged |= SetMimicLabelAlarmVisual(
                "AIR_TEMP",
                combustionAirTemperatureAlarmVisual);
        }

        // Economizer styling turns on for an invalid rise reading, for low subcooling, or for a
        // low temperature rise.
        bool economizerAlarmVisual = (!waterTemperatureRiseInstrumentValid
            || interlocks.EconomizerLowSubcooling)
            || interlocks.EconomizerTemperatureRiseLow;
        bool economizerAlarmTransition = EconomizerTemperatureAlarmOn != economizerAlarmVisual;
        EconomizerTemperatureAlarmOn = economizerAlarmVisual;
        if (economizerAlarmTransition || fullAlarmResynchronization)
        {
            alarmLabelChanged |= SetMimicLabelAlarmVisual(
                "ECO_WOTEMP",
                economizerAlarmVisual);
        }

        // A missing or non-finite superheater outlet temperature counts as an alarm, as does a low
        // approach. The pattern variable is read only after the pattern has matched, so the
        // IsFinite test always sees an assigned value.
        bool superheaterTemperatureAlarmVisual = zonal?.SteamPath.SuperheaterTrain.SteamOut
                .ObservableTemperatureKelvin is not double superheaterSteamOutletKelvin
                || !double.IsFinite(superheaterSteamOutletKelvin)
            || interlocks.SuperheaterApproachLow;
        bool superheaterTemperatureAlarmTransition = SuperheaterTemperatureAlarmOn != superheaterTemperatureAlarmVisual;
        SuperheaterTemperatureAlarmOn = superheaterTemperatureAlarmVisual;
        if (superheaterTemperatureAlarmTransition || fullAlarmResynchronization)
        {
            alarmLabelChanged |= SetMimicLabelAlarmVisual(
                "STEAM_SH_TEMP",
                superheaterTemperatureAlarmVisual);
        }

        // The flag is cleared after all alarm blocks so that each one saw the forced
        // resynchronization. The blink state is then refreshed once, and only if some label
        // changed.
        _mimicAlarmVisualStateDirty = false;
        if (alarmLabelChanged) MimicCanvas.RefreshLabelBlinkState();

        // Scope samples are sent every SimIntervalMs ticks, floored to 1 so the modulo never
        // divides by zero; a value of 5 sends on ticks 5, 10, 15. Nothing is routed when no scope
        // window is open.
        _guiTickCounter++;
        int interval = Math.Max(1, SimIntervalMs);
        if (_guiTickCounter % interval == 0 && _scopeForms.Count > 0)
        {
            RouteSample("FuelFlowBase", fuelFlowBaseDisplay);
            RouteSample("FuelFlowAssist", fuelFlowAssistDisplay);
            RouteSample("AirFlowBase", feedbackBaseAirFlowDisplay);
            RouteSample("AirFlowAssist", feedbackAssistAirFlowDisplay);
            RouteSample("FuelPowerBase", basePowerKw);
            RouteSample("FuelPowerAssist", assistPowerKw);
            RouteSample("ReleasedPower", totalReleasedCombustionPowerKw);
            RouteSample("AppliedEvaporation", qToWater_kJs);
            RouteSample("MdotFuel", totalFuelFlowKgPerSecond);
            RouteSample("MdotAir", mdotAir_kgps);
            RouteSample("Lambda", lambda.GetValueOrDefault(double.NaN));
            RouteSample("O2Dry", o2DryPct);
            RouteSample("Moisture", fuelMoisture * 100.0);
            RouteSample("LevelTrue", drumLevelTrueMm);
            RouteSample("LevelIndicated", drumLevelIndicMm);
            RouteSample("TotalMass", totalMassKg);
            RouteSample("LiquidMass", liquidMassKg);
            RouteSample("WaterFeed", qWaterCommand);
            RouteSample("WaterPurge", qPurge);
            RouteSample("Pressure", pressureGaugeBar);
            RouteSample("Temperature", superheatOutletCelsius);
            RouteSample("SteamFlow", steamFlowTph);
            RouteSample("ProdRate", internalEvaporationKgPerSecond);
            RouteSample("OutletQuality", outletQuality);
            RouteSample("CombustionGasOut", efficonReadingCelsius);
            RouteSample("Zone1Envelope", zone1EnvelopeReadingCelsius);
            RouteSample("Zone1GasOut", photoReadingCelsius);
            RouteSample("Evaporator2GasIn", phoenixReadingCelsius);
            // These three samples are skipped when there is no flow, instead of sending NaN or a
            // stale reading.
            if (econWaterPresent) RouteSample("WaterFeedTemp", economizerWaterOutCelsius);
            if (aphAirPresent) RouteSample("AphTAirOut", airPreheaterAirOutCelsius);
            if (stackGasesPresent) RouteSample("StackTemp", stackIndicatedCelsius);
        }
        // The telemetry window gets the snapshot every tick. The air-gas network form gets it only
        // while the form exists, is not disposed and is visible.
        UpdateZonalTelemetryWindow(s, pressureBar);
        if (_airGasNetworkForm is not null
            && !_airGasNetworkForm.IsDisposed
            && _airGasNetworkForm.Visible) _airGasNetworkForm.UpdateSnapshot(s);

        #endregion

        // Run time comes from the snapshot's simulation clock, not from wall-clock time.
        RunTimeLabel.Text = "RUN  " + SupportClass.FormatTime(totalSimulationSeconds);
        //Compute how long sections of code took to execute.
        guiProcessSw.Stop();
        // Ticks are converted to microseconds by multiplying before dividing, which keeps integer
        // precision. Example: 25000 ticks at a 10000000 Hz frequency gives 2500 µs.
        long guiProcTimeInMicroSec = guiProcessSw.ElapsedTicks * 1000000 / System.Diagnostics.Stopwatch.Frequency;
        // The buffer keeps at most five samples, so the GUI average covers the last five ticks.
        if (guiTimeBuffer.Count == 5) guiTimeBuffer.Dequeue();
        guiTimeBuffer.Enqueue(guiProcTimeInMicroSec);
        double rollingGuiAverageMicroseconds = guiTimeBuffer.Average();

        long timingDisplayTimestamp = System.Diagnostics.Stopwatch.GetTimestamp();
        if (_lastTimingDisplayTimestamp.HasValue)
        {
            long previousTimingDisplayTimestamp = _lastTimingDisplayTimestamp.Value;
            double timingDisplayElapsedSeconds = System.Diagnostics.Stopwatch.GetElapsedTime(
                previousTimingDisplayTimestamp, timingDisplayTimestamp).TotalSeconds;
            const double steadyIndicationTimeConstantSeconds = 2.0;
            // This is exponential smoothing with a 2 s time constant, weighted by real elapsed
            // time so the display settles at the same pace whatever the tick interval. Example:
            // 0.1 s elapsed gives 1 − e^−0.05 ≈ 0.049, which moves the display about 4.9% toward
            // the new average.
            double timingFilterStrength = 1.0 - Math.Exp(
                -timingDisplayElapsedSeconds / steadyIndicationTimeConstantSeconds);
            _filteredSimTimeMicroseconds += timingFilterStrength
                * (rollingSimAverageMicroseconds - _filteredSimTimeMicroseconds);
            _filteredGuiTimeMicroseconds += timingFilterStrength
                * (rollingGuiAverageMicroseconds - _filteredGuiTimeMicroseconds);
        }
        else
        {
            // The first tick has no previous timestamp, so the filters start at the current
            // averages instead of ramping up from zero.
            _filteredSimTimeMicroseconds = rollingSimAverageMicroseconds;
            _filteredGuiTimeMicroseconds = rollingGuiAverageMicroseconds;
        }
        _lastTimingDisplayTimestamp = timingDisplayTimestamp;

        // The readouts are zero-padded six-digit microsecond values. They turn red above 5000 µs
        // for simulation and above 10000 µs for the GUI.
        SimTimeLabel.Text = $"SIM  {_filteredSimTimeMicroseconds,6:000000}μs";
        SimTimeLabel.ForeColor = _filteredSimTimeMicroseconds > 5000.0 ? Color.Red : SystemColors.ControlText;
        GuitimeLabel.Text = $"GUI  {_filteredGuiTimeMicroseconds,6:000000}μs";
        GuitimeLabel.ForeColor = _filteredGuiTimeMicroseconds > 10000.0 ? Color.Red : SystemColors.ControlText;

        // The fault message is written after every other status message of the tick. The text
        // returned by EnsureFaultLog is appended to it after a separator.
        if (s.Lifecycle == EngineLifecycleState.Faulted && s.Fault is not null)
        {
            string fc = EnsureFaultLog(s);
            SetStatusStrip(FormatEngineFault(s.Fault) + " | " + fc, true);
        }
    }
}
