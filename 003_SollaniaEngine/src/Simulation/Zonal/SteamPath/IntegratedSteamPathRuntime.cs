/*
 * Holds the committed state of four steam-side models (drum level, dual safety valves, steam
 * outlet header and flue-gas measurement) and evaluates them against an already solved steam-water
 * step without solving pressure again. Callers first preview or evaluate safety and outlet
 * candidates against the current state, then pass them through IntegratedSteamPathInput into
 * Evaluate. Evaluate checks that those candidates were built from the same committed state and
 * step data, then computes drum level and flue-gas measurement and packs one result. Commit checks
 * the StateBefore references again and then swaps in each model's StateAfter. Advance runs
 * Evaluate and Commit together.
 */
using Sollania.Contracts.Zonal;
using Sollania.Engine.Simulation.Zonal.Coupling;
using Sollania.Engine.Simulation.Zonal.DrumLevel;
using Sollania.Engine.Simulation.Zonal.FlueGasMeasurement;
using Sollania.Engine.Simulation.Zonal.Safety;
using Sollania.Engine.Simulation.Zonal.Separation;
using Sollania.Engine.Simulation.Zonal.SteamOutlet;
using Sollania.Engine.Simulation.Zonal.Streams;
using Sollania.Engine.Simulation.Zonal.Zones;

namespace Sollania.Engine.Simulation.Zonal.SteamPath;

/// <summary>
/// Collocates steam-side evaluation without creating a second pressure solve of the predictor-corrector.
/// </summary>
public sealed class IntegratedSteamPathRuntime
{
    private readonly ZonalPlantConfiguration _configuration;
    private readonly DrumLevelDynamicsModel _drumLevel;
    private readonly DualSafetyBoundaryCandidate _dualSafety;
    private readonly ProcessHeaderLineModel _steamOutlet;
    private readonly FlueGasMeasurementModel _flueGasMeasurement;
    private readonly FlueGasMeasurementParameters _flueGasParameters;
    /// <summary>
    /// Set from the outlet model's parameters in the constructor and then replaced only by Commit;
    /// outlet results are matched to it by reference.
    /// </summary>
    private SteamOutletState _steamOutletState;
    /// <summary>
    /// Starts as Empty and is replaced only in Commit. Drum-level results must carry this exact
    /// instance as StateBefore to be committed.
    /// </summary>
    private DrumLevelDynamicsState _drumLevelState = DrumLevelDynamicsState.Empty;
    /// <summary>
    /// Starts as Empty and is replaced only in Commit. Every safety evaluation reads it, and
    /// Evaluate rejects candidates whose StateBefore is a different instance.
    /// </summary>
    private DualSafetyBoundaryState _dualSafetyState = DualSafetyBoundaryState.Empty;
    /// <summary>
    /// Replaced only in Commit, from the flue-gas result's StateAfter.
    /// </summary>
    private FlueGasMeasurementState _flueGasState = FlueGasMeasurementState.CreateInitial(0d);

    public IntegratedSteamPathRuntime(
        ZonalPlantConfiguration configuration,
        SteamWaterInventoryState initialInventoryState)
    {
        _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
        ArgumentNullException.ThrowIfNull(initialInventoryState);
        // The initial inventory is used only to derive drum-level parameters here; it is not
        // stored.
        _drumLevel = new DrumLevelDynamicsModel(DrumLevelDynamicsParameters.FromConfiguration(
            configuration, initialInventoryState));
        _dualSafety = new DualSafetyBoundaryCandidate(DualSafetyBoundaryParameters.FromConfiguration(
            configuration.SteamOutletSystem));
        _steamOutlet = new ProcessHeaderLineModel(SteamOutletParameters.FromConfiguration(configuration));
        // Seeds the committed outlet state, so the first EvaluateSteamOutlet call already has a
        // state instance to compare by reference.
        _steamOutletState = SteamOutletState.CreateInitial(_steamOutlet.Parameters);
        _flueGasParameters = FlueGasMeasurementParameters.FromConfiguration(configuration.FlueGasMeasurement);
        // The parameters are kept in their own field because Evaluate also calls
        // SelectBlendedOxygenSetpointFraction on them directly.
        _flueGasMeasurement = new FlueGasMeasurementModel(_flueGasParameters);
    }

