/*
 * Assembles the engine's published snapshots and related plumbing. BuildFaultSnapshot overlays
 * fault state on reusable quantities, and the fault, feedwater-tank and diagnostic builders read
 * shared engine fields. Command results are shaped here, and EnterMutation/ExitMutation form a
 * single-writer gate. The feedwater step depends on call order: BeginFeedwaterStep records the PID
 * integral, drum solids and liquid mass. ResolveFeedwater or ApplyAcceptedWaterSupply then compare
 * against that baseline, and ValidateFeedwaterBoundary checks the accepted boundary before
 * confirming solids. Air/gas recovery classifies a rejected evaluation, latches flameouts, cuts
 * fuel and retries, and pauses by throwing AirGasRecoveryPauseException when the rejection
 * persists.
 */
using System.Collections.Immutable;
using System.Globalization;
using Sollania.Contracts.Commands;
using Sollania.Contracts.Lifecycle;
using Sollania.Contracts.Snapshots;
using Sollania.Contracts.Zonal;
using Sollania.Engine.Simulation.Zonal;
using Sollania.Engine.Simulation.Zonal.AirGasNetwork;
using Sollania.Engine.Simulation.Zonal.Combustion;
using Sollania.Engine.Simulation.Zonal.Coupling;
using Sollania.Engine.Simulation.Zonal.Feedwater;

namespace Sollania.Engine.Hosting;

public sealed partial class SimulationEngine
{
    // Publish the most recently confirmed air/gas network detail onto the snapshot's
    // zonal plant section. The network parameters are derived once from the active
    // zonal configuration and cached.
    private EngineSnapshot AttachAirGasSnapshot(EngineSnapshot snapshot) =>
        snapshot with
        {
            ZonalPlant = snapshot.ZonalPlant with
            {
                AirGasNetwork = AirGasSnapshotMapper.Map(
                    snapshot, _zonalPlant.ConfirmedAirGas,
                    _airGasParameters ??= AirGasConfigurationAdapter.Parameters(_activeZonalConfiguration),
                    _airGasControl)
            }
        };

    /// <summary>
    /// Builds the snapshot published while faulted. Physical quantities come from the last valid
    /// snapshot or a fresh build, then fault-specific fields overwrite them and the air/gas detail
    /// is attached last.
    /// </summary>
    private EngineSnapshot BuildFaultSnapshot(EnginePipeMetrics pipe)
    {
        // Reuse the last valid snapshot when it belongs to the current step; otherwise build a fresh one.
        EngineSnapshot quantities = _lastValidSnapshot.StepIndex == _clock.StepIndex
            ? _lastValidSnapshot
            : BuildSnapshot(pipe);

        // The prefix increment gives every fault snapshot a new sequence number, even when the
        // quantities are reused. Pumping is always reported as not enabled, not operational and
        // without sufficient pressure, whatever the actuators hold. Diagnostics are only gathered
        // when requested.
        return AttachAirGasSnapshot(quantities with
        {
            SnapshotSequence = ++_snapshotSequence,
            FeedwaterTank = BuildFeedwaterTankSnapshot(),
            FeedwaterSource = _lastZonalStep.FeedwaterSource,
            SteamDeliverySolids = _steamDeliverySolids,
            FeedwaterPumping = quantities.FeedwaterPumping is null ? null : quantities.FeedwaterPumping with { EnabledCommand = false, IsOperational = false, PressureSufficient = false },
            Attemperator = BuildAttemperatorSnapshot(),
            SweetwaterCondenser = ZonalPlantSnapshotMapper.MapSweetwaterCondenser(_lastZonalStep),
            StepIndex = _clock.StepIndex,
            SimulationTimeSeconds = _clock.SimulationTimeSeconds,
            Lifecycle = EngineLifecycleState.Faulted,
            Fault = _fault,
            ConfigurationRevision = _configurationRevision,
            ActuatorRevision = _actuatorRevision,
            CommandPipe = pipe.ToSnapshot(),
            ZonalPlant = quantities.ZonalPlant,
            DiagnosticState = _diagnosticsRequested ? FlattenDiagnostics() : null
        });
    }

