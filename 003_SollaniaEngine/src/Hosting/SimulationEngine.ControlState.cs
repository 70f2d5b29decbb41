/*
 * Holds the engine's control-side state logic. Manual actuator commands are first checked against
 * interlocks and automatic-mode ownership by ValidateActuatorAuthority, then range-checked and
 * written by TryApplyActuator. Pressure-controller seeding and the three setpoint helpers act on
 * the shared _plant fields and the _pressureSetpointExplicitlyCommanded flag. ApplyPlantEffects
 * folds controller effects back into _actuators and bumps _actuatorRevision. After each zonal
 * step, EvaluateLogicalState derives alarm flags from _lastZonalStep and _plant and compares them
 * with the previous _logicalState. Each change goes into a bounded transition journal;
 * CreateColdZonalPlant builds the zero-fuel starting step.
 */
using Rca.Physical;
using Sollania.Contracts;
using Sollania.Contracts.Commands;
using Sollania.Contracts.Lifecycle;
using Sollania.Contracts.Snapshots;
using Sollania.Contracts.Zonal;
using Sollania.Engine.Simulation;
using Sollania.Engine.Simulation.Zonal;
using Sollania.Engine.Simulation.Zonal.AirGasNetwork;
using Sollania.Engine.Simulation.Zonal.Combustion;
using Sollania.Engine.Simulation.Zonal.Feedwater;
using Sollania.Engine.Simulation.Zonal.Recovery;
using Sollania.Engine.Simulation.Zonal.SteamPath;
using Sollania.Engine.Time;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;

namespace Sollania.Engine.Hosting;

public sealed partial class SimulationEngine
{
    /// <summary>
    /// Validates one numeric command and, only when every check passes, writes it into target. The
    /// checks run in order: value must be finite, then inside the per-actuator range, then not in
    /// the fan dead band. On any failure, error is set, false is returned and target is left
    /// untouched.
    /// </summary>
    private bool TryApplyActuator(EngineActuatorCommands target, EngineActuatorId id, double value, out string? error)
    {
        error = null;
        if (!double.IsFinite(value))
        {
            error = $"{id} must be finite.";
            return false;
        }

        // Upper bounds come from the active zonal configuration, so they follow configuration
        // changes. Openings and the valve overrides are fixed to 0..1, and moisture is fixed to
        // 0..0.95. Unlisted ids get the empty range (0, -1), which any finite value fails.
        var (minimum, maximum) = id switch
        {
            EngineActuatorId.FuelFlowBase => (0d, _activeZonalConfiguration.Combustion.BaseFuel.MaximumMassFlowKgPerSecond),
            EngineActuatorId.FuelFlowAssist => (0d, _activeZonalConfiguration.Combustion.AssistFuel.MaximumMassFlowKgPerSecond),
            EngineActuatorId.SteamValveOpening => (0d, 1d),
            EngineActuatorId.WaterFeed => (0d, _activeZonalConfiguration.Operational.Feedwater.MaximumCommandMassFlowKgPerSecond),
            EngineActuatorId.WaterPurge => (0d, _activeZonalConfiguration.AuxiliaryEquipment.BlowdownValveMaximumMassFlowKgPerSecond),
            EngineActuatorId.BagasseAirDamperOpening or EngineActuatorId.GasAirDamperOpening => (0d, 1d),
            EngineActuatorId.ForcedDraftSpeed => (0d, _activeZonalConfiguration.AirGas.ForcedDraft.MaximumSpeedRatio),
            EngineActuatorId.InducedDraftSpeed => (0d, _activeZonalConfiguration.AirGas.InducedDraft.MaximumSpeedRatio),
            EngineActuatorId.FuelMoistureFraction => (0d, 0.95d),
            EngineActuatorId.SafetyValveOverride => (0d, 1d),
            EngineActuatorId.SuperheaterSafetyValveOverride => (0d, 1d),
            _ => (0d, -1d)
        };

        if (value < minimum || value > maximum)
        {
            // The kg/s suffix is appended only for the two fuel-flow actuators; other messages
            // show bare numbers.
            error = $"{id} must be between {minimum.ToString("R")} and {maximum.ToString("R")}{(id is EngineActuatorId.FuelFlowBase or EngineActuatorId.FuelFlowAssist ? " kg/s" : string.Empty)}.";
            return false;
        }

        // Only the two fans have a minimum running speed; every other actuator gets 0 here, so the
        // next check can never reject it.
        var minimumRunningSpeed = id switch
        {
            EngineActuatorId.ForcedDraftSpeed => _activeZonalConfiguration.AirGas.ForcedDraft.MinimumRunningSpeedRatio,
            EngineActuatorId.InducedDraftSpeed => _activeZonalConfiguration.AirGas.InducedDraft.MinimumRunningSpeedRatio,
            _ => 0d
        };
        // Zero is accepted as "stopped". A positive value below the running minimum is rejected;
        // for example, with a minimum of 0.3, the values 0 and 0.3 pass but 0.2 fails.
        if (value > 0d && value < minimumRunningSpeed)
        {
            error = $"{id} must be stopped (0) or at least {minimumRunningSpeed:R}.";
            return false;
        }

        switch (id)
        {
            case EngineActuatorId.FuelFlowBase: target.FuelFlowBase = value; break;
            case EngineActuatorId.FuelFlowAssist: target.FuelFlowAssist = value; break;
            case EngineActuatorId.SteamValveOpening: target.SteamValve = value; break;
            case EngineActuatorId.WaterFeed: target.WaterFeed = value; break;
            case EngineActuatorId.WaterPurge: target.WaterPurge = value; break;
            case EngineActuatorId.BagasseAirDamperOpening: target.BagasseAirDamper = value; break;
            case EngineActuatorId.GasAirDamperOpening: target.GasAirDamper = value; break;
            case EngineActuatorId.ForcedDraftSpeed: target.ForcedDraftSpeed = value; break;
            case EngineActuatorId.InducedDraftSpeed: target.InducedDraftSpeed = value; break;
            case EngineActuatorId.FuelMoistureFraction: target.FuelMoistureFraction = value; break;
            // The override flags are booleans, so any value from 0.5 to 1 switches the override on
            // and anything lower switches it off.
            case EngineActuatorId.SafetyValveOverride: target.SafetyValveOverride = value >= 0.5; break;
            case EngineActuatorId.SuperheaterSafetyValveOverride: target.SuperheaterSafetyValveOverride = value >= 0.5; break;
            default: error = $"Unknown actuator '{id}'."; return false;
        }

        return true;
    }

