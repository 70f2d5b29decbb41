/*
 * Projects one engine snapshot into a Sankey frame for either the thermal-distribution view, built
 * from the zonal plant energy balance, or the steam/water enthalpy view, built from the
 * longitudinal energy snapshot. Each view path runs a chain of checks and, at the first failed
 * check, returns an unavailable or faulted frame that carries a single reason. Otherwise it builds
 * nodes, flows, annotations and local residuals, assembles a provisional frame, and passes it to
 * the shared validator, whose Invalid verdict overrides the frame state and reason. When the
 * longitudinal snapshot reports an active condenser, the Supply helpers reshape either view with
 * extra condenser, electricity and loss nodes and flows.
 */
using System;
using System.Linq;
using Sollania.Contracts.Snapshots;
using Sollania.Contracts.Thermal;
using Sollania.Contracts.Zonal;
using Sollania.Visualization.Sankey.Model;
using System.Collections.Immutable;

namespace Sollania.Visualization.Sankey.Projection;

/// <summary>
/// Stateless apart from the options and validator captured in the constructor, so one instance can
/// project any number of snapshots in either view mode.
/// </summary>
public sealed class SankeySnapshotAdapter
{
    /// <summary>
    /// Node ids shared by SupplyNodes and SupplyFlows, so every condenser and supply flow lands on
    /// a node that SupplyNodes has added. Renaming one of them requires changing both helpers
    /// together.
    /// </summary>
    private const string CondenserHot = "sweetwater-condenser-hot";
    private const string CondenserCold = "sweetwater-condenser-feedwater";
    private const string SupplyElectric = "condensate-electricity";
    private const string SupplyLoss = "condensate-external-loss";

    /// <summary>
    /// Supplies MinimumReferencePowerKw, which gates the thermal frame state and the chemical-input
    /// percentages, and the residual tolerances copied into every diagnostic. It is also passed to
    /// each validator call.
    /// </summary>
    private readonly SankeyProjectionOptions _options;
    /// <summary>
    /// Each projected frame, including the non-Invalid early-exit frames, is handed to this
    /// validator, and its returned diagnostic replaces the provisional one.
    /// </summary>
    private readonly SankeyEnergyValidator _validator;

    /// <summary>
    /// Null arguments fall back to the options object returned by SankeyProjectionOptions.Current
    /// at construction time and to a freshly built validator. The fallback is stored, so this
    /// instance keeps that options object for its whole life.
    /// </summary>
    public SankeySnapshotAdapter(
        SankeyProjectionOptions options = null,
        SankeyEnergyValidator validator = null)
    {
        _options = options ?? SankeyProjectionOptions.Current;
        _validator = validator ?? new SankeyEnergyValidator();
    }

    /// <summary>
    /// Convenience overload that always selects the thermal-distribution view.
    /// </summary>
    public SankeyFrame Project(EngineSnapshot snapshot, DateTimeOffset capturedAtUtc)
    {
        return Project(snapshot, capturedAtUtc, SankeyViewMode.ThermalDistribution);
    }

    public SankeyFrame Project(EngineSnapshot snapshot, DateTimeOffset capturedAtUtc,
        SankeyViewMode viewMode)
    {
        // Unrecognised view modes throw ArgumentOutOfRangeException instead of producing a frame.
        // Both recognised modes always return a frame, even for a null snapshot.
        return viewMode switch
        {
            SankeyViewMode.ThermalDistribution => ProjectThermal(snapshot, capturedAtUtc),
            SankeyViewMode.SteamWaterEnthalpy => ProjectSteamWaterEnthalpy(snapshot, capturedAtUtc),
            _ => throw new ArgumentOutOfRangeException(nameof(viewMode), viewMode, null)
        };
    }

    /// <summary>
    /// Runs the thermal checks in a fixed order: snapshot, zonal plant, identity and contract,
    /// fuels, recovery stages, then stage order. Later steps depend on the earlier ones, so the
    /// order must be kept. For example, the fuel lookup enumerates Fuels, which the contract check
    /// first confirms is initialized.
    /// </summary>
    private SankeyFrame ProjectThermal(EngineSnapshot snapshot, DateTimeOffset capturedAtUtc)
    {
        // A missing snapshot is reported as Unavailable rather than Faulted, and the frame carries
        // no sequence, step or time values.
        if (snapshot is null)
        {
            return CreateUnavailableFrame(null, capturedAtUtc, SankeyViewMode.ThermalDistribution,
                SankeyFrameState.Unavailable, SankeyDiagnosticState.Unavailable,
                "No accepted EngineSnapshot is available.");
        }

        // Without the zonal plant there is nothing to measure, so the frame has empty flows
        // instead of zero-valued ones that would look like real readings.
        if (snapshot.ZonalPlant is null)
        {
            return CreateUnavailableFrame(
                snapshot, capturedAtUtc, SankeyViewMode.ThermalDistribution,
                SankeyFrameState.Unavailable, SankeyDiagnosticState.Unavailable,
                "EngineSnapshot.ZonalPlant is unavailable; zero power values are not fabricated.");
        }

        var zonal = snapshot.ZonalPlant;
        // Must precede TryGetFuel and TryGetRecoveryStage, because enumerating a default
        // ImmutableArray throws. The contract check rejects default Fuels and OrderedStages first.
        var contractInputError = ValidateSnapshotContract(snapshot, zonal);
        if (contractInputError is not null)
        {
            return CreateUnavailableFrame(
                snapshot, capturedAtUtc, SankeyViewMode.ThermalDistribution,
                SankeyFrameState.Faulted, SankeyDiagnosticState.Invalid, contractInputError);
        }

        // Both lookups must find exactly one matching entry. A missing fuel and a duplicated fuel
        // both fault the frame with the same message.
        if (!TryGetFuel(zonal, CombustionFuelId.BaseFuel, out var baseFuel) ||
            !TryGetFuel(zonal, CombustionFuelId.AssistFuel, out var assistFuel))
        {
            return CreateUnavailableFrame(
                snapshot, capturedAtUtc, SankeyViewMode.ThermalDistribution,
                SankeyFrameState.Faulted, SankeyDiagnosticState.Invalid,
                "The fuel breakdown does not contain exactly one base entry and one assist entry.");
        }

        // Like the fuel check, zero or several economizer or APH entries fault the frame. Extra
        // stages of other kinds are caught by the length check below.
        if (!TryGetRecoveryStage(zonal, ThermalStageId.Economizer, out var economizer) ||
            !TryGetRecoveryStage(zonal, ThermalStageId.AirPreheater, out var airPreheater))
        {
            return CreateUnavailableFrame(
                snapshot, capturedAtUtc, SankeyViewMode.ThermalDistribution,
                SankeyFrameState.Faulted, SankeyDiagnosticState.Invalid,
                "The recovery breakdown does not contain exactly one identified economizer and one identified APH.");
        }

        // Resolves the gas-path order from SeriesOrder. EconomizerThenAirPreheater puts the
        // economizer first and the APH second, and any other value puts the APH first. CreateFlows
        // uses these two to route hot gas between the recovery nodes.
        var first = zonal.HeatRecovery.SeriesOrder == HeatRecoverySeriesOrder.EconomizerThenAirPreheater
            ? economizer
            : airPreheater;
        var second = zonal.HeatRecovery.SeriesOrder == HeatRecoverySeriesOrder.EconomizerThenAirPreheater
            ? airPreheater
            : economizer;
        // Cross-checks OrderedStages against SeriesOrder. With EconomizerThenAirPreheater, the
        // array [Economizer, AirPreheater] passes, while [AirPreheater, Economizer] or a
        // three-stage array faults.
        if (zonal.HeatRecovery.OrderedStages.Length != 2 ||
            zonal.HeatRecovery.OrderedStages[0].Thermal.StageId != first.Thermal.StageId ||
            zonal.HeatRecovery.OrderedStages[1].Thermal.StageId != second.Thermal.StageId)
        {
            return CreateUnavailableFrame(
                snapshot, capturedAtUtc, SankeyViewMode.ThermalDistribution,
                SankeyFrameState.Faulted, SankeyDiagnosticState.Invalid,
                "HeatRecovery.OrderedStages does not match SeriesOrder.");
        }

        // Chemical input power is the reference for every flow percentage, for the frame's
        // ChemicalReferencePowerKw, and for the Available versus Unavailable decision below.
        var power = zonal.EnergyBalance.ChemicalInputPowerKw;
        // Node layout follows the recovery series order. SupplyNodes returns it unchanged unless
        // the longitudinal snapshot exists and reports an active condenser.
        var thermalNodes = SupplyNodes(
            SankeyTopology.CreateNodes(zonal.HeatRecovery.SeriesOrder),
            zonal.SteamWaterLongitudinalEnergy, false);
        // Flows are built before the supply rewrite, because SupplyFlows finds the spray flow by
        // its id "spray-to-attemperator" and relabels it.
        var flows = CreateFlows(zonal, baseFuel, assistFuel, economizer, airPreheater, first, second, power);
        // In thermal mode, SupplyFlows computes the added condenser flows' percentages against the
        // same chemical power as the base flows.
        flows = SupplyFlows(flows, zonal.SteamWaterLongitudinalEnergy, false, power);
        // Annotation order is zonal balance annotations, then feedwater-pump annotations, then
        // water-supply telemetry annotations.
        var baseAnnotations = CreateAnnotations(snapshot, zonal);
        baseAnnotations = baseAnnotations.AddRange(
            CreatePumpAnnotations(snapshot.FeedwaterPumping, zonal.SteamWaterLongitudinalEnergy));
        var annotations = baseAnnotations.AddRange(SupplyAnnotations(snapshot));
        // Local residuals cover the combustion, furnace, convective, steam-water, recovery and
        // stack balances. They travel inside the provisional diagnostic.
        var localResiduals = CreateLocalResiduals(zonal, economizer, airPreheater);
        // A NaN or infinite chemical power, or a power below the option minimum, leaves the frame
        // without a usable reference. For example, with a minimum of 1 kW, a power of 0.5 kW gives
        // Unavailable.
        var hasValidReferencePower = double.IsFinite(power) &&
                                     power >= _options.MinimumReferencePowerKw;
        // A published engine fault wins over the power check, so a faulted engine is reported as
        // Faulted even when its chemical power is valid.
        var frameState = snapshot.Fault is not null
            ? SankeyFrameState.Faulted
            : hasValidReferencePower
                ? SankeyFrameState.Available
                : SankeyFrameState.Unavailable;
        // The reason follows the same precedence as the state. The R format prints the minimum
        // round-trippably, so the message shows the exact threshold that was applied.
        var unavailableReason = snapshot.Fault is not null
            ? $"The engine published a fault: {snapshot.Fault.Detail}"
            : hasValidReferencePower
                ? null
                : $"Chemical power is below {_options.MinimumReferencePowerKw:R} kW.";
        // The fault type and detail become the diagnostic's only message. Without a fault the
        // message list starts empty and any further messages come from the validator.
        var faultMessages = snapshot.Fault is null
            ? ImmutableArray<string>.Empty
            : [$"Engine fault: {snapshot.Fault.Type}: {snapshot.Fault.Detail}"];
        // Provisional diagnostic: its state only records whether a usable reference exists. The
        // mapped, boundary and absolute residual fields are left null and storage is zeroed. The
        // validator's returned diagnostic replaces this one in the final frame.
        var diagnostic = new SankeyDiagnostic
        {
            SnapshotSequence = snapshot.SnapshotSequence,
            State = hasValidReferencePower
                ? SankeyDiagnosticState.Closed
                : SankeyDiagnosticState.Unavailable,
            AuthoritativeResidualPowerKw = zonal.EnergyBalance.InstantaneousResidual.PowerKw,
            AbsoluteResidualPowerKw = null,
            AuthoritativeResidualRelative = zonal.EnergyBalance.InstantaneousResidual.Relative,
            AuthoritativeMassResidualKgPerSecond = null,
            MappedMassResidualKgPerSecond = null,
            MappedResidualPowerKw = null,
            BoundaryInputPowerKw = null,
            BoundaryOutputPowerKw = null,
            AbsoluteTolerancePowerKw = _options.AbsoluteResidualTolerancePowerKw,
            RelativeTolerance = _options.RelativeResidualTolerance,
            MinimumReferencePowerKw = _options.MinimumReferencePowerKw,
            NetStorageRateKw = 0d,
            HasSignificantStorage = false,
            IsTransient = false,
            LocalResiduals = localResiduals,
            Messages = faultMessages
        };

        // CapturedAtUtc is normalised to a zero offset whatever offset the caller passed.
        // WaterSupplySource is null when the snapshot has no attemperator section.
        var frame = new SankeyFrame
        {
            ViewMode = SankeyViewMode.ThermalDistribution,
            SnapshotSequence = snapshot.SnapshotSequence,
            StepIndex = snapshot.StepIndex,
            SimulationTimeSeconds = snapshot.SimulationTimeSeconds,
            ConfigurationRevision = snapshot.ConfigurationRevision,
            CapturedAtUtc = capturedAtUtc.ToUniversalTime(),
            BoundaryId = zonal.EnergyBalance.BoundaryId,
            ChemicalReferencePowerKw = power,
            LongitudinalMetadata = null,
            Nodes = thermalNodes,
            Flows = flows,
            Annotations = annotations,
            Diagnostic = diagnostic,
            State = frameState,
            UnavailableReason = unavailableReason,
            WaterSupplySource = snapshot.Attemperator?.WaterSupply.Source
        };

        // The validator sees the fully assembled frame, including the supply nodes and flows, so
        // condenser flows take part in its checks.
        var validation = _validator.Validate(frame, _options);
        // Only an Invalid validation downgrades the state, to Faulted. Any other verdict keeps the
        // state chosen above, so Warning or Closed never turns Unavailable into Available.
        var finalState = validation.State == SankeyDiagnosticState.Invalid
            ? SankeyFrameState.Faulted
            : frameState;
        // On Invalid, the reason becomes the validator messages joined with single spaces,
        // replacing any fault or low-power reason.
        return frame with
        {
            Diagnostic = validation,
            State = finalState,
            UnavailableReason = validation.State == SankeyDiagnosticState.Invalid
                ? string.Join(" ", validation.Messages)
                : unavailableReason
        };
    }