    /// <summary>
    /// Flattens the plant diagnostics into one ordinal-keyed map. Top-level values get the "State."
    /// prefix and component values get "Components.&lt;component&gt;.&lt;key&gt;", so component
    /// "Drum" with key "Level" becomes "Components.Drum.Level".
    /// </summary>
    private ImmutableDictionary<string, string> FlattenDiagnostics()
    {
        OperationalDiagnosticSnapshot diagnostics = _plant.CaptureDiagnostics();
        // Ordinal comparison makes keys case-sensitive. Assigning through the indexer means a
        // repeated key replaces the earlier value instead of throwing.
        var values = ImmutableDictionary.CreateBuilder<string, string>(StringComparer.Ordinal);
        foreach (var (key, value) in diagnostics.State)
            values["State." + key] = value;
        foreach (var (component, componentState) in diagnostics.Components)
            foreach (var (key, value) in componentState)
                values["Components." + component + "." + key] = value;
        // Expose the water-level projection under separate diagnostic names so it
        // cannot collide with the operator mass/level state values above.
        values["State.WaterLevelReferenceMassKg"] = _lastWaterLevelProjection.ReferenceMassKg.ToString("R", CultureInfo.InvariantCulture);
        // The "R" round-trip format with the invariant culture keeps each double parseable back to
        // the same value, always with '.' as the decimal separator.
        values["State.WaterLevelReferenceQuality"] = _lastWaterLevelProjection.ReferenceQuality.ToString("R", CultureInfo.InvariantCulture);
        values["State.WaterLevelReferenceLiquidVolumeM3"] = _lastWaterLevelProjection.ReferenceLiquidVolumeCubicMetres.ToString("R", CultureInfo.InvariantCulture);
        // The projection stores the offset in metres and the name promises millimetres, so 0.025 m
        // is published as "25".
        values["State.WaterLevelColdAndDarkOffsetMm"] = (_lastWaterLevelProjection.ColdAndDarkLevelOffsetMetres * 1000.0).ToString("R", CultureInfo.InvariantCulture);
        values["State.WaterLevelActualLiquidVolumeM3"] = _lastWaterLevelProjection.ActualLiquidVolumeCubicMetres.ToString("R", CultureInfo.InvariantCulture);
        // Boolean ToString yields "True" or "False".
        values["State.WaterLevelGeometryClamped"] = _lastWaterLevelProjection.GeometryClamped.ToString();
        return values.ToImmutable();
    }

    /// <summary>
    /// Appends one "name:Reason" entry per active clamp, in array order. Inactive clamps add
    /// nothing, so an array with no active clamp leaves the builder unchanged.
    /// </summary>
    private static void AddClamps(ImmutableArray<string>.Builder stages, string name, ImmutableArray<Sollania.Contracts.Thermal.ThermalClamp> clamps)
    {
        foreach (var clamp in clamps.Where(value => value.IsActive))
            stages.Add($"{name}:{clamp.Reason}");
    }

    /// <summary>
    /// Summarises only the first active clamp. Any later active clamps are ignored here, unlike
    /// AddClamps, which lists all of them.
    /// </summary>
    private static EngineStageClampSnapshot ToClampSnapshot(ImmutableArray<Sollania.Contracts.Thermal.ThermalClamp> clamps, bool includeStageId = false)
    {
        var active = clamps.FirstOrDefault(value => value.IsActive);
        // With no active clamp, the default snapshot is returned and Fraction and Reason keep
        // their defaults.
        if (!active.IsActive)
        {
            return new EngineStageClampSnapshot();
        }
        double requested = Math.Abs(active.RequestedValue);
        // Fraction is applied over requested, so requested 200 and applied 150 give 0.75. A
        // requested magnitude at or below 1e-12 reports 1.0 rather than dividing by almost zero.
        double fraction = requested <= 1.0E-12 ? 1.0 : active.AppliedValue / active.RequestedValue;
        // AvailabilityLimited is true when the active reason shares any flag bit with this
        // constant mask.
        const Sollania.Contracts.Thermal.ThermalClampReason AvailabilityReason =
            (Sollania.Contracts.Thermal.ThermalClampReason)5169;
        // When includeStageId is set, the reason reads "StageId:Reason", otherwise just the reason
        // name. A non-finite fraction falls back to 1.0.
        return new EngineStageClampSnapshot
        {
            Active = true,
            Reason = includeStageId ? $"{active.StageId}:{active.Reason}" : active.Reason.ToString(),
            Fraction = double.IsFinite(fraction) ? fraction : 1.0,
            AvailabilityLimited = (active.Reason & AvailabilityReason) != 0
        };
    }

