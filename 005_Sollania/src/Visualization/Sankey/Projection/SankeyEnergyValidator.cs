/*
 * Checks a projected Sankey frame for structural and energy consistency and returns a copy of the
 * frame's diagnostic with a recomputed state and derived figures. Validate walks mode metadata,
 * nodes, flows, annotations and local residuals in that order, and every helper appends messages
 * and sets one shared invalid flag through AddInvalid. Nodes must be gathered before flows so
 * endpoints can be checked, and flow ids before annotations so annotation links can be checked. It
 * then recomputes boundary input minus output power (and mass in enthalpy mode), compares these
 * with the authoritative residuals on the frame, and picks Invalid, Unavailable, Warning or
 * Closed.
 */
namespace Sollania.Visualization.Sankey.Projection;

using System.Collections.Immutable;
using Sollania.Contracts.Zonal;
using Sollania.Visualization.Sankey.Model;

/// <summary>
/// Validates the adapter's energy and dimensional consistency with the primary verifier and derives Sankey diagnostics.
/// </summary>
public sealed class SankeyEnergyValidator
{
    /// <summary>
    /// Relative tolerance scaled by max(1, magnitude): at 5000 kW the allowed difference is 5e-9
    /// kW, and below 1 kW it acts as an absolute 1e-12.
    /// </summary>
    private const double LocalPowerCompositionRelativeTolerance = 1e-12;

    /// <summary>
    /// A frame with no sequence never counts as newer, and an equal sequence returns false; only a
    /// strictly greater value passes.
    /// </summary>
    public static bool HasNewerSnapshotSequence(SankeyFrame frame, long previousSnapshotSequence)
    {
        ArgumentNullException.ThrowIfNull(frame);

        return frame.SnapshotSequence is { } sequence && sequence > previousSnapshotSequence;
    }