    /// <summary>
    /// Runs the enthalpy checks in order: snapshot, zonal plant, identity, presence of the
    /// longitudinal snapshot, then its full contract. Each failure returns early with one reason.
    /// Unlike the thermal path, a low chemical power never makes this view unavailable.
    /// </summary>
    private SankeyFrame ProjectSteamWaterEnthalpy(EngineSnapshot snapshot, DateTimeOffset capturedAtUtc)
    {
        if (snapshot is null)
        {
            return CreateUnavailableFrame(null, capturedAtUtc, SankeyViewMode.SteamWaterEnthalpy,
                SankeyFrameState.Unavailable, SankeyDiagnosticState.Unavailable,
                "No accepted EngineSnapshot is available.");
        }
        if (snapshot.ZonalPlant is null)
        {
            return CreateUnavailableFrame(snapshot, capturedAtUtc, SankeyViewMode.SteamWaterEnthalpy,
                SankeyFrameState.Unavailable, SankeyDiagnosticState.Unavailable,
                "EngineSnapshot.ZonalPlant is unavailable; enthalpy values are not fabricated.");
        }

        var zonal = snapshot.ZonalPlant;
        // Only the common identity fields are checked here. The fuel, recovery and boundary checks
        // of the thermal path do not apply to this view.
        var error = ValidateAcceptedCycle(snapshot, zonal);
        if (error is not null)
            return CreateUnavailableFrame(snapshot, capturedAtUtc, SankeyViewMode.SteamWaterEnthalpy,
                SankeyFrameState.Faulted, SankeyDiagnosticState.Invalid, error);

        // The public snapshot is not weakened merely because an older producer has no longitudinal contract.
        var longitudinal = zonal.SteamWaterLongitudinalEnergy;
        // A missing longitudinal snapshot is Unavailable rather than Faulted, and no stream
        // properties are rebuilt from other parts of the zonal plant.
        if (longitudinal is null)
            return CreateUnavailableFrame(snapshot, capturedAtUtc, SankeyViewMode.SteamWaterEnthalpy,
                SankeyFrameState.Unavailable, SankeyDiagnosticState.Unavailable,
                "SteamWaterLongitudinalEnergy is unavailable; properties are not reconstructed.");

        // After this passes, every stream and balance used below is non-null and has been checked
        // for finiteness and consistency.
        error = ValidateLongitudinalContract(longitudinal);
        if (error is not null)
            return CreateUnavailableFrame(snapshot, capturedAtUtc, SankeyViewMode.SteamWaterEnthalpy,
                SankeyFrameState.Faulted, SankeyDiagnosticState.Invalid, error);

        // The zero chemical power is never used, because the longitudinal branch of SupplyFlows
        // builds flows with LongitudinalPowerFlow, which computes no percentages.
        var flows = SupplyFlows(CreateLongitudinalFlows(longitudinal), longitudinal, true, 0d);
        var baseAnnotations = CreateLongitudinalAnnotations(longitudinal);
        baseAnnotations = baseAnnotations.AddRange(
            CreatePumpAnnotations(snapshot.FeedwaterPumping, longitudinal));
        var annotations = baseAnnotations.AddRange(SupplyAnnotations(snapshot));
        // The drum-metal entry has no mass residual of its own and is given zero. The other
        // entries take theirs from their balance snapshots.
        var residuals = CreateLongitudinalResiduals(longitudinal);
        var faultMessages = snapshot.Fault is null
            ? ImmutableArray<string>.Empty
            : [$"Engine fault: {snapshot.Fault.Type}: {snapshot.Fault.Detail}"];

        // The provisional state is always Warning, and the global energy and mass residuals are
        // copied from the published global balance. The validator's diagnostic replaces this one.
        var diagnostic = new SankeyDiagnostic
        {
            SnapshotSequence = snapshot.SnapshotSequence,
            State = SankeyDiagnosticState.Warning,
            AuthoritativeResidualPowerKw = longitudinal.GlobalBalance.EnergyResidual.PowerKw,
            AbsoluteResidualPowerKw = null,
            AuthoritativeResidualRelative = longitudinal.GlobalBalance.EnergyResidual.Relative,
            AuthoritativeMassResidualKgPerSecond = longitudinal.GlobalBalance.MassResidualKgPerSecond,
            MappedMassResidualKgPerSecond = null,
            MappedResidualPowerKw = null,
            BoundaryInputPowerKw = null,
            BoundaryOutputPowerKw = null,
            AbsoluteTolerancePowerKw = _options.AbsoluteResidualTolerancePowerKw,
            RelativeTolerance = _options.RelativeResidualTolerance,
            MinimumReferencePowerKw = _options.MinimumReferencePowerKw,
            NetStorageRateKw = 0d,
            HasSignificantStorage = false,
            IsTransient = false,
            LocalResiduals = residuals,
            Messages = faultMessages
        };

        // The chemical fields are null here, and the enthalpy reference identity, version,
        // description, reference enthalpy and property model travel in LongitudinalMetadata
        // instead.
        var frame = new SankeyFrame
        {
            ViewMode = SankeyViewMode.SteamWaterEnthalpy,
            SnapshotSequence = snapshot.SnapshotSequence,
            StepIndex = snapshot.StepIndex,
            SimulationTimeSeconds = snapshot.SimulationTimeSeconds,
            ConfigurationRevision = snapshot.ConfigurationRevision,
            CapturedAtUtc = capturedAtUtc.ToUniversalTime(),
            BoundaryId = null,
            ChemicalReferencePowerKw = null,
            LongitudinalMetadata = new SankeyLongitudinalMetadata
            {
                BoundaryId = longitudinal.BoundaryId,
                ReferenceId = longitudinal.ReferenceId,
                ReferenceVersion = longitudinal.Reference.Version,
                ReferenceDescription = longitudinal.Reference.Description,
                ReferenceSpecificEnthalpyKjPerKg = longitudinal.Reference.ReferenceSpecificEnthalpyKjPerKg,
                PropertyModel = longitudinal.Reference.PropertyModel
            },
            Nodes = SupplyNodes(SankeyTopology.CreateSteamWaterLongitudinalNodes(), longitudinal, true),
            Flows = flows,
            Annotations = annotations,
            Diagnostic = diagnostic,
            State = snapshot.Fault is null ? SankeyFrameState.Available : SankeyFrameState.Faulted,
            UnavailableReason = snapshot.Fault is null
                ? null
                : $"The engine published a fault: {snapshot.Fault.Detail}",
            WaterSupplySource = snapshot.Attemperator?.WaterSupply.Source
        };

        // As in the thermal view, only Invalid forces Faulted. Otherwise the state reflects only
        // whether the engine published a fault.
        var validation = _validator.Validate(frame, _options);
        var state = validation.State == SankeyDiagnosticState.Invalid
            ? SankeyFrameState.Faulted
            : frame.State;
        return frame with
        {
            Diagnostic = validation,
            State = state,
            UnavailableReason = validation.State == SankeyDiagnosticState.Invalid
                ? string.Join(" ", validation.Messages)
                : frame.UnavailableReason
        };
    }