    private EngineCommandApplication Apply(EngineCommandEnvelope envelope, long sequence, string message, params string[] properties) =>
        EngineCommandApplication.Applied(envelope, sequence, message, properties);

    /// <summary>
    /// The rejection message is also passed as the sole detail entry of the result.
    /// </summary>
    private EngineCommandApplication Reject(EngineCommandEnvelope envelope, long sequence, EngineCommandErrorCode code, string message) =>
        EngineCommandApplication.Rejected(envelope, sequence, code, message, [message]);

    /// <summary>
    /// Shorthand for a rejection with the InvalidTransition error code.
    /// </summary>
    private EngineCommandApplication InvalidTransition(EngineCommandEnvelope envelope, long sequence, string message) =>
        Reject(envelope, sequence, EngineCommandErrorCode.InvalidTransition, message);

    // Single-writer guard for every public mutating entry point. The gate never
    // suspends a writer: a second writer arriving while the gate is held is counted
    // and rejected instead of silently corrupting engine state.
    private void EnterMutation()
    {
        // Atomically moves the gate from 0 to 1. A nonzero return means another writer holds it.
        // The failing caller leaves the gate untouched, so the holder's later ExitMutation still
        // releases it.
        if (Interlocked.CompareExchange(ref _mutationGate, 1, 0) != 0)
        {
            ConcurrentMutationViolationCount++;
            throw new InvalidOperationException("Concurrent mutation of SimulationEngine was detected.");
        }
    }

    /// <summary>
    /// Only a caller whose EnterMutation succeeded may call this. A volatile write of 0 releases
    /// the gate for the next writer.
    /// </summary>
    private void ExitMutation() => Volatile.Write(ref _mutationGate, 0);

    // Regression-only fault-injection seam, meant to run immediately before the
    // accepted evaluation's physical state is published so a test can force an
    // exception mid-commit.
    internal Action? BeforePhysicalCommit { get; set; }

    private EngineCommandApplication SetFeedwaterPumpEnabled(
        EngineCommandEnvelope envelope, long sequence, SetFeedwaterPumpEnabledCommand command)
    {
        // A feedwater pump cannot run with no powered plant. Allow enabling only in
        // an admitted lifecycle; disabling remains a harmless reset in any state.
        if (command.Enabled &&
            _lifecycle is not (EngineLifecycleState.Ready
                or EngineLifecycleState.Running or EngineLifecycleState.Paused))
        {
            // A rejected enable leaves the actuator and the actuator revision unchanged.
            return Reject(envelope, sequence, EngineCommandErrorCode.InvalidTransition,
                "Initialize the simulation before enabling the feedwater pump.");
        }

        // The revision advances only on a real change, so repeating the current state is still
        // reported as applied but publishes no new revision.
        if (_actuators.FeedwaterPumpEnabled != command.Enabled)
        {
            _actuators.FeedwaterPumpEnabled = command.Enabled;
            _actuatorRevision++;
        }

        return Apply(envelope, sequence, "Feedwater pump command applied.", nameof(_actuators.FeedwaterPumpEnabled));
    }

    /// <summary>
    /// Must run at the start of each feedwater step. The integral baseline is what ResolveFeedwater
    /// and ApplyAcceptedWaterSupply compare against, and the solids and liquid baselines feed
    /// ConfirmAcceptedSolids in ValidateFeedwaterBoundary. Clearing the candidate drops any result
    /// left over from the previous step.
    /// </summary>
    private void BeginFeedwaterStep()
    {
        _feedwaterIntegralBefore = _plant.waterPid.Integral;
        _feedwaterSolidsBefore = _plant.tds.SolidsMassKg;
        _feedwaterLiquidBefore = _plant.CurLiquidMass;
        _feedwaterCandidate = null;
    }