    /// <summary>
    /// Content faults never throw; they become messages. Only a null frame throws. When options is
    /// null, SankeyProjectionOptions.Current supplies the tolerances.
    /// </summary>
    public SankeyDiagnostic Validate(SankeyFrame frame, SankeyProjectionOptions? options = null)
    {
        ArgumentNullException.ThrowIfNull(frame);

        var effectiveOptions = options ?? SankeyProjectionOptions.Current;
        // Earlier messages are kept. A default immutable array cannot be enumerated, so it is
        // replaced by an empty list.
        var messages = frame.Diagnostic.Messages.IsDefault
            ? new List<string>()
            : frame.Diagnostic.Messages.ToList();
        // The flag only ever goes from false to true, so an incoming Invalid diagnostic stays
        // Invalid whatever the checks below find.
        var invalid = frame.Diagnostic.State == SankeyDiagnosticState.Invalid;

        ValidateModeMetadata(frame, messages, ref invalid);

        // Ordinal, case-sensitive set of node ids. If Nodes is default the set stays empty, so
        // every flow below reports a nonexistent source and destination.
        var nodeIds = new HashSet<string>(StringComparer.Ordinal);
        if (frame.Nodes.IsDefault)
        {
            AddInvalid(messages, ref invalid, "The node collection is not initialized.");
        }
        else
        {
            foreach (var node in frame.Nodes)
            {
                if (string.IsNullOrWhiteSpace(node.Id))
                {
                    AddInvalid(messages, ref invalid, "A node has no identifier.");
                }
                else if (!nodeIds.Add(node.Id))
                {
                    AddInvalid(messages, ref invalid, $"Duplicate node identifier: {node.Id}.");
                }
            }
        }

        // ValidateFlow fills flowIds for the annotation check further down. The two flags later
        // decide whether the energy diagnostics can be trusted.
        var flowIds = new HashSet<string>(StringComparer.Ordinal);
        var hasUnavailableFlow = false;
        var hasValidPowerFlow = false;
        if (frame.Flows.IsDefault)
        {
            AddInvalid(messages, ref invalid, "The flow collection is not initialized.");
        }
        else
        {
            // Only an Unavailable frame may have an empty flow list; any other state must carry
            // its topology.
            if (frame.State != SankeyFrameState.Unavailable && frame.Flows.IsEmpty)
            {
                AddInvalid(messages, ref invalid, "An available or failed frame cannot omit its flow topology.");
            }

            foreach (var flow in frame.Flows)
            {
                ValidateFlow(
                    flow,
                    frame.ViewMode,
                    frame.LongitudinalMetadata?.ReferenceId,
                    frame.ChemicalReferencePowerKw,
                    effectiveOptions,
                    nodeIds,
                    flowIds,
                    messages,
                    ref invalid,
                    ref hasUnavailableFlow,
                    ref hasValidPowerFlow);
            }
        }

        if (frame.Annotations.IsDefault)
        {
            AddInvalid(messages, ref invalid, "The annotation collection is not initialized.");
        }
        else
        {
            var annotationIds = new HashSet<string>(StringComparer.Ordinal);
            foreach (var annotation in frame.Annotations)
            {
                // An empty id and a repeated id produce the same message. A whitespace id is never
                // added to the set.
                if (string.IsNullOrWhiteSpace(annotation.Id) || !annotationIds.Add(annotation.Id))
                {
                    AddInvalid(messages, ref invalid, $"Empty or duplicate annotation identifier: {annotation.Id}.");
                }

                // A Valid annotation must carry a finite value, and an Unavailable one must carry
                // none; other qualities are not checked here.
                if (annotation.DataQuality == SankeyDataQuality.Valid &&
                    (annotation.Value is null || !double.IsFinite(annotation.Value.Value)))
                {
                    AddInvalid(messages, ref invalid, $"Annotation {annotation.Id} declares a valid value that is not finite.");
                }

                if (annotation.DataQuality == SankeyDataQuality.Unavailable && annotation.Value is not null)
                {
                    AddInvalid(messages, ref invalid, $"Unavailable annotation {annotation.Id} retains a value.");
                }

                // Relies on flowIds built in the flow loop. When Flows is default the set is
                // empty, so any annotation that names a flow fails.
                if (annotation.FlowId is not null && !flowIds.Contains(annotation.FlowId))
                {
                    AddInvalid(messages, ref invalid, $"Annotation {annotation.Id} references a nonexistent flow.");
                }
            }
        }

        // An Unavailable frame is checked under thermal rules, so its residuals need no mass
        // closure and the nine-closure enthalpy check is skipped. They are still rejected if they
        // carry a mass value.
        ValidateLocalResiduals(
            frame.State == SankeyFrameState.Unavailable ? SankeyViewMode.ThermalDistribution : frame.ViewMode,
            frame.Diagnostic.LocalResiduals,
            frame.Diagnostic.AuthoritativeResidualPowerKw,
            frame.Diagnostic.AuthoritativeMassResidualKgPerSecond,
            messages,
            ref invalid);

        // Each sum is null when no flow has the role or when any flow with that role lacks valid,
        // finite power.
        var boundaryInputPowerKw = SumBoundaryFlows(frame.Flows, SankeyFlowBoundaryRole.BoundaryInput);
        var boundaryOutputPowerKw = SumBoundaryFlows(frame.Flows, SankeyFlowBoundaryRole.BoundaryOutput);
        // Residual is input minus output, e.g. 1000 kW in and 980 kW out gives 20 kW. It is null
        // if either side is null, and then the power comparison below is skipped.
        var mappedResidualPowerKw = boundaryInputPowerKw is not null && boundaryOutputPowerKw is not null
            ? boundaryInputPowerKw.Value - boundaryOutputPowerKw.Value
            : (double?)null;
        var mappedResidualKgPerSecond = frame.ViewMode == SankeyViewMode.SteamWaterEnthalpy &&
                                       !frame.Flows.IsDefaultOrEmpty
            ? CalculateMappedMassResidual(frame, messages, ref invalid)
            : null;
        // Net storage is the signed power of valid Storage and DrumMetalStorage flows. It is 0
        // when there are none.
        var storageRateKw = SumFlowClass(frame.Flows, SankeyFlowClass.Storage) +
                          SumFlowClass(frame.Flows, SankeyFlowClass.DrumMetalStorage);
        var authoritativePowerResidualKw = frame.Diagnostic.AuthoritativeResidualPowerKw;
        var authoritativeRelativeResidual = frame.Diagnostic.AuthoritativeResidualRelative;
        if (mappedResidualPowerKw is not null &&
            authoritativePowerResidualKw is not null &&
            double.IsFinite(authoritativePowerResidualKw.Value))
        {
            // Both sums are non-null here, because the mapped residual exists only when both do.
            // The scale is max(1, |in|, |out|): with 1000 and 980 kW, the mapped and authoritative
            // residuals may differ by 1e-9 kW.
            var energyScale = Math.Max(1d,
                Math.Max(Math.Abs(boundaryInputPowerKw!.Value), Math.Abs(boundaryOutputPowerKw!.Value)));
            var compositionTolerance = LocalPowerCompositionRelativeTolerance * energyScale;
            if (Math.Abs(mappedResidualPowerKw.Value - authoritativePowerResidualKw.Value) > compositionTolerance)
            {
                AddInvalid(messages, ref invalid,
                    $"The mapped residual ({mappedResidualPowerKw.Value:R} kW) does not match " +
                    $"the authoritative residual ({authoritativePowerResidualKw.Value:R} kW).");
            }
        }

        // Skipped when the mapped mass residual is null, for example when a boundary flow lacked a
        // mass annotation, or when the authoritative mass is missing or non-finite.
        if (mappedResidualKgPerSecond is not null &&
            frame.Diagnostic.AuthoritativeMassResidualKgPerSecond is { } authoritativeMassResidual &&
            double.IsFinite(authoritativeMassResidual) &&
            !NearlyEqual(mappedResidualKgPerSecond.Value, authoritativeMassResidual))
        {
            AddInvalid(messages, ref invalid,
                $"The mapped mass residual ({mappedResidualKgPerSecond.Value:R} kg/s) " +
                $"does not match the authoritative residual ({authoritativeMassResidual:R} kg/s).");
        }

        // Thermal mode needs a finite chemical reference at or above the configured minimum.
        // Enthalpy mode only needs longitudinal metadata to be present.
        var chemicalDiagnosticsAvailable =
            frame.ViewMode == SankeyViewMode.ThermalDistribution
                ? frame.ChemicalReferencePowerKw is { } denominator &&
                  double.IsFinite(denominator) &&
                  denominator >= effectiveOptions.MinimumReferencePowerKw
                : frame.LongitudinalMetadata is not null;

        // Precedence: any earlier fault gives Invalid, then an unavailable frame or reference
        // gives Unavailable, then missing or non-finite energy figures give Invalid, and only then
        // do tolerances choose Closed or Warning.
        SankeyDiagnosticState diagnosticState;
        if (invalid)
        {
            diagnosticState = SankeyDiagnosticState.Invalid;
        }
        else if (frame.State == SankeyFrameState.Unavailable || !chemicalDiagnosticsAvailable)
        {
            diagnosticState = SankeyDiagnosticState.Unavailable;
        }
        else if (hasUnavailableFlow ||
                 !hasValidPowerFlow ||
                 authoritativePowerResidualKw is null ||
                 authoritativeRelativeResidual is null ||
                 !double.IsFinite(authoritativePowerResidualKw.Value) ||
                 !double.IsFinite(authoritativeRelativeResidual.Value) ||
                 frame.ViewMode == SankeyViewMode.SteamWaterEnthalpy &&
                 (frame.Diagnostic.AuthoritativeMassResidualKgPerSecond is null ||
                  !double.IsFinite(frame.Diagnostic.AuthoritativeMassResidualKgPerSecond.Value)))
        {
            // Reached only when every structural check passed. An unavailable flow, no valid flow
            // at all, or absent or non-finite authoritative residuals still make the result
            // Invalid. Enthalpy mode additionally requires a finite mass residual.
            AddInvalid(messages, ref invalid, "The energy diagnostics do not contain finite values.");
            diagnosticState = SankeyDiagnosticState.Invalid;
        }
        else
        {
            // Both tolerances must hold for Closed. For example, with a 5 kW absolute and 0.01
            // relative tolerance, a 3 kW residual that is 0.02 relative gives Warning.
            var withinAbsoluteTolerance =
                Math.Abs(authoritativePowerResidualKw.Value) <= effectiveOptions.AbsoluteResidualTolerancePowerKw;
            var withinRelativeTolerance =
                Math.Abs(authoritativeRelativeResidual.Value) <= effectiveOptions.RelativeResidualTolerance;
            diagnosticState = withinAbsoluteTolerance && withinRelativeTolerance
                ? SankeyDiagnosticState.Closed
                : SankeyDiagnosticState.Warning;
            if (diagnosticState == SankeyDiagnosticState.Warning)
            {
                // Added directly rather than through AddInvalid, so a Warning does not set the
                // invalid flag.
                messages.Add(
                    $"Residual outside presentation tolerance: {authoritativePowerResidualKw.Value:R} kW / " +
                    $"{authoritativeRelativeResidual.Value:R} relative.");
            }
        }

        // Storage significance is measured against the chemical reference in thermal mode, and
        // against boundary input power in enthalpy mode; either can be null.
        var referenceScale = frame.ViewMode == SankeyViewMode.ThermalDistribution
            ? frame.ChemicalReferencePowerKw
            : boundaryInputPowerKw;

        // Threshold is max(absolute tolerance, |scale| × fraction): a 10000 kW scale with fraction
        // 0.01 and tolerance 5 kW gives 100 kW. Without a finite scale, the absolute tolerance
        // alone is used.
        var storageThreshold = referenceScale is double scale && double.IsFinite(scale)
            ? Math.Max(
                effectiveOptions.AbsoluteResidualTolerancePowerKw,
                Math.Abs(scale) * effectiveOptions.SignificantStorageFraction)
            : effectiveOptions.AbsoluteResidualTolerancePowerKw;
        var significantStorage = double.IsFinite(storageRateKw) &&
                                 Math.Abs(storageRateKw) >= storageThreshold;
        // A reversed EnvironmentNet flow also marks the frame transient, even when storage is
        // small.
        var hasEnvironmentReversal = frame.Flows.IsDefault
            ? false
            : frame.Flows.Any(static flow =>
                flow.FlowClass == SankeyFlowClass.EnvironmentNet &&
                flow.WasDirectionReversed);

        // Non-destructive copy of the incoming diagnostic. Fields not listed, such as local
        // residuals and the authoritative values, pass through unchanged. AbsoluteResidualPowerKw
        // holds only the magnitude, and identical message texts collapse to one entry.
        return frame.Diagnostic with
        {
            State = diagnosticState,
            AbsoluteResidualPowerKw = authoritativePowerResidualKw is { } residual && double.IsFinite(residual)
                ? Math.Abs(residual)
                : null,
            MappedResidualPowerKw = mappedResidualPowerKw,
            MappedMassResidualKgPerSecond = mappedResidualKgPerSecond,
            BoundaryInputPowerKw = boundaryInputPowerKw,
            BoundaryOutputPowerKw = boundaryOutputPowerKw,
            AbsoluteTolerancePowerKw = effectiveOptions.AbsoluteResidualTolerancePowerKw,
            RelativeTolerance = effectiveOptions.RelativeResidualTolerance,
            MinimumReferencePowerKw = effectiveOptions.MinimumReferencePowerKw,
            NetStorageRateKw = storageRateKw,
            HasSignificantStorage = significantStorage,
            IsTransient = significantStorage || hasEnvironmentReversal,
            Messages = messages.Distinct(StringComparer.Ordinal).ToImmutableArray()
        };
    }