    /// <summary>
    /// Builds the longitudinal diagram as a fixed set of flows. Material streams carry enthalpy
    /// flow. Applied heat, drum-metal exchange and accumulation carry power. The published global
    /// residual is attached as a diagnostic flow. The applied-feedwater label changes when the
    /// condenser is active. The separator-to-primary flow takes PrimarySuperheaterIn, which the
    /// contract check requires to match SeparatorSteamOut.
    /// </summary>
    private ImmutableArray<SankeyFlow> CreateLongitudinalFlows(SteamWaterLongitudinalEnergySnapshot energy)
    {
        return ImmutableArray.Create(
            LongitudinalMaterialFlow("longitudinal-spray-water", "longitudinal-spray-water",
                "longitudinal-attemperator", energy.SprayWater, SankeyFlowBoundaryRole.BoundaryInput,
                "Spray water from common pump", 100),
            LongitudinalMaterialFlow("longitudinal-raw-feedwater", "longitudinal-raw-feedwater",
                "longitudinal-economizer", energy.RawFeedwater, SankeyFlowBoundaryRole.BoundaryInput,
                "Raw feedwater", 100),
            LongitudinalMaterialFlow("longitudinal-applied-feedwater", "longitudinal-economizer",
                "longitudinal-inventory", energy.AppliedFeedwater, SankeyFlowBoundaryRole.Internal,
                energy.CondenserActive ? "Post-condenser feedwater" : "Post-economizer feedwater", 100),
            LongitudinalMaterialFlow("longitudinal-wet-steam-withdrawal", "longitudinal-inventory",
                "longitudinal-separator", energy.WetSteamWithdrawal, SankeyFlowBoundaryRole.Internal,
                "Wet steam withdrawal", 100),
            LongitudinalMaterialFlow("longitudinal-separator-to-primary-superheater",
                "longitudinal-separator", "longitudinal-primary-superheater",
                energy.PrimarySuperheaterIn, SankeyFlowBoundaryRole.Internal,
                "Separated steam to Primary SH", 100),
            LongitudinalMaterialFlow("longitudinal-separated-liquid-return", "longitudinal-separator",
                "longitudinal-inventory", energy.SeparatedLiquidReturn, SankeyFlowBoundaryRole.Internal,
                "Separated liquid return", 90),
            LongitudinalMaterialFlow("longitudinal-primary-superheater-out",
                "longitudinal-primary-superheater", "longitudinal-attemperator",
                energy.PrimarySuperheaterOut, SankeyFlowBoundaryRole.Internal,
                "Primary SH outlet", 100),
            LongitudinalMaterialFlow("longitudinal-attemperator-out", "longitudinal-attemperator",
                "longitudinal-final-superheater", energy.AttemperatorOut, SankeyFlowBoundaryRole.Internal,
                "Interstage equilibrium mixture", 100),
            LongitudinalMaterialFlow("longitudinal-final-superheater-out",
                "longitudinal-final-superheater", "longitudinal-post-final-superheater-split",
                energy.FinalSuperheaterOut, SankeyFlowBoundaryRole.Internal,
                "Final SH outlet", 100),
            LongitudinalMaterialFlow("longitudinal-header-in",
                "longitudinal-post-final-superheater-split", "longitudinal-header",
                energy.HeaderIn, SankeyFlowBoundaryRole.Internal, "Header inlet", 100),
            LongitudinalMaterialFlow("longitudinal-factory-out", "longitudinal-header",
                "longitudinal-factory", energy.FactoryOut, SankeyFlowBoundaryRole.BoundaryOutput,
                "Steam to factory", 100),
            LongitudinalMaterialFlow("longitudinal-drum-safety-out", "longitudinal-inventory",
                "longitudinal-drum-safety", energy.DrumSafetyOut, SankeyFlowBoundaryRole.BoundaryOutput,
                "Drum PSV", 90),
            LongitudinalMaterialFlow("longitudinal-superheater-safety-out",
                "longitudinal-post-final-superheater-split", "longitudinal-superheater-safety",
                energy.SuperheaterSafetyOut, SankeyFlowBoundaryRole.BoundaryOutput,
                "Post-superheater PSV", 90),
            LongitudinalMaterialFlow("longitudinal-blowdown-out", "longitudinal-inventory",
                "longitudinal-blowdown", energy.BlowdownOut, SankeyFlowBoundaryRole.BoundaryOutput,
                "Blowdown", 90),
            LongitudinalPowerFlow("longitudinal-economizer-heat", "longitudinal-applied-heat",
                "longitudinal-economizer", energy.EconomizerAppliedHeatPowerKw,
                SankeyFlowClass.AppliedHeat, SankeyFlowBoundaryRole.BoundaryInput,
                "Heat applied to economizer", labelPriority: 90),
            LongitudinalPowerFlow("longitudinal-evaporator-1-heat", "longitudinal-applied-heat",
                "longitudinal-inventory", energy.Evaporator1AppliedHeatPowerKw,
                SankeyFlowClass.AppliedHeat, SankeyFlowBoundaryRole.BoundaryInput,
                "Evaporator 1 heat", labelPriority: 90),
            LongitudinalPowerFlow("longitudinal-evaporator-2-heat", "longitudinal-applied-heat",
                "longitudinal-inventory", energy.Evaporator2AppliedHeatPowerKw,
                SankeyFlowClass.AppliedHeat, SankeyFlowBoundaryRole.BoundaryInput,
                "Evaporator 2 heat", labelPriority: 90),
            LongitudinalPowerFlow("longitudinal-primary-superheater-heat", "longitudinal-applied-heat",
                "longitudinal-primary-superheater", energy.PrimarySuperheaterMetalToSteamPowerKw,
                SankeyFlowClass.AppliedHeat, SankeyFlowBoundaryRole.BoundaryInput,
                "Primary SH metal-to-steam heat", labelPriority: 90),
            LongitudinalPowerFlow("longitudinal-final-superheater-heat", "longitudinal-applied-heat",
                "longitudinal-final-superheater", energy.FinalSuperheaterMetalToSteamPowerKw,
                SankeyFlowClass.AppliedHeat, SankeyFlowBoundaryRole.BoundaryInput,
                "Final SH metal-to-steam heat", labelPriority: 90),
            LongitudinalPowerFlow("longitudinal-inventory-to-drum-metal", "longitudinal-inventory",
                "longitudinal-drum-metal", energy.InventoryToDrumMetalPowerKw,
                SankeyFlowClass.DrumMetalExchange, SankeyFlowBoundaryRole.Internal,
                "Inventory ↔ drum metal", labelPriority: 90),
            LongitudinalPowerFlow("longitudinal-drum-metal-environment", "longitudinal-drum-metal",
                "longitudinal-environment", energy.DrumMetalEnvironmentNetPowerKw,
                SankeyFlowClass.EnvironmentNet, SankeyFlowBoundaryRole.BoundaryOutput,
                "Drum metal ↔ environment", labelPriority: 80),
            LongitudinalPowerFlow("longitudinal-drum-metal-storage", "longitudinal-drum-metal",
                "longitudinal-drum-metal-storage", energy.DrumMetalStorageRateKw,
                SankeyFlowClass.DrumMetalStorage, SankeyFlowBoundaryRole.BoundaryOutput,
                "Drum-metal accumulation", labelPriority: 80),
            LongitudinalPowerFlow("longitudinal-inventory-storage", "longitudinal-inventory",
                "longitudinal-storage", energy.InventoryEnergyAccumulationRateKw,
                SankeyFlowClass.Storage, SankeyFlowBoundaryRole.BoundaryOutput,
                "Inventory accumulation", labelPriority: 80),
            LongitudinalPowerFlow("longitudinal-header-storage", "longitudinal-header",
                "longitudinal-storage", energy.HeaderEnergyAccumulationRateKw,
                SankeyFlowClass.Storage, SankeyFlowBoundaryRole.BoundaryOutput,
                "Header accumulation", labelPriority: 80),
            LongitudinalPowerFlow("longitudinal-global-residual", "longitudinal-balance",
                "longitudinal-residual", energy.GlobalBalance.EnergyResidual.PowerKw,
                SankeyFlowClass.Residual, SankeyFlowBoundaryRole.Diagnostic,
                "Published global residual", labelPriority: 100));
    }

    /// <summary>
    /// Material streams always take the SteamWaterEnthalpy class and keep the stream's own enthalpy
    /// reference id, so the renderer can tell which reference the width is measured against.
    /// </summary>
    private SankeyFlow LongitudinalMaterialFlow(string id, string sourceNodeId, string targetNodeId,
        SteamEnergyStreamSnapshot stream, SankeyFlowBoundaryRole boundaryRole, string label,
        int labelPriority)
    {
        return LongitudinalPowerFlow(id, sourceNodeId, targetNodeId, stream.EnthalpyFlowKw,
            SankeyFlowClass.SteamWaterEnthalpy, boundaryRole, label, labelPriority, stream.ReferenceId);
    }

    /// <summary>
    /// A negative finite power swaps the source and target and uses the reverse port ids, while
    /// SignedPowerKw keeps its sign. For example, -12 kW from A to B is drawn from B to A with
    /// width 12. A NaN or infinite value is never reversed, gets no width and is marked Invalid. No
    /// percentage is computed in this view.
    /// </summary>
    private static SankeyFlow LongitudinalPowerFlow(string id, string sourceNodeId, string targetNodeId,
        double signedPowerKw, SankeyFlowClass flowClass, SankeyFlowBoundaryRole boundaryRole, string label,
        int labelPriority, SteamEnergyReferenceId? energyReferenceId = null)
    {
        var valid = double.IsFinite(signedPowerKw);
        var reversed = valid && signedPowerKw < 0d;
        return new SankeyFlow
        {
            Id = id,
            SourceNodeId = reversed ? targetNodeId : sourceNodeId,
            SourcePortId = reversed ? $"{id}:reverse-out" : $"{id}:out",
            TargetNodeId = reversed ? sourceNodeId : targetNodeId,
            TargetPortId = reversed ? $"{id}:reverse-in" : $"{id}:in",
            SignedPowerKw = signedPowerKw,
            GeometryPowerKw = valid ? Math.Abs(signedPowerKw) : null,
            FlowClass = flowClass,
            BoundaryRole = boundaryRole,
            Label = label,
            Unit = "kW",
            PercentageOfChemicalInput = null,
            EnergyReferenceId = energyReferenceId,
            DataQuality = valid ? SankeyDataQuality.Valid : SankeyDataQuality.Invalid,
            LabelPriority = labelPriority,
            WasDirectionReversed = reversed
        };
    }