    /// <summary>Preview only; the dual-safety state is not advanced.</summary>
    public SafetyBoundaryResult EvaluateDrumSafetyPreview(
        SteamWaterInventoryState inventory,
        double availableWithdrawalMassFlowKgPerSecond,
        bool manualOverride,
        long stepIndex,
        double simulationTimeSeconds)
    {
        ArgumentNullException.ThrowIfNull(inventory);
        // The drum safety source takes its specific enthalpy from a saturated mixture at drum
        // pressure. EvaluateDualSafety builds it the same way, so a preview and a full evaluation
        // see the same drum source.
        var oxygenFreeSteam = SteamStream.CreateSaturatedMixture(
            availableWithdrawalMassFlowKgPerSecond,
            inventory.PressureKpaAbsolute,
            1.0);
        // The current dual-safety state is passed in but the result is not stored, so repeated
        // previews within one step all start from the same committed state.
        return _dualSafety.EvaluateDrumPreview(
            new SafetyBoundarySource(inventory.PressureKpaAbsolute, inventory.TemperatureKelvin,
                oxygenFreeSteam.SpecificEnthalpyKjPerKg, _configuration.SteamOutletSystem.DrumSafetyValve.SinkPressureKpaAbsolute),
            availableWithdrawalMassFlowKgPerSecond,
            manualOverride,
            _configuration.Numerics.MacroStepSeconds,
            stepIndex,
            simulationTimeSeconds,
            _dualSafetyState);
    }

    /// <summary>Evaluates drum and superheater safety against the same post-drum inventory.</summary>
    public DualSafetyBoundaryResult EvaluateDualSafety(
        SteamWaterInventoryState inventory,
        SteamStream superheatedSteam,
        double availableWithdrawalMassFlowKgPerSecond,
        double availablePostSuperheaterMassFlowKgPerSecond,
        double injectedWaterMassFlowKgPerSecond,
        double requestedProcessMassFlowKgPerSecond,
        bool drumManualOverride,
        bool superheaterManualOverride,
        long stepIndex,
        double simulationTimeSeconds)
    {
        ArgumentNullException.ThrowIfNull(inventory);
        ArgumentNullException.ThrowIfNull(superheatedSteam);
        // Evaluate later requires this source's pressure and temperature to equal
        // input.SteamWater.Inventory.StateBefore exactly. The inventory passed here must therefore
        // carry those same values.
        var drumSource = new SafetyBoundarySource(
            inventory.PressureKpaAbsolute,
            inventory.TemperatureKelvin,
            SteamStream.CreateSaturatedMixture(availableWithdrawalMassFlowKgPerSecond,
                inventory.PressureKpaAbsolute, 1.0).SpecificEnthalpyKjPerKg,
            _configuration.SteamOutletSystem.DrumSafetyValve.SinkPressureKpaAbsolute);
        // Evaluate compares these three values exactly against the final superheater SteamOut.
        // Pass that same stream, not a recomputed copy.
        var superheaterSource = new SafetyBoundarySource(
            superheatedSteam.PressureKpaAbsolute,
            superheatedSteam.TemperatureKelvin,
            superheatedSteam.SpecificEnthalpyKjPerKg,
            _configuration.SteamOutletSystem.SuperheaterSafetyValve.SinkPressureKpaAbsolute);
        // The returned StateBefore must still be _dualSafetyState when Evaluate runs, so no Commit
        // may happen between this call and using the result.
        return _dualSafety.Evaluate(
            new DualSafetyBoundaryInput(
                drumSource, superheaterSource, availableWithdrawalMassFlowKgPerSecond,
                availablePostSuperheaterMassFlowKgPerSecond,
                injectedWaterMassFlowKgPerSecond,
                requestedProcessMassFlowKgPerSecond,
                drumManualOverride, superheaterManualOverride,
                _configuration.Numerics.MacroStepSeconds, stepIndex, simulationTimeSeconds),
            _dualSafetyState);
    }