    /// <summary>
    /// Returns null when a manual write is allowed, otherwise the reason it is refused. Interlock
    /// checks come first and block only positive requests, so commanding 0 (shutting fuel or purge
    /// off) is still allowed while paused or interlocked.
    /// </summary>
    private string? ValidateActuatorAuthority(EngineActuatorId id, double requestedValue)
    {
        switch (id)
        {
            case EngineActuatorId.FuelFlowBase:
                if (requestedValue > 0d && _flameout.RecoveryPaused)
                {
                    return "Restore a valid air/gas operating point and resume before commanding fuel to relight.";
                }

                break;
            case EngineActuatorId.FuelFlowAssist:
                if (requestedValue > 0d && _flameout.RecoveryPaused)
                {
                    return "Restore a valid air/gas operating point and resume before commanding fuel to relight.";
                }

                break;
            case EngineActuatorId.WaterPurge:
                if (requestedValue > 0d && _lowWaterPurgeInterlock)
                {
                    return "Water purge is blocked by the low-water interlock.";
                }

                break;
        }

        // Ownership checks against the active control modes. The pressure PID owns only one fuel
        // channel: assist fuel when co-firing is enabled, otherwise base fuel. The other channel
        // stays manually writable while the PID runs.
        return id switch
        {
            EngineActuatorId.FuelFlowBase when _controlModes.PressurePidEnabled && !_activeConfiguration.Burner.CoFiringEnabled => "Base fuel flow is controlled by the pressure PID.",
            EngineActuatorId.FuelFlowAssist when _controlModes.PressurePidEnabled && _activeConfiguration.Burner.CoFiringEnabled => "Assist fuel flow is controlled by the pressure PID.",
            EngineActuatorId.SteamValveOpening when _controlModes.AutomaticConsumptionEnabled => "Steam valve opening is controlled by automatic consumption.",
            EngineActuatorId.WaterFeed when _controlModes.WaterPidEnabled => "Water feed is controlled by the water level PID.",
            EngineActuatorId.WaterPurge when _controlModes.TdsPidEnabled => "Water purge is controlled by the TDS PID.",
            EngineActuatorId.BagasseAirDamperOpening or EngineActuatorId.GasAirDamperOpening when _controlModes.AirGasAutomaticEnabled => "Air dampers are controlled automatically.",
            EngineActuatorId.ForcedDraftSpeed or EngineActuatorId.InducedDraftSpeed when _controlModes.FanSpeedAutomaticEnabled => "Fan speeds are controlled automatically.",
            EngineActuatorId.FuelMoistureFraction when _controlModes.AutomaticMoistureEnabled => "Fuel moisture is controlled by automatic moisture.",
            _ => null
        };
    }