    /// <summary>
    /// Builds the thermal diagram's flows. The recovery node ids are derived from the series order,
    /// so the two gas-path flows between the convective zone and the stack follow whichever stage
    /// comes first.
    /// </summary>
    private ImmutableArray<SankeyFlow> CreateFlows(
        ZonalPlantSnapshot zonal,
        FuelCombustionSnapshot baseFuel,
        FuelCombustionSnapshot assistFuel,
        HeatRecoveryStageSnapshot economizer,
        HeatRecoveryStageSnapshot airPreheater,
        HeatRecoveryStageSnapshot firstRecovery,
        HeatRecoveryStageSnapshot secondRecovery,
        double referencePowerKw)
    {
        var firstNodeId = RecoveryNodeId(firstRecovery.Thermal.StageId);
        var secondNodeId = RecoveryNodeId(secondRecovery.Thermal.StageId);
        var waterSteam = zonal.EnergyBalance.SteamWaterHeatTransfer;

        // Steam flows between superheater banks are computed here as mass flow times specific
        // enthalpy. For example, 10 kg/s at 3000 kJ/kg gives 30000 kW. Other flows copy published
        // powers. The recovery environment loss is attached to whichever recovery node is first.
        return ImmutableArray.Create(
            Flow("air-inlet-sensible", "ambient-air", "combustion-release",
                zonal.EnergyBalance.AirInletSensiblePowerKw,
                SankeyFlowClass.HotGasPassThrough, SankeyFlowBoundaryRole.BoundaryInput,
                "Inlet air sensible enthalpy", referencePowerKw, 90),
            Flow("fan-electrical-input", "fan-electricity", "fans",
                zonal.EnergyBalance.FanElectricalPowerKw,
                SankeyFlowClass.AppliedHeat, SankeyFlowBoundaryRole.BoundaryInput,
                "VTF + VTI electricity", referencePowerKw, 90),
            Flow("fan-motor-loss", "fans", "environment",
                zonal.EnergyBalance.FanMotorLossPowerKw,
                SankeyFlowClass.EnvironmentNet, SankeyFlowBoundaryRole.BoundaryOutput,
                "Fan motor losses", referencePowerKw, 80),
            Flow("forced-draft-shaft", "fans", "combustion-release",
                zonal.AirGasNetwork.Components.Single(c => c.Id == "ForcedDraftFan").FanShaftPowerKw,
                SankeyFlowClass.AppliedHeat, SankeyFlowBoundaryRole.Internal,
                "VTF shaft work to air", referencePowerKw, 70),
            Flow("induced-draft-shaft", "fans", "stack-shell",
                zonal.AirGasNetwork.Components.Single(c => c.Id == "InducedDraftFan").FanShaftPowerKw,
                SankeyFlowClass.AppliedHeat, SankeyFlowBoundaryRole.Internal,
                "VTI shaft work to gas", referencePowerKw, 70),
            Flow("base-fuel-chemical", "fuel-base", "chemical-input", baseFuel.ChemicalPowerKw,
                SankeyFlowClass.ChemicalInput, SankeyFlowBoundaryRole.BoundaryInput,
                "Base-fuel chemical power", referencePowerKw, 100),
            Flow("assist-fuel-chemical", "fuel-assist", "chemical-input", assistFuel.ChemicalPowerKw,
                SankeyFlowClass.ChemicalInput, SankeyFlowBoundaryRole.BoundaryInput,
                "Assist-fuel chemical power", referencePowerKw, 100),
            Flow("chemical-released", "chemical-input", "combustion-release",
                zonal.EnergyBalance.ReleasedChemicalPowerKw,
                SankeyFlowClass.ReleasedChemical, SankeyFlowBoundaryRole.Internal,
                "Released power", referencePowerKw, 100),
            Flow("chemical-unreleased", "chemical-input", "unreleased-chemical",
                zonal.EnergyBalance.UnreleasedChemicalPowerKw,
                SankeyFlowClass.UnreleasedChemical, SankeyFlowBoundaryRole.BoundaryOutput,
                "Unreleased chemical power", referencePowerKw, 100),
            Flow("combustion-hot-gas", "combustion-release", "furnace-zone-1",
                zonal.Combustion.GasOut.EnthalpyFlowKw, SankeyFlowClass.HotGasPassThrough,
                SankeyFlowBoundaryRole.Internal, "Gas to furnace", referencePowerKw, 50),
            Flow("furnace-hot-gas", "furnace-zone-1", "hot-final-superheater",
                zonal.FurnaceZone1.Common.GasOut.EnthalpyFlowKw, SankeyFlowClass.HotGasPassThrough,
                SankeyFlowBoundaryRole.Internal, "Gas to Final SH", referencePowerKw, 50),
            Flow("final-to-primary-superheater-hot-gas", "hot-final-superheater",
                "hot-primary-superheater",
                zonal.ConvectiveZone2.SuperheaterTrain.GasBetweenBanks.EnthalpyFlowKw,
                SankeyFlowClass.HotGasPassThrough, SankeyFlowBoundaryRole.Internal,
                "Gas from Final SH to Primary SH", referencePowerKw, 50),
            Flow("primary-superheater-hot-gas", "hot-primary-superheater", "hot-evaporator-2",
                zonal.ConvectiveZone2.SuperheaterTrain.GasOut.EnthalpyFlowKw,
                SankeyFlowClass.HotGasPassThrough, SankeyFlowBoundaryRole.Internal,
                "Gas to evaporator 2", referencePowerKw, 50),
            Flow("convective-to-recovery-first", "hot-evaporator-2", firstNodeId,
                firstRecovery.Thermal.GasIn.EnthalpyFlowKw, SankeyFlowClass.HotGasPassThrough,
                SankeyFlowBoundaryRole.Internal, "Gas to recovery stage 1", referencePowerKw, 50),
            Flow("recovery-first-to-second", firstNodeId, secondNodeId,
                firstRecovery.Thermal.GasOut.EnthalpyFlowKw, SankeyFlowClass.HotGasPassThrough,
                SankeyFlowBoundaryRole.Internal, "Gas between recovery stages", referencePowerKw, 50),
            Flow("recovery-second-to-stack", secondNodeId, "stack-shell",
                secondRecovery.Thermal.GasOut.EnthalpyFlowKw, SankeyFlowClass.HotGasPassThrough,
                SankeyFlowBoundaryRole.Internal, "Gas to stack", referencePowerKw, 50),
            Flow("evaporator-1-heat-transfer", "furnace-zone-1", "drum-evaporator-1",
                zonal.SteamWaterSystem.Evaporator1PowerKw,
                SankeyFlowClass.SteamWaterHeatTransfer, SankeyFlowBoundaryRole.BoundaryOutput,
                "Heat to evaporator 1", referencePowerKw, 100),
            Flow("evaporator-2-heat-transfer", "hot-evaporator-2", "water-evaporator-2",
                zonal.SteamWaterSystem.Evaporator2PowerKw,
                SankeyFlowClass.SteamWaterHeatTransfer, SankeyFlowBoundaryRole.BoundaryOutput,
                "Heat to evaporator 2", referencePowerKw, 100),
            Flow("primary-superheater-gas-to-metal", "hot-primary-superheater",
                "primary-superheater-metal",
                zonal.ConvectiveZone2.SuperheaterTrain.PrimarySuperheater.GasToMetalPowerKw,
                SankeyFlowClass.InternalRecovery, SankeyFlowBoundaryRole.Internal,
                "Primary SH gas to metal", referencePowerKw, 100),
            Flow("primary-superheater-metal-to-steam", "primary-superheater-metal", "steam-primary-superheater",
                zonal.ConvectiveZone2.SuperheaterTrain.PrimarySuperheater.MetalToSteamPowerKw,
                SankeyFlowClass.SteamWaterHeatTransfer, SankeyFlowBoundaryRole.BoundaryOutput,
                "Primary SH metal to steam", referencePowerKw, 100),
            Flow("primary-superheater-metal-storage", "primary-superheater-metal", "hot-storage",
                zonal.ConvectiveZone2.SuperheaterTrain.PrimarySuperheater.MetalStorageRateKw,
                SankeyFlowClass.Storage, SankeyFlowBoundaryRole.BoundaryOutput,
                "Primary SH metal storage", referencePowerKw, 80),
            Flow("final-superheater-gas-to-metal", "hot-final-superheater",
                "final-superheater-metal",
                zonal.ConvectiveZone2.SuperheaterTrain.FinalSuperheater.GasToMetalPowerKw,
                SankeyFlowClass.InternalRecovery, SankeyFlowBoundaryRole.Internal,
                "Final SH gas to metal", referencePowerKw, 100),
            Flow("final-superheater-metal-to-steam", "final-superheater-metal",
                "steam-final-superheater",
                zonal.ConvectiveZone2.SuperheaterTrain.FinalSuperheater.MetalToSteamPowerKw,
                SankeyFlowClass.SteamWaterHeatTransfer, SankeyFlowBoundaryRole.BoundaryOutput,
                "Final SH metal to steam", referencePowerKw, 100),
            Flow("final-superheater-metal-storage", "final-superheater-metal", "hot-storage",
                zonal.ConvectiveZone2.SuperheaterTrain.FinalSuperheater.MetalStorageRateKw,
                SankeyFlowClass.Storage, SankeyFlowBoundaryRole.BoundaryOutput,
                "Final SH metal storage", referencePowerKw, 80),
            Flow("spray-to-attemperator", "spray-water", "steam-attemperator",
                zonal.ConvectiveZone2.SuperheaterTrain.AttemperatorWaterEnthalpyFlowKw,
                SankeyFlowClass.SteamWaterEnthalpy, SankeyFlowBoundaryRole.Internal,
                "Spray water enthalpy (external to chemical balance)", referencePowerKw, 100),
            Flow("primary-to-interstage-steam", "steam-primary-superheater", "steam-attemperator",
                zonal.ConvectiveZone2.SuperheaterTrain.PrimarySuperheater.SteamOut.MassFlowKgPerSecond *
                zonal.ConvectiveZone2.SuperheaterTrain.PrimarySuperheater.SteamOut.SpecificEnthalpyKjPerKg,
                SankeyFlowClass.SteamWaterEnthalpy, SankeyFlowBoundaryRole.Internal,
                "Primary SH steam to attemperator", referencePowerKw, 60),
            Flow("separation-to-primary-steam", "steam-separation", "steam-primary-superheater",
                zonal.ConvectiveZone2.SuperheaterTrain.SteamIn.MassFlowKgPerSecond *
                zonal.ConvectiveZone2.SuperheaterTrain.SteamIn.SpecificEnthalpyKjPerKg,
                SankeyFlowClass.SteamWaterEnthalpy, SankeyFlowBoundaryRole.Internal,
                "Separated steam to Primary SH", referencePowerKw, 60),
            Flow("interstage-to-final-steam", "steam-attemperator", "steam-final-superheater",
                zonal.ConvectiveZone2.SuperheaterTrain.SteamBetweenBanks.MassFlowKgPerSecond *
                zonal.ConvectiveZone2.SuperheaterTrain.SteamBetweenBanks.SpecificEnthalpyKjPerKg,
                SankeyFlowClass.SteamWaterEnthalpy, SankeyFlowBoundaryRole.Internal,
                "Attemperated steam to Final SH", referencePowerKw, 100),
            Flow("final-to-process-steam", "steam-final-superheater", "process-header",
                zonal.ConvectiveZone2.SuperheaterTrain.SteamOut.MassFlowKgPerSecond *
                zonal.ConvectiveZone2.SuperheaterTrain.SteamOut.SpecificEnthalpyKjPerKg,
                SankeyFlowClass.SteamWaterEnthalpy, SankeyFlowBoundaryRole.Internal,
                "Final SH steam to process and safety", referencePowerKw, 60),
            Flow("economizer-recovered", "hot-economizer", "recovery-feedback",
                economizer.RecoveredToColdSidePowerKw, SankeyFlowClass.InternalRecovery,
                SankeyFlowBoundaryRole.Internal, "Recovered by economizer", referencePowerKw, 80),
            Flow("air-preheater-recovered", "hot-air-preheater", "recovery-feedback",
                airPreheater.RecoveredToColdSidePowerKw, SankeyFlowClass.InternalRecovery,
                SankeyFlowBoundaryRole.Internal, "Recovered by APH", referencePowerKw, 80),
            Flow("feedwater-preheat-applied", "recovery-feedback", "water-economizer",
                waterSteam!.AppliedFeedwaterPreheatPowerKw, SankeyFlowClass.SteamWaterHeatTransfer,
                SankeyFlowBoundaryRole.BoundaryOutput, "Applied feedwater preheating",
                referencePowerKw, 100),
            Flow("combustion-air-preheat-applied", "recovery-feedback", "combustion-release",
                zonal.HeatRecovery.Feedback.AppliedToCombustionAirPowerKw,
                SankeyFlowClass.InternalRecovery, SankeyFlowBoundaryRole.Internal,
                "APH return to combustion", referencePowerKw, 90),
            Flow("furnace-environment-net", "furnace-zone-1", "environment",
                zonal.FurnaceZone1.Common.Balance.EnvironmentNetPowerKw,
                SankeyFlowClass.EnvironmentNet, SankeyFlowBoundaryRole.BoundaryOutput,
                "Net furnace environment", referencePowerKw, 90),
            Flow("convective-environment-net", "hot-evaporator-2", "environment",
                zonal.ConvectiveZone2.Common.Balance.EnvironmentNetPowerKw,
                SankeyFlowClass.EnvironmentNet, SankeyFlowBoundaryRole.BoundaryOutput,
                "Net convective-zone environment", referencePowerKw, 90),
            Flow("recovery-environment-net", firstNodeId, "environment",
                zonal.HeatRecovery.Balance.EnvironmentLossKw,
                SankeyFlowClass.EnvironmentNet, SankeyFlowBoundaryRole.BoundaryOutput,
                "Net recovery environment", referencePowerKw, 90),
            Flow("stack-environment-net", "stack-shell", "environment",
                zonal.Stack.ShellEnvironmentLossKw,
                SankeyFlowClass.EnvironmentNet, SankeyFlowBoundaryRole.BoundaryOutput,
                "Shell loss", referencePowerKw, 90),
            Flow("stack-exhaust-sensible", "stack-shell", "stack-exhaust",
                zonal.EnergyBalance.StackExhaustSensiblePowerKw,
                SankeyFlowClass.StackExhaust, SankeyFlowBoundaryRole.BoundaryOutput,
                "Sensible exhaust", referencePowerKw, 100),
            Flow("furnace-storage", "furnace-zone-1", "hot-storage",
                zonal.FurnaceZone1.Common.Balance.StorageRateKw,
                SankeyFlowClass.Storage, SankeyFlowBoundaryRole.BoundaryOutput,
                "Furnace storage", referencePowerKw, 90),
            Flow("evaporator-2-metal-storage", "hot-evaporator-2", "hot-storage",
                zonal.ConvectiveZone2.Evaporator2MetalStorageRateKw,
                SankeyFlowClass.Storage, SankeyFlowBoundaryRole.BoundaryOutput,
                "Evaporator 2 metal storage", referencePowerKw, 90),
            Flow("convective-storage", "hot-evaporator-2", "hot-storage",
                zonal.ConvectiveZone2.Envelope.StorageRateKw,
                SankeyFlowClass.Storage, SankeyFlowBoundaryRole.BoundaryOutput,
                "Convective-envelope storage", referencePowerKw, 90),
            Flow("economizer-line-storage", "hot-economizer", "hot-storage",
                economizer.LineNode.StorageRateKw,
                SankeyFlowClass.Storage, SankeyFlowBoundaryRole.BoundaryOutput,
                "Economizer-line storage", referencePowerKw, 80),
            Flow("air-preheater-line-storage", "hot-air-preheater", "hot-storage",
                airPreheater.LineNode.StorageRateKw,
                SankeyFlowClass.Storage, SankeyFlowBoundaryRole.BoundaryOutput,
                "APH-line storage", referencePowerKw, 80),
            Flow("stack-storage", "stack-shell", "hot-storage",
                zonal.Stack.ShellStorageRateKw,
                SankeyFlowClass.Storage, SankeyFlowBoundaryRole.BoundaryOutput,
                "Shell storage", referencePowerKw, 80),
            Flow("recovery-feedback-storage", "recovery-feedback", "hot-storage",
                zonal.HeatRecovery.Feedback.StorageRateKw,
                SankeyFlowClass.Storage, SankeyFlowBoundaryRole.BoundaryOutput,
                "Feedback storage", referencePowerKw, 90),
            Flow("instantaneous-residual", "chemical-input", "energy-residual",
                zonal.EnergyBalance.InstantaneousResidual.PowerKw,
                SankeyFlowClass.Residual, SankeyFlowBoundaryRole.Diagnostic,
                "Numerical residual", referencePowerKw, 100)
        );
    }

    /// <summary>
    /// Uses the same reversal and validity rules as LongitudinalPowerFlow and adds the share of
    /// chemical input, which keeps its sign. For example, -50 kW against a 2000 kW reference gives
    /// -2.5. When the value is invalid, or the reference is non-finite or below the option minimum,
    /// the percentage is null.
    /// </summary>
    private SankeyFlow Flow(
        string id,
        string sourceNodeId,
        string targetNodeId,
        double signedPowerKw,
        SankeyFlowClass flowClass,
        SankeyFlowBoundaryRole boundaryRole,
        string label,
        double referencePowerKw,
        int labelPriority)
    {
        var valid = double.IsFinite(signedPowerKw);
        var reversed = valid && signedPowerKw < 0d;
        var geometrySource = reversed ? targetNodeId : sourceNodeId;
        var geometryTarget = reversed ? sourceNodeId : targetNodeId;
        var hasReference = double.IsFinite(referencePowerKw) &&
                           referencePowerKw >= _options.MinimumReferencePowerKw;

        return new SankeyFlow
        {
            Id = id,
            SourceNodeId = geometrySource,
            SourcePortId = reversed ? $"{id}:reverse-out" : $"{id}:out",
            TargetNodeId = geometryTarget,
            TargetPortId = reversed ? $"{id}:reverse-in" : $"{id}:in",
            SignedPowerKw = signedPowerKw,
            GeometryPowerKw = valid ? Math.Abs(signedPowerKw) : null,
            FlowClass = flowClass,
            BoundaryRole = boundaryRole,
            Label = label,
            Unit = "kW",
            PercentageOfChemicalInput = valid && hasReference
                ? 100d * signedPowerKw / referencePowerKw
                : null,
            EnergyReferenceId = null,
            DataQuality = valid ? SankeyDataQuality.Valid : SankeyDataQuality.Invalid,
            LabelPriority = labelPriority,
            WasDirectionReversed = reversed
        };
    }

