/*
 * Handles the attemperator's operator commands, its control inputs and its published snapshot. The
 * four command handlers check the lifecycle and value ranges and then update the operator fields.
 * They bump `_actuatorRevision`, and `_configurationRevision` for the setpoint, only when a value
 * really changes, yet they still return an applied result when it doesn't.
 * `EvaluateAttemperatorControl` passes those fields, the last zonal step's outlet temperature and
 * its effective opening to `AttemperatorTemperatureController`. `AttemperatorPhysicalLimit`
 * reduces a water-supply result to one control limit. `BuildAttemperatorSnapshot` merges mapped
 * step data with lifecycle and controller state, and `AccumulateCondensateSupply` integrates the
 * condensate pump rates over one fixed step per call.
 */
using Sollania.Contracts.Commands;
using Sollania.Contracts.Lifecycle;
using Sollania.Contracts.Snapshots;
using Sollania.Contracts.Zonal;
using Sollania.Engine.Simulation.Control;
using Sollania.Engine.Simulation.Zonal;
using Sollania.Engine.Simulation.Zonal.Attemperation;
using Sollania.Engine.Validation;

namespace Sollania.Engine.Hosting;

public sealed partial class SimulationEngine
{
    /// <summary>
    /// Operator enable flag. It can only become true while the lifecycle allows preparing the
    /// attemperator.
    /// </summary>
    private bool _attemperatorEnabled;
    /// <summary>
    /// When true, `SetAttemperatorManualOpening` rejects commands with `AuthorityConflict`.
    /// </summary>
    private bool _attemperatorPidEnabled;
    /// <summary>
    /// Manual opening fraction in [0, 1]. It is seeded from the last effective opening when PID
    /// mode is switched off.
    /// </summary>
    private double _attemperatorManualOpening;
    /// <summary>
    /// Raised on enable changes, PID-mode changes and by `DisableAttemperator`, and passed to the
    /// controller as its tracking flag. `ResetAttemperator` clears it.
    /// </summary>
    private bool _attemperatorTrackingPending;
    /// <summary>
    /// Controller state that `BuildAttemperatorSnapshot` reads for the requested and dynamic
    /// opening, filter, integral, limit and setpoint status.
    /// </summary>
    private AttemperatorControlState _attemperatorControl = new();
    /// <summary>
    /// Running condensate mass and energy totals. They grow on each `AccumulateCondensateSupply`
    /// call and go back to default on reset.
    /// </summary>
    private CondensatePressurizationSnapshot _condensateTotals;

    /// <summary>
    /// Used to gate enabling and every other attemperator command. Disabling is not gated, so it is
    /// accepted in Ready or Faulted too.
    /// </summary>
    private bool CanPrepareAttemperator =>
        _lifecycle is EngineLifecycleState.Initializing or EngineLifecycleState.Running or EngineLifecycleState.Stopping;

    private EngineCommandApplication SetAttemperatorEnabled(
        EngineCommandEnvelope envelope,
        long sequence,
        SetAttemperatorEnabledCommand command)
    {
        if (command.Enabled && !CanPrepareAttemperator)
            return InvalidTransition(envelope, sequence, "Initialize before enabling the attemperator.");
        // Re-sending the current value still returns Apply, but it moves no revision and raises no
        // tracking request.
        if (_attemperatorEnabled != command.Enabled)
        {
            _attemperatorEnabled = command.Enabled;
            // Tracking is requested on both the enable and the disable edge.
            _attemperatorTrackingPending = true;
            _actuatorRevision++;
        }

        return Apply(envelope, sequence, "Attemperator enable command applied.", ["Attemperator.Enabled"]);
    }

    private EngineCommandApplication SetAttemperatorManualOpening(
        EngineCommandEnvelope envelope,
        long sequence,
        SetAttemperatorManualOpeningCommand command)
    {
        if (!CanPrepareAttemperator)
            return InvalidTransition(envelope, sequence, "Initialize before preparing attemperator commands.");
        // For example, NaN or 1.2 is rejected as `InvalidValue`, while 0 and 1 themselves are
        // accepted.
        if (!double.IsFinite(command.OpeningFraction) || command.OpeningFraction < 0d || command.OpeningFraction > 1d)
            return Reject(envelope, sequence, EngineCommandErrorCode.InvalidValue, "Attemperator opening must be finite and within [0, 1].");
        // The range is checked before authority, so an out-of-range value sent in PID mode reports
        // `InvalidValue` rather than `AuthorityConflict`.
        if (_attemperatorPidEnabled)
            return Reject(envelope, sequence, EngineCommandErrorCode.AuthorityConflict, "Temperature PID owns the attemperator opening.");
        // Exact double comparison, so only a bit-identical value counts as unchanged.
        if (_attemperatorManualOpening != command.OpeningFraction)
        {
            _attemperatorManualOpening = command.OpeningFraction;
            _actuatorRevision++;
        }
        return Apply(envelope, sequence, "Attemperator manual opening applied.", ["Attemperator.ManualOpening"]);
    }