    /// <summary>
    /// Checks one flow and records its id in flowIds. It raises hasUnavailableFlow or
    /// hasValidPowerFlow for Validate and never clears either flag.
    /// </summary>
    private static void ValidateFlow(
        SankeyFlow flow,
        SankeyViewMode viewMode,
        SteamEnergyReferenceId? longitudinalReferenceId,
        double? referencePowerKw,
        SankeyProjectionOptions options,
        ISet<string> nodeIds,
        ISet<string> flowIds,
        ICollection<string> messages,
        ref bool invalid,
        ref bool hasUnavailableFlow,
        ref bool hasValidPowerFlow)
    {
        // Add both registers the id and detects a repeat. The whitespace test short-circuits
        // first, so blank ids are never registered.
        if (string.IsNullOrWhiteSpace(flow.Id) || !flowIds.Add(flow.Id))
        {
            AddInvalid(messages, ref invalid, $"Empty or duplicate flow identifier: {flow.Id}.");
        }

        if (!nodeIds.Contains(flow.SourceNodeId))
        {
            AddInvalid(messages, ref invalid, $"Flow {flow.Id} references a nonexistent source.");
        }

        if (!nodeIds.Contains(flow.TargetNodeId))
        {
            AddInvalid(messages, ref invalid, $"Flow {flow.Id} references a nonexistent destination.");
        }

        // A self-loop is rejected even when that node exists.
        if (string.Equals(flow.SourceNodeId, flow.TargetNodeId, StringComparison.Ordinal))
        {
            AddInvalid(messages, ref invalid, $"Flow {flow.Id} connects a node to itself.");
        }

        if (string.IsNullOrWhiteSpace(flow.SourcePortId) || string.IsNullOrWhiteSpace(flow.TargetPortId))
        {
            AddInvalid(messages, ref invalid, $"Flow {flow.Id} has an empty port.");
        }

        switch (flow.DataQuality)
        {
            case SankeyDataQuality.Valid:
                // Set before the value checks, so a Valid flow with bad power still counts here.
                // That flow also sets invalid, so the final state is Invalid anyway.
                hasValidPowerFlow = true;
                // Geometry power is the drawn magnitude. It must be finite and nonnegative, and so
                // must the signed power. On failure the break skips all further checks for this
                // flow.
                if (flow.SignedPowerKw is not double signedPowerKw ||
                    flow.GeometryPowerKw is not double geometryPowerKw ||
                    !double.IsFinite(signedPowerKw) ||
                    !double.IsFinite(geometryPowerKw) ||
                    geometryPowerKw < 0d)
                {
                    AddInvalid(messages, ref invalid, $"Flow {flow.Id} does not contain finite power.");
                    break;
                }

                var absolutePowerKw = Math.Abs(signedPowerKw);
                // A signed power of −250 kW with geometry 250 kW passes; geometry 249.9 kW fails.
                if (!NearlyEqual(geometryPowerKw, absolutePowerKw))
                {
                    AddInvalid(messages, ref invalid,
                        $"The geometric power of {flow.Id} does not match the signed absolute value.");
                }

                // Only the classes listed in AllowsSignedPower may carry negative power.
                if (signedPowerKw < 0d && !AllowsSignedPower(flow.FlowClass))
                {
                    AddInvalid(messages, ref invalid,
                        $"Flow {flow.Id} is negative even though its contract requires nonnegative power.");
                }

                // Reversed must equal "negative": −10 kW needs the flag, and 0 kW or any positive
                // power must not have it.
                if (flow.WasDirectionReversed != signedPowerKw < 0d)
                {
                    AddInvalid(messages, ref invalid,
                        $"The reversal indicator of {flow.Id} does not match its sign.");
                }

                // Reference and percentage checks run only once the power values above are known
                // to be finite.
                ValidateFlowReference(flow, viewMode, longitudinalReferenceId, messages, ref invalid);
                ValidatePercentage(flow, viewMode, referencePowerKw, options, messages, ref invalid);
                break;

            case SankeyDataQuality.Unavailable:
                // An Unavailable flow must carry no power, geometry, percentage or reference at
                // all.
                hasUnavailableFlow = true;
                if (flow.SignedPowerKw is not null || flow.GeometryPowerKw is not null ||
                    flow.PercentageOfChemicalInput is not null || flow.EnergyReferenceId is not null)
                {
                    AddInvalid(messages, ref invalid, $"Unavailable flow {flow.Id} retains a physical value.");
                }
                break;

            // Invalid quality is always a fault, whatever values the flow carries.
            case SankeyDataQuality.Invalid:
                AddInvalid(messages, ref invalid, $"Flow {flow.Id} contains invalid data.");
                break;

            default:
                AddInvalid(messages, ref invalid, $"Flow {flow.Id} has unknown quality.");
                break;
        }
    }