    /// <summary>
    /// Emits five property annotations per stream, then inventory and header mass accumulation and
    /// the global mass residual. The primary-superheater inlet set is marked auxiliary because it
    /// shares its flow id with the separator-outlet set. The contract requires the two streams to
    /// be equivalent.
    /// </summary>
    private static ImmutableArray<SankeyAnnotation> CreateLongitudinalAnnotations(
        SteamWaterLongitudinalEnergySnapshot energy)
    {
        var annotations = ImmutableArray.CreateBuilder<SankeyAnnotation>();
        AddStreamAnnotations(annotations, "raw-feedwater", "Raw feedwater",
            "longitudinal-raw-feedwater", energy.RawFeedwater);
        AddStreamAnnotations(annotations, "applied-feedwater", "Applied feedwater",
            "longitudinal-applied-feedwater", energy.AppliedFeedwater);
        AddStreamAnnotations(annotations, "wet-steam-withdrawal", "Wet steam withdrawal",
            "longitudinal-wet-steam-withdrawal", energy.WetSteamWithdrawal);
        AddStreamAnnotations(annotations, "separator-steam-out", "Separator outlet",
            "longitudinal-separator-to-primary-superheater", energy.SeparatorSteamOut);
        AddStreamAnnotations(annotations, "primary-superheater-in", "Primary SH inlet",
            "longitudinal-separator-to-primary-superheater", energy.PrimarySuperheaterIn, true);
        AddStreamAnnotations(annotations, "separated-liquid-return", "Separated liquid return",
            "longitudinal-separated-liquid-return", energy.SeparatedLiquidReturn);
        AddStreamAnnotations(annotations, "primary-superheater-out", "Primary SH outlet",
            "longitudinal-primary-superheater-out", energy.PrimarySuperheaterOut);
        AddStreamAnnotations(annotations, "spray-water", "Spray water",
            "longitudinal-spray-water", energy.SprayWater);
        AddStreamAnnotations(annotations, "attemperator-out", "Attemperator outlet",
            "longitudinal-attemperator-out", energy.AttemperatorOut);
        AddStreamAnnotations(annotations, "final-superheater-out", "Final SH outlet",
            "longitudinal-final-superheater-out", energy.FinalSuperheaterOut);
        AddStreamAnnotations(annotations, "header-in", "Header inlet",
            "longitudinal-header-in", energy.HeaderIn);
        AddStreamAnnotations(annotations, "factory-out", "Factory outlet",
            "longitudinal-factory-out", energy.FactoryOut);
        AddStreamAnnotations(annotations, "drum-safety-out", "Drum PSV",
            "longitudinal-drum-safety-out", energy.DrumSafetyOut);
        AddStreamAnnotations(annotations, "superheater-safety-out", "Post-SH PSV",
            "longitudinal-superheater-safety-out", energy.SuperheaterSafetyOut);
        AddStreamAnnotations(annotations, "blowdown-out", "Blowdown",
            "longitudinal-blowdown-out", energy.BlowdownOut);
        annotations.Add(LongitudinalAnnotation("inventory-storage-mass-rate",
            "Inventory mass accumulation", "longitudinal-inventory-storage",
            energy.InventoryMassAccumulationRateKgPerSecond, "kg/s", SankeyAnnotationKind.MassFlow));
        annotations.Add(LongitudinalAnnotation("header-storage-mass-rate",
            "Header mass accumulation", "longitudinal-header-storage",
            energy.HeaderMassAccumulationRateKgPerSecond, "kg/s", SankeyAnnotationKind.MassFlow));
        annotations.Add(LongitudinalAnnotation("global-mass-residual", "Global mass residual",
            "longitudinal-global-residual", energy.GlobalBalance.MassResidualKgPerSecond,
            "kg/s", SankeyAnnotationKind.MassFlow, true));
        return annotations.ToImmutable();
    }

    /// <summary>
    /// Ids are built as prefix plus property suffix, so prefixes must stay unique across streams.
    /// Specific enthalpy and quality are suppressed when the stream has no material flow.
    /// Temperature uses the observable value, which the contract requires to be null in that case,
    /// so all three become Unavailable.
    /// </summary>
    private static void AddStreamAnnotations(
        ImmutableArray<SankeyAnnotation>.Builder annotations,
        string idPrefix, string titlePrefix, string flowId, SteamEnergyStreamSnapshot stream,
        bool isAuxiliary = false)
    {
        annotations.Add(LongitudinalAnnotation($"{idPrefix}-mass-flow", $"{titlePrefix}: mass flow",
            flowId, stream.State.MassFlowKgPerSecond, "kg/s", SankeyAnnotationKind.MassFlow,
            isAuxiliary));
        annotations.Add(LongitudinalAnnotation($"{idPrefix}-pressure", $"{titlePrefix}: pressure",
            flowId, stream.State.PressureKpaAbsolute, "kPa(a)",
            SankeyAnnotationKind.Pressure, isAuxiliary));
        annotations.Add(LongitudinalAnnotation($"{idPrefix}-temperature", $"{titlePrefix}: temperature",
            flowId, stream.State.ObservableTemperatureKelvin, "K",
            SankeyAnnotationKind.Temperature, isAuxiliary));
        annotations.Add(LongitudinalAnnotation($"{idPrefix}-specific-enthalpy",
            $"{titlePrefix}: specific enthalpy", flowId,
            stream.State.HasMaterialFlow
                ? stream.State.SpecificEnthalpyKjPerKg
                : null,
            "kJ/kg", SankeyAnnotationKind.SpecificEnthalpy, isAuxiliary));
        annotations.Add(LongitudinalAnnotation($"{idPrefix}-quality", $"{titlePrefix}: quality",
            flowId,
            stream.State.HasMaterialFlow
                ? stream.State.VaporQualityFraction
                : null,
            "fraction",
            SankeyAnnotationKind.VaporQuality, isAuxiliary));
    }

    /// <summary>
    /// Null becomes Unavailable with a null value. A non-finite value is kept and marked Invalid.
    /// Every longitudinal annotation belongs to the steam-water circuit.
    /// </summary>
    private static SankeyAnnotation LongitudinalAnnotation(
        string id,
        string title,
        string flowId,
        double? value,
        string unit,
        SankeyAnnotationKind kind,
        bool isAuxiliary = false)
    {
        var quality = value is null
            ? SankeyDataQuality.Unavailable
            : double.IsFinite(value.Value) ? SankeyDataQuality.Valid : SankeyDataQuality.Invalid;
        return new SankeyAnnotation
        {
            Id = id,
            Title = title,
            FlowId = flowId,
            Value = quality == SankeyDataQuality.Unavailable ? null : value,
            Unit = unit,
            Kind = kind,
            Circuit = SankeyCircuit.SteamWater,
            DataQuality = quality,
            IsAuxiliary = isAuxiliary
        };
    }

    /// <summary>
    /// Per-node residuals keyed by the longitudinal node ids, so each can be matched to its node.
    /// The global balance is excluded here because it already feeds the diagnostic's authoritative
    /// residual.
    /// </summary>
    private static ImmutableArray<SankeyLocalResidual> CreateLongitudinalResiduals(
        SteamWaterLongitudinalEnergySnapshot energy)
    {
        return ImmutableArray.Create(
            LongitudinalResidual("longitudinal-economizer", energy.EconomizerBalance),
            LongitudinalResidual("longitudinal-inventory", energy.InventoryBalance),
            new SankeyLocalResidual
            {
                Id = "longitudinal-drum-metal",
                PowerKw = energy.DrumMetalBalanceResidual.PowerKw,
                Relative = energy.DrumMetalBalanceResidual.Relative,
                ReferencePowerKw = energy.DrumMetalBalanceResidual.ReferencePowerKw,
                MassResidualKgPerSecond = 0
            },
            LongitudinalResidual("longitudinal-separator", energy.SeparatorBalance),
            LongitudinalResidual("longitudinal-primary-superheater", energy.PrimarySuperheaterBalance),
            LongitudinalResidual("longitudinal-attemperator", energy.AttemperatorBalance),
            LongitudinalResidual("longitudinal-final-superheater", energy.FinalSuperheaterBalance),
            LongitudinalResidual("longitudinal-post-final-superheater-split",
                energy.PostFinalSuperheaterSplitBalance),
            LongitudinalResidual("longitudinal-header", energy.HeaderBalance));
    }

    /// <summary>
    /// Copies one balance's energy residual and mass residual unchanged.
    /// </summary>
    private static SankeyLocalResidual LongitudinalResidual(
        string id,
        SteamWaterLongitudinalBalanceSnapshot balance)
    {
        return new SankeyLocalResidual
        {
            Id = id,
            PowerKw = balance.EnergyResidual.PowerKw,
            Relative = balance.EnergyResidual.Relative,
            ReferencePowerKw = balance.EnergyResidual.ReferencePowerKw,
            MassResidualKgPerSecond = balance.MassResidualKgPerSecond
        };
    }

    /// <summary>
    /// Thermal-view annotations are not tied to a flow. The post-demister quality is suppressed
    /// when the superheater train has no inlet material flow. The last entry repeats the factory
    /// flow as reported at the snapshot root, so it can be compared with the zonal value.
    /// </summary>
    private static ImmutableArray<SankeyAnnotation> CreateAnnotations(
        EngineSnapshot snapshot,
        ZonalPlantSnapshot zonal)
    {
        return ImmutableArray.Create(
            Annotation("balance-heat-transfer", "Total heat transferred to water/steam",
                zonal.EnergyBalance.SteamWaterHeatTransfer.TotalGrossHeatTransferPowerKw,
                "kW", SankeyAnnotationKind.AuxiliaryPower, SankeyCircuit.SteamWater, true),
            Annotation("balance-environment", "Hot-side net heat to environment",
                zonal.EnergyBalance.HotSideDirectEnvironmentNetPowerKw,
                "kW", SankeyAnnotationKind.AuxiliaryPower, SankeyCircuit.External, true),
            Annotation("balance-storage", "Hot-side and recovery net accumulation",
                zonal.EnergyBalance.HotSideAndRecoveryStorageRateKw,
                "kW", SankeyAnnotationKind.AuxiliaryPower, SankeyCircuit.External, true),
            Annotation("header-inlet-flow", "Header inlet flow",
                zonal.SteamPath.Process.HeaderInletMassFlowKgPerSecond,
                "kg/s", SankeyAnnotationKind.MassFlow, SankeyCircuit.SteamWater),
            Annotation("factory-flow", "Factory flow",
                zonal.SteamPath.Process.FactoryMassFlowKgPerSecond,
                "kg/s", SankeyAnnotationKind.MassFlow, SankeyCircuit.SteamWater),
            Annotation("drum-pressure", "Drum pressure",
                zonal.SteamWaterSystem.PressureKpaAbsolute,
                "kPa(a)", SankeyAnnotationKind.Pressure, SankeyCircuit.SteamWater),
            Annotation("final-superheater-temperature", "Final-superheater outlet temperature",
                zonal.SteamPath.SuperheaterTrain.SteamOut.ObservableTemperatureKelvin,
                "K", SankeyAnnotationKind.Temperature, SankeyCircuit.SteamWater),
            Annotation("post-demister-quality", "Post-demister quality",
                zonal.SteamPath.SuperheaterTrain.SteamIn.HasMaterialFlow
                    ? zonal.SteamPath.Separation.PostDemisterVaporQualityFraction : null,
                "fraction",
                SankeyAnnotationKind.VaporQuality, SankeyCircuit.SteamWater),
            Annotation("blowdown-net-heat", "Auxiliary blowdown net loss",
                zonal.SteamWaterSystem.BlowdownNetHeatLossPowerKw,
                "kW", SankeyAnnotationKind.AuxiliaryPower, SankeyCircuit.SteamWater, true),
            Annotation("steam-water-accumulation", "Auxiliary steam-water accumulation",
                zonal.SteamWaterSystem.EnergyAccumulationRateKw,
                "kW", SankeyAnnotationKind.AuxiliaryPower, SankeyCircuit.SteamWater, true),
            Annotation("drum-safety-energy", "Drum PSV energy",
                zonal.SteamPath.Safety.EnergyFlowKw,
                "kW", SankeyAnnotationKind.AuxiliaryPower, SankeyCircuit.External, true),
            Annotation("superheater-safety-energy", "Superheater PSV energy",
                zonal.SteamPath.SuperheaterSafety.EnergyFlowKw,
                "kW", SankeyAnnotationKind.AuxiliaryPower, SankeyCircuit.External, true),
            Annotation("root-factory-flow", "Factory flow projected by EngineSnapshot",
                snapshot.Process.FactorySteamFlowKgPerSecond,
                "kg/s", SankeyAnnotationKind.MassFlow, SankeyCircuit.SteamWater, true));
    }

