/*
 * Turns an engine snapshot into the MCP-facing SimulationSnapshot, always building a compact view
 * first and, unless compact detail is asked for, a full view on top of it. Every double goes
 * through Safe, so NaN or infinite engine values reach clients as null rather than as non-finite
 * numbers. Enum lifecycle states, diagnostics and per-stage clamps are converted by small private
 * mappers that Project calls while building the full view. Nothing is cached or shared between
 * calls; each result is built only from the arguments given.
 */
using Sollania.Contracts.Lifecycle;
using Sollania.Contracts.Snapshots;

namespace Sollania.Mcp;

/// <summary>
/// Has no fields, so every call to Project depends only on its arguments and the objects reachable
/// from source, and calls do not affect one another.
/// </summary>
public static class McpSnapshotAdapter
{
    /// <summary>
    /// Builds the result in two layers: a compact snapshot from the core sections, then, for any
    /// detail other than Compact, a second snapshot that reuses the compact values and adds the
    /// heavier sections. capturedAtUtc is only relabelled as UTC by SpecifyKind, never converted,
    /// so a Local value of 10:00 comes out as 10:00 UTC rather than shifted by the local offset.
    /// </summary>
    public static SimulationSnapshot Project(EngineSnapshot source, SnapshotDetail detail, DateTime capturedAtUtc)
    {
        // Only source itself is null-checked; Actuators, ControlModes, Process and
        // AlarmsAndInterlocks are read without ?. below, so they must be non-null even for a
        // compact request.
        ArgumentNullException.ThrowIfNull(source);
        // Actuators, the feedwater, attemperator and condenser sections are assigned as they are,
        // without Safe filtering; only the scalar fields in the nested snapshots are filtered.
        // Inputs mixes command and effective values: fuel flows, steam valve and purge come from
        // commands, valve openings and air flows from effective values, and water feed carries
        // both. PressureSetpointGaugeBar subtracts the process's absolute-minus-gauge offset from
        // the absolute setpoint: setpoint 11.0, process 10.5 absolute and 9.5 gauge give an offset
        // of 1.0 and a gauge setpoint of 10.0, while a setpoint of 0.5 would give -0.5, clamped to
        // 0. A NaN process pressure makes Math.Max return NaN, which Safe turns into null. In the
        // oxygen and CO2 chains only ZonalPlant is null-conditional, so a missing plant yields
        // null, but a present plant must have non-null SteamPath and FlueGasMeasurement.
        // SaturationTemperatureC is filled from Process.TemperatureC and GlobalSteamQuality from
        // GlobalQuality.
        var compact = new SimulationSnapshot
        {
            Actuators = source.Actuators,
            AirGasNetwork = source.ZonalPlant?.AirGasNetwork,
            Sequence = source.SnapshotSequence,
            ActuatorRevision = source.ActuatorRevision,
            StepIndex = source.StepIndex,
            FeedwaterTank = source.FeedwaterTank,
            FeedwaterSource = source.FeedwaterSource,
            FeedwaterPumping = source.FeedwaterPumping,
            Attemperator = source.Attemperator,
            SweetwaterCondenser = source.SweetwaterCondenser,
            CapturedAtUtc = DateTime.SpecifyKind(capturedAtUtc, DateTimeKind.Utc),
            SimulationTimeSeconds = source.SimulationTimeSeconds,
            State = MapLifecycle(source.Lifecycle),
            ConfigurationRevision = source.ConfigurationRevision,
            Detail = detail,
            Fault = source.Fault?.Detail,
            Inputs = new SimulationInputsSnapshot
            {
                BaseFuelFlowKgPerSecond = Safe(source.Actuators.BaseFuelFlowCommandKgPerSecond),
                AssistFuelFlowKgPerSecond = Safe(source.Actuators.AssistFuelFlowCommandKgPerSecond),
                BaseFuelValveOpening = Safe(source.Actuators.FuelValveBaseEffective),
                AssistFuelValveOpening = Safe(source.Actuators.FuelValveAssistEffective),
                BaseAirFlowKgPerSecond = Safe(source.Actuators.BaseAirFlowEffective),
                AssistAirFlowKgPerSecond = Safe(source.Actuators.AssistAirFlowEffective),
                SteamValveOpening = Safe(source.Actuators.SteamValveCommand),
                WaterFeedCommandKgPerSecond = Safe(source.Actuators.WaterFeedCommand),
                WaterFeedActualKgPerSecond = Safe(source.Actuators.WaterFeedEffective),
                WaterPurgeKgPerSecond = Safe(source.Actuators.WaterPurgeCommand),
                FuelMoistureFraction = Safe(source.Actuators.FuelMoistureFraction),
                SafetyValveOpenRequested = source.Actuators.SafetyValveOpenRequested,
                SuperheaterSafetyValveOpenRequested = source.Actuators.SuperheaterSafetyValveOpenRequested
            },
            ControlModes = new SimulationControlModesSnapshot
            {
                PressurePidEnabled = source.ControlModes.PressurePidEnabled,
                PressureSetpointAbsoluteBar = Safe(source.ControlModes.PressureSetpointAbsoluteBar),
                PressureSetpointGaugeBar = Safe(Math.Max(0, source.ControlModes.PressureSetpointAbsoluteBar - (source.Process.PressureAbsoluteBar - source.Process.PressureGaugeBar))),
                WaterLevelPidEnabled = source.ControlModes.WaterPidEnabled,
                TdsPidEnabled = source.ControlModes.TdsPidEnabled,
                AirGasAutomaticEnabled = source.ControlModes.AirGasAutomaticEnabled,
                FanSpeedAutomaticEnabled = source.ControlModes.FanSpeedAutomaticEnabled,
                OxygenTrimEnabled = source.ControlModes.OxygenTrimEnabled,
                AutoConsumptionEnabled = source.ControlModes.AutomaticConsumptionEnabled,
                AutoMoistureEnabled = source.ControlModes.AutomaticMoistureEnabled
            },
            Process = new SimulationProcessSnapshot
            {
                PressureAbsoluteBar = Safe(source.Process.PressureAbsoluteBar),
                PressureGaugeBar = Safe(source.Process.PressureGaugeBar),
                SaturationTemperatureC = Safe(source.Process.TemperatureC),
                TotalMassKg = Safe(source.Process.TotalMassKg),
                LiquidMassKg = Safe(source.Process.LiquidMassKg),
                GlobalSteamQuality = Safe(source.Process.GlobalQuality),
                OutletSteamQuality = Safe(source.Process.OutletQuality),
                WaterLevelTrueMm = Safe(source.Process.WaterLevelTrueMm),
                WaterLevelIndicatedMm = Safe(source.Process.WaterLevelIndicatedMm),
                AvailableDrumWithdrawalKgPerSecond = Safe(source.Process.AvailableDrumWithdrawalKgPerSecond),
                ProcessValveRequestedOpening = Safe(source.Process.ProcessValveRequestedOpening),
                ProcessValveEffectiveOpening = Safe(source.Process.ProcessValveEffectiveOpening),
                PostDemisterProcessFlowKgPerSecond = Safe(source.Process.PostDemisterProcessFlowKgPerSecond),
                FactorySteamFlowKgPerSecond = Safe(source.Process.FactorySteamFlowKgPerSecond),
                CarryoverLiquidKgPerSecond = Safe(source.Process.CarryoverLiquidKgPerSecond),
                SafetyFlowKgPerSecond = Safe(source.Process.SafetyFlowKgPerSecond),
                SuperheaterSafetyFlowKgPerSecond = Safe(source.Process.SuperheaterSafetyFlowKgPerSecond),
                FinalSuperheaterOutletTemperatureC = Safe(source.Process.FinalSuperheaterOutletTemperatureC),
                HeaderPressureBar = Safe(source.Process.HeaderPressureBar),
                HeaderInletFlowKgPerSecond = Safe(source.Process.HeaderInletFlowKgPerSecond),
                OxygenRawDryMoleFraction = Safe(source.ZonalPlant?.SteamPath.FlueGasMeasurement.RawOxygenDryMoleFraction),
                OxygenMeasuredDryMoleFraction = Safe(source.ZonalPlant?.SteamPath.FlueGasMeasurement.MeasuredOxygenDryMoleFraction),
                CarbonDioxideRawDryMoleFraction = Safe(source.ZonalPlant?.SteamPath.FlueGasMeasurement.RawCarbonDioxideDryMoleFraction),
                OxygenTrimOutput = Safe(source.Actuators.OxygenTrimLambdaCorrection)
            },
            Alarms = new SimulationAlarmSnapshot
            {
                PressureOutsideOperatingRange = source.AlarmsAndInterlocks.PressureOutsideOperatingRange,
                WaterLevelOutsideOperatingRange = source.AlarmsAndInterlocks.WaterLevelOutsideOperatingRange,
                SafetyValveOpen = source.AlarmsAndInterlocks.SafetyValveOpen,
                SuperheaterSafetyValveOpen = source.AlarmsAndInterlocks.SuperheaterSafetyValveOpen,
                SteamQualityLow = source.AlarmsAndInterlocks.SteamQualityLow,
                EconomizerLowSubcooling = source.AlarmsAndInterlocks.EconomizerLowSubcooling,
                EconomizerTemperatureRiseLow = source.AlarmsAndInterlocks.EconomizerTemperatureRiseLow,
                AirPreheaterTemperatureRiseLow = source.AlarmsAndInterlocks.AirPreheaterTemperatureRiseLow,
                SuperheaterApproachLow = source.AlarmsAndInterlocks.SuperheaterApproachLow,
                LowTemperature = source.AlarmsAndInterlocks.LowTemperature,
                Flameout = source.AlarmsAndInterlocks.Flameout,
                BaseFuelFlameout = source.AlarmsAndInterlocks.BaseFuelFlameout,
                AssistFuelFlameout = source.AlarmsAndInterlocks.AssistFuelFlameout,
                FlameoutSequence = source.AlarmsAndInterlocks.FlameoutSequence,
                FlameoutDiagnostic = source.AlarmsAndInterlocks.FlameoutDiagnostic,
                AirGasRecoveryPaused = source.AlarmsAndInterlocks.AirGasRecoveryPaused,
                TdsHigh = source.AlarmsAndInterlocks.TdsHigh,
                TdsLow = source.AlarmsAndInterlocks.TdsLow
            }
        };
        // The compact path returns before any of Combustion, HeatRecovery, Energy, Tds,
        // Diagnostics, Clamps or Performance is read, so those source members may be null when
        // only Compact is requested. ZonalPlant and the detailed sections are left at
        // SimulationSnapshot's own defaults in this result.
        if (detail == SnapshotDetail.Compact)
            return compact;
        // Any detail value other than Compact produces the detailed view, and Detail is forced to
        // Full whatever was passed in. The compact fields are not rebuilt: Inputs,
        // ControlModes, Process and Alarms are the same object instances as in the compact
        // snapshot built above. Kw source fields map to KjPerSecond targets without scaling,
        // because 1 kW equals 1 kJ/s. The source's Combustion, HeatRecovery, Energy, Tds,
        // Diagnostics, Clamps and Performance members are dereferenced here, so they must be
        // non-null when a detailed view is requested.
        return new SimulationSnapshot
        {
            Actuators = compact.Actuators,
            AirGasNetwork = compact.AirGasNetwork,
            Sequence = compact.Sequence,
            ActuatorRevision = compact.ActuatorRevision,
            StepIndex = compact.StepIndex,
            FeedwaterTank = compact.FeedwaterTank,
            FeedwaterSource = compact.FeedwaterSource,
            FeedwaterPumping = compact.FeedwaterPumping,
            Attemperator = compact.Attemperator,
            SweetwaterCondenser = compact.SweetwaterCondenser,
            CapturedAtUtc = compact.CapturedAtUtc,
            SimulationTimeSeconds = compact.SimulationTimeSeconds,
            State = compact.State,
            ConfigurationRevision = compact.ConfigurationRevision,
            Detail = SnapshotDetail.Full,
            Fault = compact.Fault,
            Inputs = compact.Inputs,
            ControlModes = compact.ControlModes,
            Process = compact.Process,
            Alarms = compact.Alarms,
            ZonalPlant = source.ZonalPlant,
            Combustion = new SimulationCombustionSnapshot
            {
                BaseFuelPowerKjPerSecond = Safe(source.Combustion.BaseFuelPowerKw),
                AssistFuelPowerKjPerSecond = Safe(source.Combustion.AssistFuelPowerKw),
                FuelMassFlowKgPerSecond = Safe(source.Combustion.FuelMassFlowKgPerSecond),
                AirMassFlowKgPerSecond = Safe(source.Combustion.AirMassFlowKgPerSecond),
                EffectiveLambda = Safe(source.Combustion.EffectiveLambda),
                DynamicReleaseEfficiencyPercent = Safe(source.Combustion.DynamicReleaseEfficiencyPercent),
                FurnaceTemperatureC = Safe(source.Combustion.FurnaceTemperatureC),
                WallTemperatureC = Safe(source.Combustion.WallTemperatureC),
                StackTemperatureC = Safe(source.Combustion.StackTemperatureC),
                OxygenDryVolumePercent = Safe(source.Combustion.OxygenDryVolumePercent),
                CarbonDioxideDryVolumePercent = Safe(source.Combustion.CarbonDioxideDryVolumePercent)
            },
            HeatRecovery = new SimulationHeatRecoverySnapshot
            {
                EconomizerEffectiveness = Safe(source.HeatRecovery.EconomizerEffectiveness),
                EconomizerApproachC = Safe(source.HeatRecovery.EconomizerApproachC),
                EconomizerGasInC = Safe(source.HeatRecovery.EconomizerGasInC),
                EconomizerGasOutC = Safe(source.HeatRecovery.EconomizerGasOutC),
                EconomizerWaterInC = Safe(source.HeatRecovery.EconomizerWaterInC),
                EconomizerWaterOutC = Safe(source.HeatRecovery.EconomizerWaterOutC),
                EconomizerHeatKjPerSecond = Safe(source.HeatRecovery.EconomizerHeatKw),
                AirPreheaterGasInC = Safe(source.HeatRecovery.AirPreheaterGasInC),
                AirPreheaterGasOutC = Safe(source.HeatRecovery.AirPreheaterGasOutC),
                AirPreheaterAirInC = Safe(source.HeatRecovery.AirPreheaterAirInC),
                AirPreheaterAirOutC = Safe(source.HeatRecovery.AirPreheaterAirOutC),
                AirPreheaterHeatKjPerSecond = Safe(source.HeatRecovery.AirPreheaterHeatKw)
            },
            Energy = new SimulationEnergySnapshot
            {
                ChemicalPowerKjPerSecond = Safe(source.Energy.ChemicalPowerKw),
                CombustionPowerKjPerSecond = Safe(source.Energy.CombustionPowerKw),
                HeatToWaterKjPerSecond = Safe(source.Energy.ToWaterKw),
                HeatToSuperheaterKjPerSecond = Safe(source.Energy.ToSuperheaterKw),
                HeatToWallKjPerSecond = Safe(source.Energy.ToWallKw),
                HeatToStackKjPerSecond = Safe(source.Energy.ToStackKw),
                WallLossKjPerSecond = Safe(source.Energy.WallLossKw),
                StackLossKjPerSecond = Safe(source.Energy.StackLossKw),
                ShellLossKjPerSecond = Safe(source.Energy.ShellLossKw),
                BlowdownLossKjPerSecond = Safe(source.Energy.BlowdownLossKw),
                TotalEnvironmentalLossKjPerSecond = Safe(source.Energy.EnvironmentalLossKw),
                SteamUtilityKjPerSecond = Safe(source.Energy.SteamUtilityKw),
                RecoveryUtilityKjPerSecond = Safe(source.Energy.RecoveryKw),
                BoilerEfficiency = Safe(source.Energy.BoilerEfficiencyLhvPercent),
                BoilerEfficiencyWithBlowdown = Safe(source.Energy.BoilerEfficiencyWithBlowdownLhvPercent)
            },
            Tds = new SimulationTdsSnapshot
            {
                ConcentrationPpm = Safe(source.Tds.Ppm),
                ConductivityMicroSiemensPerCm = Safe(source.Tds.ConductivityMicroSiemensPerCm),
                EffectiveBlowdownKgPerSecond = Safe(source.Tds.BlowdownEffectiveKgPerSecond),
                EquilibriumBlowdownKgPerSecond = Safe(source.Tds.BlowdownEquilibriumKgPerSecond),
                FeedKgPerSecond = Safe(source.Tds.FeedKgPerSecond),
                SetpointPpm = Safe(source.Tds.SetpointPpm),
                CarryoverKgPerSecond = Safe(source.Tds.CarryoverKgPerSecond)
            },
            Diagnostics = MapDiagnostics(source.Diagnostics),
            Clamps = MapClamps(source.Clamps),
            Performance = new SimulationPerformanceSnapshot
            {
                SimulationStepAverageMicroseconds = Safe(source.Performance.AverageStepMicroseconds),
                SimulationStepSeconds = Safe(source.FixedStepSeconds)
            }
        };
    }