    /// <summary>
    /// Evaluates a complete candidate and commits it immediately.
    /// </summary>
    public IntegratedSteamPathResult Advance(IntegratedSteamPathInput input)
    {
        // With no accepted outlet, the outlet is evaluated afresh against the current committed
        // outlet state.
        var result = Evaluate(input, acceptedSteamOutlet: null);
        // Commit checks the StateBefore references again before replacing any state.
        Commit(result);
        return result;
    }

    internal IntegratedSteamPathResult Evaluate(
        IntegratedSteamPathInput input,
        SteamOutletResult? acceptedSteamOutlet)
    {
        ArgumentNullException.ThrowIfNull(input);
        // The same macro step goes to every model. ValidateAcceptedSteamOutlet also requires the
        // outlet input to carry exactly this value.
        double dtSeconds = _configuration.Numerics.MacroStepSeconds;

        SteamWaterInventoryState postDrumInventory = input.SteamWater.Inventory.StateAfter;
        DualSafetyBoundaryResult dualSafety = input.DualSafety;
        // This is a reference comparison, so an equal-valued copy of the state still fails.
        if (!ReferenceEquals(dualSafety.StateBefore, _dualSafetyState))
        {
            throw new InvalidOperationException("Dual-safety candidate was evaluated against stale state.");
        }
        SteamSeparationResult separation = input.SteamWater.PredictorCorrector.Separation;
        SuperheaterTrainResult superheaterTrain =
            input.SteamWater.PredictorCorrector.ConvectiveZone.SuperheaterTrain;
        // A supplied outlet candidate is reused as is. Otherwise the dual-safety delivered process
        // flow becomes the outlet's available flow. Either way the outlet is validated below.
        SteamOutletResult steamOutlet = acceptedSteamOutlet ?? EvaluateSteamOutlet(
            superheaterTrain.Final.SteamOut,
            dualSafety.DeliveredProcessMassFlowKgPerSecond,
            input.ProcessValveOpening,
            input.FactoryBoundaryPressureKpaAbsolute,
            input.StepIndex,
            input.SimulationTimeSeconds);
        // Both validations run before drum level and flue gas are evaluated, so a mismatched
        // candidate throws before any further model work.
        ValidateAcceptedDualSafety(input, dualSafety, superheaterTrain.Final.SteamOut);
        ValidateAcceptedSteamOutlet(
            steamOutlet, superheaterTrain.Final.SteamOut,
            dualSafety.DeliveredProcessMassFlowKgPerSecond,
            input.ProcessValveOpening,
            input.FactoryBoundaryPressureKpaAbsolute,
            input.StepIndex, input.SimulationTimeSeconds, dtSeconds);
        // Drum level uses the post-drum inventory and the committed drum-level state. Its
        // StateAfter takes effect only in Commit.
        DrumLevelDynamicsResult drumLevel = _drumLevel.Evaluate(new DrumLevelDynamicsInput(
            postDrumInventory,
            input.FeedwaterMassFlowKgPerSecond,
            input.FeedwaterTemperatureKelvin,
            dtSeconds,
            input.StepIndex,
            input.SimulationTimeSeconds), _drumLevelState);

        // Index 0 is read as the base fuel and index 1 as the assist fuel, so Fuels must hold at
        // least two entries.
        double baseFuelPower = input.Combustion.Fuels[0].ReleasedPowerKw;
        double assistFuelPower = input.Combustion.Fuels[1].ReleasedPowerKw;
        double oxygenSetpoint = _flueGasParameters.SelectBlendedOxygenSetpointFraction(
            _configuration.Operational.BaseFuel.Kind,
            _configuration.Combustion.BaseFuel.MoistureMassFractionAsReceived,
            baseFuelPower,
            _configuration.Operational.AssistFuel.Kind,
            _configuration.Combustion.AssistFuel.MoistureMassFractionAsReceived,
            assistFuelPower);
        // Power-weighted average of the two excess-air ratios. For example, base 800 kW at 1.2 and
        // assist 200 kW at 1.5 give (960 + 300) / 1000 = 1.26. Math.Max keeps the divisor nonzero.
        double equivalenceRatio = (
            input.BaseFuelExcessAirRatio * baseFuelPower + input.AssistFuelExcessAirRatio * assistFuelPower) /
            Math.Max(1e-12, baseFuelPower + assistFuelPower);
        // With no released power the weighted sum is zero and the ratio would come out as 0, so
        // the configured minimum excess-air ratio is used instead.
        if (baseFuelPower + assistFuelPower <= 1e-12)
            equivalenceRatio = _configuration.Combustion.MinimumExcessAirRatio;
        // Oxygen trim is passed as enabled only when the trim flag is set and total chemical power
        // is positive.
        FlueGasMeasurementResult flueGasMeasurement = _flueGasMeasurement.Evaluate(
            new FlueGasMeasurementInput(
                input.RecoveryAndStack.ExhaustGasOut,
                oxygenSetpoint,
                equivalenceRatio,
                input.AirGasAutomaticEnabled,
                input.OxygenTrimEnabled &&
                    input.Combustion.TotalChemicalPowerKw > 0d,
                dtSeconds,
                input.FlueGasMeasurementPressureKpaAbsolute), _flueGasState);
        // The result bundles each model's result along with its before and after states; nothing
        // is committed here.
        var result = new IntegratedSteamPathResult(
            separation,
            superheaterTrain,
            dualSafety,
            steamOutlet,
            drumLevel,
            flueGasMeasurement,
            input.SteamWater.Inventory.TotalSteamWithdrawalMassFlowKgPerSecond);
        return result;
    }