    /// <summary>
    /// A null value is reported as Unavailable. A NaN or infinite value is kept and marked Invalid,
    /// so bad data stays visible instead of being hidden.
    /// </summary>
    private static SankeyAnnotation Annotation(
        string id,
        string title,
        double? value,
        string unit,
        SankeyAnnotationKind kind,
        SankeyCircuit circuit,
        bool isAuxiliary = false)
    {
        var quality = value is null
            ? SankeyDataQuality.Unavailable
            : double.IsFinite(value.Value)
                ? SankeyDataQuality.Valid
                : SankeyDataQuality.Invalid;

        return new SankeyAnnotation
        {
            Id = id,
            Title = title,
            FlowId = null,
            Value = quality == SankeyDataQuality.Unavailable ? null : value,
            Unit = unit,
            Kind = kind,
            Circuit = circuit,
            DataQuality = quality,
            IsAuxiliary = isAuxiliary
        };
    }

    /// <summary>
    /// Thermal local residuals carry no mass residual, so that field is always null here.
    /// </summary>
    private static ImmutableArray<SankeyLocalResidual> CreateLocalResiduals(
        ZonalPlantSnapshot zonal,
        HeatRecoveryStageSnapshot economizer,
        HeatRecoveryStageSnapshot airPreheater)
    {
        return ImmutableArray.Create(
            LocalResidual("combustion-source", zonal.Combustion.SourceBalanceResidual),
            LocalResidual("combustion-sensible", zonal.Combustion.SensibleBalanceResidual),
            LocalResidual("furnace-zone", zonal.FurnaceZone1.Common.Balance.Residual),
            LocalResidual("furnace-gas", zonal.FurnaceZone1.GasBalanceResidual),
            LocalResidual("furnace-waterwalls", zonal.FurnaceZone1.WaterwallsMetalBalanceResidual),
            LocalResidual("furnace-envelope", zonal.FurnaceZone1.EnvelopeBalanceResidual),
            LocalResidual("furnace-external", zonal.FurnaceZone1.ExternalBalanceResidual),
            LocalResidual("convective-zone", zonal.ConvectiveZone2.Common.Balance.Residual),
            LocalResidual("primary-superheater-stage",
                zonal.ConvectiveZone2.SuperheaterTrain.PrimarySuperheater.OverallBalanceResidual),
            LocalResidual("primary-superheater-metal",
                zonal.ConvectiveZone2.SuperheaterTrain.PrimarySuperheater.MetalBalanceResidual),
            LocalResidual("final-superheater-stage",
                zonal.ConvectiveZone2.SuperheaterTrain.FinalSuperheater.OverallBalanceResidual),
            LocalResidual("final-superheater-metal",
                zonal.ConvectiveZone2.SuperheaterTrain.FinalSuperheater.MetalBalanceResidual),
            LocalResidual("superheater-train",
                zonal.ConvectiveZone2.SuperheaterTrain.OverallBalanceResidual),
            LocalResidual("evaporator-2-stage",
                zonal.ConvectiveZone2.Evaporator2.Balance.Residual),
            LocalResidual("evaporator-2-metal",
                zonal.ConvectiveZone2.Evaporator2MetalBalanceResidual),
            LocalResidual("convective-envelope", zonal.ConvectiveZone2.Envelope.Residual),
            LocalResidual("evaporation-application", zonal.SteamWaterSystem.EvaporationApplicationResidual),
            LocalResidual("steam-water-inventory", zonal.SteamWaterSystem.EnergyResidual),
            LocalResidual("heat-recovery-train", zonal.HeatRecovery.Balance.Residual),
            LocalResidual("economizer-stage", economizer.Thermal.Balance.Residual),
            LocalResidual("air-preheater-stage", airPreheater.Thermal.Balance.Residual),
            LocalResidual("recovery-feedback", zonal.HeatRecovery.Feedback.BalanceResidual),
            LocalResidual("stack", zonal.Stack.BalanceResidual));
    }

    /// <summary>
    /// Copies a thermal residual's power, relative value and reference power.
    /// </summary>
    private static SankeyLocalResidual LocalResidual(string id, ThermalResidual value)
    {
        return new SankeyLocalResidual
        {
            Id = id,
            PowerKw = value.PowerKw,
            Relative = value.Relative,
            ReferencePowerKw = value.ReferencePowerKw,
            MassResidualKgPerSecond = null
        };
    }

    /// <summary>
    /// Builds a frame with no flows or annotations and a single reason message. Thermal mode uses
    /// the economizer-first node layout, because the real series order may be unknown at this
    /// point. Invalid frames skip the validator, so the reason stays the only message. Other frames
    /// get the validator's diagnostic, but their state and reason are left as given.
    /// </summary>
    private SankeyFrame CreateUnavailableFrame(
        EngineSnapshot snapshot,
        DateTimeOffset capturedAtUtc,
        SankeyViewMode viewMode,
        SankeyFrameState frameState,
        SankeyDiagnosticState diagnosticState,
        string reason)
    {
        var diagnostic = new SankeyDiagnostic
        {
            SnapshotSequence = snapshot?.SnapshotSequence,
            State = diagnosticState,
            AuthoritativeResidualPowerKw = null,
            AbsoluteResidualPowerKw = null,
            AuthoritativeResidualRelative = null,
            AuthoritativeMassResidualKgPerSecond = null,
            MappedMassResidualKgPerSecond = null,
            MappedResidualPowerKw = null,
            BoundaryInputPowerKw = null,
            BoundaryOutputPowerKw = null,
            AbsoluteTolerancePowerKw = _options.AbsoluteResidualTolerancePowerKw,
            RelativeTolerance = _options.RelativeResidualTolerance,
            MinimumReferencePowerKw = _options.MinimumReferencePowerKw,
            NetStorageRateKw = 0d,
            HasSignificantStorage = false,
            IsTransient = false,
            LocalResiduals = [],
            Messages = [reason]
        };

        var frame = new SankeyFrame
        {
            ViewMode = viewMode,
            SnapshotSequence = snapshot?.SnapshotSequence,
            StepIndex = snapshot?.StepIndex,
            SimulationTimeSeconds = snapshot?.SimulationTimeSeconds,
            ConfigurationRevision = snapshot?.ConfigurationRevision,
            CapturedAtUtc = capturedAtUtc.ToUniversalTime(),
            BoundaryId = null,
            ChemicalReferencePowerKw = null,
            LongitudinalMetadata = null,
            Nodes = viewMode == SankeyViewMode.SteamWaterEnthalpy
                ? SankeyTopology.CreateSteamWaterLongitudinalNodes()
                : SankeyTopology.CreateNodes(HeatRecoverySeriesOrder.EconomizerThenAirPreheater),
            Flows = [],
            Annotations = [],
            Diagnostic = diagnostic,
            State = frameState,
            UnavailableReason = reason
        };

        if (diagnosticState == SankeyDiagnosticState.Invalid)
        {
            return frame;
        }

        var validation = _validator.Validate(frame, _options);
        return frame with { Diagnostic = validation };
    }

    /// <summary>
    /// Returns the first failed check's message, or null when the snapshot can be projected. It
    /// checks identity values first, then that the air/gas network is present, that the energy
    /// boundary is the expected one, and that the collections are initialized.
    /// </summary>
    private static string ValidateSnapshotContract(EngineSnapshot snapshot, ZonalPlantSnapshot zonal)
    {
        if (snapshot.SnapshotSequence < 0 ||
            snapshot.StepIndex < 0 ||
            !double.IsFinite(snapshot.SimulationTimeSeconds) ||
            snapshot.SimulationTimeSeconds < 0d ||
            snapshot.ConfigurationRevision < 0)
        {
            return "The common snapshot identity must be finite and nonnegative.";
        }

        if (zonal.AirGasNetwork is null)
            return "Confirmed air/gas network is unavailable.";
        if (zonal.EnergyBalance.BoundaryId != ZonalEnergyBoundaryId.FuelAirAndFanToWorkingFluidHeatTransfer)
            return "The snapshot must expose the current fuel, air and fan energy boundary.";
        // Guards the enumerations in TryGetFuel and TryGetRecoveryStage, which would throw on a
        // default array.
        if (zonal.Combustion.Fuels.IsDefault || zonal.HeatRecovery.OrderedStages.IsDefault)
            return "A required authoritative collection is not initialized.";

        return null;
    }

    /// <summary>
    /// Applies the same identity rule as the thermal contract and nothing else. For example, a
    /// negative step index or a NaN simulation time rejects the snapshot.
    /// </summary>
    private static string ValidateAcceptedCycle(EngineSnapshot snapshot, ZonalPlantSnapshot zonal)
    {
        if (snapshot.SnapshotSequence < 0 || snapshot.StepIndex < 0 ||
            !double.IsFinite(snapshot.SimulationTimeSeconds) || snapshot.SimulationTimeSeconds < 0d ||
            snapshot.ConfigurationRevision < 0)
        {
            return "The common snapshot identity must be finite and nonnegative.";
        }

        return null;
    }