    /// <summary>
    /// Evaluates a feedwater candidate for this step and returns its mass flow. Drum pressure
    /// serves both as upstream pressure and steam pressure, and spray is always disabled with zero
    /// demand.
    /// </summary>
    private double ResolveFeedwater(double dt, bool pidEnabled)
    {
        double upstream = _zonalPlant.SteamWaterState.PressureKpaAbsolute;
        // Source dispatch (internal tank vs external reservoir) and the source-only
        // tank advance live in the zonal boundary collaborator.
        FeedwaterSourceBoundary source = _zonalPlant.PrepareFeedwaterSource(
            dt, _tankBoundary, _useFiniteFeedwaterTank);
        // Mass fraction to ppm: a fraction of 0.0002 sets a feed concentration of 200 ppm.
        _plant.tds.TdsFeed_ppm = source.SolidsMassFraction * 1_000_000.0;
        _feedwaterCandidate = _zonalPlant.FeedwaterPump.Evaluate(new FeedwaterManifoldInput(
            dt,
            _actuators.FeedwaterPumpEnabled,
            _plant.WaterFeedValveOpen,
            upstream,
            SprayEnabled: false,
            0.0,
            SteamPressureKpaAbsolute: upstream,
            Source: source));
        FeedwaterManifoldHydraulicPoint hydraulics = _feedwaterCandidate.Hydraulics;
        // When the level PID is active and no water was delivered, any integral growth since
        // BeginFeedwaterStep is rolled back, so a step with no supply does not add to the
        // integral.
        if (pidEnabled
            && hydraulics.Feedwater.MassFlowKgPerSecond == 0.0
            && _plant.waterPid.Integral > _feedwaterIntegralBefore)
        {
            _plant.waterPid.RestoreSupplyLimitedIntegral(_feedwaterIntegralBefore);
        }

        return hydraulics.Feedwater.MassFlowKgPerSecond;
    }

    /// <summary>
    /// Replaces the candidate with the feedwater result the accepted zonal step actually used. The
    /// plant's effective feed and TDS inflow are both set to its mass flow, and
    /// ValidateFeedwaterBoundary later requires them to match within 1e-10.
    /// </summary>
    private void ApplyAcceptedWaterSupply(bool pidEnabled)
    {
        _feedwaterCandidate = _lastZonalStep.SteamPath.SuperheaterTrain.WaterSupply.Feedwater;
        FeedwaterManifoldHydraulicPoint hydraulics = _feedwaterCandidate.Hydraulics;
        _plant.WaterFeedEff = hydraulics.Feedwater.MassFlowKgPerSecond;
        _plant.TdsQa_kg_s = hydraulics.Feedwater.MassFlowKgPerSecond;
        // This rollback is wider than in ResolveFeedwater. Besides zero flow, it also triggers
        // when the supply was inventory-, NPSH- or capacity-limited, provided the integral rose
        // since the step began.
        if (pidEnabled
            && (hydraulics.Feedwater.MassFlowKgPerSecond == 0.0
                || (_feedwaterCandidate.CommonLimits
                    & (FeedwaterManifoldLimit.InventoryLimited
                       | FeedwaterManifoldLimit.NpshLimited
                       | FeedwaterManifoldLimit.CapacityLimited)) != 0)
            && _plant.waterPid.Integral > _feedwaterIntegralBefore)
        {
            _plant.waterPid.RestoreSupplyLimitedIntegral(_feedwaterIntegralBefore);
        }

        // Kelvin to Celsius: a 353.15 K source mixture sets the tank temperature to 80 °C.
        _plant.wFeedModel.SetTankTemperatureC(_lastZonalStep.FeedwaterSource.MixtureTemperatureKelvin - 273.15);
        _plant.tds.TdsFeed_ppm = _feedwaterCandidate.Input.Source.SolidsMassFraction * 1_000_000.0;
    }

    /// <summary>
    /// Resets the drum solids model and every TDS flow to zero, then derives the readings from the
    /// given concentration. Conductivity is ppm times the configured slope.
    /// </summary>
    private void InitializeDrumSolids(double liquidMassKg, double concentrationPpm)
    {
        _plant.tds.Reset(liquidMassKg, concentrationPpm);
        _plant.TdsQa_kg_s = _plant.TdsQblowEff_kg_s = _plant.TdsQblowSS_kg_s = _plant.TdsCarryoverLiq_kg_s = 0.0;
        _plant.TdsPpm = _plant.TdsPrevPpm = concentrationPpm;
        _plant.TdsCond_uS_cm = concentrationPpm * _plant.tds.CondSlope_uS_per_ppm;
        _plant.TdsSetpointPpm = _plant.tds.TdsSetpoint_ppm;
        // High alarm is above setpoint plus half a band, and low alarm is below setpoint minus one
        // and a half bands, floored at zero. With setpoint 2000 and band 400, the alarms sit above
        // 2200 and below 1400.
        _plant.TdsHighAlarm = concentrationPpm > _plant.tds.TdsSetpoint_ppm + 0.5 * _plant.tds.TdsBand_ppm;
        _plant.TdsLowAlarm = concentrationPpm < Math.Max(0.0, _plant.tds.TdsSetpoint_ppm - 1.5 * _plant.tds.TdsBand_ppm);
    }