    internal void ValidateCommit(IntegratedSteamPathResult result)
    {
        ArgumentNullException.ThrowIfNull(result);
        // Checks the dual-safety, steam-outlet and drum-level StateBefore instances by reference
        // against the committed fields.
        if (!ReferenceEquals(result.DualSafety.StateBefore, _dualSafetyState) ||
            !ReferenceEquals(result.SteamOutlet.StateBefore, _steamOutletState) ||
            !ReferenceEquals(result.DrumLevel.StateBefore, _drumLevelState))
        {
            throw new InvalidOperationException(
                "Integrated steam-path result was evaluated against stale transactional state.");
        }
    }

    internal void Commit(IntegratedSteamPathResult result)
    {
        ValidateCommit(result);
        // ValidateCommit runs before any assignment, so a rejected result leaves every committed
        // state unchanged.
        _dualSafetyState = result.DualSafety.StateAfter;
        _steamOutletState = result.SteamOutlet.StateAfter;
        _drumLevelState = result.DrumLevel.StateAfter;
        _flueGasState = result.FlueGasMeasurement.StateAfter;
    }

    private void ValidateAcceptedDualSafety(
        IntegratedSteamPathInput input,
        DualSafetyBoundaryResult dualSafety,
        SteamStream superheatedSteam)
    {
        SteamWaterInventoryResult inventory = input.SteamWater.Inventory;
        SafetyBoundarySource expectedDrumSource = dualSafety.Input.DrumSource;
        SafetyBoundarySource expectedSuperheaterSource =
            dualSafety.Input.SuperheaterOutletSource;
        // The flow tolerance is scaled from the superheated steam mass flow. The same tolerance
        // applies to all four mass-flow residuals below.
        double flowTolerance = FlowTolerance(superheatedSteam.MassFlowKgPerSecond);
        // Exact double equality requires the candidate's sources to carry these very values,
        // copied rather than recomputed. The drum side is compared with the inventory's state
        // before the step.
        bool sourcesCurrent =
            expectedDrumSource.PressureKpaAbsolute == inventory.StateBefore.PressureKpaAbsolute &&
            expectedDrumSource.TemperatureKelvin == inventory.StateBefore.TemperatureKelvin &&
            expectedSuperheaterSource.PressureKpaAbsolute == superheatedSteam.PressureKpaAbsolute &&
            expectedSuperheaterSource.TemperatureKelvin == superheatedSteam.TemperatureKelvin &&
            expectedSuperheaterSource.SpecificEnthalpyKjPerKg ==
                superheatedSteam.SpecificEnthalpyKjPerKg;
        bool overridesCurrent =
            dualSafety.Input.DrumManualOverrideFullyOpen == input.SafetyValveManualOverride &&
            dualSafety.Input.SuperheaterManualOverrideFullyOpen ==
                input.SuperheaterSafetyValveManualOverride;
        // The candidate's post-superheater flow must match the final superheater's outlet flow.
        double postDrumResidual = dualSafety.PostSuperheaterMassFlowKgPerSecond -
            superheatedSteam.MassFlowKgPerSecond;
        // The drum safety flow delivered by the candidate must match the safety steam flow that
        // the inventory solve used as its boundary.
        double drumSafetyResidual = dualSafety.DrumSafety.DeliveredSafetyMassFlowKgPerSecond -
            inventory.Boundary.SafetySteamMassFlowKgPerSecond;
        double processAllocationResidual = dualSafety.SuperheaterSafety.DeliveredProcessMassFlowKgPerSecond -
            dualSafety.Input.RequestedProcessMassFlowKgPerSecond;
        // The energy residual must stay within 1e-9 kW in absolute value. The pressure drop and
        // the set-pressure residual may be zero or positive but not below -1e-9. Ordered priority
        // must hold.
        if (!sourcesCurrent ||
            !overridesCurrent ||
            Math.Abs(postDrumResidual) > flowTolerance ||
            Math.Abs(drumSafetyResidual) > flowTolerance ||
            Math.Abs(processAllocationResidual) > flowTolerance ||
            Math.Abs(dualSafety.AllocationMassResidualKgPerSecond) > flowTolerance ||
            Math.Abs(dualSafety.SafetyEnergyResidualKw) > 1e-9 ||
            dualSafety.ModeledSuperheaterPressureDropKpa < -1e-9 ||
            dualSafety.SetPressureCoordinationResidualKpa < -1e-9 ||
            !dualSafety.OrderedPrioritySatisfied)
        {
            throw new InvalidOperationException(
                "The dual-safety candidate does not belong to the converged steam-path transaction: " +
                $"sources={sourcesCurrent}, overrides={overridesCurrent}, " +
                $"postDrumResidual={postDrumResidual:R} kg/s, " +
                $"drumSafetyResidual={drumSafetyResidual:R} kg/s, " +
                $"processAllocationResidual={processAllocationResidual:R} kg/s, " +
                $"allocationResidual={dualSafety.AllocationMassResidualKgPerSecond:R} kg/s, " +
                $"energyResidual={dualSafety.SafetyEnergyResidualKw:R} kW, " +
                $"pressureDrop={dualSafety.ModeledSuperheaterPressureDropKpa:R} kPa, " +
                $"setPressureResidual={dualSafety.SetPressureCoordinationResidualKpa:R} kPa, " +
                $"ordered={dualSafety.OrderedPrioritySatisfied}, tolerance={flowTolerance:R} kg/s.");
        }
    }