    /// <summary>
    /// Pushes the ActivitySim limits from the active configuration into both automatic scenarios;
    /// the scenarios keep whatever else they hold.
    /// </summary>
    private void ConfigureAutomaticScenarios()
    {
        var activity = _activeConfiguration.ActivitySim;
        _consumptionScenario.ApplyConfiguration(
            activity.ConsumptionMinVal,
            activity.ConsumptionMaxVal,
            activity.ConsumptionMinSeg,
            activity.ConsumptionMaxSeg);
        _moistureScenario.ApplyConfiguration(
            activity.MoistureMinVal,
            activity.MoistureMaxVal,
            activity.MoistureMinSeg,
            activity.MoistureMaxSeg);
    }

    private void StopAutomaticScenarios()
    {
        _consumptionScenario.Stop();
        _moistureScenario.Stop();
    }

    /// <summary>
    /// Seeds the pressure PID from the fuel channel it will drive, chosen by the same co-firing
    /// rule as ValidateActuatorAuthority. The current command is normalised to a 0..1 demand. For
    /// example, a 0.5 kg/s command against a 2 kg/s maximum gives 0.25, and a zero maximum gives 0
    /// instead of dividing.
    /// </summary>
    private void ConfigurePressureControllerForZonalActuator()
    {
        var availableFuel = _activeConfiguration.Burner.CoFiringEnabled
            ? _activeZonalConfiguration.Combustion.AssistFuel.MaximumMassFlowKgPerSecond
            : _activeZonalConfiguration.Combustion.BaseFuel.MaximumMassFlowKgPerSecond;
        var selectedFuel = _activeConfiguration.Burner.CoFiringEnabled ? _actuators.FuelFlowAssist : _actuators.FuelFlowBase;
        var currentDemand = availableFuel > 0d ? Math.Clamp(selectedFuel / availableFuel, 0d, 1d) : 0d;
        // The bias keeps the raw kg/s command, while the controller output itself is limited to
        // the normalised 0..1 range set below.
        _plant.PidPBias = selectedFuel;
        _plant.pressurePid.OutMin = 0d;
        _plant.pressurePid.OutMax = 1d;
        _plant.pressurePid.AntiWindup = AntiWindupMode.Conditional;
        // Reset receives the current demand, so the controller's starting point matches the fuel
        // already being commanded.
        _plant.pressurePid.Reset(currentDemand);
    }

    private EngineActuatorCommands CreateDefaultActuatorCommands()
    {
        // Only moisture is given a value here, taken from the configured fuel moisture; every
        // other command keeps its type default.
        return new EngineActuatorCommands
        {
            FuelMoistureFraction = _activeConfiguration.Fuel.Moisture_wb
        };
    }

    private EngineControlModes CreateDefaultControlModes()
    {
        // The TDS PID follows the configuration, air/gas and fan automatics start on, and the
        // remaining modes keep their defaults.
        return new EngineControlModes
        {
            TdsPidEnabled = _activeConfiguration.Tds.Pid,
            AirGasAutomaticEnabled = true,
            FanSpeedAutomaticEnabled = true
        };
    }