    private EngineCommandApplication SetAttemperatorPidEnabled(
        EngineCommandEnvelope envelope,
        long sequence,
        SetAttemperatorPidEnabledCommand command)
    {
        if (!CanPrepareAttemperator)
            return InvalidTransition(envelope, sequence, "Initialize before preparing attemperator commands.");
        if (_attemperatorPidEnabled != command.Enabled)
        {
            // When PID is turned off, the manual opening takes the last step's effective opening
            // so manual control continues from the current valve position. This is why the
            // applied-paths list also names ManualOpening. Turning PID on leaves the manual value
            // as it was.
            if (!command.Enabled)
                _attemperatorManualOpening = _lastZonalStep.SteamPath.SuperheaterTrain.Attemperator.EffectiveOpening;
            _attemperatorPidEnabled = command.Enabled;
            _attemperatorTrackingPending = true;
            _actuatorRevision++;
        }
        return Apply(
            envelope,
            sequence,
            "Attemperator PID mode applied.",
            ["Attemperator.PidEnabled", "Attemperator.ManualOpening"]);
    }

    private EngineCommandApplication SetAttemperatorTemperatureSetpoint(
        EngineCommandEnvelope envelope,
        long sequence,
        SetAttemperatorTemperatureSetpointCommand command)
    {
        if (!CanPrepareAttemperator)
            return InvalidTransition(envelope, sequence, "Initialize before preparing attemperator commands.");
        // Accepts 273.15 K to 1073.15 K, which is 0 °C to 800 °C, inclusive. Non-finite values are
        // rejected.
        if (!double.IsFinite(command.TemperatureKelvin) || command.TemperatureKelvin < 273.15d || command.TemperatureKelvin > 1073.15d)
            return Reject(envelope, sequence, EngineCommandErrorCode.InvalidValue, "Attemperator setpoint must be within [273.15, 1073.15] K.");
        if (_activeZonalConfiguration.Attemperator.TemperatureSetpointKelvin != command.TemperatureKelvin)
        {
            // The with-expressions build a new configuration value instead of editing the old one,
            // so configurations returned earlier keep the old setpoint.
            _activeZonalConfiguration = _activeZonalConfiguration with
            {
                Attemperator = _activeZonalConfiguration.Attemperator with { TemperatureSetpointKelvin = command.TemperatureKelvin },
            };
            // A setpoint change counts as both a configuration change and an actuator change, so
            // both counters advance.
            _configurationRevision++;
            _actuatorRevision++;
        }
        return Apply(envelope, sequence, "Attemperator temperature setpoint applied.", ["Attemperator.TemperatureSetpointKelvin"]);
    }

    /// <summary>
    /// Unlike `DisableAttemperator`, this leaves the revisions alone, clears the tracking request
    /// and replaces the controller state with a fresh one.
    /// </summary>
    private void ResetAttemperator()
    {
        _condensateTotals = default;
        _attemperatorEnabled = false;
        _attemperatorPidEnabled = false;
        _attemperatorManualOpening = 0d;
        _attemperatorTrackingPending = false;
        _attemperatorControl = new AttemperatorControlState();
    }