    internal void ValidateAcceptedSteamOutlet(
        SteamOutletResult steamOutlet,
        SteamStream superheatedSteam,
        double availableProcessMassFlowKgPerSecond,
        double processValveOpening,
        double factoryBoundaryPressureKpaAbsolute,
        long stepIndex,
        double simulationTimeSeconds,
        double macroStepSeconds)
    {
        ArgumentNullException.ThrowIfNull(steamOutlet);
        SteamOutletInput outletInput = steamOutlet.Input;
        // Tolerance scales with the accepted available process flow.
        double processTolerance = FlowTolerance(availableProcessMassFlowKgPerSecond);
        // The candidate's available flow may exceed the accepted value but may fall short by no
        // more than the tolerance. For example, with 10 kg/s accepted and a tolerance of 0.01,
        // 9.995 passes and 9.98 fails. Header inlet flow must match within tolerance; the
        // remaining fields must match exactly, and the outlet must have converged.
        if (!ReferenceEquals(steamOutlet.StateBefore, _steamOutletState) ||
            !ReferenceEquals(outletInput.UpstreamSteam, superheatedSteam) ||
            outletInput.RequestedProcessValveOpening != processValveOpening ||
            outletInput.AvailableProcessMassFlowKgPerSecond + processTolerance <
                availableProcessMassFlowKgPerSecond ||
            Math.Abs(steamOutlet.HeaderInletMassFlowKgPerSecond -
                availableProcessMassFlowKgPerSecond) > processTolerance ||
            outletInput.FactorySinkPressureKpaAbsolute != factoryBoundaryPressureKpaAbsolute ||
            outletInput.MacroStepSeconds != macroStepSeconds ||
            outletInput.StepIndex != stepIndex ||
            outletInput.SimulationTimeSeconds != simulationTimeSeconds ||
            !steamOutlet.Converged)
        {
            throw new InvalidOperationException(
                $"The accepted steam-outlet candidate does not belong to the current atomic transaction: " +
                $"state={ReferenceEquals(steamOutlet.StateBefore, _steamOutletState)}, " +
                $"stream={ReferenceEquals(outletInput.UpstreamSteam, superheatedSteam)}, " +
                $"inputAvailable={outletInput.AvailableProcessMassFlowKgPerSecond:R}, " +
                $"acceptedAvailable={availableProcessMassFlowKgPerSecond:R}, " +
                $"delivered={steamOutlet.HeaderInletMassFlowKgPerSecond:R}, " +
                $"converged={steamOutlet.Converged}.");
        }
    }