    /// <summary>
    /// Copies each diagnostic scalar through Safe independently, so one bad value does not blank
    /// the others. For example, GasStorageKw = +Infinity gives GasStorageKjPerSecond = null while
    /// WallStorageKw = 3.2 still gives 3.2. EffectiveGasHeatCapacityKwPerC is moved into a kJ/s per
    /// °C field, again without scaling. value is dereferenced without a null check.
    /// </summary>
    private static SimulationDiagnosticsSnapshot MapDiagnostics(Sollania.Contracts.Snapshots.EngineDiagnosticSnapshot value) =>
        new()
        {
            WaterLevelFalseDeltaMm = Safe(value.WaterLevelFalseDeltaMm),
            SteamAccumulationRateKgPerSecond = Safe(value.SteamAccumulationRateKgPerSecond),
            SteamRecondensedKgPerSecond = Safe(value.SteamRecondensedKgPerSecond),
            SteamDeliverableKgPerSecond = Safe(value.SteamDeliverableKgPerSecond),
            FinalSuperheaterOutletQuality = Safe(value.FinalSuperheaterOutletQuality),
            HeaderLinePressureDropBar = Safe(value.HeaderLinePressureDropBar),
            FlameHeatInjectionKjPerSecond = Safe(value.FlameHeatInjectionKw),
            GasStorageKjPerSecond = Safe(value.GasStorageKw),
            WallStorageKjPerSecond = Safe(value.WallStorageKw),
            ShellStorageKjPerSecond = Safe(value.ShellStorageKw),
            LatentStorageKjPerSecond = Safe(value.LatentStorageKw),
            StackStorageKjPerSecond = Safe(value.StackStorageKw),
            TotalUtilityKjPerSecond = Safe(value.TotalUtilityKw),
            GasResidualTotalKjPerSecond = Safe(value.GasResidualTotalKw),
            GasSinksTotalKjPerSecond = Safe(value.GasSinksTotalKw),
            GasResidualCoreKjPerSecond = Safe(value.GasResidualCoreKw),
            HeatRecoveryResidualKjPerSecond = Safe(value.HeatRecoveryResidualKw),
            GasSinksCoreKjPerSecond = Safe(value.GasSinksCoreKw),
            GasSinksBranchKjPerSecond = Safe(value.GasSinksBranchKw),
            InitialStackAvailableKjPerSecond = Safe(value.InitialStackAvailableKw),
            SteamOnlyEfficiency = Safe(value.SteamOnlyEfficiency),
            RecoveryEfficiency = Safe(value.RecoveryEfficiency),
            WaterFeedTemperatureC = Safe(value.WaterFeedTemperatureC),
            EvaporatorGasInC = Safe(value.EvaporatorGasInC),
            EvaporatorGasOutC = Safe(value.EvaporatorGasOutC),
            DomeShellTemperatureC = Safe(value.DomeShellTemperatureC),
            SteamToShellHeatKjPerSecond = Safe(value.SteamToShellHeatKw),
            StackToFeedHeatKjPerSecond = Safe(value.StackToFeedHeatKw),
            EconomizerStackFraction = Safe(value.EconomizerStackFraction),
            EconomizerEfficiencyGain = Safe(value.EconomizerEfficiencyGain),
            EconomizerLineStorageKjPerSecond = Safe(value.EconomizerLineStorageKw),
            ExternalAirMassFlowKgPerSecond = Safe(value.ExternalAirMassFlowKgPerSecond),
            EffectiveGasHeatCapacityKjPerSecondC = Safe(value.EffectiveGasHeatCapacityKwPerC),
            FlameTemperatureCapC = Safe(value.FlameTemperatureCapC)
        };