    private void AccumulateCondensateSupply()
    {
        // This is null when the step has no condensate supply or that supply has no pressurization
        // data. In that case nothing is added.
        var pressurization = _lastZonalStep.SteamPath.SuperheaterTrain.WaterSupply.Condensate?.Pressurization;
        if (!pressurization.HasValue)
            return;
        var pump = pressurization.Value;
        // Each rate is multiplied by the fixed step. For example, 2 kg/s over 0.02 s adds 0.04 kg,
        // and kW × s gives kJ.
        double duration = _clock.FixedStepSeconds;
        _condensateTotals = _condensateTotals with
        {
            SuppliedMassKg = _condensateTotals.SuppliedMassKg + (pump.FlowKgPerSecond * duration),
            HydraulicEnergyKj = _condensateTotals.HydraulicEnergyKj + (pump.HydraulicPowerKw * duration),
            WaterEnergyKj = _condensateTotals.WaterEnergyKj + (pump.WaterPowerKw * duration),
            ElectricalEnergyKj = _condensateTotals.ElectricalEnergyKj + (pump.ElectricalPowerKw * duration),
            MotorLossEnergyKj = _condensateTotals.MotorLossEnergyKj + (pump.MotorLossPowerKw * duration),
            ElevationEnergyKj = _condensateTotals.ElevationEnergyKj + (pump.ElevationPowerKw * duration),
        };
    }

    /// <summary>
    /// Forces the spray off and the manual opening to 0 but keeps the controller state. The
    /// revision moves only if something was not already off, while tracking is always requested.
    /// </summary>
    private void DisableAttemperator()
    {
        if (_attemperatorEnabled || _attemperatorPidEnabled || _attemperatorManualOpening != 0d)
            _actuatorRevision++;
        _attemperatorEnabled = false;
        _attemperatorPidEnabled = false;
        _attemperatorManualOpening = 0d;
        _attemperatorTrackingPending = true;
    }

    /// <summary>
    /// The measurement passed in is the final superheater outlet temperature as projected from its
    /// mass flow and temperature. The candidate is returned to the caller and is not stored in
    /// `_attemperatorControl` here.
    /// </summary>
    private AttemperatorControlCandidate EvaluateAttemperatorControl() =>
        AttemperatorTemperatureController.Evaluate(
            _attemperatorControl,
            _activeZonalConfiguration.Attemperator,
            _clock.FixedStepSeconds,
            _attemperatorEnabled,
            _attemperatorPidEnabled,
            _attemperatorManualOpening,
            SteamStreamSnapshot.ProjectObservableTemperatureKelvin(
                _lastZonalStep.SteamPath.SuperheaterTrain.Final.SteamOut.MassFlowKgPerSecond,
                _lastZonalStep.SteamPath.SuperheaterTrain.Final.SteamOut.TemperatureKelvin),
            _lastZonalStep.SteamPath.SuperheaterTrain.Attemperator.EffectiveOpening,
            _attemperatorTrackingPending);

    /// <summary>
    /// Drum-condenser supplies go to their own resolver. For other sources the checks run in
    /// priority order and the first match wins: for example, a result flagged with both
    /// ThermalMargin and MaximumSprayFlow returns ThermalMargin.
    /// </summary>
    private AttemperatorControlLimit AttemperatorPhysicalLimit(AttemperatorWaterSupplyResult supply)
    {
        if (supply.Source == AttemperatorWaterSupplySource.DrumSteamCondenser)
            return CondenserAttemperatorControlLimits.Resolve(supply, _activeZonalConfiguration.Attemperator);
        var result = supply.Attemperator;
        if ((result.RequestedSupply.Limits & SprayWaterSupplyLimit.SourceUnavailable) != 0)
            return AttemperatorControlLimit.SupplyUnavailable;
        if (result.Restrictions.HasFlag(AttemperatorRestriction.InvalidCoolingWater) ||
            (result.RequestedSupply.Limits & SprayWaterSupplyLimit.InvalidLiquid) != 0)
            return AttemperatorControlLimit.InvalidCoolingWater;
        // Steam flow below the configured minimum counts as insufficient steam even when no
        // restriction flag is set.
        if (result.SteamIn.MassFlowKgPerSecond < _activeZonalConfiguration.Attemperator.MinimumSteamMassFlowKgPerSecond ||
            result.Restrictions.HasFlag(AttemperatorRestriction.InletNotSuperheated))
            return AttemperatorControlLimit.InsufficientSteam;
        // `NoThermalCapacity` maps to the same ThermalMargin limit as the later flag, but it is
        // tested before nozzle pressure.
        if (result.Restrictions.HasFlag(AttemperatorRestriction.NoThermalCapacity))
            return AttemperatorControlLimit.ThermalMargin;
        // Low nozzle pressure only matters when a positive opening is requested. At zero requested
        // opening it is ignored.
        if (result.RequestedOpening > 0d && !result.RequestedSupply.NozzlePressureSufficient)
            return AttemperatorControlLimit.NozzlePressure;
        if (result.Restrictions.HasFlag(AttemperatorRestriction.ThermalMargin))
            return AttemperatorControlLimit.ThermalMargin;
        if (result.Restrictions.HasFlag(AttemperatorRestriction.MaximumSprayFlow))
            return AttemperatorControlLimit.MaximumSprayFlow;
        if (result.Restrictions.HasFlag(AttemperatorRestriction.WaterSteamRatio))
            return AttemperatorControlLimit.WaterSteamRatio;
        // The restriction flag `SupplyUnavailable` is tested last, unlike the request-limit
        // `SourceUnavailable`, which is tested first.
        if (result.Restrictions.HasFlag(AttemperatorRestriction.SupplyUnavailable))
            return AttemperatorControlLimit.SupplyUnavailable;
        return AttemperatorControlLimit.None;
    }