    /// <summary>
    /// Applies the percentage rules for one Valid flow. Whether a percentage is required or
    /// forbidden depends on the mode and on whether a usable chemical denominator exists.
    /// </summary>
    private static void ValidatePercentage(
        SankeyFlow flow,
        SankeyViewMode viewMode,
        double? referencePowerKw,
        SankeyProjectionOptions options,
        ICollection<string> messages,
        ref bool invalid)
    {
        // Enthalpy mode has no chemical denominator, so any percentage is rejected.
        if (viewMode == SankeyViewMode.SteamWaterEnthalpy)
        {
            if (flow.PercentageOfChemicalInput is not null)
            {
                AddInvalid(messages, ref invalid,
                    $"Flow {flow.Id} publishes a chemical percentage in enthalpy mode.");
            }
            return;
        }

        // Same test Validate uses for chemical diagnostics: the reference must be finite and at
        // least the configured minimum.
        var hasReferenceDenominator = referencePowerKw is double denominator &&
                                      double.IsFinite(denominator) &&
                                      denominator >= options.MinimumReferencePowerKw;

        if (!hasReferenceDenominator)
        {
            if (flow.PercentageOfChemicalInput is not null)
            {
                AddInvalid(messages, ref invalid,
                    $"Flow {flow.Id} publishes a percentage without an available chemical reference.");
            }

            return;
        }

        // With a usable denominator, every Valid flow must publish a finite percentage.
        if (flow.PercentageOfChemicalInput is null || !double.IsFinite(flow.PercentageOfChemicalInput.Value))
        {
            AddInvalid(messages, ref invalid, $"Flow {flow.Id} does not publish a finite percentage.");
            return;
        }

        // The signed power is non-null because this is only called after ValidateFlow's power
        // checks. The sign is kept: −50 kW over a 2000 kW reference expects −2.5.
        var expectedPercentage = 100d * flow.SignedPowerKw!.Value / referencePowerKw!.Value;
        if (!NearlyEqual(flow.PercentageOfChemicalInput.Value, expectedPercentage))
        {
            AddInvalid(messages, ref invalid, $"The percentage of {flow.Id} does not match its power.");
        }
    }

