/*
 * Handles the engine commands that change lifecycle, actuators, control modes, controller
 * setpoints and zonal configuration. Each handler takes the command envelope and sequence number
 * and ends in Apply or in Reject/InvalidTransition. So a command either changes state and reports
 * the affected items, or leaves state as it was and returns an error code. Batch handlers build a
 * candidate value, check every item and commit only after all pass, so a failure part-way leaves
 * the live actuators or modes unchanged. Both mode handlers run ValidateControlModeAuthority, then
 * ValidateControlModes, then CommitControlModes, which performs the side effects of switching each
 * mode on or off.
 */
namespace Sollania.Engine.Hosting;

using System.Collections.Immutable;
using System.Threading.Channels;
using Sollania.Contracts.Commands;
using Sollania.Contracts.Lifecycle;
using Sollania.Contracts.Snapshots;
using Sollania.Contracts.Zonal;
using Sollania.Engine.Simulation.Zonal;
using Sollania.Engine.Simulation.Zonal.AirGasNetwork;
using Sollania.Engine.Time;
using Sollania.Engine.Validation;

public sealed partial class SimulationEngine
{
    /// <summary>
    /// Running and Paused are rejected, and Stopped triggers a full cold rebuild. Any other
    /// lifecycle state falls through to the common tail and becomes Running with its current
    /// physical state.
    /// </summary>
    private EngineCommandApplication Start(EngineCommandEnvelope envelope, long sequence)
    {
        if (_lifecycle == EngineLifecycleState.Running) return InvalidTransition(envelope, sequence, "The simulation is already running.");
        if (_lifecycle == EngineLifecycleState.Paused) return InvalidTransition(envelope, sequence, "Use Resume to continue a paused simulation.");
        if (_lifecycle == EngineLifecycleState.Stopped)
        {
            // Only a stopped simulation is rebuilt from cold. A Ready start skips this block and
            // keeps its current state.
            _plant.ApplyConfiguration(_activeConfiguration, reconcileDynamicState: false);
            // The configuration is applied with reconcileDynamicState false, and the cold reset
            // that follows sets the dynamic state, seeded with the current water-feed actuator
            // command.
            _plant.ResetColdStart(_actuators.WaterFeed);
            (_zonalPlant, _lastZonalStep) = CreateColdZonalPlant(_activeZonalConfiguration);
            _initialDrumSolidsPending = true;
            _steamDeliverySolids = new SteamDeliverySolidsSnapshot();
            _airGasControl = AirGasControlState.Cold;
            _flameout = new FlameoutState(false, false, 0, "", false);
            _bagasseAirDemand = _gasAirDemand = _baseFuelRequested = _assistFuelRequested = _baseFuelLimited = _assistFuelLimited = 0;
            _airGasParameters = null;
            _resetLowTemperatureAlarm = true;
            // Projection runs only after the zonal plant and all the derived air/gas and fuel
            // fields have been reset, so projected values come from the fresh cold step.
            ProjectZonalState(_lastZonalStep);
            InitializePressureSetpointForColdStart();
            _clock.Reset();
            ResetAttemperator();
        }
        // Every accepted start clears the fault, including a start from Ready.
        _fault = null;
        _lifecycle = EngineLifecycleState.Running;
        // The pacing deadline is reset on every entry to Running, here and in Resume, so pacing
        // counts from this transition.
        _clock.ResetPacingDeadline();
        return Apply(envelope, sequence, "Simulation started.", ["Lifecycle"]);
    }
    private EngineCommandApplication Pause(EngineCommandEnvelope envelope, long sequence)
    {
        // Only Running can be paused, so a second Pause or a Pause before Start gets
        // InvalidTransition.
        if (_lifecycle != EngineLifecycleState.Running) return InvalidTransition(envelope, sequence, "Only a running simulation can be paused.");
        _lifecycle = EngineLifecycleState.Paused;
        return Apply(envelope, sequence, "Simulation paused.", ["Lifecycle"]);
    }
    private EngineCommandApplication Resume(EngineCommandEnvelope envelope, long sequence)
    {
        if (_lifecycle != EngineLifecycleState.Paused) return InvalidTransition(envelope, sequence, "Only a paused simulation can be resumed.");
        // Resume is blocked only when flameout recovery is paused and both air/gas automatic and
        // fan-speed automatic are on. Switching either mode off lets Resume proceed.
        if (_flameout.RecoveryPaused && _controlModes.AirGasAutomaticEnabled && _controlModes.FanSpeedAutomaticEnabled)
            return InvalidTransition(envelope, sequence, "Air/gas recovery requires manual correction: switch SPD off for fan speeds and/or Air-Fuel CTR off for dampers, correct the air controls, then resume.");
        _lifecycle = EngineLifecycleState.Running;
        _clock.ResetPacingDeadline();
        return Apply(envelope, sequence, "Simulation resumed.", ["Lifecycle"]);
    }
    private EngineCommandApplication Stop(EngineCommandEnvelope envelope, long sequence)
    {
        // Stop is accepted from any state without a transition check. It resets actuators, control
        // modes, the pressure setpoint and scenarios, but leaves the plant, zonal plant and clock
        // as they are. The cold rebuild happens on the next Start.
        _lifecycle = EngineLifecycleState.Stopped;
        DisableAttemperator();
        _actuators = CreateDefaultActuatorCommands();
        _controlModes = CreateDefaultControlModes();
        ResetPressureSetpoint();
        StopAutomaticScenarios();
        // The revision is bumped because the actuator commands were replaced with defaults.
        _actuatorRevision++;
        return Apply(envelope, sequence, "Simulation stopped; physical state was preserved.", ["Lifecycle"]);
    }
    private EngineCommandApplication AcknowledgeFault(EngineCommandEnvelope envelope, long sequence)
    {
        // Acknowledging leaves _fault set. In this class a fault is cleared on Start.
        if (_fault == null) return Reject(envelope, sequence, EngineCommandErrorCode.InvalidTransition, "There is no active fault.");
        return Apply(envelope, sequence, "Fault acknowledged; reset remains required.", ["Fault"]);
    }
    private EngineCommandApplication RequestDiagnostics(EngineCommandEnvelope envelope, long sequence)
    {
        // Only a flag is set here; no snapshot is built in this handler.
        _diagnosticsRequested = true;
        return Apply(envelope, sequence, "Diagnostic snapshot requested.", ["DiagnosticState"]);
    }
    private EngineCommandApplication SetActuator(EngineCommandEnvelope envelope, long sequence, SetActuatorCommand command)
    {
        // Authority is checked before the value, so a command that is both unauthorized and out of
        // range reports AuthorityConflict.
        var authorityError = ValidateActuatorAuthority(command.ActuatorId, command.Value);
        if (authorityError != null) return Reject(envelope, sequence, EngineCommandErrorCode.AuthorityConflict, authorityError);
        if (!TryApplyActuator(_actuators, command.ActuatorId, command.Value, out var error))
            return Reject(envelope, sequence, EngineCommandErrorCode.InvalidValue, error);
        _actuatorRevision++;
        return Apply(envelope, sequence, "Actuator command applied.", [command.ActuatorId.ToString()]);
    }
    private EngineCommandApplication SetActuators(EngineCommandEnvelope envelope, long sequence, SetActuatorsBatchCommand command)
    {
        // An empty batch is rejected rather than treated as a no-op, so it never bumps the
        // revision.
        if (command.Values.IsEmpty) return Reject(envelope, sequence, EngineCommandErrorCode.InvalidValue, "Actuator batch is empty.");
        // Duplicates are found by comparing the distinct id count with the item count. For
        // example, three items with two sharing an id give 2 against 3 and are rejected.
        if (command.Values.Select(value => value.ActuatorId).Distinct().Count() != command.Values.Length)
            return Reject(envelope, sequence, EngineCommandErrorCode.DuplicateActuator, "Actuator batch contains duplicates.");
        // Items are applied to a copy. An error on any item returns before the assignment below,
        // so the live actuators never hold a half-applied batch.
        var candidate = _actuators with { };
        foreach (var item in command.Values)
        {
            var authorityError = ValidateActuatorAuthority(item.ActuatorId, item.Value);
            if (authorityError != null) return Reject(envelope, sequence, EngineCommandErrorCode.AuthorityConflict, authorityError);
            if (!TryApplyActuator(candidate, item.ActuatorId, item.Value, out var error))
                return Reject(envelope, sequence, EngineCommandErrorCode.InvalidValue, error);
        }
        _actuators = candidate;
        _actuatorRevision++;
        // The affected list names every actuator in the batch, in command order.
        return Apply(envelope, sequence, "Actuator batch applied atomically.", command.Values.Select(value => value.ActuatorId.ToString()).ToArray());
    }
    private EngineCommandApplication SetControlMode(EngineCommandEnvelope envelope, long sequence, SetControlModeCommand command)
    {
        // Numeric values outside the enum are rejected here. The discard arm below only returns
        // the current modes unchanged.
        if (!Enum.IsDefined(command.ControlModeId))
            return Reject(envelope, sequence, EngineCommandErrorCode.InvalidValue, "Unknown control mode.");
        var candidate = command.ControlModeId switch
        {
            EngineControlModeId.WaterLevelPid        => _controlModes with { WaterPidEnabled = command.Enabled },
            EngineControlModeId.PressurePid     => _controlModes with { PressurePidEnabled = command.Enabled },
            EngineControlModeId.TdsPid          => _controlModes with { TdsPidEnabled = command.Enabled },
            EngineControlModeId.AirGasAutomatic          => _controlModes with { AirGasAutomaticEnabled = command.Enabled },
            EngineControlModeId.FanSpeedAutomatic        => _controlModes with { FanSpeedAutomaticEnabled = command.Enabled },
            EngineControlModeId.OxygenTrim      => _controlModes with { OxygenTrimEnabled = command.Enabled },
            EngineControlModeId.AutomaticConsumption  => _controlModes with { AutomaticConsumptionEnabled = command.Enabled },
            EngineControlModeId.AutomaticMoisture     => _controlModes with { AutomaticMoistureEnabled = command.Enabled },
            _                                   => _controlModes
        };
        // Authority is checked before capacity limits, so an interlock or trip reports
        // AuthorityConflict even when a capacity check would also fail.
        var authorityError = ValidateControlModeAuthority(candidate);
        if (authorityError != null) return Reject(envelope, sequence, EngineCommandErrorCode.AuthorityConflict, authorityError);
        // Capacity and coupling rules are checked against the whole candidate, not only the
        // changed mode.
        var modeError = ValidateControlModes(candidate);
        if (modeError != null) return Reject(envelope, sequence, EngineCommandErrorCode.InvalidValue, modeError);
        CommitControlModes(candidate);
        return Apply(envelope, sequence, "Control mode applied.", [command.ControlModeId.ToString()]);
    }
    private EngineCommandApplication SetControlModes(EngineCommandEnvelope envelope, long sequence, SetControlModesBatchCommand command)
    {
        // A batch with no modes is still accepted when it carries a setpoint, so it can deliver a
        // setpoint alone.
        if (command.Modes.IsEmpty && !command.Setpoint.HasValue) return Reject(envelope, sequence, EngineCommandErrorCode.InvalidValue, "Control mode batch is empty.");
        if (command.Modes.Any(mode => !Enum.IsDefined(mode.ControlModeId))) return Reject(envelope, sequence, EngineCommandErrorCode.InvalidValue, "Control mode batch contains an unknown mode.");
        // Duplicate modes report InvalidValue here, unlike the actuator batch, which uses
        // DuplicateActuator.
        if (command.Modes.Select(mode => mode.ControlModeId).Distinct().Count() != command.Modes.Length) return Reject(envelope, sequence, EngineCommandErrorCode.InvalidValue, "Control mode batch contains duplicates.");
        var candidate = _controlModes;
        foreach (var mode in command.Modes)
        {
            // Modes are folded in command order into successive copies. The live _controlModes is
            // not touched until CommitControlModes.
            candidate = mode.ControlModeId switch
            {
                EngineControlModeId.WaterLevelPid => candidate with { WaterPidEnabled = mode.Enabled },
                EngineControlModeId.PressurePid => candidate with { PressurePidEnabled = mode.Enabled },
                EngineControlModeId.TdsPid => candidate with { TdsPidEnabled = mode.Enabled },
                EngineControlModeId.AirGasAutomatic => candidate with { AirGasAutomaticEnabled = mode.Enabled },
                EngineControlModeId.FanSpeedAutomatic => candidate with { FanSpeedAutomaticEnabled = mode.Enabled },
                EngineControlModeId.OxygenTrim => candidate with { OxygenTrimEnabled = mode.Enabled },
                EngineControlModeId.AutomaticConsumption => candidate with { AutomaticConsumptionEnabled = mode.Enabled },
                EngineControlModeId.AutomaticMoisture => candidate with { AutomaticMoistureEnabled = mode.Enabled },
                _ => candidate
            };
        }
        var authorityError = ValidateControlModeAuthority(candidate);
        if (authorityError != null) return Reject(envelope, sequence, EngineCommandErrorCode.AuthorityConflict, authorityError);
        var modeError = ValidateControlModes(candidate);
        if (modeError != null) return Reject(envelope, sequence, EngineCommandErrorCode.InvalidValue, modeError);
        if (command.Setpoint is { } sp)
        {
            // The limit is atmospheric pressure converted from kPa to bar. For example, 101.325
            // kPa gives 1.01325 bar, so a setpoint of 0.9 is rejected.
            if (!double.IsFinite(sp.Value) || sp.SetpointId is not EngineControllerSetpointId.PressureAbsoluteBar || sp.Value < _activeZonalConfiguration.Environment.AtmosphericPressureKpaAbsolute / 100d)
                return Reject(envelope, sequence, EngineCommandErrorCode.InvalidValue, "Pressure setpoint is outside configured limits.");
            // The PID check uses the candidate, so one batch can enable pressure PID and set its
            // target together.
            if (!candidate.PressurePidEnabled) return Reject(envelope, sequence, EngineCommandErrorCode.AuthorityConflict, "Pressure setpoint was discarded because the pressure PID is disabled.");
        }
        // The setpoint is written after the commit. Any setpoint capture done when pressure PID is
        // switched on runs first, and the commanded value replaces it.
        CommitControlModes(candidate);
        if (command.Setpoint is { } pressureRequest)
        {
            _plant.PidPTargetCmd = pressureRequest.Value;
            _pressureSetpointExplicitlyCommanded = true;
        }
        // Affected items list the modes in command order, followed by the setpoint id when one was
        // applied.
        return Apply(
            envelope,
            sequence,
            "Control modes applied atomically.",
            command.Modes.Select(mode => mode.ControlModeId.ToString())
                .Concat(command.Setpoint is { } appliedSetpoint ? [appliedSetpoint.SetpointId.ToString()] : [])
                .ToArray());
    }
    /// <summary>
    /// Returns the first rule that fails, or null when the candidate is acceptable. The checks read
    /// the active configuration, so the same modes can become invalid after a configuration change.
    /// </summary>
    private string? ValidateControlModes(EngineControlModes modes)
    {
        if (modes.PressurePidEnabled)
        {
            // Pressure PID drives the assist fuel when co-firing is enabled and the base fuel
            // otherwise, so only that fuel's maximum flow counts.
            double fuelCapacity = _activeConfiguration.Burner.CoFiringEnabled
                ? _activeZonalConfiguration.Combustion.AssistFuel.MaximumMassFlowKgPerSecond
                : _activeZonalConfiguration.Combustion.BaseFuel.MaximumMassFlowKgPerSecond;
            if (fuelCapacity <= 0) return "Pressure PID requires a positive controlled fuel capacity.";
        }
        if (modes.WaterPidEnabled && _activeZonalConfiguration.Operational.Feedwater.MaximumCommandMassFlowKgPerSecond <= 0) return "Water level PID requires a feedwater-pump capacity greater than 0.";
        if (modes.TdsPidEnabled && _activeZonalConfiguration.AuxiliaryEquipment.BlowdownValveMaximumMassFlowKgPerSecond <= 0) return "TDS PID requires a blowdown-valve capacity greater than 0.";
        // Oxygen trim is only valid together with air/gas automatic in the same candidate. Turning
        // air/gas automatic off while trim stays on is rejected.
        if (modes.OxygenTrimEnabled && !modes.AirGasAutomaticEnabled) return "Oxygen trim requires coupled air control.";
        return null;
    }
    private string ValidateControlModeAuthority(EngineControlModes modes)
    {
        // Only a trip of the fuel that pressure PID would drive blocks it. With co-firing, a
        // base-fuel trip alone does not.
        bool tripped = _activeConfiguration.Burner.CoFiringEnabled ? _flameout.AssistFuel : _flameout.BaseFuel;
        if (modes.PressurePidEnabled && tripped)
            return "Relight the tripped burner with an explicit fuel command before enabling pressure PID.";
        // The interlock only blocks switching TDS PID on, by comparing with the current modes. A
        // TDS PID that is already on stays allowed.
        return modes.TdsPidEnabled && !_controlModes.TdsPidEnabled && _lowWaterPurgeInterlock
            ? "TDS PID cannot be enabled while the low-water purge interlock is active." : null;
    }
    /// <summary>
    /// Applies the side effects of each mode transition by comparing the previous and candidate
    /// modes, then stores the candidate. Callers validate the candidate first.
    /// </summary>
    private void CommitControlModes(EngineControlModes candidate)
    {
        var previous = _controlModes;
        // When fan speed leaves automatic, the manual commands take the positions automatic
        // control last reached, so the fans do not jump to stale manual values.
        if (previous.FanSpeedAutomaticEnabled && !candidate.FanSpeedAutomaticEnabled)
        {
            _actuators.ForcedDraftSpeed = _airGasControl.Forced.Position;
            _actuators.InducedDraftSpeed = _airGasControl.Induced.Position;
        }
        if (previous.AirGasAutomaticEnabled && !candidate.AirGasAutomaticEnabled)
        {
            _actuators.BagasseAirDamper = _airGasControl.Bagasse.Position;
            _actuators.GasAirDamper = _airGasControl.Gas.Position;
        }
        // A fan-mode change in either direction clears the automatic and limit flags on both fans.
        if (previous.FanSpeedAutomaticEnabled != candidate.FanSpeedAutomaticEnabled)
            _airGasControl = _airGasControl with
            {
                Forced = _airGasControl.Forced with { Automatic = false, CurveFloorActive = false, StandbyFloorActive = false, PressureCeilingActive = false },
                Induced = _airGasControl.Induced with { Automatic = false, CurveFloorActive = false, StandbyFloorActive = false, PressureCeilingActive = false }
            };
        // A change in air/gas mode in either direction also clears the damper automatic and
        // admission flags.
        if (previous.AirGasAutomaticEnabled != candidate.AirGasAutomaticEnabled)
            _airGasControl = _airGasControl with
            {
                Bagasse = _airGasControl.Bagasse with { Automatic = false, AdmissionLimited = false },
                Gas = _airGasControl.Gas with { Automatic = false, AdmissionLimited = false }
            };
        _controlModes = candidate;
        // Enabling pressure PID configures the controller and captures the current pressure as its
        // target. Disabling it resets the setpoint.
        if (!previous.PressurePidEnabled && candidate.PressurePidEnabled) { ConfigurePressureControllerForZonalActuator(); CaptureCurrentPressureAsSetpoint(); }
        else if (previous.PressurePidEnabled && !candidate.PressurePidEnabled) ResetPressureSetpoint();
        if (!previous.WaterPidEnabled && candidate.WaterPidEnabled)
        {
            // Bias and reset use the current water-feed command, so the PID output starts from it.
            // The output is clamped to the range 0 to the configured maximum feedwater flow.
            _plant.PidWBias = _actuators.WaterFeed;
            _plant.waterPid.OutMin = 0; _plant.waterPid.OutMax = _activeZonalConfiguration.Operational.Feedwater.MaximumCommandMassFlowKgPerSecond;
            _plant.waterPid.Reset(_actuators.WaterFeed);
        }
        // The TDS flag is kept in step in the active configuration, the plant's simulation
        // configuration and the TDS controller.
        if (previous.TdsPidEnabled != candidate.TdsPidEnabled) { _activeConfiguration.Tds.Pid = candidate.TdsPidEnabled; _plant.confForSim.Tds.Pid = candidate.TdsPidEnabled; _plant.tds.AutoEnabled = candidate.TdsPidEnabled; }
        // The consumption scenario starts from the current steam valve scaled by 100, so 0.35
        // starts it at 35.
        if (!previous.AutomaticConsumptionEnabled && candidate.AutomaticConsumptionEnabled) _consumptionScenario.Start(_actuators.SteamValve * 100d);
        else if (previous.AutomaticConsumptionEnabled && !candidate.AutomaticConsumptionEnabled) _consumptionScenario.Stop();
        if (!previous.AutomaticMoistureEnabled && candidate.AutomaticMoistureEnabled) _moistureScenario.Start(0);
        else if (previous.AutomaticMoistureEnabled && !candidate.AutomaticMoistureEnabled) _moistureScenario.Stop();
        // The revision is bumped on every commit, even when the candidate equals the previous
        // modes.
        _actuatorRevision++;
    }
    private EngineCommandApplication SetControllerSetpoint(EngineCommandEnvelope envelope, long sequence, SetControllerSetpointCommand command)
    {
        // Checks run in a different order from the batch. Here a disabled pressure PID rejects
        // before the range check, so a low value with PID off reports AuthorityConflict.
        if (!double.IsFinite(command.Value)) return Reject(envelope, sequence, EngineCommandErrorCode.InvalidValue, "Controller setpoint must be finite.");
        if (command.SetpointId != EngineControllerSetpointId.PressureAbsoluteBar) return Reject(envelope, sequence, EngineCommandErrorCode.InvalidValue, "Unknown controller setpoint.");
        if (!_controlModes.PressurePidEnabled)
            return Reject(envelope, sequence, EngineCommandErrorCode.AuthorityConflict, "Pressure setpoint was discarded because the pressure PID is disabled.");
        if (command.Value < _activeZonalConfiguration.Environment.AtmosphericPressureKpaAbsolute / 100d)
            return Reject(envelope, sequence, EngineCommandErrorCode.InvalidValue, "Pressure setpoint is outside configured limits.");
        _plant.PidPTargetCmd = command.Value;
        _pressureSetpointExplicitlyCommanded = true;
        _actuatorRevision++;
        return Apply(envelope, sequence, "Controller setpoint applied.", [command.SetpointId.ToString()]);
    }
    private EngineCommandApplication ReplaceZonalConfiguration(EngineCommandEnvelope envelope, long sequence, ReplaceZonalConfigurationCommand command)
    {
        var configuration = command.Configuration;
        // All validation errors are returned at once, each prefixed with its path.
        var errors = ZonalConfigurationValidator.ValidateForRuntime(configuration);
        if (!errors.IsEmpty)
            return EngineCommandApplication.Rejected(
                envelope,
                sequence,
                EngineCommandErrorCode.InvalidValue,
                "Zonal configuration was rejected.",
                errors.Select(error => $"{error.Path}: {error.Message}").ToImmutableArray());
        // The zonal macro-step must match the engine's fixed step to within 1e-12 seconds; any
        // larger difference is rejected.
        if (Math.Abs(configuration.Numerics.MacroStepSeconds - _clock.FixedStepSeconds) > 1e-12)
            return Reject(
                envelope,
                sequence,
                EngineCommandErrorCode.InvalidValue,
                "Zonal macro-step must equal the engine fixed step.");

        var changes = ZonalConfigurationChangeSet.Compare(_activeZonalConfiguration, configuration);
        // Running and Paused keep physical state. From Ready or Stopped, the new configuration
        // resets it.
        bool preserveState =
            _lifecycle is EngineLifecycleState.Running or EngineLifecycleState.Paused;
        var coldOnlyPaths = changes
            .Where(change => change.Mutability ==
                ZonalConfigurationMutability.ResetRequired)
            .Select(change => change.Path)
            .ToImmutableArray();
        // While running or paused, any change marked ResetRequired rejects the whole replacement, and
        // every offending path is listed so the operator sees all of them at once.
        if (preserveState && !coldOnlyPaths.IsEmpty)
            return EngineCommandApplication.Rejected(
                envelope,
                sequence,
                EngineCommandErrorCode.InvalidTransition,
                "The running simulation accepts only hot-mutable configuration changes.",
                coldOnlyPaths.Select(path =>
                    $"{path}: stop the simulation before changing this field.")
                    .ToImmutableArray());
        // The attemperator comparison uses the old configuration, so it must run before the
        // assignment below.
        if (_activeZonalConfiguration.Attemperator != configuration.Attemperator)
            _attemperatorTrackingPending = true;

        _activeZonalConfiguration = configuration;
        // The operational configuration is derived from the new zonal one before it reaches the
        // plant. preserveState decides whether the plant reconciles or keeps its dynamic state.
        _activeConfiguration = OperationalConfigurationProjection.Create(configuration);
        _plant.ApplyConfiguration(_activeConfiguration, preserveState);
        // The cold path repeats Start's rebuild and also disables the feedwater pump and resets
        // the attemperator. The clock and the pressure setpoint are not reset here.
        if (!preserveState)
        {
            _actuators.FeedwaterPumpEnabled = false;
            ResetAttemperator();
            _actuatorRevision++;
            (_zonalPlant, _lastZonalStep) = CreateColdZonalPlant(_activeZonalConfiguration);
            _initialDrumSolidsPending = true;
            _steamDeliverySolids = new SteamDeliverySolidsSnapshot();
            _airGasControl = AirGasControlState.Cold;
            _flameout = new FlameoutState(false, false, 0, "", false);
            _bagasseAirDemand = _gasAirDemand = _baseFuelRequested = _assistFuelRequested = _baseFuelLimited = _assistFuelLimited = 0;
            _airGasParameters = null;
            _resetLowTemperatureAlarm = true;
            ProjectZonalState(_lastZonalStep);
        }
        // An enabled pressure PID is reconfigured so it follows the new fuel limits.
        if (_controlModes.PressurePidEnabled)
            ConfigurePressureControllerForZonalActuator();
        ConfigureAutomaticScenarios();
        // The configuration revision is bumped on both the hot and the cold path.
        _configurationRevision++;

        return Apply(
            envelope,
            sequence,
            preserveState
                ? "Hot-mutable configuration applied without resetting physical state."
                : "Configuration replaced atomically and physical state reset.",
            ["ZonalConfiguration"]);
    }
    /// <summary>
    /// Runs the same runtime validation as a replacement but changes no state, so it works in any
    /// lifecycle state.
    /// </summary>
    private EngineCommandApplication ValidateZonalConfiguration(
        EngineCommandEnvelope envelope,
        long sequence,
        ValidateZonalConfigurationCommand command)
    {
        var errors = ZonalConfigurationValidator.ValidateForRuntime(command.Configuration);
        return errors.IsEmpty
            ? Apply(
                envelope,
                sequence,
                "Configuration is valid.",
                ["ZonalConfigurationValidation"])
            : EngineCommandApplication.Rejected(
                envelope,
                sequence,
                EngineCommandErrorCode.InvalidValue,
                "Zonal configuration is invalid.",
                errors.Select(error => $"{error.Path}: {error.Message}")
                    .ToImmutableArray());
    }
}