    /// <summary>
    /// Requires a candidate set by ApplyAcceptedWaterSupply in this step and the baselines from
    /// BeginFeedwaterStep.
    /// </summary>
    private void ValidateFeedwaterBoundary()
    {
        FeedwaterManifoldResult candidate = _feedwaterCandidate;
        FeedwaterManifoldHydraulicPoint hydraulics = candidate.Hydraulics;
        SteamWaterInventoryResult inventory = _lastZonalStep.SteamWater.Inventory;
        double boundaryMassFlow = hydraulics.Feedwater.MassFlowKgPerSecond;
        // The drum-flash energy owned by the coupled step closes supplied minus
        // delivered drum-water enthalpy, less the applied preheat and the condenser
        // heat given to the feedwater.
        double energyResidual = boundaryMassFlow == 0.0
            ? 0.0
            : boundaryMassFlow * (inventory.FeedwaterSpecificEnthalpyKjPerKg
                - candidate.Thermodynamics.FeedwaterSpecificEnthalpyKjPerKg.Value)
                - _lastZonalStep.FeedwaterPreheatAppliedPowerKw
                - _lastZonalStep.SteamPath.SuperheaterTrain.WaterSupply.CondenserHeatToFeedwaterKw;
        // For example, 2 kg/s with inventory enthalpy 420 and candidate enthalpy 400 kJ/kg gives
        // 40 kW. If 30 kW preheat and 10 kW condenser heat were applied, the residual is 0. Any
        // mismatch beyond the tolerances throws before solids are confirmed, so the solids model
        // stays untouched on failure.
        if (Math.Abs(energyResidual) > 1.0E-8
            || Math.Abs(_plant.TdsQa_kg_s - boundaryMassFlow) > 1.0E-10
            || Math.Abs(inventory.FeedwaterMassFlowKgPerSecond - boundaryMassFlow) > 1.0E-10
            || Math.Abs(inventory.AppliedBlowdownMassFlowKgPerSecond - _plant.TdsQblowEff_kg_s) > 1.0E-10)
        {
            throw new InvalidOperationException($"Rejected feedwater/TDS boundary; energy residual {energyResidual:R} kW.");
        }
        // Solids are confirmed from the step-start solids and liquid mass, using the accepted
        // feed, blowdown and delivered carryover flows over the candidate's step length.
        _plant.tds.ConfirmAcceptedSolids(
            _feedwaterSolidsBefore,
            _feedwaterLiquidBefore,
            candidate.Input.StepSeconds,
            boundaryMassFlow,
            inventory.AppliedBlowdownMassFlowKgPerSecond,
            inventory.DeliveredCarryoverLiquidMassFlowKgPerSecond);
        _plant.TdsCarryoverLiq_kg_s = inventory.DeliveredCarryoverLiquidMassFlowKgPerSecond;
    }

    /// <summary>
    /// The enabled flag is reported straight from the actuator, independent of whether the plant is
    /// operational.
    /// </summary>
    private FeedwaterPumpingSnapshot BuildFeedwaterSnapshot()
    {
        bool enabledCommand = _actuators.FeedwaterPumpEnabled;
        // Ready counts as admitted for commands but not as operational here.
        bool operational = _lifecycle is EngineLifecycleState.Running or EngineLifecycleState.Paused;
        return ZonalPlantSnapshotMapper.MapFeedwater(
            _lastZonalStep, _activeZonalConfiguration, enabledCommand, operational);
    }