    /// <summary>
    /// Validates the longitudinal contract in stages: the boundary id, the reference record, every
    /// stream, separator equivalence, attemperator mixing, the condenser relation, scalar powers
    /// and rates, and finally every balance. It returns the message of the first failure or null.
    /// </summary>
    private static string ValidateLongitudinalContract(SteamWaterLongitudinalEnergySnapshot energy)
    {
        if (energy.BoundaryId != SteamWaterEnergyBoundaryId.RawFeedwaterAndAppliedHeatToFactoryAndExternalSinks)
            return "The longitudinal boundary is not compatible with enthalpy mode.";
        if (energy.Reference is null || energy.Reference.Id != energy.ReferenceId ||
            string.IsNullOrWhiteSpace(energy.Reference.Version) ||
            string.IsNullOrWhiteSpace(energy.Reference.Description) ||
            string.IsNullOrWhiteSpace(energy.Reference.PropertyModel) ||
            !double.IsFinite(energy.Reference.ReferenceSpecificEnthalpyKjPerKg))
            return "The longitudinal enthalpy reference is missing or inconsistent.";

        // Pairs each expected stream identity with the property that should carry it, so a stream
        // published under the wrong property is detected.
        var streams = new (SteamEnergyStreamId Id, SteamEnergyStreamSnapshot Value)[]
        {
            (SteamEnergyStreamId.SprayWater, energy.SprayWater),
            (SteamEnergyStreamId.RawFeedwater, energy.RawFeedwater),
            (SteamEnergyStreamId.AppliedFeedwater, energy.AppliedFeedwater),
            (SteamEnergyStreamId.WetSteamWithdrawal, energy.WetSteamWithdrawal),
            (SteamEnergyStreamId.SeparatorSteamOut, energy.SeparatorSteamOut),
            (SteamEnergyStreamId.SeparatedLiquidReturn, energy.SeparatedLiquidReturn),
            (SteamEnergyStreamId.PrimarySuperheaterIn, energy.PrimarySuperheaterIn),
            (SteamEnergyStreamId.PrimarySuperheaterOut, energy.PrimarySuperheaterOut),
            (SteamEnergyStreamId.AttemperatorOut, energy.AttemperatorOut),
            (SteamEnergyStreamId.FinalSuperheaterOut, energy.FinalSuperheaterOut),
            (SteamEnergyStreamId.HeaderIn, energy.HeaderIn),
            (SteamEnergyStreamId.FactoryOut, energy.FactoryOut),
            (SteamEnergyStreamId.DrumSafetyOut, energy.DrumSafetyOut),
            (SteamEnergyStreamId.SuperheaterSafetyOut, energy.SuperheaterSafetyOut),
            (SteamEnergyStreamId.BlowdownOut, energy.BlowdownOut)
        };

        // Each stream must exist, carry its expected id and the shared reference id, hold a valid
        // state, and have a finite, nonnegative enthalpy flow.
        foreach (var (expectedId, stream) in streams)
        {
            if (stream is null || stream.State is null)
                return $"Longitudinal stream {expectedId} is missing.";
            if (stream.StreamId != expectedId)
                return $"Longitudinal stream {expectedId} publishes a different identity.";
            if (stream.ReferenceId != energy.ReferenceId)
                return $"Longitudinal stream {expectedId} mixes enthalpy references.";
            if (!IsValidSteamState(stream.State) || !double.IsFinite(stream.EnthalpyFlowKw) ||
                stream.EnthalpyFlowKw < 0d)
            {
                return $"Longitudinal stream {expectedId} contains an invalid state or sign.";
            }

            // Recomputes enthalpy flow from the state. For example, 2 kg/s at 500 kJ/kg gives 1000
            // kW. A published 1000.00001 kW fails, because the tolerance at this magnitude is
            // 1e-8.
            var independentHdot = stream.State.MassFlowKgPerSecond *
                                  stream.State.SpecificEnthalpyKjPerKg;
            if (!NearlyEqualStrict(stream.EnthalpyFlowKw, independentHdot))
            {
                return $"The enthalpy power of {expectedId} does not match mass flow times enthalpy.";
            }
        }

        // The separator outlet and the primary-superheater inlet must describe the same stream in
        // every state field, so either one can be used for the separator-to-superheater flow.
        if (!EquivalentStream(energy.SeparatorSteamOut, energy.PrimarySuperheaterIn))
        {
            return "SeparatorSteamOut and PrimarySuperheaterIn do not describe the same internal stream.";
        }
        // The attemperator must close exactly: primary outlet plus spray water equals attemperator
        // outlet in both mass flow and enthalpy flow, at the primary outlet pressure. For example,
        // 9.5 + 0.5 kg/s must equal 10 kg/s.
        if (!(NearlyEqualStrict(energy.PrimarySuperheaterOut.State.MassFlowKgPerSecond +
                energy.SprayWater.State.MassFlowKgPerSecond,
                energy.AttemperatorOut.State.MassFlowKgPerSecond) &&
              NearlyEqualStrict(energy.PrimarySuperheaterOut.EnthalpyFlowKw +
                energy.SprayWater.EnthalpyFlowKw,
                energy.AttemperatorOut.EnthalpyFlowKw) &&
              NearlyEqualStrict(energy.PrimarySuperheaterOut.State.PressureKpaAbsolute,
                energy.AttemperatorOut.State.PressureKpaAbsolute)))
        {
            return "Attemperator mass, enthalpy and steam pressure must close with the explicit spray-water input.";
        }
        // Applied feedwater enthalpy must equal mass flow times post-economizer specific enthalpy
        // plus condenser heat. For example, 5 kg/s at 400 kJ/kg plus 100 kW gives 2100 kW. The
        // condenser residuals must lie within 1e-8 kg/s and 1e-5 kW in absolute terms.
        if (!Enum.IsDefined(energy.WaterSupplySource) ||
            !double.IsFinite(energy.PostEconomizerFeedwaterSpecificEnthalpyKjPerKg) ||
            Math.Abs(energy.CondenserMassResidualKgPerSecond) > 1e-8 ||
            Math.Abs(energy.CondenserEnergyResidualKw) > 1e-5 ||
            !NearlyEqualStrict(energy.AppliedFeedwater.EnthalpyFlowKw,
                energy.AppliedFeedwater.State.MassFlowKgPerSecond *
                    energy.PostEconomizerFeedwaterSpecificEnthalpyKjPerKg +
                energy.CondenserHeatToFeedwaterKw))
        {
            return "The selected water supply or internal condenser transfers are inconsistent.";
        }

        // Inputs, extractions and losses must be finite and nonnegative. The signed exchange and
        // accumulation terms below only need to be finite, because they may run either way.
        double[] powerValues =
        {
            energy.CondenserHeatToFeedwaterKw,
            energy.CondenserSteamExtractionMassFlowKgPerSecond,
            energy.CondenserSteamExtractionEnthalpyFlowKw,
            energy.CondensatePressurizationElectricalPowerKw,
            energy.CondensatePressurizationExternalLossPowerKw,
            energy.EconomizerAppliedHeatPowerKw,
            energy.Evaporator1AppliedHeatPowerKw,
            energy.Evaporator2AppliedHeatPowerKw,
            energy.PrimarySuperheaterMetalToSteamPowerKw,
            energy.FinalSuperheaterMetalToSteamPowerKw,
            energy.SuperheaterTrainMetalToSteamPowerKw
        };
        if (powerValues.Any(value => !double.IsFinite(value) || value < 0d) ||
            !double.IsFinite(energy.InventoryToDrumMetalPowerKw) ||
            !double.IsFinite(energy.DrumMetalStorageRateKw) ||
            !double.IsFinite(energy.DrumMetalEnvironmentNetPowerKw) ||
            !double.IsFinite(energy.InventoryEnergyAccumulationRateKw) ||
            !double.IsFinite(energy.HeaderEnergyAccumulationRateKw) ||
            !double.IsFinite(energy.InventoryMassAccumulationRateKgPerSecond) ||
            !double.IsFinite(energy.HeaderMassAccumulationRateKgPerSecond))
        {
            return "The longitudinal contract contains an invalid input, loss, or accumulation.";
        }

        // Includes the global balance, so a broken global residual rejects the frame even though
        // the global balance has no local residual entry.
        var balances = new[]
        {
            energy.EconomizerBalance,
            energy.InventoryBalance,
            energy.SeparatorBalance,
            energy.PrimarySuperheaterBalance,
            energy.AttemperatorBalance,
            energy.FinalSuperheaterBalance,
            energy.PostFinalSuperheaterSplitBalance,
            energy.HeaderBalance,
            energy.GlobalBalance
        };
        if (balances.Any(balance => balance is null || !IsValidBalance(balance)))
            return "A local or global longitudinal balance is inconsistent.";

        return null;
    }

    /// <summary>
    /// A state is valid when its mass flow is finite and nonnegative, its HasMaterialFlow flag
    /// agrees with the shared observability rule, and its pressure and temperature are positive.
    /// Observable temperature must equal temperature when there is flow and be null otherwise.
    /// Specific enthalpy must be nonnegative, and quality must be null or lie in [0, 1].
    /// </summary>
    private static bool IsValidSteamState(SteamStreamSnapshot state)
    {
        return double.IsFinite(state.MassFlowKgPerSecond) &&
               state.MassFlowKgPerSecond >= 0d &&
               state.HasMaterialFlow == SteamStreamSnapshot.IsMaterialFlowObservable(state.MassFlowKgPerSecond) &&
               double.IsFinite(state.PressureKpaAbsolute) &&
               state.PressureKpaAbsolute > 0d &&
               double.IsFinite(state.TemperatureKelvin) &&
               state.TemperatureKelvin > 0d &&
               NullableNearlyEqual(state.ObservableTemperatureKelvin,
                   state.HasMaterialFlow ? state.TemperatureKelvin : null) &&
               double.IsFinite(state.SpecificEnthalpyKjPerKg) &&
               state.SpecificEnthalpyKjPerKg >= 0d &&
               (state.VaporQualityFraction is null ||
                (double.IsFinite(state.VaporQualityFraction.Value) &&
                 state.VaporQualityFraction.Value >= 0d &&
                 state.VaporQualityFraction.Value <= 1d));
    }

    /// <summary>
    /// Compares every state field, using the strict tolerance for numbers and null-aware equality
    /// for the optional ones. Stream ids are not compared, because equivalent streams carry
    /// different ids.
    /// </summary>
    private static bool EquivalentStream(
        SteamEnergyStreamSnapshot left,
        SteamEnergyStreamSnapshot right)
    {
        return left.ReferenceId == right.ReferenceId &&
               NearlyEqualStrict(left.EnthalpyFlowKw, right.EnthalpyFlowKw) &&
               NearlyEqualStrict(left.State.MassFlowKgPerSecond, right.State.MassFlowKgPerSecond) &&
               NearlyEqualStrict(left.State.PressureKpaAbsolute, right.State.PressureKpaAbsolute) &&
               NearlyEqualStrict(left.State.TemperatureKelvin, right.State.TemperatureKelvin) &&
               left.State.HasMaterialFlow == right.State.HasMaterialFlow &&
               NullableNearlyEqual(left.State.ObservableTemperatureKelvin,
                   right.State.ObservableTemperatureKelvin) &&
               NearlyEqualStrict(left.State.SpecificEnthalpyKjPerKg,
                   right.State.SpecificEnthalpyKjPerKg) &&
               NullableNearlyEqual(left.State.VaporQualityFraction,
                   right.State.VaporQualityFraction);
    }

    /// <summary>
    /// A balance is valid when its values are finite, its mass residual equals input minus output
    /// minus accumulation, and the same holds for energy. For example, 100 kW in, 90 kW out and 8
    /// kW accumulated give a residual of 2 kW. Against a 100 kW reference the relative residual
    /// must be 0.02. The reference must be positive.
    /// </summary>
    private static bool IsValidBalance(SteamWaterLongitudinalBalanceSnapshot balance)
    {
        double[] values =
        {
            balance.InputMassFlowKgPerSecond,
            balance.OutputMassFlowKgPerSecond,
            balance.MassAccumulationRateKgPerSecond,
            balance.MassResidualKgPerSecond,
            balance.InputPowerKw,
            balance.OutputPowerKw,
            balance.EnergyAccumulationRateKw,
            balance.EnergyResidual.PowerKw,
            balance.EnergyResidual.Relative,
            balance.EnergyResidual.ReferencePowerKw
        };
        return values.All(double.IsFinite) &&
               balance.InputMassFlowKgPerSecond >= 0d &&
               balance.OutputMassFlowKgPerSecond >= 0d &&
               balance.EnergyResidual.ReferencePowerKw > 0d &&
               NearlyEqualStrict(balance.MassResidualKgPerSecond,
                   balance.InputMassFlowKgPerSecond - balance.OutputMassFlowKgPerSecond -
                   balance.MassAccumulationRateKgPerSecond) &&
               NearlyEqualStrict(balance.EnergyResidual.PowerKw,
                   balance.InputPowerKw - balance.OutputPowerKw - balance.EnergyAccumulationRateKw) &&
               NearlyEqualStrict(balance.EnergyResidual.Relative,
                   balance.EnergyResidual.PowerKw / balance.EnergyResidual.ReferencePowerKw);
    }

    /// <summary>
    /// Two nulls match, one null never matches, and two values use the strict tolerance.
    /// </summary>
    private static bool NullableNearlyEqual(double? left, double? right)
    {
        return (!left.HasValue && !right.HasValue) ||
               (left.HasValue && right.HasValue && NearlyEqualStrict(left.Value, right.Value));
    }

    /// <summary>
    /// The absolute tolerance of 1e-8 applies until the larger magnitude reaches 1e4. Above that,
    /// the tolerance grows as 1e-12 of the magnitude. For example, values near 1e6 may differ by
    /// 1e-6.
    /// </summary>
    private static bool NearlyEqualStrict(double left, double right)
    {
        var scale = Math.Max(1d, Math.Max(Math.Abs(left), Math.Abs(right)));
        return Math.Abs(left - right) <= Math.Max(1e-8, 1e-12 * scale);
    }

    /// <summary>
    /// Returns true only when exactly one fuel has the requested id. Zero or duplicate matches
    /// yield null and false.
    /// </summary>
    private static bool TryGetFuel(
        ZonalPlantSnapshot zonal,
        CombustionFuelId fuelId,
        out FuelCombustionSnapshot fuel)
    {
        var fuels = zonal.Combustion.Fuels.Where(candidate => candidate.FuelId == fuelId).ToArray();
        fuel = fuels.Length == 1 ? fuels[0] : null;
        return fuel is not null;
    }