    private void CaptureCurrentPressureAsSetpoint()
    {
        // The atmospheric value divided by 100 acts as a floor. A drum pressure below it cannot
        // make the captured setpoint lower.
        var referenceKpaG = _activeZonalConfiguration.Environment.AtmosphericPressureKpaAbsolute / 100d;
        // For example, an inventory pressure of 800 with an atmospheric value of 101.325 gives
        // max(8.0, 1.01325) = 8.0.
        var pressureKpaG = Math.Max(_lastZonalStep.SteamWater.Inventory.StateAfter.PressureKpaAbsolute / 100d, referenceKpaG);
        _plant.CurPressure = pressureKpaG;
        _plant.PidPTargetCmd = pressureKpaG;
        _plant.PidPTarget = pressureKpaG;
        // Clearing the flag marks the setpoint as captured rather than commanded, so a later cold
        // start captures again instead of keeping it.
        _pressureSetpointExplicitlyCommanded = false;
    }

    /// <summary>
    /// Chooses among three cases. With the PID on and an operator-commanded setpoint, only the
    /// internal target is refreshed from the current pressure and the commanded value is kept. With
    /// the PID on and no commanded setpoint, the current pressure is captured. With the PID off,
    /// both targets fall back to the atmospheric reference.
    /// </summary>
    private void InitializePressureSetpointForColdStart()
    {
        if (_controlModes.PressurePidEnabled && _pressureSetpointExplicitlyCommanded)
        {
            var referenceKpaG = _activeZonalConfiguration.Environment.AtmosphericPressureKpaAbsolute / 100d;
            _plant.PidPTarget = Math.Max(_lastZonalStep.SteamWater.Inventory.StateAfter.PressureKpaAbsolute / 100d, referenceKpaG);
        }
        else if (_controlModes.PressurePidEnabled)
        {
            CaptureCurrentPressureAsSetpoint();
        }
        else
        {
            ResetPressureSetpoint();
        }
    }

    private void ResetPressureSetpoint()
    {
        var referenceKpaG = _activeZonalConfiguration.Environment.AtmosphericPressureKpaAbsolute / 100d;
        _plant.PidPTargetCmd = referenceKpaG;
        _plant.PidPTarget = referenceKpaG;
        _pressureSetpointExplicitlyCommanded = false;
    }

    /// <summary>
    /// Only effects that carry a value overwrite the matching actuator command; absent values leave
    /// the current command alone. The revision is bumped once per call if anything changed,
    /// regardless of how many commands were written.
    /// </summary>
    private void ApplyPlantEffects(OperationalControlEffects effects)
    {
        var actuatorCommandsChanged = false;
        if (effects.BaseFuelCommandKgPerSecond.HasValue)
        {
            _actuators.FuelFlowBase = effects.BaseFuelCommandKgPerSecond.Value;
            actuatorCommandsChanged = true;
        }

        if (effects.AssistFuelCommandKgPerSecond.HasValue)
        {
            _actuators.FuelFlowAssist = effects.AssistFuelCommandKgPerSecond.Value;
            actuatorCommandsChanged = true;
        }

        if (effects.WaterFeedCommand.HasValue)
        {
            _actuators.WaterFeed = effects.WaterFeedCommand.Value;
            actuatorCommandsChanged = true;
        }

        if (effects.WaterPurgeCommand.HasValue)
        {
            _actuators.WaterPurge = effects.WaterPurgeCommand.Value;
            actuatorCommandsChanged = true;
        }

        // Disabling TDS control is mirrored in the active configuration, the plant's simulation
        // configuration, the TDS block and the mode record, so none of them can re-enable it on
        // its own.
        if (effects.DisableTdsPid)
        {
            var tdsPidWasEnabled = _controlModes.TdsPidEnabled;
            _activeConfiguration.Tds.Pid = false;
            _plant.confForSim.Tds.Pid = false;
            _plant.tds.AutoEnabled = false;
            _controlModes = _controlModes with { TdsPidEnabled = false };
            // The low-water interlock is latched here and is not cleared anywhere in this method.
            _lowWaterPurgeInterlock = true;
            // Turning off a PID that was already off changes no command ownership, so the revision
            // is bumped only when the PID was actually running.
            if (tdsPidWasEnabled)
            {
                actuatorCommandsChanged = true;
            }
        }

        if (actuatorCommandsChanged)
        {
            _actuatorRevision++;
        }
    }