    /// <summary>Evaluates main outlet boundaries without advancing header, trap, or final-valve dynamics.</summary>
    public SteamOutletResult EvaluateSteamOutlet(
        SteamStream superheatedSteam,
        double availableProcessMassFlowKgPerSecond,
        double processValveOpening,
        double factoryBoundaryPressureKpaAbsolute,
        long stepIndex,
        double simulationTimeSeconds)
    {
        ArgumentNullException.ThrowIfNull(superheatedSteam);
        // Evaluated against the committed outlet state without storing the result, so it can serve
        // as the accepted outlet later.
        return _steamOutlet.Evaluate(
            new SteamOutletInput(
                superheatedSteam, processValveOpening, availableProcessMassFlowKgPerSecond,
                factoryBoundaryPressureKpaAbsolute, _configuration.Numerics.MacroStepSeconds,
                stepIndex, simulationTimeSeconds),
            _steamOutletState);
    }

    /// <summary>
    /// Relative tolerance from configuration combined with the reference flow by
    /// SteamPathCouplingTolerance.
    /// </summary>
    private double FlowTolerance(double reference) =>
        SteamPathCouplingTolerance.Calculate(
            _configuration.Numerics.SteamOutletCouplingRelativeTolerance, reference);

    /// <summary>Evaluates only the field process-control valve orifice capacity; boundary state is not advanced.</summary>
    public ProcessValveCapacityEvaluation EvaluateSteamOutletCapacity(
        SteamStream superheatedSteam,
        double processValveOpening)
    {
        ArgumentNullException.ThrowIfNull(superheatedSteam);
        // Reads the committed outlet state and the configured macro step; nothing is stored.
        return _steamOutlet.EvaluateRequestedProcessValveCapacity(
            superheatedSteam, processValveOpening,
            _configuration.Numerics.MacroStepSeconds, _steamOutletState);
    }
}
