/*
 * Applies engine commands, advances the plant by one fixed step, publishes snapshots and handles
 * host shutdown, and each of these four internal entry points holds the mutation section through
 * EnterMutation and ExitMutation. A command first passes a cancellation check, then optimistic
 * revision checks, then a fault gate, and only then reaches its handler. A step checkpoints all
 * the state it may change and builds candidate results for operational controls and the air/gas
 * network, validating them before anything is committed. Only after the commit does the step
 * record outcomes and advance the clock. Any failure restores the checkpoint and then either
 * faults the engine or, for a recovery pause, moves it to Paused.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;
using Rca.Physical.If97;
using Sollania.Contracts;
using Sollania.Contracts.Commands;
using Sollania.Contracts.Lifecycle;
using Sollania.Contracts.Snapshots;
using Sollania.Engine.Simulation.Control;
using Sollania.Engine.Simulation.Zonal;
using Sollania.Engine.Simulation.Zonal.Feedwater;
using Sollania.Engine.Simulation.Zonal.AirGasNetwork;
using Sollania.Engine.Simulation.Zonal.Combustion;
using Sollania.Contracts.Zonal;
using Sollania.RemotePlant.Contracts;
using Sollania.Engine.Hosting.RemotePlant;

namespace Sollania.Engine.Hosting;

public sealed partial class SimulationEngine
{
    /// <summary>
    /// Works through its gates in a fixed order: cancellation, stale preconditions, the fault gate,
    /// then dispatch. The caller always gets a result object, because any exception from a handler
    /// is turned into a Faulted result rather than being propagated.
    /// </summary>
    internal EngineCommandApplication ApplyCommand(
        EngineCommandEnvelope envelope,
        long acceptedSequence,
        bool cancellationRequested)
    {
        // Called before the try, so the finally's ExitMutation only runs once the mutation section
        // has actually been entered.
        EnterMutation();
        try
        {
            // Checked first so that a cancelled command changes nothing and its revisions are
            // never compared.
            if (cancellationRequested)
            {
                return EngineCommandApplication.Cancelled(
                    envelope,
                    acceptedSequence,
                    "Command was cancelled before application.");
            }

            // Null means every optional concurrency check passed; otherwise the value is the
            // ready-made rejection to return.
            var precondition = CheckPreconditions(envelope, acceptedSequence);
            if (precondition is not null)
            {
                return precondition;
            }

            // These payloads are still accepted in the Faulted state, because they reset, stop,
            // acknowledge, diagnose or only validate. Any other command, for example Start while
            // faulted, is rejected with EngineFaulted until the engine is reset.
            bool recoveryIndependent = envelope.Payload is
                ResetSimulationCommand or
                InitializeSimulationCommand or
                StopSimulationCommand or
                AcknowledgeFaultCommand or
                RequestDiagnosticSnapshotCommand or
                ValidateZonalConfigurationCommand;
            if (_lifecycle == EngineLifecycleState.Faulted && !recoveryIndependent)
            {
                return Reject(
                    envelope,
                    acceptedSequence,
                    EngineCommandErrorCode.EngineFaulted,
                    "The engine is faulted and must be reset before applying this command.");
            }

            // Reset and Initialize share one handler. A payload type with no arm here is rejected
            // as UnsupportedCommand instead of throwing.
            return envelope.Payload switch
            {
                ResetSimulationCommand => Initialize(envelope, acceptedSequence),
                InitializeSimulationCommand => Initialize(envelope, acceptedSequence),
                StartSimulationCommand => Start(envelope, acceptedSequence),
                PauseSimulationCommand => Pause(envelope, acceptedSequence),
                ResumeSimulationCommand => Resume(envelope, acceptedSequence),
                StopSimulationCommand => Stop(envelope, acceptedSequence),
                AcknowledgeFaultCommand => AcknowledgeFault(envelope, acceptedSequence),
                RequestDiagnosticSnapshotCommand => RequestDiagnostics(envelope, acceptedSequence),
                SetFeedwaterPumpEnabledCommand pump => SetFeedwaterPumpEnabled(
                    envelope, acceptedSequence, pump),
                SetAttemperatorEnabledCommand enabled => SetAttemperatorEnabled(
                    envelope, acceptedSequence, enabled),
                SetAttemperatorManualOpeningCommand opening => SetAttemperatorManualOpening(
                    envelope, acceptedSequence, opening),
                SetAttemperatorPidEnabledCommand pid => SetAttemperatorPidEnabled(
                    envelope, acceptedSequence, pid),
                SetAttemperatorTemperatureSetpointCommand setpoint => SetAttemperatorTemperatureSetpoint(
                    envelope, acceptedSequence, setpoint),
                SetActuatorCommand actuator => SetActuator(envelope, acceptedSequence, actuator),
                SetActuatorsBatchCommand batch => SetActuators(envelope, acceptedSequence, batch),
                SetControlModeCommand mode => SetControlMode(envelope, acceptedSequence, mode),
                SetControlModesBatchCommand batch => SetControlModes(envelope, acceptedSequence, batch),
                SetControllerSetpointCommand setpoint => SetControllerSetpoint(
                    envelope, acceptedSequence, setpoint),
                ReplaceZonalConfigurationCommand replacement => ReplaceZonalConfiguration(
                    envelope, acceptedSequence, replacement),
                ValidateZonalConfigurationCommand validation => ValidateZonalConfiguration(
                    envelope, acceptedSequence, validation),
                _ => Reject(
                    envelope,
                    acceptedSequence,
                    EngineCommandErrorCode.UnsupportedCommand,
                    $"Unsupported command '{envelope.Payload.GetType().Name}'."),
            };
        }
        catch (Exception exception)
        {
            // A handler exception faults the whole engine, not just this command, and its message
            // is returned to the caller.
            EnterFault(exception);
            return EngineCommandApplication.Faulted(
                envelope,
                acceptedSequence,
                exception.Message);
        }
        finally
        {
            ExitMutation();
        }
    }

    /// <summary>
    /// Does nothing unless the engine is Running, and in that case returns before taking the
    /// mutation section. Paced is passed through to the clock only once the step has committed.
    /// </summary>
    internal void AdvancePlant(bool paced)
    {
        if (_lifecycle != EngineLifecycleState.Running)
        {
            return;
        }

        EnterMutation();
        var checkpoint = _plant.CaptureStepState();
        var consumptionCheckpoint = _consumptionScenario.CaptureStepState();
        var moistureCheckpoint = _moistureScenario.CaptureStepState();
        // The with-expression makes a separate copy, so in-place assignments to actuator fields
        // made later (EnterHostShutdown does this with FeedwaterPumpEnabled) cannot alter the
        // saved value.
        var actuatorsBeforeFault = _actuators with { };
        var controlModesBeforeFault = _controlModes;
        long actuatorRevisionBeforeFault = _actuatorRevision;
        bool lowWaterInterlockBeforeFault = _lowWaterPurgeInterlock;
        bool tdsPidBeforeFault = _activeConfiguration.Tds.Pid;
        var zonalStepBeforeFault = _lastZonalStep;
        var flameoutBeforeFault = _flameout;
        bool pressureSetpointExplicitlyCommandedBeforeFault = _pressureSetpointExplicitlyCommanded;
        BeginFeedwaterStep();
        try
        {
            // Timing starts after checkpointing, so the measured duration covers only the step's
            // work.
            long start = Stopwatch.GetTimestamp();
            // The candidate's enabled flag and proposed opening feed the water supply demand
            // below, and the candidate is completed only after the plant result is known.
            var attemperatorCandidate = EvaluateAttemperatorControl();
            var factoryBoundaryRequest = new FactoryBoundaryPressureRequest(
                _clock.StepIndex,
                _clock.SimulationTimeSeconds,
                _activeZonalConfiguration.SteamOutletSystem.FactoryLine.SinkPressureKpaAbsolute);
            // The resolved condition supplies the tank boundary and sink pressure. The finite
            // feedwater tank is used whenever the authority is anything other than
            // PhysicalBaseline.
            var factoryBoundaryCondition = _factoryBoundaryPressureProvider.Resolve(
                factoryBoundaryRequest);
            _tankBoundary = factoryBoundaryCondition.TankBoundary;
            _useFiniteFeedwaterTank =
                factoryBoundaryCondition.Authority != FactoryBoundaryPressureAuthority.PhysicalBaseline;
            // A validation failure throws into the catch block, which rolls the step back.
            factoryBoundaryCondition.ValidateFor(
                factoryBoundaryRequest,
                _activeZonalConfiguration.SteamWaterSystem.MaximumPressureKpaAbsolute);
            // The automatic scenarios advance only when their mode is on, and their state is part
            // of the checkpoint.
            if (_controlModes.AutomaticConsumptionEnabled)
            {
                _consumptionScenario.Step(_clock.FixedStepSeconds);
            }

            if (_controlModes.AutomaticMoistureEnabled)
            {
                _moistureScenario.Step(_clock.FixedStepSeconds);
            }

            var airGas = _activeZonalConfiguration.AirGas;
            // Stoichiometric air is computed at both fuels' maximum flows, using zero-flow air
            // branches at ambient temperature, so dividing by the maximum flow gives air per kg of
            // fuel.
            var sourceDemand = new CombustionSource(_activeZonalConfiguration.Combustion,
                _activeZonalConfiguration.Numerics.MinimumBalanceReferencePowerKw,
                _activeZonalConfiguration.Numerics.InactiveHotGasMassFlowKgPerSecond)
                .RequiredStoichiometricAir(new AirFedCombustionInput(
                    _activeZonalConfiguration.Combustion.BaseFuel.MaximumMassFlowKgPerSecond,
                    _activeZonalConfiguration.Combustion.AssistFuel.MaximumMassFlowKgPerSecond,
                    new CombustionAirBranch(0d, _activeZonalConfiguration.Environment.AmbientTemperatureKelvin),
                    new CombustionAirBranch(0d, _activeZonalConfiguration.Environment.AmbientTemperatureKelvin),
                    _actuators.FuelMoistureFraction));
            double baseDemandSource = _activeZonalConfiguration.Combustion.BaseFuel.MaximumMassFlowKgPerSecond;
            double assistDemandSource = _activeZonalConfiguration.Combustion.AssistFuel.MaximumMassFlowKgPerSecond;
            // Example: 30 kg/s of bagasse air at a 5 kg/s maximum gives 6 kg of air per kg. A zero
            // maximum yields 0 rather than dividing by zero.
            double requiredAirPerKgBase = baseDemandSource > 0.0
                ? sourceDemand.BagasseAirKgPerSecond / baseDemandSource
                : 0.0;
            double requiredAirPerKgAssist = assistDemandSource > 0.0
                ? sourceDemand.GasAirKgPerSecond / assistDemandSource
                : 0.0;
            // Null before any air/gas result has been committed; each use below then falls back to
            // zero flow.
            var confirmedAirGas = _zonalPlant.ConfirmedAirGas;
            // The limit is computed from the last confirmed network air flow, the per-kg
            // requirement and the safety ratio, with the configured maximum fuel flow as the final
            // argument.
            double bagasseAirLimit = AirGasController.FuelLimit(
                confirmedAirGas?.Network.Flow.BagasseKgPerSecond ?? 0.0,
                requiredAirPerKgBase,
                airGas.FuelAirSafetyRatio,
                _activeZonalConfiguration.Combustion.BaseFuel.MaximumMassFlowKgPerSecond);
            double gasAirLimit = AirGasController.FuelLimit(
                confirmedAirGas?.Network.Flow.GasKgPerSecond ?? 0.0,
                requiredAirPerKgAssist,
                airGas.FuelAirSafetyRatio,
                _activeZonalConfiguration.Combustion.AssistFuel.MaximumMassFlowKgPerSecond);
            // While either fan is at its pressure ceiling, both limits are recomputed with the
            // larger of the safety ratio and the burner excess-air ratio plus oxygen trim. The
            // first limit is passed as the final argument. The ratios here come from the previous
            // step's requested fuel flows.
            if (_airGasControl.Forced.PressureCeilingActive || _airGasControl.Induced.PressureCeilingActive)
            {
                var ceilingRatios = CalculateConfiguredBurnerExcessAirRatios(
                                        _baseFuelRequested, _assistFuelRequested);
                double ceilingTrim = _controlModes.OxygenTrimEnabled
                                         ? _lastZonalStep.SteamPath.FlueGasMeasurement.OxygenTrimOutput
                                         : 0.0;
                bagasseAirLimit = AirGasController.FuelLimit(
                    confirmedAirGas?.Network.Flow.BagasseKgPerSecond ?? 0.0,
                    requiredAirPerKgBase,
                    Math.Max(airGas.FuelAirSafetyRatio,
                             ceilingRatios.BaseFuel + ceilingTrim),
                    bagasseAirLimit);
                gasAirLimit = AirGasController.FuelLimit(
                    confirmedAirGas?.Network.Flow.GasKgPerSecond ?? 0.0,
                    requiredAirPerKgAssist,
                    Math.Max(airGas.FuelAirSafetyRatio,
                             ceilingRatios.AssistFuel + ceilingTrim),
                    gasAirLimit);
            }
            // With the fans not running, a fuel whose confirmed flow is zero gets a zero limit and
            // cannot light. A fuel that is already flowing keeps its limit.
            if (!AirGasController.FansRunning(_airGasControl, airGas,
                    _controlModes.FanSpeedAutomaticEnabled))
            {
                double baseCommand = confirmedAirGas?.AirFedCombustion.Fuels[0].MassFlowKgPerSecond ?? 0.0;
                double assistCommand = confirmedAirGas?.AirFedCombustion.Fuels[1].MassFlowKgPerSecond ?? 0.0;
                if (baseCommand == 0.0) bagasseAirLimit = 0.0;
                if (assistCommand == 0.0) gasAirLimit = 0.0;
            }
            bool lowWaterBeforeStep = _lowWaterPurgeInterlock;
            // After a flameout with a zero fuel command, the valve opening and its lag state are
            // zeroed, so any later reopening starts from closed.
            if (_flameout.BaseFuel && _actuators.FuelFlowBase == 0.0)
            {
                _plant.CombValvOpenBase = _plant.CombValvOpenBaseLag1 = 0.0;
            }
            if (_flameout.AssistFuel && _actuators.FuelFlowAssist == 0.0)
            {
                _plant.CombValvOpenAssist = _plant.CombValvOpenAssistLag1 = 0.0;
            }

            // With automatic air/gas control off, the limits are infinite and fuel is not
            // air-limited. The maximum level is dome volume over dome area; for example, 2 m³ over
            // 4 m² gives 0.5 m.
            ZonalOperationalResult operational = _plant.AdvanceOperationalControls(
                new ZonalOperationalInputs
                {
                    StepSeconds = _clock.FixedStepSeconds,
                    BaseFuelAirLimitKgPerSecond = _controlModes.AirGasAutomaticEnabled
                        ? bagasseAirLimit : double.PositiveInfinity,
                    AssistFuelAirLimitKgPerSecond = _controlModes.AirGasAutomaticEnabled
                        ? gasAirLimit : double.PositiveInfinity,
                    BaseFuelCommandKgPerSecond = _actuators.FuelFlowBase,
                    AssistFuelCommandKgPerSecond = _actuators.FuelFlowAssist,
                    WaterFeedCommandKgPerSecond = _actuators.WaterFeed,
                    WaterPurgeCommandKgPerSecond = _actuators.WaterPurge,
                    MaximumBaseFuelFlowKgPerSecond =
                        _activeZonalConfiguration.Combustion.BaseFuel.MaximumMassFlowKgPerSecond,
                    MaximumAssistFuelFlowKgPerSecond =
                        _activeZonalConfiguration.Combustion.AssistFuel.MaximumMassFlowKgPerSecond,
                    BaseFuelMinimumStableFlowFraction =
                        _activeZonalConfiguration.Combustion.BaseFuel.MinimumStableFlowFraction,
                    AssistFuelMinimumStableFlowFraction =
                        _activeZonalConfiguration.Combustion.AssistFuel.MinimumStableFlowFraction,
                    MaximumWaterFeedFlowKgPerSecond =
                        _activeZonalConfiguration.Operational.Feedwater.MaximumCommandMassFlowKgPerSecond,
                    MaximumWaterPurgeFlowKgPerSecond =
                        _activeZonalConfiguration.AuxiliaryEquipment.BlowdownValveMaximumMassFlowKgPerSecond,
                    WaterLevelIndicatedMetres = _lastZonalStep.SteamPath.DrumLevel.IndicatedLevelMetres,
                    WaterLevelMaximumMetres = _activeZonalConfiguration.DrumLevelDynamics.DomeVolumeCubicMetres
                        / _activeZonalConfiguration.DrumLevelDynamics.DomeAreaSquareMetres,
                    PressureSetpointTrackingTimeConstantSeconds =
                        _activeZonalConfiguration.ControlDynamics.PressureSetpointTrackingTimeConstantSeconds,
                    MaximumPressureBarAbsolute = _activeConfiguration.Boiler.MaxPressure,
                    WaterPidEnabled = _controlModes.WaterPidEnabled,
                    PressurePidEnabled = _controlModes.PressurePidEnabled,
                    TdsPidEnabled = _controlModes.TdsPidEnabled,
                    SafetyValveOpenForced = _actuators.SafetyValveOverride
                },
                ResolveFeedwater);
            // Recomputed from this step's requested flows, unlike the ceiling case above, which
            // used the previous step's requests.
            var requestedRatios =
                CalculateConfiguredBurnerExcessAirRatios(
                    operational.BaseFuelRequestedKgPerSecond,
                    operational.AssistFuelRequestedKgPerSecond);
            double trim = _controlModes.OxygenTrimEnabled
                ? _lastZonalStep.SteamPath.FlueGasMeasurement.OxygenTrimOutput
                : 0.0;
            // Trim shifts the ratio but can never take it below the safety ratio. Example: ratio
            // 1.2 with trim −0.05 gives 1.15; with trim −0.2 it gives 1.0, which is raised to a
            // safety ratio of 1.1.
            double effectiveBaseO2 = Math.Max(airGas.FuelAirSafetyRatio, requestedRatios.BaseFuel + trim);
            double effectiveAssistO2 = Math.Max(airGas.FuelAirSafetyRatio, requestedRatios.AssistFuel + trim);
            // Air is sized on the largest of the requested, operational and confirmed fuel flows,
            // so it covers fuel that is rising or still burning off. Example: 4, 3 and 3.5 kg/s
            // with 6 kg/kg at a ratio of 1.15 gives 27.6 kg/s.
            double requiredBagasseAir = Math.Max(operational.BaseFuelRequestedKgPerSecond,
                Math.Max(operational.BaseFuelMassFlowKgPerSecond,
                    confirmedAirGas?.AirFedCombustion.Fuels[0].MassFlowKgPerSecond ?? 0.0)) * requiredAirPerKgBase * effectiveBaseO2;
            double requiredGasAir = Math.Max(operational.AssistFuelRequestedKgPerSecond,
                Math.Max(operational.AssistFuelMassFlowKgPerSecond,
                    confirmedAirGas?.AirFedCombustion.Fuels[1].MassFlowKgPerSecond ?? 0.0)) * requiredAirPerKgAssist * effectiveAssistO2;
            var airControlCandidate = AirGasController.Evaluate(_airGasControl, airGas,
                confirmedAirGas,
                new AirGasActuatorPositions(_actuators.ForcedDraftSpeed, _actuators.InducedDraftSpeed,
                    _actuators.BagasseAirDamper, _actuators.GasAirDamper),
                _controlModes.AirGasAutomaticEnabled, _controlModes.FanSpeedAutomaticEnabled,
                requiredBagasseAir, requiredGasAir, _clock.FixedStepSeconds);
            // While flameout recovery is paused, the air control candidate is reshaped before it
            // is evaluated.
            if (_flameout.RecoveryPaused)
            {
                airControlCandidate = PreparePausedAirRecovery(airControlCandidate);
            }
            var airInput = new ZonalPlantStepInput
            {
                AirGasAutomaticEnabled = _controlModes.AirGasAutomaticEnabled,
                OxygenTrimEnabled = _controlModes.OxygenTrimEnabled,
                BaseFuelMassFlowKgPerSecond = operational.BaseFuelMassFlowKgPerSecond,
                AssistFuelMassFlowKgPerSecond = operational.AssistFuelMassFlowKgPerSecond,
                BaseFuelExcessAirRatio = requestedRatios.BaseFuel,
                AssistFuelExcessAirRatio = requestedRatios.AssistFuel,
                BaseFuelMoistureMassFraction = _actuators.FuelMoistureFraction,
                AssistFuelMoistureMassFraction =
                    _activeZonalConfiguration.Combustion.AssistFuel.MoistureMassFractionAsReceived,
                ProcessValveOpening = _actuators.SteamValve,
                SafetyValveManualOverride = _actuators.SafetyValveOverride,
                SuperheaterSafetyValveManualOverride = _actuators.SuperheaterSafetyValveOverride,
                WaterSupply = new FeedwaterSupplyDemand(
                    _actuators.FeedwaterPumpEnabled,
                    _plant.WaterFeedValveOpen,
                    attemperatorCandidate.Enabled,
                    attemperatorCandidate.Proposed.DynamicOpening),
                RequestedBlowdownMassFlowKgPerSecond = operational.BlowdownMassFlowKgPerSecond,
                CombustionAirInletTemperatureKelvin =
                    _activeZonalConfiguration.Environment.AmbientTemperatureKelvin,
                TankBoundary = factoryBoundaryCondition.TankBoundary,
                UseFiniteFeedwaterTank = _useFiniteFeedwaterTank,
                FactoryBoundaryPressureKpaAbsolute =
                    factoryBoundaryCondition.PressureKpaAbsolute
            };
            // Cached across steps. Initialize resets it to null, so the parameters are rebuilt
            // after a reset.
            _airGasParameters ??= AirGasConfigurationAdapter.Parameters(_activeZonalConfiguration);
            var airCoupling = AirGasConfigurationAdapter.Coupling(airGas);
            var airGasEvaluation = EvaluateAirGasCandidate(operational, airInput,
                airControlCandidate, airCoupling);
            // Makes at most four retries, and only under automatic fan speed. Each retry tries
            // pressure protection first and then fan-curve protection, and re-evaluates the
            // adjusted candidate.
            for (int recovery = 0; _controlModes.FanSpeedAutomaticEnabled && !airGasEvaluation.IsUsable && recovery < 4; recovery++)
            {
                if (!AirGasController.TryProtectFanPressure(_airGasControl, airControlCandidate, airGas,
                        airGasEvaluation, _clock.FixedStepSeconds, out var protectedControl)
                    && !AirGasController.TryProtectFanCurves(_airGasControl, airControlCandidate, airGas,
                        airGasEvaluation, _clock.FixedStepSeconds, out protectedControl))
                {
                    // Neither protection produced a new control, so further retries cannot change
                    // the outcome.
                    break;
                }

                airControlCandidate = protectedControl;
                airGasEvaluation = EvaluateAirGasCandidate(operational, airInput,
                    airControlCandidate, airCoupling);
            }
            // Flameout recovery may rewrite the operational result, the step input and the control
            // candidate through its ref parameters.
            if (!airGasEvaluation.IsUsable && IsRecoverableAirRejection(airGasEvaluation))
            {
                airGasEvaluation = RecoverFlameout(ref operational, ref airInput,
                    ref airControlCandidate, airGasEvaluation, airCoupling);
            }
            // A candidate that is still unusable aborts the step, and the catch block rolls
            // everything back.
            if (!airGasEvaluation.IsUsable)
            {
                throw new InvalidOperationException(
                    $"Air/gas candidate rejected ({airGasEvaluation.Status}): {airGasEvaluation.Diagnostic} Actuators={airControlCandidate.Positions}; flow={airGasEvaluation.NetworkDiagnostic?.Flow}");
            }
            var airGasCandidate = airGasEvaluation.Candidate;
            // The candidate's plant result is used for projection and validation before the
            // commit, so a failed check here leaves the zonal plant uncommitted.
            _lastZonalStep = airGasCandidate.Result.Plant;
            ApplyAcceptedWaterSupply(_controlModes.WaterPidEnabled);
            ValidateFeedwaterBoundary();
            // Converts the economizer outlet temperature from Kelvin to Celsius.
            _plant.wFeedModel.SetFeedOutletTempC(
                _lastZonalStep.RecoveryAndStack.HeatRecovery.Economizer.FeedwaterOut.TemperatureKelvin - 273.15);
            ProjectZonalState(_lastZonalStep);
            ApplyPlantEffects(operational.Effects);
            ValidateFinitePlantState();
            var attemperatorControl = AttemperatorTemperatureController.Complete(
                attemperatorCandidate, _activeZonalConfiguration.Attemperator,
                _lastZonalStep.SteamPath.SuperheaterTrain.Attemperator.EffectiveOpening,
                AttemperatorPhysicalLimit(
                    _lastZonalStep.SteamPath.SuperheaterTrain.WaterSupply));
            SteamDeliverySolidsSnapshot pendingSteamDeliverySolids =
                PrepareSteamDeliverySolids();
            // Runs after all validation and immediately before the commit. An exception thrown
            // from it still rolls the step back.
            BeforePhysicalCommit?.Invoke();
            // From this point the step is committed, and the assignments that follow only record
            // its outcome for the next step and for snapshots.
            _lastZonalStep = airGasCandidate.Commit(_zonalPlant).Plant;
            _steamDeliverySolids = pendingSteamDeliverySolids;
            factoryBoundaryCondition.CommitReturn?.Invoke();
            _airGasControl = airControlCandidate;
            CompleteFlameoutRecovery(operational);
            _bagasseAirDemand = requiredBagasseAir;
            _gasAirDemand = requiredGasAir;
            _baseFuelRequested = operational.BaseFuelRequestedKgPerSecond;
            _assistFuelRequested = operational.AssistFuelRequestedKgPerSecond;
            _baseFuelLimited = operational.BaseFuelLimitedKgPerSecond;
            _assistFuelLimited = operational.AssistFuelLimitedKgPerSecond;
            AccumulateCondensateSupply();
            _attemperatorControl = attemperatorControl;
            _attemperatorTrackingPending = false;
            // The clock advances only after a successful commit, so a failed step never advances
            // simulation time.
            _clock.Advance(paced);
            // The interlock is released only if it held before and after the step and the water
            // level is no longer low.
            if (lowWaterBeforeStep && _lowWaterPurgeInterlock && !IsWaterLevelLow()) _lowWaterPurgeInterlock = false;
            long elapsedTicks = Stopwatch.GetTimestamp() - start;
            _stepDurationTicksTotal += elapsedTicks;
            _measuredStepCount++;
            // Keeps a ring buffer of recent step durations. While the buffer is filling, entries
            // are added to the total; once it is full, the overwritten entry is subtracted first.
            // Example: length 3 holding 10, 20, 30 (total 60) with the cursor at 0; a new value of
            // 40 gives 60 − 10 + 40 = 90.
            if (_recentStepDurationCount < _recentStepDurationTicks.Length)
            {
                _recentStepDurationTicks[_recentStepDurationCursor] = elapsedTicks;
                _recentStepDurationTicksTotal += elapsedTicks;
                _recentStepDurationCount++;
            }
            else
            {
                _recentStepDurationTicksTotal -=
                    _recentStepDurationTicks[_recentStepDurationCursor];
                _recentStepDurationTicks[_recentStepDurationCursor] = elapsedTicks;
                _recentStepDurationTicksTotal += elapsedTicks;
            }
            _recentStepDurationCursor =
                (_recentStepDurationCursor + 1) % _recentStepDurationTicks.Length;
            // Example: 5,000 ticks at a frequency of 10,000,000 per second gives 500 µs.
            _lastStepMicroseconds = elapsedTicks * 1_000_000.0 / Stopwatch.Frequency;
        }
        catch (Exception exception)
        {
            _plant.RestoreStepState(checkpoint);
            _consumptionScenario.RestoreStepState(consumptionCheckpoint);
            _moistureScenario.RestoreStepState(moistureCheckpoint);
            _actuators = actuatorsBeforeFault;
            _controlModes = controlModesBeforeFault;
            _actuatorRevision = actuatorRevisionBeforeFault;
            _lowWaterPurgeInterlock = lowWaterInterlockBeforeFault;
            _activeConfiguration.Tds.Pid = tdsPidBeforeFault;
            _lastZonalStep = zonalStepBeforeFault;
            // Discards any feedwater candidate prepared during the failed step.
            _feedwaterCandidate = null;
            _flameout = flameoutBeforeFault;
            _pressureSetpointExplicitlyCommanded =
                pressureSetpointExplicitlyCommandedBeforeFault;
            // A recovery pause keeps the flameout state carried by the exception, cuts the
            // affected fuel commands and pauses the engine instead of faulting it.
            if (exception is AirGasRecoveryPauseException pause)
            {
                _flameout = pause.State;
                CutFlameoutFuelCommands(_flameout.BaseFuel, _flameout.AssistFuel, false);
                _lifecycle = EngineLifecycleState.Paused;
            }
            else EnterFault(exception);
        }
        finally
        {
            ExitMutation();
        }
    }

    /// <summary>
    /// Builds a fault snapshot while a fault is recorded, and a normal snapshot otherwise. The
    /// optional projection sees the built snapshot and fills in its RemotePlant part.
    /// </summary>
    internal EngineSnapshot PublishSnapshot(
        EnginePipeMetrics pipeMetrics,
        Func<EngineSnapshot, EngineRemotePlantSnapshot>? remotePlantProjection = null)
    {
        EnterMutation();
        try
        {
            EvaluateLogicalState();
            var snapshot = _fault is null
                ? BuildSnapshot(pipeMetrics)
                : BuildFaultSnapshot(pipeMetrics);
            if (remotePlantProjection is not null)
            {
                snapshot = snapshot with
                {
                    RemotePlant = remotePlantProjection(snapshot),
                };
            }

            // Volatile.Write publishes the fully built snapshot, so readers of _latestSnapshot on
            // other threads see a complete object.
            Volatile.Write(ref _latestSnapshot, snapshot);
            if (_fault is null)
            {
                // Only non-fault snapshots are kept as the last valid one.
                _lastValidSnapshot = snapshot;
            }

            // A diagnostics request is satisfied by whichever snapshot is published next.
            _diagnosticsRequested = false;
            return snapshot;
        }
        finally
        {
            ExitMutation();
        }
    }

    /// <summary>
    /// Stops the feedwater pump and the attemperator and moves the lifecycle to Stopping. A Faulted
    /// state is kept.
    /// </summary>
    internal void EnterHostShutdown()
    {
        EnterMutation();
        try
        {
            // The actuator revision is bumped only when the pump state actually changes.
            if (_actuators.FeedwaterPumpEnabled)
            {
                _actuators.FeedwaterPumpEnabled = false;
                _actuatorRevision++;
            }

            DisableAttemperator();
            if (_lifecycle != EngineLifecycleState.Faulted)
            {
                _lifecycle = EngineLifecycleState.Stopping;
            }
        }
        finally
        {
            ExitMutation();
        }
    }

    /// <summary>
    /// Implements optimistic concurrency: each expected value is optional, and the first mismatch
    /// wins, checked in the order snapshot, configuration, actuator. Example: an expected actuator
    /// revision of 7 against a current 8 is rejected as StaleActuator.
    /// </summary>
    private EngineCommandApplication? CheckPreconditions(
        EngineCommandEnvelope envelope,
        long sequence)
    {
        if (envelope.ExpectedSnapshotSequence.HasValue &&
            envelope.ExpectedSnapshotSequence.Value != _latestSnapshot.SnapshotSequence)
        {
            return Reject(
                envelope,
                sequence,
                EngineCommandErrorCode.StaleSnapshot,
                "Snapshot precondition is stale.");
        }

        if (envelope.ExpectedConfigurationRevision.HasValue &&
            envelope.ExpectedConfigurationRevision.Value != _configurationRevision)
        {
            return Reject(
                envelope,
                sequence,
                EngineCommandErrorCode.StaleConfiguration,
                "Configuration precondition is stale.");
        }

        return envelope.ExpectedActuatorRevision.HasValue &&
               envelope.ExpectedActuatorRevision.Value != _actuatorRevision
            ? Reject(
                envelope,
                sequence,
                EngineCommandErrorCode.StaleActuator,
                "Actuator precondition is stale.")
            : null;
    }

    /// <summary>
    /// Refused only while Running. Otherwise it rebuilds the plant and zonal model from cold,
    /// clears controllers, demands, fault and interlock, restores default actuators and modes, and
    /// leaves the engine Ready.
    /// </summary>
    private EngineCommandApplication Initialize(
        EngineCommandEnvelope envelope,
        long sequence)
    {
        if (_lifecycle == EngineLifecycleState.Running)
        {
            return InvalidTransition(
                envelope,
                sequence,
                "Pause or stop the engine before resetting it.");
        }

        // Reconciliation is skipped because the cold start on the next line replaces the dynamic
        // state.
        _plant.ApplyConfiguration(_activeConfiguration, reconcileDynamicState: false);
        _plant.ResetColdStart(_actuators.WaterFeed);
        (_zonalPlant, _lastZonalStep) = CreateColdZonalPlant(_activeZonalConfiguration);
        _initialDrumSolidsPending = true;
        _steamDeliverySolids = new SteamDeliverySolidsSnapshot();
        _airGasControl = AirGasControlState.Cold;
        _flameout = new FlameoutState(false, false, 0, "", false);
        _assistFuelLimited = _baseFuelLimited =
            _assistFuelRequested = _baseFuelRequested =
            _gasAirDemand = _bagasseAirDemand = 0.0;
        // Forces the air/gas parameters to be rebuilt from the active configuration on the next
        // step.
        _airGasParameters = null;
        _resetLowTemperatureAlarm = true;
        ProjectZonalState(_lastZonalStep); ResetPressureSetpoint();
        _clock.Reset();
        ResetAttemperator();
        _actuators = CreateDefaultActuatorCommands();
        _controlModes = CreateDefaultControlModes();
        StopAutomaticScenarios();
        _fault = null;
        _lowWaterPurgeInterlock = false;
        _lifecycle = EngineLifecycleState.Ready;
        // The bump makes any command that still expects a pre-reset actuator revision fail as
        // stale.
        _actuatorRevision++;
        return Apply(
            envelope,
            sequence,
            "Simulation initialized and ready.",
            ["Lifecycle"]);
    }
}