    /// <summary>
    /// Thermal frames must not carry longitudinal metadata. Enthalpy frames must not inherit a
    /// boundary or chemical reference, and need complete metadata unless the frame is Unavailable.
    /// Any other mode is rejected outright.
    /// </summary>
    private static void ValidateModeMetadata(
        SankeyFrame frame,
        ICollection<string> messages,
        ref bool invalid)
    {
        if (frame.ViewMode == SankeyViewMode.ThermalDistribution)
        {
            if (frame.LongitudinalMetadata is not null)
            {
                AddInvalid(messages, ref invalid,
                    "Thermal mode must not publish longitudinal metadata.");
            }

            return;
        }

        if (frame.ViewMode != SankeyViewMode.SteamWaterEnthalpy)
        {
            AddInvalid(messages, ref invalid, "The frame declares an unknown Sankey mode.");
            return;
        }

        if (frame.BoundaryId is not null || frame.ChemicalReferencePowerKw is not null)
        {
            AddInvalid(messages, ref invalid,
                "Enthalpy mode cannot inherit a boundary or chemical denominator.");
        }

        // An Unavailable enthalpy frame may omit metadata. If metadata is present anyway, it is
        // still checked for completeness below.
        if (frame.State != SankeyFrameState.Unavailable && frame.LongitudinalMetadata is null)
        {
            AddInvalid(messages, ref invalid,
                "The enthalpy frame lacks a longitudinal boundary or reference.");
        }

        var metadata = frame.LongitudinalMetadata;
        // Whitespace-only text counts as missing, and the reference enthalpy must be finite.
        if (metadata is not null &&
            (string.IsNullOrWhiteSpace(metadata.ReferenceVersion) ||
             string.IsNullOrWhiteSpace(metadata.ReferenceDescription) ||
             string.IsNullOrWhiteSpace(metadata.PropertyModel) ||
             !double.IsFinite(metadata.ReferenceSpecificEnthalpyKjPerKg)))
        {
            AddInvalid(messages, ref invalid,
                "The frame's enthalpy reference is non-finite or incomplete.");
        }
    }