    private FeedwaterTankSnapshot BuildFeedwaterTankSnapshot()
    {
        // The tank mechanics and the projection of its accounting live in the zonal
        // collaborator; this maps the current tank state and the last step's preview
        // onto the snapshot.
        FeedwaterTankState internalState = _zonalPlant.FeedwaterTank.State;
        FeedwaterTankResult projection = _lastZonalStep.FeedwaterTank;
        // A revision above zero means the tank has advanced at least once. Before that, Before
        // equals the current state, all flows are defaults, and the step length, heat loss,
        // residuals and evaluation count are zero.
        bool advanced = internalState.Revision > 0;
        ZonalFeedwaterTankConfiguration configuration = _activeZonalConfiguration.FeedwaterTank;
        FeedwaterTankState before = advanced ? projection.Preview.Before : internalState;
        // Level is mass over density over area: 5000 kg at 1000 kg/m3 in 2.5 m2 reads 2 m. Solids
        // of 1 kg in 5000 kg read 200 ppm. Available mass is what lies above the configured
        // minimum, clamped at zero.
        return new FeedwaterTankSnapshot
        {
            IsActive = _lastZonalStep.FeedwaterSource.Kind == FeedwaterSourceKind.FiniteTank,
            ReturnCapacity = _zonalPlant.FeedwaterTank.GetReturnCapacity(),
            Revision = internalState.Revision,
            StepSeconds = advanced ? projection.Preview.StepSeconds : 0.0,
            Before = new FeedwaterTankInventorySnapshot(before.MassKg, before.EnthalpyKj, before.SolidsKg),
            After = new FeedwaterTankInventorySnapshot(internalState.MassKg, internalState.EnthalpyKj, internalState.SolidsKg),
            Return = Map(advanced ? projection.Preview.Boundary.Return : default),
            Makeup = Map(advanced ? projection.Preview.Makeup : default),
            Withdrawal = Map(advanced ? projection.Withdrawal : default),
            Vent = Map(advanced ? projection.Preview.Vent : default),
            Overflow = Map(advanced ? projection.Preview.Overflow : default),
            HeatLossKj = advanced ? projection.Preview.HeatLossKj : 0.0,
            PressureKpaAbsolute = configuration.PressureKpaAbsolute,
            TemperatureKelvin = internalState.TemperatureKelvin,
            LevelMetres = internalState.MassKg / internalState.DensityKgPerCubicMetre / configuration.AreaSquareMetres,
            SolidsPpm = internalState.SolidsKg / internalState.MassKg * 1_000_000.0,
            AvailableMassKg = Math.Max(0.0, internalState.MassKg - configuration.MinimumMassKg),
            MakeupOpen = internalState.MakeupOpen,
            MassResidualKg = advanced ? projection.MassResidualKg : 0.0,
            EnergyResidualKj = advanced ? projection.EnergyResidualKj : 0.0,
            SolidsResidualKg = advanced ? projection.SolidsResidualKg : 0.0,
            ThermalEvaluations = advanced ? projection.Preview.ThermalEvaluations : 0
        };
    }

    /// <summary>Pure recoverable-rejection predicate: a network solve outside its domain is
    /// recoverable when fan pressure limits were reached or a fan curve or the reverse
    /// transport domain was exceeded; a combustion solve outside its domain is recoverable
    /// for a fuel/air ratio failure. Any other refusal, or an accepted solve, is not.</summary>
    internal static bool IsRecoverableAirRejection(ZonalAirGasEvaluation evaluation) =>
        evaluation.Status == AirGasCoupledStatus.NetworkOutsideDomain
            && (evaluation.NetworkDiagnostic?.FanPressureLimits is { Count: > 0 }
                || evaluation.Diagnostic is "ForcedDraftFan: characterized curve domain exceeded."
                    or "InducedDraftFan: characterized curve domain exceeded."
                    or "Reverse burner/exhaust flow is outside the L1 transport domain.")
        || evaluation.Status == AirGasCoupledStatus.CombustionOutsideDomain
            && evaluation.CombustionDiagnostic?.Status is AirFedCombustionStatus.OxygenDeficit
                or AirFedCombustionStatus.GasTemperatureOutsideDomain;