    /// <summary>
    /// Builds the next logical state from the latest zonal step and plant values. Each change from
    /// the previous state is published, and then the new state replaces the old one.
    /// </summary>
    private void EvaluateLogicalState()
    {
        var recovery = _lastZonalStep.RecoveryAndStack.HeatRecovery;
        var economizer = recovery.Economizer;
        var airPreheater = recovery.AirPreheater;
        var alarms = _activeZonalConfiguration.Operational.Alarms;
        // The gauge-style pressure subtracts the atmospheric value divided by 100 from CurPressure
        // and is clamped at 0 before it is compared with the alarm limits.
        var desiredPressureGaugeKpa = Math.Max(0d, _plant.CurPressure - (_activeZonalConfiguration.Environment.AtmosphericPressureKpaAbsolute / 100d));
        // The level is multiplied by 1000 so it can be compared with the millimetre alarm limits
        // in the general configuration.
        var drumLevelMillimetre = _plant.domeModel.LevelTrue * 1000d;
        // The four margin alarms receive their own previous value so that
        // EvaluateLowTemperatureMarginAlarm can apply hysteresis. A section counts as observable
        // only when it is enabled and carries flow.
        var nextState = new EngineLogicalState
        {
            WaterLevelOutsideOperatingRange = drumLevelMillimetre < _activeConfiguration.General.WaterLevelAlarmMin ||
                                              drumLevelMillimetre > _activeConfiguration.General.WaterLevelAlarmMax,
            LowWaterPurgeInterlock = _lowWaterPurgeInterlock,
            Flameout = _flameout.BaseFuel || _flameout.AssistFuel,
            TdsHigh = _plant.TdsHighAlarm,
            TdsLow = _plant.TdsLowAlarm,
            PressureOutsideOperatingRange = desiredPressureGaugeKpa < _activeConfiguration.General.PressureAlarmMin ||
                                            desiredPressureGaugeKpa > _activeConfiguration.General.PressureAlarmMax,
            SafetyValveOpen = _plant.SafetyValveOpen,
            SuperheaterSafetyValveOpen = _lastZonalStep.SteamPath.SuperheaterSafety.StateAfter.EffectiveValveOpen,
            SteamQualityLow = !_plant.CurOutletQuality.HasValue || _plant.CurOutletQuality.Value < 0.98d,
            EconomizerLowSubcooling = EvaluateLowTemperatureMarginAlarm(
                economizer.IsEnabled && economizer.FeedwaterIn.MassFlowKgPerSecond > 0d,
                economizer.FeedwaterIn.SaturationTemperatureKelvin - economizer.FeedwaterOut.TemperatureKelvin,
                alarms.EconomizerLowSubcoolingAlarmKelvin,
                alarms.TemperatureAlarmHysteresisKelvin,
                _logicalState.EconomizerLowSubcooling),
            EconomizerTemperatureRiseLow = EvaluateLowTemperatureMarginAlarm(
                economizer.IsEnabled && economizer.FeedwaterIn.MassFlowKgPerSecond > 0d,
                economizer.FeedwaterOut.TemperatureKelvin - economizer.FeedwaterIn.TemperatureKelvin,
                alarms.EconomizerMinimumTemperatureRiseAlarmKelvin,
                alarms.TemperatureAlarmHysteresisKelvin,
                _logicalState.EconomizerTemperatureRiseLow),
            AirPreheaterTemperatureRiseLow = EvaluateLowTemperatureMarginAlarm(
                airPreheater.IsEnabled && airPreheater.AirIn.MassFlowKgPerSecond > 0d,
                airPreheater.AirOut.TemperatureKelvin - airPreheater.AirIn.TemperatureKelvin,
                alarms.AirPreheaterMinimumTemperatureRiseAlarmKelvin,
                alarms.TemperatureAlarmHysteresisKelvin,
                _logicalState.AirPreheaterTemperatureRiseLow),
            SuperheaterApproachLow = EvaluateLowTemperatureMarginAlarm(
                SteamStreamSnapshot.IsMaterialFlowObservable(_lastZonalStep.SteamPath.SuperheaterTrain.Final.SteamOut.MassFlowKgPerSecond),
                _plant.SH_ToutC - _plant.CurTemperature,
                alarms.SuperheaterLowSuperheatAlarmKelvin,
                alarms.TemperatureAlarmHysteresisKelvin,
                _logicalState.SuperheaterApproachLow)
        };
        // A pending reset makes the low-temperature alarm start from its default state instead of
        // carrying the previous one forward.
        var initialLowTemperatureState = _resetLowTemperatureAlarm
            ? default(LowTemperatureAlarmState)
            : _logicalState.LowTemperature;
        nextState = nextState with { LowTemperature = initialLowTemperatureState.Evaluate(
            alarms,
            economizer.IsEnabled, economizer.GasOut.TemperatureKelvin,
            airPreheater.IsEnabled, airPreheater.GasOut.TemperatureKelvin,
            _lastZonalStep.RecoveryAndStack.Stack.GasOut.TemperatureKelvin) };

        // All transitions are published before _logicalState is overwritten, because each
        // comparison needs the old value.
        PublishLogicalTransition(EngineLogicalSignalId.WaterLevelOutsideOperatingRange, _logicalState.WaterLevelOutsideOperatingRange, nextState.WaterLevelOutsideOperatingRange);
        PublishLogicalTransition(EngineLogicalSignalId.LowWaterPurgeInterlock, _logicalState.LowWaterPurgeInterlock, nextState.LowWaterPurgeInterlock);
        PublishLogicalTransition(EngineLogicalSignalId.Flameout, _logicalState.Flameout, nextState.Flameout);
        PublishLogicalTransition(EngineLogicalSignalId.TdsHigh, _logicalState.TdsHigh, nextState.TdsHigh);
        PublishLogicalTransition(EngineLogicalSignalId.TdsLow, _logicalState.TdsLow, nextState.TdsLow);
        PublishLogicalTransition(EngineLogicalSignalId.PressureOutsideOperatingRange, _logicalState.PressureOutsideOperatingRange, nextState.PressureOutsideOperatingRange);
        PublishLogicalTransition(EngineLogicalSignalId.SafetyValveOpen, _logicalState.SafetyValveOpen, nextState.SafetyValveOpen);
        PublishLogicalTransition(EngineLogicalSignalId.SuperheaterSafetyValveOpen, _logicalState.SuperheaterSafetyValveOpen, nextState.SuperheaterSafetyValveOpen);
        PublishLogicalTransition(EngineLogicalSignalId.SteamQualityLow, _logicalState.SteamQualityLow, nextState.SteamQualityLow);
        PublishLogicalTransition(EngineLogicalSignalId.EconomizerLowSubcooling, _logicalState.EconomizerLowSubcooling, nextState.EconomizerLowSubcooling);
        PublishLogicalTransition(EngineLogicalSignalId.EconomizerTemperatureRiseLow, _logicalState.EconomizerTemperatureRiseLow, nextState.EconomizerTemperatureRiseLow);
        PublishLogicalTransition(EngineLogicalSignalId.AirPreheaterTemperatureRiseLow, _logicalState.AirPreheaterTemperatureRiseLow, nextState.AirPreheaterTemperatureRiseLow);
        PublishLogicalTransition(EngineLogicalSignalId.SuperheaterApproachLow, _logicalState.SuperheaterApproachLow, nextState.SuperheaterApproachLow);
        PublishLogicalTransition(EngineLogicalSignalId.LowTemperature, _logicalState.LowTemperature.IsActive, nextState.LowTemperature.IsActive);

        _logicalState = nextState;
        // The reset request lasts only one evaluation.
        _resetLowTemperatureAlarm = false;
    }