    /// <summary>
    /// Thermal flows carry no enthalpy reference. In enthalpy mode, only SteamWaterEnthalpy flows
    /// must carry the frame's reference, and every other class must carry none.
    /// </summary>
    private static void ValidateFlowReference(
        SankeyFlow flow,
        SankeyViewMode viewMode,
        SteamEnergyReferenceId? longitudinalReferenceId,
        ICollection<string> messages,
        ref bool invalid)
    {
        if (viewMode == SankeyViewMode.ThermalDistribution)
        {
            if (flow.EnergyReferenceId is not null)
            {
                AddInvalid(messages, ref invalid,
                    $"Thermal flow {flow.Id} publishes an enthalpy reference.");
            }

            return;
        }

        if (flow.FlowClass == SankeyFlowClass.SteamWaterEnthalpy)
        {
            // Without longitudinal metadata the frame reference is null, so every material flow
            // fails here.
            if (flow.EnergyReferenceId is null ||
                flow.EnergyReferenceId != longitudinalReferenceId)
            {
                AddInvalid(messages, ref invalid,
                    $"Flow {flow.Id} mixes or does not declare the frame's enthalpy reference.");
            }

            return;
        }

        if (flow.EnergyReferenceId is not null)
        {
            AddInvalid(messages, ref invalid,
                $"Non-material contribution {flow.Id} publishes a stream reference.");
        }
    }