    /// <summary>Recovers a rejected air/gas evaluation by latching a flameout on the fuel
    /// paths that cannot burn and re-evaluating, and for a network rejection by retrying
    /// with the engine's current air/gas control state (reflected into manual actuators
    /// when it succeeds). A recoverable rejection that survives the attempts pauses the
    /// engine for recovery.</summary>
    private ZonalAirGasEvaluation RecoverFlameout(
        ref ZonalOperationalResult operation,
        ref ZonalPlantStepInput input,
        ref AirGasControlState controls,
        ZonalAirGasEvaluation rejected,
        AirGasCouplingOptions coupling)
    {
        // Works on local copies and writes them back through the ref parameters as each change is
        // made, so the caller sees the cut fuel input and the adopted controls even if a pause is
        // thrown later.
        ZonalPlantStepInput inputCopy = input;
        AirGasControlState controlsCopy = controls;
        bool baseLatched = false;
        bool assistLatched = false;
        // At most three attempts. The loop stops as soon as an evaluation is usable.
        for (int attempt = 0; attempt < 3 && !rejected.IsUsable; attempt++)
        {
            if (!IsRecoverableAirRejection(rejected))
                return rejected;

            // On an oxygen deficit, only a flowing path with its own deficit above zero is cut.
            // For other recoverable failures, every flowing path is a candidate.
            bool oxygenDeficit = rejected.CombustionDiagnostic?.Status == AirFedCombustionStatus.OxygenDeficit;
            bool cutBase = inputCopy.BaseFuelMassFlowKgPerSecond > 0.0
                && (!oxygenDeficit || rejected.CombustionDiagnostic!.BaseOxygenDeficitKgPerSecond > 0.0);
            bool cutAssist = inputCopy.AssistFuelMassFlowKgPerSecond > 0.0
                && (!oxygenDeficit || rejected.CombustionDiagnostic!.AssistOxygenDeficitKgPerSecond > 0.0);
            // A network rejection without an oxygen deficit also cuts any path that still has fuel
            // requested, even if its current flow is zero.
            if (!oxygenDeficit && rejected.Status == AirGasCoupledStatus.NetworkOutsideDomain)
            {
                cutBase |= operation.BaseFuelRequestedKgPerSecond > 0.0;
                cutAssist |= operation.AssistFuelRequestedKgPerSecond > 0.0;
            }
            // A path latched in an earlier attempt is never cut again, so each path is latched at
            // most once per recovery.
            cutBase &= !baseLatched;
            cutAssist &= !assistLatched;

            if (cutBase || cutAssist)
            {
                baseLatched |= cutBase;
                assistLatched |= cutAssist;
                LatchFlameout(cutBase, cutAssist, rejected.Diagnostic);
                // Zeroes flow, limited flow and command together for each cut path, and leaves the
                // other path's values as they were.
                operation = operation with
                {
                    BaseFuelMassFlowKgPerSecond = cutBase ? 0.0 : operation.BaseFuelMassFlowKgPerSecond,
                    AssistFuelMassFlowKgPerSecond = cutAssist ? 0.0 : operation.AssistFuelMassFlowKgPerSecond,
                    BaseFuelLimitedKgPerSecond = cutBase ? 0.0 : operation.BaseFuelLimitedKgPerSecond,
                    AssistFuelLimitedKgPerSecond = cutAssist ? 0.0 : operation.AssistFuelLimitedKgPerSecond,
                    Effects = operation.Effects with
                    {
                        BaseFuelCommandKgPerSecond = cutBase ? 0.0 : operation.Effects.BaseFuelCommandKgPerSecond,
                        AssistFuelCommandKgPerSecond = cutAssist ? 0.0 : operation.Effects.AssistFuelCommandKgPerSecond
                    }
                };
                inputCopy = inputCopy with
                {
                    BaseFuelMassFlowKgPerSecond = operation.BaseFuelMassFlowKgPerSecond,
                    AssistFuelMassFlowKgPerSecond = operation.AssistFuelMassFlowKgPerSecond
                };
                input = inputCopy;
                rejected = EvaluateAirGasCandidate(inputCopy, controlsCopy, coupling);
                if (rejected.IsUsable)
                    break;
                if (!IsRecoverableAirRejection(rejected))
                    return rejected;
            }

            // For a network rejection, retries with the engine's current control state. On
            // success, positions are copied into the actuators of whichever loops are manual, and
            // the revision is bumped once if either group is manual.
            if (rejected.Status == AirGasCoupledStatus.NetworkOutsideDomain)
            {
                controlsCopy = _airGasControl;
                controls = controlsCopy;
                rejected = EvaluateAirGasCandidate(inputCopy, controlsCopy, coupling);
                if (rejected.IsUsable)
                {
                    if (!_controlModes.FanSpeedAutomaticEnabled)
                    {
                        _actuators.ForcedDraftSpeed = controls.Forced.Position;
                        _actuators.InducedDraftSpeed = controls.Induced.Position;
                    }
                    if (!_controlModes.AirGasAutomaticEnabled)
                    {
                        _actuators.BagasseAirDamper = controls.Bagasse.Position;
                        _actuators.GasAirDamper = controls.Gas.Position;
                    }
                    if (!_controlModes.FanSpeedAutomaticEnabled || !_controlModes.AirGasAutomaticEnabled)
                        _actuatorRevision++;
                    break;
                }
            }

            // An attempt that cut nothing cannot change the next evaluation, so the loop ends.
            if (!cutBase && !cutAssist)
                break;
        }

        // A still-recoverable rejection pauses the engine with the flameout state marked
        // RecoveryPaused and the latest diagnostic. A non-recoverable one is returned to the
        // caller.
        if (!rejected.IsUsable && IsRecoverableAirRejection(rejected))
            throw new AirGasRecoveryPauseException(_flameout with { RecoveryPaused = true, Diagnostic = rejected.Diagnostic });
        return rejected;
    }