    private AttemperatorSnapshot BuildAttemperatorSnapshot()
    {
        // The mapper gets the last step, whether the engine is Running, and the accumulated
        // condensate totals.
        var mapped = ZonalPlantSnapshotMapper.MapAttemperator(
            _lastZonalStep,
            _lifecycle == EngineLifecycleState.Running,
            _condensateTotals);
        var control = _attemperatorControl;
        // Lifecycle overrides the controller's limit: Ready or Faulted shows SimulationInactive, and an
        // operator-disabled spray shows Disabled, before control.Limit is used.
        var limit = _lifecycle is EngineLifecycleState.Ready or EngineLifecycleState.Faulted
            ? AttemperatorControlLimit.SimulationInactive
            : !_attemperatorEnabled
                ? AttemperatorControlLimit.Disabled
                : control.Limit;
        // Lifecycle states are tested first, so Disabled, Limited and the mode states appear only
        // while Running. A limit with no admitted water reads as Blocked rather than
        // Limited.
        var state = _lifecycle switch
        {
            EngineLifecycleState.Ready => AttemperatorOperatingState.Ready,
            EngineLifecycleState.Faulted => AttemperatorOperatingState.Faulted,
            EngineLifecycleState.Stopping => AttemperatorOperatingState.Stopped,
            EngineLifecycleState.Initializing => AttemperatorOperatingState.Ready,
            _ when !_attemperatorEnabled => AttemperatorOperatingState.Disabled,
            _ when limit != AttemperatorControlLimit.None && mapped.AdmittedWaterMassFlowKgPerSecond == 0d => AttemperatorOperatingState.Blocked,
            _ when limit != AttemperatorControlLimit.None => AttemperatorOperatingState.Limited,
            _ when _attemperatorPidEnabled => AttemperatorOperatingState.Automatic,
            _ => AttemperatorOperatingState.Manual,
        };

        // `IntegralActionEnabled` needs Running, enable, PID mode and the controller's own flag
        // all true. `PhysicalEvidenceRetained` is true once the clock has stepped at least once
        // while the engine is not Running.
        return mapped with
        {
            EnabledCommand = _attemperatorEnabled,
            IsOperational = _lifecycle == EngineLifecycleState.Running && _attemperatorEnabled,
            Control = new AttemperatorControlSnapshot
            {
                PidEnabledCommand = _attemperatorPidEnabled,
                ManualOpeningCommandFraction = _attemperatorManualOpening,
                TemperatureSetpointKelvin = _activeZonalConfiguration.Attemperator.TemperatureSetpointKelvin,
                RequestedOpeningFraction = control.RequestedOpening,
                DynamicOpeningFraction = control.DynamicOpening,
                MeasurementAvailable = control.Measurement.HasValue,
                MeasurementTemperatureKelvin = control.Measurement,
                FilteredTemperatureKelvin = control.FilteredTemperature,
                ErrorKelvin = control.Error,
                IntegralContributionFraction = control.Integral,
                IntegralActionEnabled = _lifecycle == EngineLifecycleState.Running &&
                                         _attemperatorEnabled &&
                                         _attemperatorPidEnabled &&
                                         control.IntegralActionEnabled,
                TrackingActive = control.TrackingActive,
                State = state,
                ActiveLimit = limit,
                SetpointStatus = control.SetpointStatus,
                PhysicalEvidenceRetained = _clock.StepIndex > 0 && _lifecycle != EngineLifecycleState.Running,
            },
        };
    }
}