    /// <summary>
    /// Each residual needs a unique id, a positive finite reference power, and a relative value
    /// that matches power over reference. Mass rules depend on the mode. In enthalpy mode the nine
    /// closures must also sum to the authoritative energy and mass residuals.
    /// </summary>
    private static void ValidateLocalResiduals(
        SankeyViewMode viewMode,
        ImmutableArray<SankeyLocalResidual> residuals,
        double? authoritativePowerResidualKw,
        double? authoritativeMassResidualKgPerSecond,
        ICollection<string> messages,
        ref bool invalid)
    {
        if (residuals.IsDefault)
        {
            AddInvalid(messages, ref invalid, "The local-residual collection is not initialized.");
            return;
        }

        var ids = new HashSet<string>(StringComparer.Ordinal);
        foreach (var residual in residuals)
        {
            if (string.IsNullOrWhiteSpace(residual.Id) || !ids.Add(residual.Id))
            {
                AddInvalid(messages, ref invalid, $"Empty or duplicate local residual: {residual.Id}.");
            }

            // A zero or negative reference power is rejected here, before the division below could
            // run.
            if (!double.IsFinite(residual.PowerKw) ||
                !double.IsFinite(residual.Relative) ||
                !double.IsFinite(residual.ReferencePowerKw) ||
                residual.ReferencePowerKw <= 0d)
            {
                AddInvalid(messages, ref invalid, $"Local residual {residual.Id} is not finite.");
            }
            else if (!NearlyEqual(residual.Relative, residual.PowerKw / residual.ReferencePowerKw))
            {
                AddInvalid(messages, ref invalid, $"Local residual {residual.Id} publishes an inconsistent fraction.");
            }

            if (viewMode == SankeyViewMode.SteamWaterEnthalpy &&
                (residual.MassResidualKgPerSecond is null || !double.IsFinite(residual.MassResidualKgPerSecond.Value)))
            {
                AddInvalid(messages, ref invalid, $"Local residual {residual.Id} lacks finite mass closure.");
            }

            if (viewMode == SankeyViewMode.ThermalDistribution && residual.MassResidualKgPerSecond is not null)
            {
                AddInvalid(messages, ref invalid, $"Thermal residual {residual.Id} publishes mass outside its contract.");
            }
        }

        // Thermal mode stops after the per-residual checks, with no fixed set of closures and no
        // sum check.
        if (viewMode != SankeyViewMode.SteamWaterEnthalpy)
        {
            return;
        }

        // Enthalpy mode requires exactly these nine closure ids.
        var expectedIds = new[]
        {
            "longitudinal-economizer",
            "longitudinal-inventory",
            "longitudinal-drum-metal",
            "longitudinal-separator",
            "longitudinal-primary-superheater",
            "longitudinal-attemperator",
            "longitudinal-final-superheater",
            "longitudinal-post-final-superheater-split",
            "longitudinal-header"
        };

        // Equal length plus every expected id present forces an exact match. A duplicate or an
        // unknown id leaves some expected id missing. On failure the sum checks are skipped.
        if (residuals.Length != expectedIds.Length || expectedIds.Any(expected => !ids.Contains(expected)))
        {
            AddInvalid(messages, ref invalid, "The longitudinal diagnostics do not contain exactly nine local closures.");
            return;
        }

        // A null mass value was already marked invalid in enthalpy mode by the loop above; it
        // counts as NaN here, so the sum fails the comparison below.
        var compositionalPowerKw = residuals.Sum(residual => residual.PowerKw);
        var compositionalMassKg = residuals.Sum(residual => residual.MassResidualKgPerSecond ?? double.NaN);
        // Scale is max(1, largest finite |reference power|); the default of 1 covers the case
        // where no value passes the filter.
        var localResidualScale = Math.Max(1d,
            residuals.Where(residual => double.IsFinite(residual.ReferencePowerKw))
                .Select(residual => Math.Abs(residual.ReferencePowerKw))
                .DefaultIfEmpty(1d)
                .Max());
        // With a largest reference of 4000 kW, the summed residual powers may differ from the
        // authoritative residual by at most 4e-9 kW. A missing authoritative value fails.
        if (authoritativePowerResidualKw is null ||
            !NearlyEqualAtScale(
                compositionalPowerKw,
                authoritativePowerResidualKw.Value,
                localResidualScale,
                LocalPowerCompositionRelativeTolerance))
        {
            AddInvalid(messages, ref invalid, "The sum of local energy residuals does not match the global closure.");
        }

        // Uses NearlyEqual, so this tolerance scales with the mass values themselves, not with
        // reference power.
        if (authoritativeMassResidualKgPerSecond is null ||
            !NearlyEqual(compositionalMassKg, authoritativeMassResidualKgPerSecond.Value))
        {
            AddInvalid(messages, ref invalid, "The sum of local mass residuals does not match the global closure.");
        }
    }

    /// <summary>
    /// Maps flow ids to mass from Valid MassFlow annotations, then sums the masses of boundary
    /// material and storage flows into input minus output. Returns null when annotations are
    /// default or any such flow lacks a mass.
    /// </summary>
    private static double? CalculateMappedMassResidual(
        SankeyFrame frame,
        ICollection<string> messages,
        ref bool invalid)
    {
        if (frame.Annotations.IsDefault)
        {
            return null;
        }

        var massByFlow = new Dictionary<string, double>(StringComparer.Ordinal);
        foreach (var annotation in frame.Annotations.Where(annotation =>
                     annotation.Kind == SankeyAnnotationKind.MassFlow &&
                     annotation.FlowId is not null &&
                     annotation.DataQuality == SankeyDataQuality.Valid))
        {
            // The first value for a flow wins. A repeat is reported only when the flow is a
            // boundary input or output. Annotations with a null value are skipped here.
            if (annotation.Value is not null && !massByFlow.TryAdd(annotation.FlowId!, annotation.Value.Value))
            {
                var flow = frame.Flows.FirstOrDefault(flow => flow.Id == annotation.FlowId);
                if (flow?.BoundaryRole is SankeyFlowBoundaryRole.BoundaryInput or
                    SankeyFlowBoundaryRole.BoundaryOutput)
                {
                    AddInvalid(messages, ref invalid,
                        $"Boundary flow {annotation.FlowId} publishes more than one mass flow.");
                }
            }
        }

        double boundaryInputMassKgPerSecond = 0d;
        double boundaryOutputMassKgPerSecond = 0d;
        // Selects boundary inputs or outputs whose class is SteamWaterEnthalpy or Storage; other
        // boundary flows add no mass.
        foreach (var flow in frame.Flows.Where(flow =>
                     flow.BoundaryRole is SankeyFlowBoundaryRole.BoundaryInput or SankeyFlowBoundaryRole.BoundaryOutput &&
                     flow.FlowClass is SankeyFlowClass.SteamWaterEnthalpy or SankeyFlowClass.Storage))
        {
            // One missing mass aborts the whole sum, so Validate skips the mass comparison.
            if (!massByFlow.TryGetValue(flow.Id, out var massKgPerSecond))
            {
                AddInvalid(messages, ref invalid,
                    $"Material or accumulation flow {flow.Id} lacks an associated mass flow.");
                return null;
            }

            if (flow.BoundaryRole == SankeyFlowBoundaryRole.BoundaryInput)
            {
                boundaryInputMassKgPerSecond += massKgPerSecond;
            }
            else
            {
                boundaryOutputMassKgPerSecond += massKgPerSecond;
            }
        }

        // For example, 50 kg/s in and 49.5 kg/s out gives 0.5 kg/s.
        return boundaryInputMassKgPerSecond - boundaryOutputMassKgPerSecond;
    }

