/*
 * Assembles one immutable EngineSnapshot from the engine's live state: the last zonal step result,
 * both active configurations, actuator commands, control modes, plant model fields, logical alarm
 * and flameout state, and clock and timing counters. BuildSnapshot first maps the last zonal step
 * into a zonal plant snapshot and replaces its source-to-factory energy residual with one that
 * also counts the feedwater hydraulic residuals. It then collects clamp stage labels, fills each
 * nested section and hands the finished record to AttachAirGasSnapshot. The only field it assigns
 * directly is _snapshotSequence, so everything else published reflects the engine fields as they
 * stand during the call.
 */
using System.Collections.Immutable;
using System.Diagnostics;
using System.Threading.Channels;
using Rca.Physical;
using Rca.Physical.If97;
using Sollania.Contracts.Commands;
using Sollania.Contracts.Snapshots;
using Sollania.Contracts.Thermal;
using Sollania.Contracts.Zonal;
using Sollania.Engine.Simulation.Zonal.Recovery;
using Sollania.Engine.Simulation.Zonal;
using Sollania.Engine.Simulation.Zonal.AirGasNetwork;

namespace Sollania.Engine.Hosting;

public sealed partial class SimulationEngine
{
    /// <summary>
    /// Returns whatever AttachAirGasSnapshot makes of the freshly built record; pipe contributes
    /// only the CommandPipe section, through ToSnapshot. In the Performance section, step timing
    /// turns Stopwatch ticks into microseconds as ticks × 1,000,000 / Stopwatch.Frequency and then
    /// divides by the step count. For example, 20,000,000 ticks at a frequency of 10,000,000 over
    /// 100 steps gives 2,000,000 µs / 100 = 20,000 µs per step. A zero count yields 0.0 rather than
    /// a division by zero, for both the whole-run average and the recent average.
    /// </summary>
    private EngineSnapshot BuildSnapshot(EnginePipeMetrics pipe)
    {
        // Pre-increment, so the stored counter and the published SnapshotSequence hold the same
        // value after the call: starting from 0, the first snapshot carries 1 and the next 2. The
        // value rises by exactly one per build, which lets consumers order snapshots and see a gap
        // when builds were not received.
        long snapshotSequence = ++_snapshotSequence;
        // The mapper receives the clock's fixed step length along with the raw step. The resulting
        // zonal snapshot feeds the Process, Combustion, Diagnostics and RemotePlant sections. For
        // example, PressureGaugeBar subtracts the configured atmospheric pressure before dividing
        // by 100 to go from kPa to bar, so 1101.325 kPa absolute with a 101.325 kPa atmosphere
        // gives 10 bar gauge.
        var zonal = ZonalPlantSnapshotMapper.Map(_lastZonalStep, _clock.FixedStepSeconds);
        // Built once and used twice: it becomes the FeedwaterPumping section and, through its
        // Hydraulics, an input to the residual below, so both come from the same object.
        var feedwaterSnapshot = BuildFeedwaterSnapshot();
        // CircuitEnergyResidualKw is nullable and counts as 0 when it has no value;
        // ElectricalEnergyResidualKw is added as it stands.
        var hydraulics = feedwaterSnapshot.Hydraulics;
        // The original longitudinal energy record is kept so the with-expression below can copy it
        // and change a single property.
        var longitudinalEnergy = zonal.SteamWaterLongitudinalEnergy;
        // Records are copied, not edited: this builds a new zonal snapshot whose
        // SteamWaterLongitudinalEnergy differs only in SourceToFactoryEnergyResidualKw, the sum of
        // the global balance residual and both hydraulic residuals. With 1.5 kW global, no circuit
        // value and −0.5 kW electrical, the result is 1.0 kW. Every later read of zonal, including
        // the ZonalPlant property, sees this replaced value, so the step must come before the
        // snapshot is assembled.
        zonal = zonal with
        {
            SteamWaterLongitudinalEnergy = longitudinalEnergy with
            {
                SourceToFactoryEnergyResidualKw = longitudinalEnergy.GlobalBalance.EnergyResidual.PowerKw +
                    hydraulics.CircuitEnergyResidualKw.GetValueOrDefault() +
                    hydraulics.ElectricalEnergyResidualKw
            }
        };
        // Heat recovery is read from the raw last step, not from the mapped zonal snapshot. Its
        // economizer and air preheater feed both the clamp stages and the HeatRecovery section.
        // EconomizerApproachC is a Kelvin difference, gas out minus feedwater out, so no Celsius
        // offset applies: 450 K − 420 K gives 30.
        var recovery = _lastZonalStep.RecoveryAndStack.HeatRecovery;
        // EconomizerStackFraction in Diagnostics divides gas-out by gas-in enthalpy flow, for
        // example 800 kW / 1000 kW = 0.8. It is 0.0 when gas-in flow is zero or negative.
        var economizer = recovery.Economizer;
        // AirPreheaterStackFraction relates the air preheater's gas-out enthalpy flow to the
        // step's total chemical power, for example 500 kW / 10,000 kW = 0.05. It is 0.0 whenever
        // that chemical power is not positive.
        var airPreheater = recovery.AirPreheater;
        // Single throws InvalidOperationException unless exactly one mapped fuel has the base fuel
        // id, so the mapped combustion must list each fuel once. The Actuators section instead
        // uses First on the raw step's fuel list, which throws only when no match exists.
        // FuelMassFlowKgPerSecond sums every raw-step fuel entry, whatever its id.
        var fuel = zonal.Combustion.Fuels.Single(static fuel => fuel.FuelId == Sollania.Contracts.Thermal.CombustionFuelId.BaseFuel);
        // The assist fuel has the same exactly-one requirement, and its chemical power becomes
        // AssistFuelPowerKw. In the same section, BurnerHeating is true only when released power
        // is above zero. StackTemperatureC stays null when the flue gas material temperature has
        // no value, and a missing dynamic release efficiency counts as 0 percent.
        var assist = zonal.Combustion.Fuels.Single(static fuel => fuel.FuelId == Sollania.Contracts.Thermal.CombustionFuelId.AssistFuel);
        // Collects stage labels for ActiveStages. AnyActive is simply whether anything was added
        // here, including the water level entry below, and ToImmutable copies the builder's
        // contents into the snapshot.
        var clampStages = ImmutableArray.CreateBuilder<string>();
        // Each clamp set is read once into a local, so the same object drives both the stage label
        // list and the matching ToClampSnapshot section. Only the superheater train passes true as
        // the second argument there.
        var flameClamps = zonal.Combustion.Clamps;
        var superheaterClamps = zonal.ConvectiveZone2.SuperheaterTrain.Clamps;
        var evaporatorClamps = zonal.ConvectiveZone2.Evaporator2.Clamps;
        var economizerClamps = economizer.Clamps;
        var airPreheaterClamps = airPreheater.Clamps;
        var wallClamps = zonal.FurnaceZone1.Common.Clamps;
        // Stack, economizer and air preheater clamps come from the raw step, while flame,
        // superheater, evaporator and wall clamps come from the mapped zonal snapshot.
        var stackClamps = _lastZonalStep.RecoveryAndStack.Stack.Clamps;
        // The call order fixes the order of labels in ActiveStages, with flame first and stack
        // last. Each call gives AddClamps the builder, a stage label and that stage's clamps, and
        // AnyActive depends only on what ends up in the builder.
        AddClamps(clampStages, "Flame", flameClamps);
        AddClamps(clampStages, "SuperheaterTrain", superheaterClamps);
        AddClamps(clampStages, "Evaporator", evaporatorClamps);
        AddClamps(clampStages, "Economizer", economizerClamps);
        AddClamps(clampStages, "AirPreheater", airPreheaterClamps);
        // Wall is labelled after AirPreheater here, while the EngineClampSnapshot initializer
        // lists Wall before AirPreheater. ActiveStages carries the order used in these calls.
        AddClamps(clampStages, "Wall", wallClamps);
        AddClamps(clampStages, "Stack", stackClamps);
        // Water level geometry clamping belongs to no clamp set, so it is added straight from the
        // last level projection and always as the final label. With only this flag set, AnyActive
        // is still true.
        if (_lastWaterLevelProjection.GeometryClamped) clampStages.Add("WaterLevel:Geometry");
        // Units are converted during copying: kPa / 100 gives bar, Kelvin minus the offset gives
        // Celsius, metres × 1000 gives millimetres, and fractions × 100 give percent.
        // MaximumBaseFuelPowerKw is maximum flow × lower heating value, for example 0.5 kg/s ×
        // 8000 kJ/kg = 4000 kW. Without a confirmed air-gas state, excess air ratios are null and
        // pressures and damper volume flows are 0.0; with one, each node or component Single needs
        // exactly one match. PositivePressureAvailable needs the header above the sink by more
        // than 1e-6 kPa, and DiagnosticState is filled only when diagnostics were requested.
        return AttachAirGasSnapshot(new EngineSnapshot
        {
            SnapshotSequence = snapshotSequence,
            FeedwaterTank = BuildFeedwaterTankSnapshot(),
            FeedwaterSource = _lastZonalStep.FeedwaterSource,
            SteamDeliverySolids = _steamDeliverySolids,
            FeedwaterPumping = feedwaterSnapshot,
            Attemperator = BuildAttemperatorSnapshot(),
            SweetwaterCondenser = ZonalPlantSnapshotMapper.MapSweetwaterCondenser(_lastZonalStep),
            OperatingLimits = new EngineOperatingLimitsSnapshot
            {
                AtmospherePressureBar = _activeZonalConfiguration.Environment.AtmosphericPressureKpaAbsolute / 100.0,
                GlobalQualityInstrumentMaximumFraction = _activeZonalConfiguration.Instrumentation.GlobalQualityMaximumFraction,
                WaterLevelCenterFraction = _activeZonalConfiguration.DrumLevelDynamics.CenterLevelFraction,
                WaterLevelControlSpanFraction =
                    _activeZonalConfiguration.ControlDynamics.WaterLevelControlSpanFraction,
                WaterLevelAlarmMinimumMm = _activeConfiguration.General.WaterLevelAlarmMin,
                WaterLevelAlarmMaximumMm = _activeConfiguration.General.WaterLevelAlarmMax,
                SteamFlowInstrumentMinimumKgPerSecond =
                    _activeZonalConfiguration.Instrumentation.SteamFlowMinimumKgPerSecond,
                SteamFlowInstrumentMaximumKgPerSecond =
                    _activeZonalConfiguration.Instrumentation.SteamFlowMaximumKgPerSecond,
                ProductionFlowInstrumentMinimumKgPerSecond =
                    _activeZonalConfiguration.Instrumentation.ProductionFlowMinimumKgPerSecond,
                ProductionFlowInstrumentMaximumKgPerSecond =
                    _activeZonalConfiguration.Instrumentation.ProductionFlowMaximumKgPerSecond,
                MaximumBaseFuelFlowKgPerSecond =
                    _activeZonalConfiguration.Combustion.BaseFuel.MaximumMassFlowKgPerSecond,
                MaximumAssistFuelFlowKgPerSecond =
                    _activeZonalConfiguration.Combustion.AssistFuel.MaximumMassFlowKgPerSecond,
                MaximumForcedDraftSpeedRatio =
                    _activeZonalConfiguration.AirGas.ForcedDraft.MaximumSpeedRatio,
                MaximumInducedDraftSpeedRatio =
                    _activeZonalConfiguration.AirGas.InducedDraft.MaximumSpeedRatio,
                MaximumWaterFeedKgPerSecond =
                    _activeZonalConfiguration.Operational.Feedwater.MaximumCommandMassFlowKgPerSecond,
                MaximumWaterPurgeKgPerSecond =
                    _activeZonalConfiguration.AuxiliaryEquipment.BlowdownValveMaximumMassFlowKgPerSecond,
                MaximumBaseFuelPowerKw =
                    _activeZonalConfiguration.Combustion.BaseFuel.MaximumMassFlowKgPerSecond *
                    _activeZonalConfiguration.Combustion.BaseFuel.LowerHeatingValueAsReceivedKjPerKg,
                BaseFuelConfiguredMoistureFraction = _activeConfiguration.Fuel.Moisture_wb,
                CoFiringEnabled = _activeConfiguration.Burner.CoFiringEnabled,
                BaseFuelKind = _activeConfiguration.Fuel.Kind,
                AssistFuelKind = _activeConfiguration.FuelAssist.Kind
            },
            Actuators = new EngineActuatorSnapshot
            {
                BaseFuelFlowCommandKgPerSecond = _actuators.FuelFlowBase,
                AssistFuelFlowCommandKgPerSecond = _actuators.FuelFlowAssist,
                SteamValveCommand = _actuators.SteamValve,
                WaterFeedCommand = _actuators.WaterFeed,
                WaterPurgeCommand = _actuators.WaterPurge,
                ForcedDraftSpeedCommand = _actuators.ForcedDraftSpeed,
                InducedDraftSpeedCommand = _actuators.InducedDraftSpeed,
                ForcedDraftSpeedEffective = _airGasControl.Forced.Position,
                InducedDraftSpeedEffective = _airGasControl.Induced.Position,
                BagasseAirDamperEffective = _airGasControl.Bagasse.Position,
                GasAirDamperEffective = _airGasControl.Gas.Position,
                BaseAirFlowDemandKgPerSecond = _bagasseAirDemand,
                AssistAirFlowDemandKgPerSecond = _gasAirDemand,
                OxygenTrimLambdaCorrection = _lastZonalStep.SteamPath.FlueGasMeasurement.OxygenTrimOutput,
                AirGasControlSaturated = AirGasControlIsSaturated(),
                AirGasStartupReady = _airGasControl.VentilationEstablished,
                BaseExcessAirRatioEffective =
                    _zonalPlant.ConfirmedAirGas?.AirFedCombustion.BaseExcessAirRatio,
                AssistExcessAirRatioEffective =
                    _zonalPlant.ConfirmedAirGas?.AirFedCombustion.AssistExcessAirRatio,
                CollectorPressureTargetPaGauge =
                    _activeZonalConfiguration.AirGas.CollectorSetpointPaGauge,
                FurnacePressureTargetPaGauge =
                    _activeZonalConfiguration.AirGas.FurnaceSetpointPaGauge,
                BaseFuelRequestedKgPerSecond = _baseFuelRequested,
                AssistFuelRequestedKgPerSecond = _assistFuelRequested,
                BaseFuelLimitedKgPerSecond = _baseFuelLimited,
                AssistFuelLimitedKgPerSecond = _assistFuelLimited,
                CollectorPressurePaGauge = _zonalPlant.ConfirmedAirGas?.Network.Nodes
                    .Single(static n => n.Id == AirGasNode.Collector)
                    .GaugePressurePa ?? 0.0,
                FurnacePressurePaGauge = _zonalPlant.ConfirmedAirGas?.Network.Nodes
                    .Single(static n => n.Id == AirGasNode.Furnace)
                    .GaugePressurePa ?? 0.0,
                BagasseAirDamperCommand = _actuators.BagasseAirDamper,
                GasAirDamperCommand = _actuators.GasAirDamper,
                BaseAirFlowEffective = _plant.mdotAirExtBaseKgS,
                AssistAirFlowEffective = _plant.mdotAirExtAssistKgS,
                BaseAirFlowVolumetricM3PerSecond = _zonalPlant.ConfirmedAirGas?.Network.Components
                    .Single(static c => c.Id == AirGasComponent.BagasseDamper)
                    .InletVolumeFlowCubicMetresPerSecond ?? 0.0,
                AssistAirFlowVolumetricM3PerSecond = _zonalPlant.ConfirmedAirGas?.Network.Components
                    .Single(static c => c.Id == AirGasComponent.GasDamper)
                    .InletVolumeFlowCubicMetresPerSecond ?? 0.0,
                FuelMoistureFraction = _actuators.FuelMoistureFraction,
                FuelValveBaseEffective = _plant.CombValvOpenBase,
                FuelValveAssistEffective = _plant.CombValvOpenAssist,
                WaterFeedEffective = _plant.WaterFeedEff,
                SafetyValveOpenRequested = _actuators.SafetyValveOverride,
                SafetyValveOpenEffective = _plant.SafetyValveOpen,
                SuperheaterSafetyValveOpenRequested = _actuators.SuperheaterSafetyValveOverride,
                SuperheaterSafetyValveOpenEffective =
                    _lastZonalStep.SteamPath.SuperheaterSafety.StateAfter.EffectiveValveOpen,
                BaseFuelFlowEffectiveKgPerSecond = _lastZonalStep.Combustion.Fuels
                    .First(static fuel => fuel.FuelId == CombustionFuelId.BaseFuel).MassFlowKgPerSecond,
                AssistFuelFlowEffectiveKgPerSecond = _lastZonalStep.Combustion.Fuels
                    .First(static fuel => fuel.FuelId == CombustionFuelId.AssistFuel).MassFlowKgPerSecond
            },
            ControlModes = new EngineControlModeSnapshot
            {
                WaterPidEnabled = _controlModes.WaterPidEnabled,
                PressurePidEnabled = _controlModes.PressurePidEnabled,
                PressureSetpointAbsoluteBar = _plant.PidPTargetCmd,
                PressureSetpointTrackedAbsoluteBar = _plant.PidPTarget,
                TdsPidEnabled = _controlModes.TdsPidEnabled,
                AirGasAutomaticEnabled = _controlModes.AirGasAutomaticEnabled,
                FanSpeedAutomaticEnabled = _controlModes.FanSpeedAutomaticEnabled,
                OxygenTrimEnabled = _controlModes.OxygenTrimEnabled,
                AutomaticConsumptionEnabled = _controlModes.AutomaticConsumptionEnabled,
                AutomaticMoistureEnabled = _controlModes.AutomaticMoistureEnabled
            },
            Process = new EngineProcessSnapshot
            {
                TemperatureC = zonal.SteamWaterSystem.TemperatureKelvin - ThermalUnitConversions.KelvinOffsetFromCelsius,
                PressureAbsoluteBar = zonal.SteamWaterSystem.PressureKpaAbsolute / 100.0,
                PressureGaugeBar = (zonal.SteamWaterSystem.PressureKpaAbsolute -
                    _activeZonalConfiguration.Environment.AtmosphericPressureKpaAbsolute) / 100.0,
                TotalMassKg = zonal.SteamWaterSystem.TotalInventoryMassKg,
                LiquidMassKg = zonal.SteamWaterSystem.LiquidInventoryMassKg,
                GlobalQuality = zonal.SteamWaterSystem.VaporQualityFraction,
                OutletQuality = zonal.SteamPath.Separation.PostDemisterVaporQualityFraction,
                WaterLevelTrueMm = zonal.SteamPath.DrumLevel.TrueLevelMetres * 1000.0,
                WaterLevelIndicatedMm = zonal.SteamPath.DrumLevel.IndicatedLevelMetres * 1000.0,
                WaterLevelMaximumM = _activeZonalConfiguration.DrumLevelDynamics.DomeVolumeCubicMetres /
                    _activeZonalConfiguration.DrumLevelDynamics.DomeAreaSquareMetres,
                AvailableDrumWithdrawalKgPerSecond = zonal.SteamWaterSystem.AvailableDrumWithdrawalMassFlowKgPerSecond,
                ProcessValveRequestedOpening = zonal.SteamPath.Process.RequestedValveOpening,
                ProcessValveEffectiveOpening = zonal.SteamPath.Process.EffectiveValveOpening,
                PostDemisterProcessFlowKgPerSecond =
                    zonal.SteamPath.Separation.ProcessMassFlowKgPerSecond,
                FactorySteamFlowKgPerSecond = zonal.SteamPath.Process.FactoryWaterMassFlowKgPerSecond,
                FactoryDryAirFlowKgPerSecond = zonal.SteamPath.Process.FactoryDryAirMassFlowKgPerSecond,
                CarryoverLiquidKgPerSecond =
                    zonal.SteamPath.Separation.CarryoverLiquidMassFlowKgPerSecond,
                SafetyFlowKgPerSecond = zonal.SteamPath.Safety.DeliveredMassFlowKgPerSecond,
                SuperheaterSafetyFlowKgPerSecond =
                    zonal.SteamPath.SuperheaterSafety.DeliveredMassFlowKgPerSecond,
                FinalSuperheaterOutletTemperatureC =
                    zonal.SteamPath.SuperheaterTrain.SteamOut.ObservableTemperatureKelvin -
                    ThermalUnitConversions.KelvinOffsetFromCelsius,
                HeaderPressureBar = zonal.SteamPath.Process.HeaderPressureKpaAbsolute / 100.0,
                HeaderInletFlowKgPerSecond = zonal.SteamPath.Process.HeaderInletMassFlowKgPerSecond
            },
            Combustion = new EngineCombustionSnapshot
            {
                BaseFuelPowerKw = fuel.ChemicalPowerKw,
                AssistFuelPowerKw = assist.ChemicalPowerKw,
                FuelMassFlowKgPerSecond = _lastZonalStep.Combustion.Fuels
                    .Sum(static fuel => fuel.MassFlowKgPerSecond),
                AirMassFlowKgPerSecond = _lastZonalStep.Combustion.ActualAirMassFlowKgPerSecond,
                EffectiveLambda = zonal.Combustion.ExcessAirRatio,
                ChemicalPowerKw = zonal.Combustion.TotalChemicalPowerKw,
                CombustionHeatKw = zonal.Combustion.TotalReleasedPowerKw,
                DynamicReleaseEfficiencyPercent =
                    100.0 * zonal.Combustion.TotalDynamicReleaseEfficiencyFraction.GetValueOrDefault(),
                CombustionAirInletTemperatureC =
                    _lastZonalStep.Combustion.CombustionAirInletTemperatureKelvin -
                    ThermalUnitConversions.KelvinOffsetFromCelsius,
                CombustionAirAppliedTemperatureC =
                    _lastZonalStep.Combustion.CombustionAirTemperatureKelvin -
                    ThermalUnitConversions.KelvinOffsetFromCelsius,
                CombustionAirPreheatPowerKw =
                    _lastZonalStep.Combustion.CombustionAirPreheatPowerKw,
                FurnaceTemperatureC = _plant.TCombChamber,
                WallTemperatureC = _plant.WallTemp,
                StackTemperatureC = zonal.SteamPath.FlueGasMeasurement.MaterialTemperatureKelvin.HasValue
                    ? zonal.SteamPath.FlueGasMeasurement.MaterialTemperatureKelvin.Value - ThermalUnitConversions.KelvinOffsetFromCelsius
                    : null,
                OxygenDryVolumePercent =
                    zonal.SteamPath.FlueGasMeasurement.MeasuredOxygenDryMoleFraction * 100.0,
                CarbonDioxideDryVolumePercent =
                    zonal.SteamPath.FlueGasMeasurement.RawCarbonDioxideDryMoleFraction * 100.0,
                BurnerHeating = _lastZonalStep.Combustion.TotalReleasedPowerKw > 0.0,
                FlueGasWetMassFlowKgPerSecond =
                    zonal.SteamPath.FlueGasMeasurement.WetGasMassFlowKgPerSecond,
                FlueGasDryMassFlowKgPerSecond =
                    zonal.SteamPath.FlueGasMeasurement.DryGasMassFlowKgPerSecond,
                FlueGasActualVolumeFlowM3PerSecond =
                    zonal.SteamPath.FlueGasMeasurement.ActualWetVolumeFlowCubicMetresPerSecond,
                FlueGasNormalVolumeFlowM3PerSecond =
                    zonal.SteamPath.FlueGasMeasurement.NormalWetVolumeFlowCubicMetresPerSecond
            },
            HeatRecovery = new EngineHeatRecoverySnapshot
            {
                EconomizerEffectiveness = economizer.Effectiveness,
                EconomizerApproachC = economizer.GasOut.TemperatureKelvin -
                                      economizer.FeedwaterOut.TemperatureKelvin,
                EconomizerGasInC =
                    economizer.GasIn.TemperatureKelvin - ThermalUnitConversions.KelvinOffsetFromCelsius,
                EconomizerGasOutC =
                    economizer.GasOut.TemperatureKelvin - ThermalUnitConversions.KelvinOffsetFromCelsius,
                EconomizerWaterInC =
                    economizer.FeedwaterIn.TemperatureKelvin - ThermalUnitConversions.KelvinOffsetFromCelsius,
                EconomizerWaterOutC =
                    economizer.FeedwaterOut.TemperatureKelvin - ThermalUnitConversions.KelvinOffsetFromCelsius,
                EconomizerHeatKw =
                    economizer.HeatToFeedwaterPendingApplicationPowerKw,
                AirPreheaterGasInC =
                    airPreheater.GasIn.TemperatureKelvin - ThermalUnitConversions.KelvinOffsetFromCelsius,
                AirPreheaterGasOutC =
                    airPreheater.GasOut.TemperatureKelvin - ThermalUnitConversions.KelvinOffsetFromCelsius,
                AirPreheaterAirInC =
                    airPreheater.AirIn.TemperatureKelvin - ThermalUnitConversions.KelvinOffsetFromCelsius,
                AirPreheaterAirOutC =
                    airPreheater.AirOut.TemperatureKelvin - ThermalUnitConversions.KelvinOffsetFromCelsius,
                AirPreheaterHeatKw =
                    airPreheater.HeatToCombustionAirPendingApplicationPowerKw,
                AirPreheaterStackFraction =
                    _lastZonalStep.Combustion.TotalChemicalPowerKw > 0.0
                        ? airPreheater.GasOut.EnthalpyFlowKw /
                            _lastZonalStep.Combustion.TotalChemicalPowerKw
                        : 0.0
            },
            Energy = new EngineEnergySnapshot
            {
                ChemicalPowerKw = _plant.Q_chem,
                CombustionPowerKw = _plant.Q_comb,
                ToWaterKw = _plant.Q_to_water_total,
                ToSuperheaterKw = _plant.Q_gas_to_super,
                ToWallKw = _plant.Q_gas_to_wall,
                ToStackKw = _plant.Q_gas_to_stack,
                WallLossKw = _plant.Q_wall_to_amb,
                StackLossKw = _plant.Q_stack_to_amb,
                ShellLossKw = _plant.Q_shell_to_amb,
                BlowdownLossKw = _plant.Q_blowdown_to_amb,
                RecoveryKw = _plant.Q_util_recovery,
                SteamUtilityKw = _plant.Q_util_steam,
                EnvironmentalLossKw = _plant.Q_env_total,
                StoredGasKw = _plant.Q_storage_gas,
                StoredWallKw = _plant.Q_storage_wall,
                StoredShellKw = _plant.Q_storage_shell,
                StoredLatentKw = _plant.Q_storage_latent,
                StoredStackKw = _plant.Q_storage_stack,
                BoilerEfficiencyLhvPercent = _plant.BoilerEff_LHVPct,
                BoilerEfficiencyWithBlowdownLhvPercent = _plant.BoilerEff_LHV_BdPct
            },
            Tds = new EngineTdsSnapshot
            {
                Ppm = _plant.TdsPpm,
                ConductivityMicroSiemensPerCm = _plant.TdsCond_uS_cm,
                BlowdownEffectiveKgPerSecond = _plant.TdsQblowEff_kg_s,
                BlowdownEquilibriumKgPerSecond = _plant.TdsQblowSS_kg_s,
                FeedKgPerSecond = _plant.TdsQa_kg_s,
                SetpointPpm = _plant.TdsSetpointPpm,
                CarryoverKgPerSecond = _plant.TdsCarryoverLiq_kg_s,
                HighAlarm = _plant.TdsHighAlarm,
                LowAlarm = _plant.TdsLowAlarm
            },
            AlarmsAndInterlocks = new EngineAlarmInterlockSnapshot
            {
                PressureOutsideOperatingRange = _logicalState.PressureOutsideOperatingRange,
                WaterLevelOutsideOperatingRange = _logicalState.WaterLevelOutsideOperatingRange,
                SafetyValveOpen = _logicalState.SafetyValveOpen,
                SuperheaterSafetyValveOpen = _logicalState.SuperheaterSafetyValveOpen,
                SteamQualityLow = _logicalState.SteamQualityLow,
                EconomizerLowSubcooling = _logicalState.EconomizerLowSubcooling,
                EconomizerTemperatureRiseLow = _logicalState.EconomizerTemperatureRiseLow,
                AirPreheaterTemperatureRiseLow = _logicalState.AirPreheaterTemperatureRiseLow,
                SuperheaterApproachLow = _logicalState.SuperheaterApproachLow,
                LowTemperature = _logicalState.LowTemperature.IsActive,
                LowWaterPurgeInterlock = _logicalState.LowWaterPurgeInterlock,
                Flameout = _logicalState.Flameout,
                BaseFuelFlameout = _flameout.BaseFuel,
                AssistFuelFlameout = _flameout.AssistFuel,
                FlameoutSequence = _flameout.Sequence,
                FlameoutDiagnostic = _flameout.Diagnostic,
                AirGasRecoveryPaused = _flameout.RecoveryPaused,
                TdsHigh = _logicalState.TdsHigh,
                TdsLow = _logicalState.TdsLow
            },
            LogicalTransitions = new EngineLogicalTransitionJournalSnapshot
            {
                LastSequence = _logicalTransitionSequence,
                Recent = _logicalTransitions.ToImmutableArray()
            },
            Clamps = new EngineClampSnapshot
            {
                AnyActive = clampStages.Count > 0,
                ActiveStages = clampStages.ToImmutable(),
                Flame = ToClampSnapshot(flameClamps, false),
                SuperheaterTrain = ToClampSnapshot(superheaterClamps, true),
                Evaporator = ToClampSnapshot(evaporatorClamps, false),
                Economizer = ToClampSnapshot(economizerClamps, false),
                Wall = ToClampSnapshot(wallClamps, false),
                AirPreheater = ToClampSnapshot(airPreheaterClamps, false),
                Stack = ToClampSnapshot(stackClamps, false)
            },
            Diagnostics = new EngineDiagnosticSnapshot
            {
                WaterLevelFalseDeltaMm = _plant.domeModel.LevelDeltaFalse * 1000.0,
                SteamAccumulationRateKgPerSecond = _plant.SteamAccumRate,
                SteamRecondensedKgPerSecond = _plant.CurSteamRecond,
                SteamDeliverableKgPerSecond = _plant.CurSteamDeliverable,
                FinalSuperheaterOutletQuality = _plant.SH_xout,
                HeaderLinePressureDropBar = _plant.HeaderLineDeltaP,
                FlameHeatInjectionKw = _plant.Q_flame_inj,
                GasResidualTotalKw = zonal.EnergyBalance.InstantaneousResidual.PowerKw,
                GasResidualCoreKw = zonal.FurnaceZone1.ExternalBalanceResidual.PowerKw +
                    zonal.ConvectiveZone2.Common.Balance.Residual.PowerKw,
                HeatRecoveryResidualKw = zonal.HeatRecovery.Balance.Residual.PowerKw,
                GasSinksTotalKw =
                    zonal.EnergyBalance.SteamWaterHeatTransfer.TotalGrossHeatTransferPowerKw +
                    zonal.EnergyBalance.HotSideDirectEnvironmentLossPowerKw +
                    zonal.EnergyBalance.StackExhaustSensiblePowerKw,
                GasSinksCoreKw =
                    zonal.EnergyBalance.SteamWaterHeatTransfer.TotalGrossHeatTransferPowerKw,
                GasSinksBranchKw = zonal.HeatRecovery.TotalRecoveredToColdSidePowerKw +
                    zonal.Stack.ExhaustEnthalpyFlowKw,
                InitialStackAvailableKw = zonal.HeatRecovery.GasIn.EnthalpyFlowKw,
                GasStorageKw = _plant.Q_storage_gas,
                WallStorageKw = _plant.Q_storage_wall,
                ShellStorageKw = _plant.Q_storage_shell,
                LatentStorageKw = _plant.Q_storage_latent,
                StackStorageKw = _plant.Q_storage_stack,
                TotalUtilityKw = _plant.Q_util_total,
                SteamOnlyEfficiency = _plant.EtaSteamOnly,
                RecoveryEfficiency = _plant.EtaRecovery,
                WaterFeedTemperatureC = _plant.WaterFeedTemp,
                EvaporatorGasInC = zonal.ConvectiveZone2.Evaporator2.GasIn.TemperatureKelvin -
                    ThermalUnitConversions.KelvinOffsetFromCelsius,
                EvaporatorGasOutC = zonal.ConvectiveZone2.Evaporator2.GasOut.TemperatureKelvin -
                    ThermalUnitConversions.KelvinOffsetFromCelsius,
                DomeShellTemperatureC = _plant.DomeShellTempC,
                SteamToShellHeatKw = _plant.Q_steam_to_shell,
                StackToFeedHeatKw = _plant.Q_stack_to_feed,
                EconomizerStackFraction = economizer.GasIn.EnthalpyFlowKw > 0.0
                    ? economizer.GasOut.EnthalpyFlowKw / economizer.GasIn.EnthalpyFlowKw
                    : 0.0,
                EconomizerEfficiencyGain = _plant.Econ_deltaEta,
                EconomizerLineStorageKw = economizer.LineStorageRateKw,
                ExternalAirMassFlowKgPerSecond = _plant.mdotAirExtKgS,
                EffectiveGasHeatCapacityKwPerC =
                    zonal.Combustion.GasOut.HeatCapacityRateKwPerKelvin,
                FlameTemperatureCapC =
                    zonal.Combustion.GasOut.TemperatureKelvin - ThermalUnitConversions.KelvinOffsetFromCelsius
            },
            Performance = new EnginePerformanceSnapshot
            {
                LastStepMicroseconds = _lastStepMicroseconds,
                AverageStepMicroseconds = _measuredStepCount > 0
                    ? (_stepDurationTicksTotal * 1_000_000.0 / Stopwatch.Frequency) / _measuredStepCount
                    : 0.0,
                RecentAverageStepMicroseconds = _recentStepDurationCount > 0
                    ? (_recentStepDurationTicksTotal * 1_000_000.0 / Stopwatch.Frequency) /
                      _recentStepDurationCount
                    : 0.0,
                WallClockElapsedSeconds = _clock.WallClockElapsedSeconds,
                RealTimeFactor = _clock.RealTimeFactor,
                SchedulerLagSeconds = _clock.SchedulerLagSeconds,
                CatchUpStepCount = _clock.CatchUpStepCount
            },
            CommandPipe = pipe.ToSnapshot(),
            RemotePlant = new EngineRemotePlantSnapshot
            {
                ConnectionState = EngineRemotePlantConnectionState.Standalone,
                BoundaryAuthority = EngineFactoryBoundaryAuthority.StandaloneConfigured,
                ActiveBoundaryPressureKpaAbsolute =
                    _activeZonalConfiguration.SteamOutletSystem.FactoryLine.SinkPressureKpaAbsolute,
                PressureDifferentialKpa = zonal.SteamPath.Process.HeaderPressureKpaAbsolute -
                    _activeZonalConfiguration.SteamOutletSystem.FactoryLine.SinkPressureKpaAbsolute,
                PositivePressureAvailable = zonal.SteamPath.Process.HeaderPressureKpaAbsolute >
                    _activeZonalConfiguration.SteamOutletSystem.FactoryLine.SinkPressureKpaAbsolute + 1e-6
            },
            Lifecycle = _lifecycle,
            Fault = _fault,
            StepIndex = _clock.StepIndex,
            SimulationTimeSeconds = _clock.SimulationTimeSeconds,
            FixedStepSeconds = _clock.FixedStepSeconds,
            ConfigurationRevision = _configurationRevision,
            ActuatorRevision = _actuatorRevision,
            ZonalPlant = zonal,
            DiagnosticState = _diagnosticsRequested ? FlattenDiagnostics() : null
        });
    }
}