    /// <summary>
    /// Margin alarm with hysteresis. It is off whenever the measurement is unobservable or any
    /// input is non-finite, even if it was active before. For example, with a threshold of 5 K and
    /// hysteresis of 2 K, an inactive alarm trips at a margin of 4.9. Once active, it stays on
    /// until the margin exceeds 7.
    /// </summary>
    internal static bool EvaluateLowTemperatureMarginAlarm(
        bool isObservable,
        double marginKelvin,
        double alarmThresholdKelvin,
        double hysteresisKelvin,
        bool wasActive)
    {
        if (!isObservable || !double.IsFinite(marginKelvin) ||
            !double.IsFinite(alarmThresholdKelvin) || !double.IsFinite(hysteresisKelvin))
        {
            return false;
        }

        return wasActive
            ? marginKelvin <= alarmThresholdKelvin + hysteresisKelvin
            : marginKelvin < alarmThresholdKelvin;
    }

    private void PublishLogicalTransition(
        EngineLogicalSignalId signalId,
        bool previous,
        bool current)
    {
        // Unchanged signals are not journalled, so the queue holds only edges.
        if (previous == current)
        {
            return;
        }

        // The sequence is pre-incremented, so numbering starts at 1 and keeps rising even after
        // old entries are trimmed.
        _logicalTransitions.Enqueue(new EngineLogicalTransitionSnapshot
        {
            Sequence = ++_logicalTransitionSequence,
            StepIndex = _clock.StepIndex,
            SimulationTimeSeconds = _clock.SimulationTimeSeconds,
            SignalId = signalId,
            IsActive = current
        });
        // The oldest entries are dropped first, keeping at most LogicalTransitionJournalCapacity
        // transitions.
        while (_logicalTransitions.Count > LogicalTransitionJournalCapacity)
        {
            _logicalTransitions.Dequeue();
        }
    }