    /// <summary>
    /// Maps all seven stages (flame, superheater train, evaporator, economizer, wall, air
    /// preheater, stack) one-to-one through MapClamp, keeping the stage names unchanged. Neither
    /// value nor its stage members are null-checked here.
    /// </summary>
    private static SimulationClampSnapshot MapClamps(Sollania.Contracts.Snapshots.EngineClampSnapshot value) =>
        new()
        {
            Flame = MapClamp(value.Flame),
            SuperheaterTrain = MapClamp(value.SuperheaterTrain),
            Evaporator = MapClamp(value.Evaporator),
            Economizer = MapClamp(value.Economizer),
            Wall = MapClamp(value.Wall),
            AirPreheater = MapClamp(value.AirPreheater),
            Stack = MapClamp(value.Stack)
        };

    /// <summary>
    /// Active and Reason are copied unchanged. They do not pass through Safe, because Safe only
    /// filters non-finite doubles.
    /// </summary>
    private static ClampState MapClamp(Sollania.Contracts.Snapshots.EngineStageClampSnapshot value) =>
        new()
        {
            Active = value.Active,
            Reason = value.Reason
        };

    /// <summary>
    /// Ready, Running, Paused and Stopped map by name. Every other value, whether another defined
    /// member or an integer cast to the enum such as (EngineLifecycleState)99, falls through to
    /// Faulted, so clients never receive an unmapped state.
    /// </summary>
    private static SimulationLifecycleState MapLifecycle(EngineLifecycleState value) => value switch
    {
        EngineLifecycleState.Stopped => SimulationLifecycleState.Stopped,
        EngineLifecycleState.Running => SimulationLifecycleState.Running,
        EngineLifecycleState.Paused => SimulationLifecycleState.Paused,
        EngineLifecycleState.Ready => SimulationLifecycleState.Ready,
        _ => SimulationLifecycleState.Faulted
    };

    /// <summary>
    /// double.IsFinite is false for NaN, positive infinity and negative infinity, so these three
    /// become null. Every other double, including zero and negative zero, passes through unchanged:
    /// 1.5 stays 1.5 and NaN becomes null.
    /// </summary>
    private static double? Safe(double value) => double.IsFinite(value) ? value : null;
    /// <summary>
    /// Overload resolution picks this version for the nullable results of the ZonalPlant?. chains.
    /// A null input stays null, and a present value gets the same finiteness check as the double
    /// overload.
    /// </summary>
    private static double? Safe(double? value) => value is null ? null : Safe(value.Value);
}