    /// <summary>
    /// Returns true only when exactly one ordered stage has the requested stage id, and otherwise
    /// returns null and false.
    /// </summary>
    private static bool TryGetRecoveryStage(
        ZonalPlantSnapshot zonal,
        ThermalStageId stageId,
        out HeatRecoveryStageSnapshot stage)
    {
        var stages = zonal.HeatRecovery.OrderedStages
            .Where(candidate => candidate.Thermal.StageId == stageId)
            .ToArray();
        stage = stages.Length == 1 ? stages[0] : null;
        return stage is not null;
    }

    /// <summary>
    /// Only the economizer and the air preheater have thermal recovery nodes. Any other stage id
    /// throws.
    /// </summary>
    private static string RecoveryNodeId(ThermalStageId stageId)
    {
        return stageId switch
        {
            ThermalStageId.Economizer => "hot-economizer",
            ThermalStageId.AirPreheater => "hot-air-preheater",
            _ => throw new ArgumentOutOfRangeException(nameof(stageId), stageId, null)
        };
    }

    /// <summary>
    /// Either argument may be null. The null-conditional reads then give null values, so the
    /// affected annotations appear as Unavailable instead of being omitted. Spray enthalpy and the
    /// source-to-factory residual come from the longitudinal snapshot. The rest come from the pump
    /// hydraulics.
    /// </summary>
    private static ImmutableArray<SankeyAnnotation> CreatePumpAnnotations(
        FeedwaterPumpingSnapshot pump,
        SteamWaterLongitudinalEnergySnapshot energy)
    {
        var a = pump?.Hydraulics;
        return ImmutableArray.Create(
            Pump("total-flow", "Total common-pump water flow", a?.TotalMassFlowKgPerSecond, "kg/s"),
            Pump("feed-flow", "Feedwater branch to drum", a?.MassFlowKgPerSecond, "kg/s"),
            Pump("spray-flow", "Spray branch to attemperator", a?.Spray.MassFlowKgPerSecond, "kg/s"),
            Pump("spray-enthalpy",
                "Main-pump spray enthalpy including its share of pump work",
                energy?.ExternalSprayEnthalpyFlowKw, "kW"),
            Pump("electric", "Pump electrical input (external)", a?.ElectricalPowerKw),
            Pump("shaft", "Total common pump shaft power", a?.ShaftPowerKw),
            Pump("motor-loss", "Motor loss to the ideal external heat sink", a?.MotorLossPowerKw),
            Pump("water",
                "Work already included in both water branches (includes hydraulic work)",
                a?.WaterPowerKw),
            Pump("pump-dissipation", "Pump dissipation to the ideal external heat sink",
                a?.PumpDissipationPowerKw),
            Pump("shaft-residual", "Shaft minus water work and pump dissipation",
                a?.ShaftEnergyResidualKw),
            Pump("elevation", "Feedwater potential-energy increase", a?.ElevationPowerKw),
            Pump("circuit-residual", "Auxiliary pump circuit residual",
                a?.CircuitEnergyResidualKw),
            Pump("source-factory-residual", "Source-to-factory energy residual",
                energy?.SourceToFactoryEnergyResidualKw));
    }

    /// <summary>
    /// All pump annotations are auxiliary, external-circuit and of the AuxiliaryPower kind, even
    /// those whose unit is kg/s. Ids are prefixed with "feedwater-pump-".
    /// </summary>
    private static SankeyAnnotation Pump(string id, string title, double? value,
        string unit = "kW") => Annotation("feedwater-pump-" + id, title, value, unit,
            SankeyAnnotationKind.AuxiliaryPower, SankeyCircuit.External, true);

    /// <summary>
    /// Takes effect only when the longitudinal snapshot exists and its condenser is active. It
    /// relabels the spray node as condensate pressurization. In the longitudinal view it also
    /// renames the shared storage node to header storage and adds a separate inventory storage
    /// node. Both views then get the condenser and supply nodes.
    /// </summary>
    private static ImmutableArray<SankeyNode> SupplyNodes(
        ImmutableArray<SankeyNode> nodes, SteamWaterLongitudinalEnergySnapshot e, bool longitudinal)
    {
        // A null snapshot makes the comparison null, which is not true, so the node list is
        // returned unchanged.
        if (e?.CondenserActive != true) return nodes;
        var spray = longitudinal ? "longitudinal-spray-water" : "spray-water";
        // Nodes are rewritten through record copies, so the topology's own nodes are left
        // unchanged.
        var mapped = nodes.Select(n => n.Id == spray
            ? n with
            {
                Title = "Pressurization", Subtitle = "Algebraic condensate supply",
                Kind = SankeyNodeKind.Process
            }
            : longitudinal && n.Id == "longitudinal-storage"
                ? n with { Title = "Header storage", Subtitle = "Accepted accumulation" }
                : n).ToImmutableArray();
        // The condenser and supply nodes all share logical lane 2 and are separated by their
        // columns.
        const int Condenser = 2, Supply = 2;
        if (longitudinal)
        {
            mapped = mapped.Add(SupplyNode("condenser-inventory-accumulation", "Inventory storage",
                "Accepted accumulation", 4, 2, SankeyNodeKind.Storage));
        }
        return mapped.AddRange(ImmutableArray.Create(
            SupplyNode(CondenserHot, "Condenser", "Drum steam → condensate", 3, Condenser,
                SankeyNodeKind.HeatExchanger),
            SupplyNode(CondenserCold, "Condenser feed", "Heat to feedwater (internal)", 1,
                Condenser, SankeyNodeKind.HeatExchanger),
            SupplyNode(SupplyElectric, "Electricity", "External auxiliary input", 8, Supply,
                SankeyNodeKind.Source),
            SupplyNode(SupplyLoss, "Auxiliary losses", "Motor loss + elevation", 9, Supply,
                SankeyNodeKind.Sink)));
    }

    /// <summary>
    /// Source and sink nodes belong to the external circuit and all other nodes to the steam-water
    /// circuit. Every supply node uses the liquid-water style and preferred order zero.
    /// </summary>
    private static SankeyNode SupplyNode(string id, string title, string subtitle,
        int column, int lane, SankeyNodeKind kind) => new()
        {
            Id = id, Title = title, Subtitle = subtitle, LogicalColumn = column, LogicalLane = lane,
            Kind = kind,
            Circuit = kind is SankeyNodeKind.Source or SankeyNodeKind.Sink
                ? SankeyCircuit.External : SankeyCircuit.SteamWater,
            PreferredOrder = 0, Style = SankeySemanticStyle.LiquidWater
        };

    /// <summary>
    /// Applies the same CondenserActive guard as SupplyNodes, so flows are rerouted only to nodes
    /// that SupplyNodes has added. The existing spray flow becomes internal and is relabelled. In
    /// the longitudinal view the applied-feedwater flow is sourced from the condenser feed node,
    /// and the inventory-accumulation flow is moved to the new inventory storage node.
    /// </summary>
    private ImmutableArray<SankeyFlow> SupplyFlows(ImmutableArray<SankeyFlow> flows,
        SteamWaterLongitudinalEnergySnapshot e, bool longitudinal, double chemicalPower)
    {
        if (e?.CondenserActive != true) return flows;
        var spray = longitudinal ? "longitudinal-spray-water" : "spray-water";
        var sprayId = longitudinal ? "longitudinal-spray-water" : "spray-to-attemperator";
        // Maps the drum inventory and economizer water node ids to the ids used by the current
        // view, so the condenser flows connect in both layouts.
        var inventory = longitudinal ? "longitudinal-inventory" : "drum-evaporator-1";
        var economizer = longitudinal ? "longitudinal-economizer" : "water-economizer";
        // The inventory-storage rewrite checks both ends, because a negative accumulation has
        // already swapped its source and target.
        var mapped = flows.Select(f => f.Id == sprayId
            ? f with { BoundaryRole = SankeyFlowBoundaryRole.Internal,
                Label = "Condensate spray (internal; water work included)" }
            : longitudinal && f.Id == "longitudinal-applied-feedwater"
                ? f with { SourceNodeId = CondenserCold }
                : longitudinal && f.Id == "longitudinal-inventory-storage"
                    ? f with
                    {
                        SourceNodeId = f.SourceNodeId == "longitudinal-storage"
                            ? "condenser-inventory-accumulation" : f.SourceNodeId,
                        TargetNodeId = f.TargetNodeId == "longitudinal-storage"
                            ? "condenser-inventory-accumulation" : f.TargetNodeId
                    }
                    : f).ToImmutableArray();
        // All added flows use label priority 85. In the longitudinal view only enthalpy-class
        // flows carry the reference id. In the thermal view percentages are taken against the
        // chemical power passed in.
        SankeyFlow F(string id, string from, string to, double power,
            SankeyFlowClass kind, SankeyFlowBoundaryRole role, string label) => longitudinal
            ? LongitudinalPowerFlow(id, from, to, power, kind, role, label, 85,
                kind == SankeyFlowClass.SteamWaterEnthalpy ? e.ReferenceId : null)
            : Flow(id, from, to, power, kind, role, label, chemicalPower, 85);
        // The condensate leaving the condenser is the drum-steam extraction minus the heat given
        // to feedwater. For example, 3000 kW minus 800 kW gives 2200 kW. Electricity and losses
        // count as boundary flows only in the longitudinal view and stay internal in the thermal
        // view.
        mapped = mapped.AddRange(ImmutableArray.Create(
            F("condenser-drum-extraction", inventory, CondenserHot, e.CondenserSteamExtractionEnthalpyFlowKw,
                SankeyFlowClass.SteamWaterEnthalpy, SankeyFlowBoundaryRole.Internal,
                "Dry drum steam extraction (internal)"),
            F("condenser-condensate", CondenserHot, spray, e.CondenserSteamExtractionEnthalpyFlowKw -
                e.CondenserHeatToFeedwaterKw, SankeyFlowClass.SteamWaterEnthalpy,
                SankeyFlowBoundaryRole.Internal, "Condensate before pressurization (internal)"),
            F("condenser-feedwater-heat", CondenserHot, CondenserCold, e.CondenserHeatToFeedwaterKw,
                SankeyFlowClass.AppliedHeat, SankeyFlowBoundaryRole.Internal,
                "Condenser heat to feedwater (internal)"),
            F("condenser-post-economizer", economizer, CondenserCold,
                e.AppliedFeedwater.State.MassFlowKgPerSecond *
                e.PostEconomizerFeedwaterSpecificEnthalpyKjPerKg,
                SankeyFlowClass.SteamWaterEnthalpy, SankeyFlowBoundaryRole.Internal,
                "Post-economizer feedwater"),
            F("condensate-electrical-input", SupplyElectric, spray,
                e.CondensatePressurizationElectricalPowerKw, SankeyFlowClass.AppliedHeat,
                longitudinal ? SankeyFlowBoundaryRole.BoundaryInput : SankeyFlowBoundaryRole.Internal,
                "Auxiliary electricity (external; excluded from chemical balance)"),
            F("condensate-motor-and-elevation", spray, SupplyLoss,
                e.CondensatePressurizationExternalLossPowerKw, SankeyFlowClass.EnvironmentNet,
                longitudinal ? SankeyFlowBoundaryRole.BoundaryOutput : SankeyFlowBoundaryRole.Internal,
                "Auxiliary motor loss and elevation (external)")));
        // Only the thermal view gets an explicit post-condenser feedwater flow into the drum node.
        // The longitudinal view instead reuses the re-sourced applied-feedwater flow.
        if (!longitudinal)
        {
            mapped = mapped.Add(F("condenser-post-condenser", CondenserCold, inventory,
                e.AppliedFeedwater.EnthalpyFlowKw, SankeyFlowClass.SteamWaterEnthalpy,
                SankeyFlowBoundaryRole.Internal, "Post-condenser feedwater"));
        }
        return mapped;
    }

    /// <summary>
    /// Adds one auxiliary annotation for each telemetry field that defines a number reader, with id
    /// "supply-" plus the metric name. Values are read from the attemperator and condenser sections
    /// of the snapshot.
    /// </summary>
    private static ImmutableArray<SankeyAnnotation> SupplyAnnotations(EngineSnapshot snapshot)
    {
        var builder = ImmutableArray.CreateBuilder<SankeyAnnotation>();
        foreach (var field in Sollania.Mcp.WaterSupplyTelemetry.Fields)
            if (field.Number is not null)
                builder.Add(Annotation("supply-" + field.MetricName, field.Name,
                    field.ReadNumber(snapshot.Attemperator, snapshot.SweetwaterCondenser),
                    field.Unit, SankeyAnnotationKind.AuxiliaryPower, SankeyCircuit.SteamWater, true));
        return builder.ToImmutable();
    }
}