    /// <summary>Builds the control state for a paused air recovery: loops under manual
    /// control hold the operator's current actuator position, loops under automatic
    /// control keep the engine's current air/gas control state.</summary>
    private AirGasControlState PreparePausedAirRecovery(AirGasControlState candidate)
    {
        // Fields other than the four loops are taken from the candidate unchanged.
        AirGasControlState result = candidate with
        {
            Forced = !_controlModes.FanSpeedAutomaticEnabled
                ? ManualHold(candidate.Forced, _actuators.ForcedDraftSpeed)
                : _airGasControl.Forced,
            Induced = !_controlModes.FanSpeedAutomaticEnabled
                ? ManualHold(candidate.Induced, _actuators.InducedDraftSpeed)
                : _airGasControl.Induced,
            Bagasse = !_controlModes.AirGasAutomaticEnabled
                ? ManualHold(candidate.Bagasse, _actuators.BagasseAirDamper)
                : _airGasControl.Bagasse,
            Gas = !_controlModes.AirGasAutomaticEnabled
                ? ManualHold(candidate.Gas, _actuators.GasAirDamper)
                : _airGasControl.Gas
        };

        return result;

        // Keeps every other loop field, setting only the position to the operator's actuator value
        // and switching the loop to manual.
        static AirGasLoopState ManualHold(AirGasLoopState loop, double actuatorValue) =>
            loop with { Position = actuatorValue, Automatic = false };
    }

    /// <summary>
    /// Flameout flags are ORed in, so a latched path stays latched. The sequence advances on every
    /// call, and the diagnostic is replaced by the latest one.
    /// </summary>
    private void LatchFlameout(bool baseFuel, bool assistFuel, string diagnostic)
    {
        _flameout = _flameout with
        {
            BaseFuel = _flameout.BaseFuel || baseFuel,
            AssistFuel = _flameout.AssistFuel || assistFuel,
            Sequence = _flameout.Sequence + 1,
            Diagnostic = diagnostic
        };
        CutFlameoutFuelCommands(baseFuel, assistFuel);
    }

    /// <summary>Cuts the fuel commands (and optionally the valve positions) of the
    /// extinguished fuel paths.</summary>
    private void CutFlameoutFuelCommands(bool baseFuel, bool assistFuel, bool resetValves = true)
    {
        // The valve and its lag state are both cleared, so the valve does not ramp back from a
        // stale lagged position.
        if (baseFuel)
        {
            _actuators.FuelFlowBase = 0.0;
            if (resetValves) _plant.CombValvOpenBase = _plant.CombValvOpenBaseLag1 = 0.0;
        }
        if (assistFuel)
        {
            _actuators.FuelFlowAssist = 0.0;
            if (resetValves) _plant.CombValvOpenAssist = _plant.CombValvOpenAssistLag1 = 0.0;
        }
        // The controlling fuel path is the assist fuel when co-firing and the base fuel
        // otherwise; only its loss takes the pressure controller out of automatic, and the
        // mode and its setpoint change together.
        if (_controlModes.PressurePidEnabled && (_activeConfiguration.Burner.CoFiringEnabled ? assistFuel : baseFuel))
        {
            _controlModes = _controlModes with { PressurePidEnabled = false };
            ResetPressureSetpoint();
        }
        // The actuator revision is bumped on every call, even when neither path was cut.
        _actuatorRevision++;
    }
}