    /// <summary>
    /// Checks only the lower alarm limit, using the same metre-to-millimetre conversion as
    /// EvaluateLogicalState.
    /// </summary>
    private bool IsWaterLevelLow()
    {
        double levelMm = _plant.domeModel.LevelTrue * 1000;

        return levelMm < _activeConfiguration.General.WaterLevelAlarmMin;
    }

    /// <summary>
    /// Builds a fresh runtime and an initial step with no fuel, no feedwater supply or blowdown,
    /// and combustion air at ambient temperature. Excess air is set to the configured minimum.
    /// </summary>
    private static (ZonalPlantRuntime Plant, ZonalPlantStepResult Step) CreateColdZonalPlant(ZonalPlantConfiguration configuration)
    {
        var runtime = new ZonalPlantRuntime(configuration);
        var ambient = configuration.Environment.AmbientTemperatureKelvin;
        var ambientInput = new ZonalPlantStepInput
        {
            BaseFuelMassFlowKgPerSecond = 0d,
            AssistFuelMassFlowKgPerSecond = 0d,
            BaseFuelExcessAirRatio = configuration.Combustion.MinimumExcessAirRatio,
            AssistFuelExcessAirRatio = configuration.Combustion.MinimumExcessAirRatio,
            WaterSupply = new FeedwaterSupplyDemand(false, 0d, false, 0d),
            UseFiniteFeedwaterTank = true,
            RequestedBlowdownMassFlowKgPerSecond = 0d,
            CombustionAirInletTemperatureKelvin = ambient,
            FactoryBoundaryPressureKpaAbsolute = configuration.SteamOutletSystem.FactoryLine.SinkPressureKpaAbsolute
        };
        // The air/gas network is evaluated with all four actuator positions at 0, at the
        // atmospheric pressure multiplied by 1000.
        var airGasEvaluation = runtime.EvaluateAirGas(
            ambientInput,
            AirGasConfigurationAdapter.Parameters(configuration),
            AirGasConfigurationAdapter.Coupling(configuration.AirGas),
            new AirGasActuatorPositions(0d, 0d, 0d, 0d),
            1000d * configuration.Environment.AtmosphericPressureKpaAbsolute,
            null);
        // An unusable evaluation aborts construction and carries the evaluation's diagnostic text.
        if (!airGasEvaluation.IsUsable)
        {
            throw new InvalidOperationException(airGasEvaluation.Diagnostic);
        }

        // Committing writes the candidate into the runtime, so the runtime and the returned step
        // start from the same air/gas state.
        var committedAirGas = airGasEvaluation.Candidate.Commit(runtime);
        var initial = committedAirGas.Plant with
        {
            DirectBoilerEfficiency = runtime.ResetDirectBoilerEfficiencyWindow()
        };
        return (runtime, initial);
    }
}