    /// <summary>
    /// Sums signed power over flows with the given role. A single flow that is not Valid or has
    /// non-finite power makes the result null rather than a partial sum.
    /// </summary>
    private static double? SumBoundaryFlows(
        ImmutableArray<SankeyFlow> flows,
        SankeyFlowBoundaryRole role)
    {
        if (flows.IsDefault || !flows.Any(flow => flow.BoundaryRole == role))
        {
            return null;
        }

        double total = 0d;
        foreach (var flow in flows.Where(flow => flow.BoundaryRole == role))
        {
            if (flow.DataQuality != SankeyDataQuality.Valid ||
                flow.SignedPowerKw is not double signedPowerKw ||
                !double.IsFinite(signedPowerKw))
            {
                return null;
            }

            total += signedPowerKw;
        }

        return total;
    }

    /// <summary>
    /// Unlike SumBoundaryFlows, flows that are not Valid or have non-finite power are skipped
    /// silently rather than voiding the total.
    /// </summary>
    private static double SumFlowClass(ImmutableArray<SankeyFlow> flows, SankeyFlowClass flowClass)
    {
        if (flows.IsDefault)
        {
            return 0d;
        }

        double total = 0;
        foreach (var flow in flows.Where(flow =>
                     flow.FlowClass == flowClass &&
                     flow.DataQuality == SankeyDataQuality.Valid &&
                     flow.SignedPowerKw is not null &&
                     double.IsFinite(flow.SignedPowerKw.Value)))
        {
            total += flow.SignedPowerKw!.Value;
        }

        return total;
    }

    /// <summary>
    /// Seven classes may carry negative signed power; every other class must be nonnegative.
    /// </summary>
    private static bool AllowsSignedPower(SankeyFlowClass flowClass)
    {
        return flowClass is
            SankeyFlowClass.HotGasPassThrough or
            SankeyFlowClass.EnvironmentNet or
            SankeyFlowClass.StackExhaust or
            SankeyFlowClass.DrumMetalExchange or
            SankeyFlowClass.Storage or
            SankeyFlowClass.DrumMetalStorage or
            SankeyFlowClass.Residual;
    }

    /// <summary>
    /// Allowed difference is 1e-12 × max(1, |left|, |right|): 0.5 against 0.5000000000001 passes.
    /// Any NaN input fails, because the comparison with NaN is false.
    /// </summary>
    private static bool NearlyEqual(double left, double right)
    {
        var scale = Math.Max(1d, Math.Max(Math.Abs(left), Math.Abs(right)));
        return Math.Abs(left - right) <= LocalPowerCompositionRelativeTolerance * scale;
    }

    /// <summary>
    /// The tolerance scales with referenceScale, not with the compared values. Any non-finite
    /// input, a non-positive scale or a negative tolerance returns false.
    /// </summary>
    private static bool NearlyEqualAtScale(
        double left,
        double right,
        double referenceScale,
        double relativeTolerance)
    {
        return double.IsFinite(left) && double.IsFinite(right) && double.IsFinite(referenceScale) &&
               referenceScale > 0d && double.IsFinite(relativeTolerance) && relativeTolerance >= 0d &&
               Math.Abs(left - right) <= relativeTolerance * Math.Max(1d, referenceScale);
    }

    /// <summary>
    /// The only place in Validate's helpers that sets the flag. Messages keep the order of the
    /// calls.
    /// </summary>
    private static void AddInvalid(ICollection<string> messages, ref bool invalid, string message)
    {
        invalid = true;
        messages.Add(message);
    }
}
