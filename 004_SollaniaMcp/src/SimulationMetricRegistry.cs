/*
 * Builds one fixed, case-insensitive table that maps each metric name to a typed descriptor and to
 * a function that reads the value from a SimulationSnapshot. CreateDefinitions runs once, during
 * static initialization. It registers hand-written entries and the entries yielded by the
 * feedwater, attemperator and water-supply generators through a local Add that rejects duplicate
 * names. The public members then serve that table. The catalog and index publish the sorted
 * descriptors together with the polling limits. DescribeMetrics and TryGetMetric look names up,
 * and Resolve evaluates one metric against a snapshot, with booleans encoded as 1.0 or 0.0 and
 * missing or non-finite values returned as null.
 */
using System.Collections;
using System.Collections.ObjectModel;
using Sollania.Contracts.Thermal;
using Sollania.Contracts.Zonal;

namespace Sollania.Mcp;

/// <summary>
/// Fixed, typed metric vocabulary. Examples in tool metadata are illustrative; these names are exact.
/// </summary>
public static class SimulationMetricRegistry
{
    /// <summary>
    /// Published unchanged by GetCatalog and GetIndex. Nothing in this class polls, sleeps or
    /// measures time, so these three limits take effect only where callers enforce them. Because
    /// they are const, callers compile the literal values in, and reading them does not run the
    /// static initializers below.
    /// </summary>
    public const int PollIntervalMs = 100;
    /// <summary>
    /// 300000 ms is five minutes and the timeout ceiling below, 600000 ms, is ten minutes, so the
    /// published stable-for ceiling is half the timeout ceiling.
    /// </summary>
    public const int MaximumStableForMs = 300000;
    public const int MaximumTimeoutMs = 600000;

    /// <summary>
    /// Lazy iterator that yields several families of metrics: attemperator telemetry fields, one
    /// flag per operating state, control limit and setpoint status, the physical admission
    /// restriction flags, and the feedwater pump common and branch limit flags. It is consumed
    /// exactly once, by the loop in CreateDefinitions, so every name it produces goes through the
    /// duplicate check there.
    /// </summary>
    private static IEnumerable<MetricDefinition> AttemperatorDefinitions()
    {
        // Fields whose Number reader is null have no numeric form and are skipped entirely.
        // ReadNumber receives both the attemperator and the feedwater pumping sub-snapshots,
        // either of which may be null, and how each field handles that is left to the field. For a
        // boolean field the number is turned back into a truth value: 3.0 or -1.0 become true and
        // then 1.0, 0.0 becomes false and then 0.0, and null stays null.
        foreach (AttemperatorTelemetryField field in AttemperatorTelemetry.Fields.Where(f => f.Number is not null))
        {
            // One description text is shared by every field metric, so per-field meaning lives
            // only in field.Name and field.Unit.
            string description = $"{field.Name}. Accepted snapshot value; physical evidence can be retained outside Running. Missing measurements remain unavailable.";
            yield return field.IsBoolean
                ? Boolean(field.MetricName, description, SnapshotDetail.Compact,
                    s => field.ReadNumber(s.Attemperator, s.FeedwaterPumping) is { } value ? value != 0.0 : null)
                : Number(field.MetricName, description, field.Unit, SnapshotDetail.Compact,
                    s => field.ReadNumber(s.Attemperator, s.FeedwaterPumping));
        }
        // Yields one metric per enum member, named by lower-casing the member name with no
        // separator inserted. The value is null when the attemperator or its Control is absent.
        // Otherwise each metric compares Control.State with its own member, so for one snapshot at
        // most one of these metrics reports 1.
        foreach (AttemperatorOperatingState state in Enum.GetValues<AttemperatorOperatingState>())
        {
            yield return Boolean("attemperator_state_" + state.ToString().ToLowerInvariant(),
                $"Attemperator operating state: {state}", SnapshotDetail.Compact,
                s => s.Attemperator?.Control is { } control ? control.State == state : null);
        }
        // Same pattern for the active priority limit: one flag per AttemperatorControlLimit
        // member, null without a Control, and at most one flag equal to 1 because each compares
        // ActiveLimit with a different member.
        foreach (AttemperatorControlLimit limit in Enum.GetValues<AttemperatorControlLimit>())
        {
            yield return Boolean("attemperator_limit_" + limit.ToString().ToLowerInvariant(),
                $"Priority control limit: {limit}", SnapshotDetail.Compact,
                s => s.Attemperator?.Control is { } control ? control.ActiveLimit == limit : null);
        }
        // Same pattern again for SetpointStatus, giving a family of mutually exclusive flags whose
        // names end in the lower-cased member name.
        foreach (AttemperatorSetpointStatus status in Enum.GetValues<AttemperatorSetpointStatus>())
        {
            yield return Boolean("attemperator_setpoint_" + status.ToString().ToLowerInvariant(),
                $"Setpoint diagnostic at the current point: {status}", SnapshotDetail.Compact,
                s => s.Attemperator?.Control is { } control ? control.SetpointStatus == status : null);
        }
        // Restriction names are literals rather than enum members, so they must match the tokens
        // in the snapshot's Restrictions text exactly. Names lose their casing but gain no
        // underscores, so InletNotSuperheated becomes
        // attemperator_restriction_inletnotsuperheated.
        foreach (string restriction in new[] {
            "Disabled", "ValveClosed", "SupplyUnavailable", "InsufficientSteam",
            "InletNotSuperheated", "NoThermalCapacity", "InvalidCoolingWater",
            "NozzlePressure", "MaximumSprayFlow", "WaterSteamRatio", "ThermalMargin" })
        {
            // Restrictions is a comma-separated list. Split with TrimEntries drops the spaces
            // around each token, and Contains compares with StringComparer.Ordinal, which is
            // case-sensitive. For "ValveClosed, NozzlePressure" the valveclosed and nozzlepressure
            // flags are 1 and the other nine are 0. Because of the ?. operator the whole
            // expression is null when the attemperator sub-snapshot is absent.
            yield return Boolean("attemperator_restriction_" + restriction.ToLowerInvariant(),
                $"Physical admission restriction: {restriction}", SnapshotDetail.Compact,
                s => s.Attemperator?.Restrictions.Split(',', StringSplitOptions.TrimEntries).Contains(restriction, StringComparer.Ordinal));
        }
        // Common pump limits come from Hydraulics.CommonLimits. The value is null when
        // FeedwaterPumping is absent; otherwise HasLimit decides 1 or 0. These five literals give
        // five metrics.
        foreach (string limit in new[] { "PumpOff", "InvalidSource", "InvalidSuction", "OutsidePumpEnvelope", "InvalidCommonLiquid" })
        {
            yield return Boolean("feedwater_pump_common_limit_" + limit.ToLowerInvariant(),
                $"Common pump limit: {limit}", SnapshotDetail.Compact,
                s => s.FeedwaterPumping is null ? null : HasLimit(s.FeedwaterPumping.Hydraulics.CommonLimits, limit));
        }
        // Each of these five names produces two metrics, one for the drum branch and one for the
        // spray branch, ten in total. The feedwater branch reads Hydraulics.FeedwaterLimits.
        foreach (string limit in new[] { "Disabled", "ValveClosed", "CheckValveClosed", "InvalidLiquid", "CommonSupplyBlocked" })
        {
            yield return Boolean("feedwater_pump_feedwater_limit_" + limit.ToLowerInvariant(),
                $"Drum branch limit: {limit}", SnapshotDetail.Compact,
                s => s.FeedwaterPumping is null ? null : HasLimit(s.FeedwaterPumping.Hydraulics.FeedwaterLimits, limit));
            // The spray branch applies the same names to Hydraulics.Spray.Limits, so a token
            // present in one branch list does not set the flag for the other branch.
            yield return Boolean("feedwater_pump_spray_limit_" + limit.ToLowerInvariant(),
                $"Spray branch limit: {limit}", SnapshotDetail.Compact,
                s => s.FeedwaterPumping is null ? null : HasLimit(s.FeedwaterPumping.Hydraulics.Spray.Limits, limit));
        }
    }

    /// <summary>
    /// Shared token test for the pump limit lists. It trims each comma-separated entry and then
    /// matches ordinally, with case counting, so " PumpOff" matches PumpOff but "pumpoff" does not.
    /// </summary>
    private static bool HasLimit(string limits, string limit) => limits.Split(',', StringSplitOptions.TrimEntries).Contains(limit, StringComparer.Ordinal);

    /// <summary>
    /// Static field initializers run in textual order, so Definitions must stay above Descriptors,
    /// which reads it. A duplicate name makes CreateDefinitions throw during type initialization.
    /// The runtime then reports a TypeInitializationException, and every later use of this class
    /// fails in the same way.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, MetricDefinition> Definitions = CreateDefinitions();
    /// <summary>
    /// Descriptors are copied out once, sorted ordinally by name and wrapped read-only, so callers
    /// cannot change the shared list. With ordinal ordering, underscore sorts before lower-case
    /// letters: lifecycle_faulted comes before lifecycle_paused, and actuator_revision comes before
    /// air_gas_ab_01_static_pa_a.
    /// </summary>
    private static readonly IReadOnlyList<SimulationMetricDescriptor> Descriptors = Array.AsReadOnly(
        Definitions.Values.Select(definition => definition.Descriptor).OrderBy(descriptor => descriptor.Name, StringComparer.Ordinal).ToArray());

    /// <summary>
    /// Returns the same shared list instance on every call, in the sorted order built above.
    /// </summary>
    public static IReadOnlyList<SimulationMetricDescriptor> Metrics => Descriptors;

    /// <summary>
    /// Builds a new catalog object on each call. The Metrics list inside it is the shared read-only
    /// descriptor list.
    /// </summary>
    public static SimulationMetricCatalog GetCatalog() => new()
    {
        PollIntervalMs = PollIntervalMs,
        MaximumStableForMs = MaximumStableForMs,
        MaximumTimeoutMs = MaximumTimeoutMs,
        Metrics = Metrics
    };

    /// <summary>
    /// MetricCount and the name array come from the same list, so the count always equals the array
    /// length, and names keep the catalog's ordinal order. The name array is rebuilt on each call.
    /// </summary>
    public static SimulationMetricIndex GetIndex() => new()
    {
        MetricCount = Metrics.Count,
        PollIntervalMs = PollIntervalMs,
        MaximumStableForMs = MaximumStableForMs,
        MaximumTimeoutMs = MaximumTimeoutMs,
        Metrics = Metrics.Select(metric => metric.Name).ToArray()
    };

    /// <summary>
    /// Looks up a batch of requested names and splits them into matched descriptors and unknown
    /// names, so one bad name does not hide the rest.
    /// </summary>
    public static SimulationMetricMetadataResult DescribeMetrics(IReadOnlyList<string> metricNames)
    {
        // A null or empty request is not treated as an error. It returns a result whose
        // UnknownMetrics holds a guidance sentence rather than a metric name, so consumers of that
        // list can receive prose as well as names.
        if (metricNames is null || metricNames.Count == 0)
        {
            return new SimulationMetricMetadataResult { UnknownMetrics = ["At least one exact metric name is required."] };
        }
        var matches = new List<SimulationMetricDescriptor>();
        var unknown = new List<string>();
        // Duplicates are removed case-insensitively while the first spelling and the request order
        // are kept. For example, ["Pressure_Alarm", "pressure_alarm", "x"] is checked as
        // "Pressure_Alarm" and then "x". Results therefore follow the request order, not the
        // catalog order.
        foreach (string rawName in metricNames.Distinct(StringComparer.OrdinalIgnoreCase))
        {
            // The per-name lookup trims and rejects blank names. Unknown entries are reported
            // exactly as the caller wrote them, including their original spacing or casing.
            if (TryGetMetric(rawName, out SimulationMetricDescriptor descriptor))
            {
                matches.Add(descriptor);
            }
            else
            {
                unknown.Add(rawName);
            }
        }
        // UnknownMetrics is null rather than an empty list when every name matched. Metrics may be
        // an empty list when none matched.
        return new SimulationMetricMetadataResult { Metrics = matches, UnknownMetrics = unknown.Count == 0 ? null : unknown };
    }

    /// <summary>
    /// Non-throwing lookup. It returns the shared descriptor, whose Name holds the canonical
    /// registered spelling rather than the caller's.
    /// </summary>
    public static bool TryGetMetric(string name, out SimulationMetricDescriptor descriptor)
    {
        // Null, empty or whitespace-only names fail at once. Other names are trimmed and matched
        // without regard to case, so " Pressure_Gauge_Bar " finds pressure_gauge_bar.
        if (!string.IsNullOrWhiteSpace(name)
            && Definitions.TryGetValue(name.Trim(), out MetricDefinition? definition))
        {
            descriptor = definition.Descriptor;
            return true;
        }
        // The null-forgiving assignment satisfies the out parameter, so callers must check the
        // return value before using descriptor.
        descriptor = null!;
        return false;
    }

    /// <summary>
    /// Evaluates one metric against one snapshot and returns a finite number, 1.0 or 0.0 for
    /// boolean metrics, or null when the value is unavailable.
    /// </summary>
    public static double? Resolve(SimulationSnapshot snapshot, string metricName)
    {
        // A null snapshot is rejected before the name is examined, so a call with both arguments
        // bad reports the snapshot.
        ArgumentNullException.ThrowIfNull(snapshot);
        // Uses the same trim and case-insensitive lookup as TryGetMetric.
        if (string.IsNullOrWhiteSpace(metricName)
            || !Definitions.TryGetValue(metricName.Trim(), out MetricDefinition? definition))
        {
            // Unlike TryGetMetric, an unknown or blank name throws, so callers holding unchecked
            // input should validate it with TryGetMetric first.
            throw new ArgumentException($"Unknown simulation metric '{metricName}'.", nameof(metricName));
        }
        // Resolvers return null when an optional sub-snapshot, port, stage or field value is
        // missing. That null passes straight through to the caller.
        double? value = definition.Resolve(snapshot);
        // NaN and both infinities are reported as unavailable rather than as numbers. For example,
        // a resolver yielding +∞ returns null, while 0.0 or 1.0 from a boolean metric passes
        // through unchanged.
        return value.HasValue && double.IsFinite(value.Value) ? value : null;
    }

    /// <summary>
    /// Assembles the whole table once. Registration order decides only which entry triggers the
    /// duplicate error, because published descriptors are re-sorted by name.
    /// </summary>
    private static IReadOnlyDictionary<string, MetricDefinition> CreateDefinitions()
    {
        // With OrdinalIgnoreCase, lookups and the duplicate check both ignore case, so registering
        // Pressure_Gauge_Bar beside pressure_gauge_bar would fail as a duplicate.
        var definitions = new Dictionary<string, MetricDefinition>(StringComparer.OrdinalIgnoreCase);

        // Global summary metrics.
        Add(Number("snapshot_sequence", "Published snapshot sequence.", "sequence", SnapshotDetail.Compact,
            s => s.Sequence));
        // Revision and sequence values are published as plain numbers. The "revision" and
        // "sequence" units only label them.
        Add(Number("actuator_revision", "Accepted actuator/mode command revision.", "revision",
            SnapshotDetail.Compact, s => s.ActuatorRevision));
        Add(Number("configuration_revision", "Current zonal configuration revision.", "revision",
            SnapshotDetail.Compact, s => s.ConfigurationRevision));
        // A unit of "-" marks a dimensionless index.
        Add(Number("step_index", "Accepted macro-step index from the common snapshot identity.", "-",
            SnapshotDetail.Compact, s => s.StepIndex));
        Add(Number("simulation_time_s", "Elapsed simulation time.", "s", SnapshotDetail.Compact,
            s => s.SimulationTimeSeconds));
        // The five lifecycle flags each compare State with one member, so for a given snapshot at
        // most one of them is 1. None of them is ever null, because State is read without a null
        // check.
        Add(Boolean("lifecycle_stopped", "Simulation lifecycle is Stopped.", SnapshotDetail.Compact,
            s => s.State == SimulationLifecycleState.Stopped));
        Add(Boolean("lifecycle_ready", "Simulation lifecycle is Ready.", SnapshotDetail.Compact,
            s => s.State == SimulationLifecycleState.Ready));
        Add(Boolean("lifecycle_running", "Simulation lifecycle is Running.", SnapshotDetail.Compact,
            s => s.State == SimulationLifecycleState.Running));
        Add(Boolean("lifecycle_paused", "Simulation lifecycle is Paused.", SnapshotDetail.Compact,
            s => s.State == SimulationLifecycleState.Paused));
        Add(Boolean("lifecycle_faulted", "Simulation lifecycle is Faulted.", SnapshotDetail.Compact,
            s => s.State == SimulationLifecycleState.Faulted));
        // A Fault text that is null, empty or only whitespace counts as no fault, giving 0.
        Add(Boolean("fault_active", "A simulation fault is active.", SnapshotDetail.Compact,
            s => !string.IsNullOrWhiteSpace(s.Fault)));

        // Operator inputs and control modes.
        Add(Number("base_fuel_flow_kg_s", "Base-fuel mass-flow command.", "kg/s", SnapshotDetail.Compact,
            s => s.Inputs.BaseFuelFlowKgPerSecond));
        Add(Number("assist_fuel_flow_kg_s", "Assist-fuel mass-flow command.", "kg/s", SnapshotDetail.Compact,
            s => s.Inputs.AssistFuelFlowKgPerSecond));
        Add(Number("base_air_flow_kg_s", "Base combustion-air mass flow.", "kg/s", SnapshotDetail.Compact,
            s => s.Inputs.BaseAirFlowKgPerSecond));
        Add(Number("assist_air_flow_kg_s", "Assist combustion-air mass flow.", "kg/s", SnapshotDetail.Compact,
            s => s.Inputs.AssistAirFlowKgPerSecond));
        Add(Number("steam_valve_opening", "Main steam-valve command.", "fraction", SnapshotDetail.Compact,
            s => s.Inputs.SteamValveOpening));
        // The three generators are drained here, so their names share the duplicate check with the
        // hand-written entries around them.
        foreach (MetricDefinition metric in FeedwaterDefinitions()) Add(metric);
        foreach (MetricDefinition metric in AttemperatorDefinitions()) Add(metric);
        foreach (MetricDefinition metric in WaterSupplyDefinitions()) Add(metric);
        // The ?. operator makes each pump metric null when FeedwaterPumping is absent, rather than
        // false or zero.
        Add(Boolean("feedwater_pump_enabled", "Accepted pump command.", SnapshotDetail.Compact,
            s => s.FeedwaterPumping?.EnabledCommand));
        Add(Boolean("feedwater_pressure_sufficient", "Hydraulic pressure-margin hysteresis while the pump is rotating and operational; liquid-delivery restrictions are independent.", SnapshotDetail.Compact, s => s.FeedwaterPumping?.PressureSufficient));
        // Reads the Hydraulics point as it was accepted. Domain validity and operational state are
        // separate metrics, so this number alone does not say whether the pump is delivering.
        Add(Number("feedwater_pump_discharge_kpa_absolute", "Last accepted pump discharge pressure. Delivery domain and operational validity are reported separately.", "kPa(a)", SnapshotDetail.Compact, s => s.FeedwaterPumping?.Hydraulics.DischargePressureKpaAbsolute));
        Add(Number("feedwater_pump_pressure_margin_kpa", "Accepted feedwater circuit pressure margin.", "kPa", SnapshotDetail.Compact, s => s.FeedwaterPumping?.Hydraulics.PressureMarginKpa));
        Add(Number("feedwater_pump_electrical_power_kw", "Estimated electrical input to the pump.", "kW", SnapshotDetail.Compact, s => s.FeedwaterPumping?.Hydraulics.ElectricalPowerKw));
        // Inputs, ControlModes, Process and Alarms are dereferenced without null checks. These
        // metrics therefore assume those sub-snapshots are always present, unlike
        // FeedwaterPumping, AirGasNetwork, Tds or ZonalPlant.
        Add(Number("water_feed_actual_kg_s", "Effective feedwater flow.", "kg/s",
            SnapshotDetail.Compact, s => s.Inputs.WaterFeedActualKgPerSecond));
        Add(Number("water_purge_kg_s", "Blowdown-flow command.", "kg/s", SnapshotDetail.Compact,
            s => s.Inputs.WaterPurgeKgPerSecond));
        Add(Number("fuel_moisture_fraction", "Current base-fuel moisture fraction.", "fraction",
            SnapshotDetail.Compact, s => s.Inputs.FuelMoistureFraction));
        Add(Boolean("pressure_pid_enabled", "Pressure PID is enabled.", SnapshotDetail.Compact,
            s => s.ControlModes.PressurePidEnabled));
        Add(Boolean("water_level_pid_enabled", "Water-level PID is enabled.", SnapshotDetail.Compact,
            s => s.ControlModes.WaterLevelPidEnabled));
        Add(Boolean("tds_pid_enabled", "TDS PID is enabled.", SnapshotDetail.Compact,
            s => s.ControlModes.TdsPidEnabled));
        // The absolute and gauge setpoints are read as two separate snapshot values. No conversion
        // between bar(a) and bar(g) happens here, so both come from the snapshot.
        Add(Number("pressure_setpoint_absolute_bar", "Pressure PID absolute setpoint.", "bar(a)",
            SnapshotDetail.Compact, s => s.ControlModes.PressureSetpointAbsoluteBar));
        Add(Number("pressure_setpoint_gauge_bar", "Pressure PID gauge setpoint.", "bar(g)",
            SnapshotDetail.Compact, s => s.ControlModes.PressureSetpointGaugeBar));

        // Process and alarm metrics.
        Add(Number("pressure_absolute_bar", "Drum absolute pressure.", "bar(a)", SnapshotDetail.Compact,
            s => s.Process.PressureAbsoluteBar));
        Add(Number("pressure_gauge_bar", "Drum gauge pressure.", "bar(g)", SnapshotDetail.Compact,
            s => s.Process.PressureGaugeBar));
        Add(Number("water_level_true_mm", "Physical drum water level.", "mm", SnapshotDetail.Compact,
            s => s.Process.WaterLevelTrueMm));
        Add(Number("water_level_indicated_mm", "Indicated drum water level.", "mm", SnapshotDetail.Compact,
            s => s.Process.WaterLevelIndicatedMm));
        Add(Number("drum_withdrawal_available_kg_s", "Available withdrawal at the drum boundary.", "kg/s",
            SnapshotDetail.Compact, s => s.Process.AvailableDrumWithdrawalKgPerSecond));
        Add(Number("process_header_inlet_kg_s", "Process steam admitted to the rigid header.", "kg/s",
            SnapshotDetail.Compact, s => s.Process.HeaderInletFlowKgPerSecond));
        Add(Number("factory_steam_flow_kg_s", "Steam delivered by the factory line.", "kg/s",
            SnapshotDetail.Compact, s => s.Process.FactorySteamFlowKgPerSecond));
        Add(Number("demister_carryover_kg_s", "Liquid carryover after the demister.", "kg/s",
            SnapshotDetail.Compact, s => s.Process.CarryoverLiquidKgPerSecond));
        Add(Number("drum_safety_flow_kg_s", "Steam discharged by the drum safety valve.", "kg/s",
            SnapshotDetail.Compact, s => s.Process.SafetyFlowKgPerSecond));
        Add(Number("superheater_safety_flow_kg_s", "Steam discharged by the superheater-outlet safety valve.", "kg/s",
            SnapshotDetail.Compact, s => s.Process.SuperheaterSafetyFlowKgPerSecond));
        Add(Number("oxygen_raw_dry_fraction", "Raw dry oxygen mole fraction from zonal composition.", "fraction",
            SnapshotDetail.Compact, s => s.Process.OxygenRawDryMoleFraction));
        Add(Number("oxygen_measured_dry_fraction", "Delayed and filtered dry oxygen mole fraction.", "fraction",
            SnapshotDetail.Compact, s => s.Process.OxygenMeasuredDryMoleFraction));
        Add(Number("carbon_dioxide_raw_dry_fraction", "Raw dry carbon-dioxide mole fraction.", "fraction",
            SnapshotDetail.Compact, s => s.Process.CarbonDioxideRawDryMoleFraction));
        Add(Number("oxygen_trim_output", "Applied coupled-air oxygen trim multiplier.", "ratio",
            SnapshotDetail.Compact, s => s.Process.OxygenTrimOutput));
        // Alarm flags are read directly as booleans and encoded as 1.0 or 0.0. With no ?. in the
        // path, they never resolve to null.
        Add(Boolean("pressure_alarm", "Drum pressure is outside its operating range.", SnapshotDetail.Compact,
            s => s.Alarms.PressureOutsideOperatingRange));
        Add(Boolean("water_level_alarm", "Drum level is outside its operating range.", SnapshotDetail.Compact,
            s => s.Alarms.WaterLevelOutsideOperatingRange));
        Add(Boolean("safety_valve_open", "Safety valve is physically open.", SnapshotDetail.Compact,
            s => s.Alarms.SafetyValveOpen));
        Add(Boolean("superheater_safety_valve_open", "Superheater-outlet safety valve is physically open.", SnapshotDetail.Compact,
            s => s.Alarms.SuperheaterSafetyValveOpen));

        // Each port ID yields three pressure metrics, so these 24 ports give 72 entries. The IDs
        // are matched verbatim against the snapshot's port Id values.
        string[] airGasPorts = ["ATM-REF", "AC-01", "AC-02", "AC-03", "AB-01", "AG-01", "H-REF", "SH-F-IN", "SH-F-OUT", "SH-P-IN", "SH-P-OUT", "EV2-IN", "EV2-OUT", "ECO-G-IN", "ECO-G-OUT", "APH-A-IN", "APH-A-OUT", "APH-G-IN", "APH-G-OUT", "ID-IN", "ID-OUT", "ST-BASE", "ST-TOP", "ATM-SALIDA"];
        foreach (string port in airGasPorts)
        {
            // Lower-cases the ID and turns hyphens into underscores, so "APH-A-IN" becomes
            // "aph_a_in" and the metric names become air_gas_aph_a_in_static_pa_g,
            // air_gas_aph_a_in_static_pa_a and air_gas_aph_a_in_total_pa_g.
            string suffix = port.ToLowerInvariant().Replace('-', '_');
            // Each lambda captures its own port, because a foreach variable is scoped to one
            // iteration. The port is found by a linear scan using exact, case-sensitive string
            // equality. A missing network, a missing port or a null reading all give null.
            Add(Number("air_gas_" + suffix + "_static_pa_g", "Confirmed static pressure at " + port + ", relative to atmosphere at the same elevation.", "Pa(g)", SnapshotDetail.Compact, s => s.AirGasNetwork?.Ports.FirstOrDefault(p => p.Id == port)?.StaticPressurePaGauge));
            Add(Number("air_gas_" + suffix + "_static_pa_a", "Confirmed absolute static pressure at " + port + ".", "Pa(a)", SnapshotDetail.Compact, s => s.AirGasNetwork?.Ports.FirstOrDefault(p => p.Id == port)?.StaticPressurePaAbsolute));
            // Total pressure comes from the same port record. Its value is whatever the snapshot
            // holds for TotalPressurePaGauge, including null.
            Add(Number("air_gas_" + suffix + "_total_pa_g", "Confirmed total pressure at the identified face " + port + "; unavailable for a static reference tap.", "Pa(g)", SnapshotDetail.Compact, s => s.AirGasNetwork?.Ports.FirstOrDefault(p => p.Id == port)?.TotalPressurePaGauge));
        }
        // These two network-level metrics come from AirGasNetwork itself, not from a port, and are
        // null when the network is absent.
        Add(Number("air_gas_pressure_residual_pa", "Maximum accepted pressure residual.", "Pa", SnapshotDetail.Compact, s => s.AirGasNetwork?.MaximumPressureResidualPa));
        Add(Boolean("air_gas_retained", "Network comes from the retained accepted physical step.", SnapshotDetail.Compact, s => s.AirGasNetwork?.IsRetained));

        // Zonal/heat-recovery metrics and residuals.
        static ZonalPlantSnapshot? Z(SimulationSnapshot snapshot) => snapshot.ZonalPlant;
        // From here on the zonal metrics declare SnapshotDetail.Full in their descriptors. This
        // class only records that requirement and never checks it against the snapshot.
        Add(Number("zonal_macro_step_s", "Zonal physical macro-step.", "s", SnapshotDetail.Full,
            s => Z(s)?.MacroStepSeconds));
        Add(Number("zonal_internal_substeps", "Total internal substeps in the last macro-step.", "count",
            SnapshotDetail.Full, s => Z(s)?.TotalInternalSubstepCount));
        Add(Number("zonal_predictor_corrector_iterations", "Predictor-corrector iterations in the last macro-step.",
            "count", SnapshotDetail.Full, s => Z(s)?.PredictorCorrectorIterationCount));
        Add(Number("zonal_combustion_chemical_power_kw", "Total incoming chemical power.", "kW",
            SnapshotDetail.Full, s => Z(s)?.Combustion.TotalChemicalPowerKw));
        Add(Number("zonal_combustion_released_power_kw", "Total released combustion power.", "kW",
            SnapshotDetail.Full, s => Z(s)?.Combustion.TotalReleasedPowerKw));
        Add(Number("zonal_combustion_unreleased_power_kw", "Unreleased chemical power.", "kW",
            SnapshotDetail.Full, s => Z(s)?.Combustion.TotalUnreleasedPowerKw));
        Add(Number("zonal_combustion_release_nominal_fraction", "Chemical-release nominal reference efficiency.", "fraction",
            SnapshotDetail.Full, s => Z(s)?.Combustion.TotalNominalReleaseEfficiencyFraction));
        Add(Number("zonal_combustion_release_target_fraction", "Chemical-release target efficiency.", "fraction",
            SnapshotDetail.Full, s => Z(s)?.Combustion.TotalTargetReleaseEfficiencyFraction));
        Add(Number("zonal_combustion_release_dynamic_fraction", "Confirmed dynamic chemical-release efficiency applied productively.", "fraction",
            SnapshotDetail.Full, s => Z(s)?.Combustion.TotalDynamicReleaseEfficiencyFraction));
        Add(Number("zonal_combustion_release_confirmed_thermal_readiness_temperature_k", "Previous accepted effective combustion-products source temperature used for thermal readiness.", "K",
            SnapshotDetail.Full, s => Z(s)?.Combustion.ConfirmedThermalReadinessTemperatureForReleaseEfficiencyKelvin));
        Add(Number("zonal_combustion_actual_air_kg_s", "Actual combustion-air flow.", "kg/s",
            SnapshotDetail.Full, s => Z(s)?.Combustion.ActualAirMassFlowKgPerSecond));
        Add(Number("zonal_combustion_stoichiometric_air_kg_s", "Stoichiometric air demand.", "kg/s",
            SnapshotDetail.Full, s => Z(s)?.Combustion.StoichiometricAirMassFlowKgPerSecond));
        Add(Number("zonal_combustion_excess_air_ratio", "Combustion excess-air ratio.", "ratio",
            SnapshotDetail.Full, s => Z(s)?.Combustion.ExcessAirRatio));
        Add(Number("zonal_combustion_dry_oxygen_mole_fraction", "Dry flue-gas oxygen mole fraction.", "fraction",
            SnapshotDetail.Full, s => Z(s)?.Combustion.DryOxygenMoleFraction));
        // Residuals are published in pairs: an absolute PowerKw value and a normalized Relative
        // value read from the same residual record.
        Add(Number("zonal_combustion_source_residual_kw", "Combustion source balance residual.", "kW",
            SnapshotDetail.Full, s => Z(s)?.Combustion.SourceBalanceResidual.PowerKw));
        Add(Number("zonal_combustion_source_relative_residual", "Normalized combustion source residual.", "fraction",
            SnapshotDetail.Full, s => Z(s)?.Combustion.SourceBalanceResidual.Relative));
        Add(Number("zonal_combustion_theoretical_adiabatic_flame_temperature_k",
            "Theoretical complete-release adiabatic temperature of the combined active fuel products.",
            "K", SnapshotDetail.Full,
            s => Z(s)?.Combustion.TheoreticalAdiabaticFlameTemperatureKelvin));
        Add(Number("zonal_combustion_gas_out_temperature_k", "Combustion gas temperature entering furnace zone 1.", "K",
            SnapshotDetail.Full, s => Z(s)?.Combustion.GasOut.ObservableTemperatureKelvin));
        Add(Number("zonal_zone1_gas_in_temperature_k", "Furnace-zone inlet gas temperature.", "K",
            SnapshotDetail.Full, s => Z(s)?.FurnaceZone1.Common.GasIn.ObservableTemperatureKelvin));
        Add(Number("zonal_zone1_gas_out_temperature_k", "Furnace-zone outlet gas temperature.", "K",
            SnapshotDetail.Full, s => Z(s)?.FurnaceZone1.Common.GasOut.ObservableTemperatureKelvin));
        Add(Number("zonal_zone1_waterwalls_metal_temperature_k", "Furnace-zone waterwalls metal temperature.", "K",
            SnapshotDetail.Full, s => Z(s)?.FurnaceZone1.WaterwallsMetalNode.TemperatureKelvin));
        Add(Number("zonal_zone1_waterwalls_radiative_net_kw", "Signed net radiation from furnace gas to waterwalls.", "kW",
            SnapshotDetail.Full, s => Z(s)?.FurnaceZone1.WaterwallsRadiativeNetPowerFromGasKw));
        Add(Number("zonal_zone1_waterwalls_convective_net_kw", "Signed net convection from furnace gas to waterwalls.", "kW",
            SnapshotDetail.Full, s => Z(s)?.FurnaceZone1.WaterwallsConvectiveNetPowerFromGasKw));
        Add(Number("zonal_zone1_envelope_radiative_net_kw", "Signed net radiation from furnace gas to envelope.", "kW",
            SnapshotDetail.Full, s => Z(s)?.FurnaceZone1.EnvelopeRadiativeNetPowerFromGasKw));
        Add(Number("zonal_zone1_envelope_convective_net_kw", "Signed net convection from furnace gas to envelope.", "kW",
            SnapshotDetail.Full, s => Z(s)?.FurnaceZone1.EnvelopeConvectiveNetPowerFromGasKw));
        Add(Number("zonal_evaporator1_power_kw", "Waterwalls metal-to-water power.", "kW",
            SnapshotDetail.Full, s => Z(s)?.FurnaceZone1.WaterwallsMetalToWaterPowerKw));
        Add(Number("zonal_zone1_environment_loss_kw", "Furnace-zone environment loss.", "kW",
            SnapshotDetail.Full, s => Z(s)?.FurnaceZone1.Common.Balance.EnvironmentLossKw));
        Add(Number("zonal_zone1_environment_heat_gain_kw", "Heat gained by the furnace zone from the environment.", "kW",
            SnapshotDetail.Full, s => Z(s)?.FurnaceZone1.Common.Balance.EnvironmentHeatGainKw));
        // The loss, gain and signed net values are three separate snapshot fields. No arithmetic
        // relates them here, so any consistency between them comes from the snapshot producer.
        Add(Number("zonal_zone1_environment_net_kw", "Signed furnace-zone heat flow to the environment; negative means ambient heat gain.", "kW",
            SnapshotDetail.Full, s => Z(s)?.FurnaceZone1.Common.Balance.EnvironmentNetPowerKw));
        Add(Number("zonal_zone1_storage_rate_kw", "Furnace-zone storage rate.", "kW",
            SnapshotDetail.Full, s => Z(s)?.FurnaceZone1.Common.Balance.StorageRateKw));
        Add(Number("zonal_zone1_downstream_power_kw", "Power passed from zone 1 to zone 2.", "kW",
            SnapshotDetail.Full, s => Z(s)?.FurnaceZone1.Common.Balance.DownstreamPowerKw));
        Add(Number("zonal_zone1_residual_kw", "Furnace-zone balance residual.", "kW",
            SnapshotDetail.Full, s => Z(s)?.FurnaceZone1.Common.Balance.Residual.PowerKw));
        Add(Number("zonal_zone1_relative_residual", "Normalized furnace-zone balance residual.", "fraction",
            SnapshotDetail.Full, s => Z(s)?.FurnaceZone1.Common.Balance.Residual.Relative));
        Add(Number("zonal_zone1_gas_balance_residual_kw", "Furnace gas-node balance residual.", "kW",
            SnapshotDetail.Full, s => Z(s)?.FurnaceZone1.GasBalanceResidual.PowerKw));
        Add(Number("zonal_waterwalls_metal_residual_kw", "Waterwalls metal-buffer balance residual.", "kW",
            SnapshotDetail.Full, s => Z(s)?.FurnaceZone1.WaterwallsMetalBalanceResidual.PowerKw));
        Add(Number("zonal_zone2_gas_in_temperature_k", "Convective-zone inlet gas temperature.", "K",
            SnapshotDetail.Full, s => Z(s)?.ConvectiveZone2.Common.GasIn.ObservableTemperatureKelvin));
        Add(Number("zonal_zone2_gas_out_temperature_k", "Convective-zone outlet gas temperature.", "K",
            SnapshotDetail.Full, s => Z(s)?.ConvectiveZone2.Common.GasOut.ObservableTemperatureKelvin));
        Add(Number("zonal_primary_superheater_gas_in_temperature_k", "Gas temperature entering the primary superheater.", "K",
            SnapshotDetail.Full, s => Z(s)?.ConvectiveZone2.SuperheaterTrain.PrimarySuperheater.Thermal.GasIn.ObservableTemperatureKelvin));
        Add(Number("zonal_primary_superheater_gas_out_temperature_k", "Gas temperature leaving the primary superheater and the complete train.", "K",
            SnapshotDetail.Full, s => Z(s)?.ConvectiveZone2.SuperheaterTrain.PrimarySuperheater.Thermal.GasOut.ObservableTemperatureKelvin));
        Add(Number("zonal_primary_superheater_steam_in_temperature_k", "Observable steam temperature entering the primary superheater; unavailable at zero material flow.", "K",
            SnapshotDetail.Full, s => Z(s)?.ConvectiveZone2.SuperheaterTrain.PrimarySuperheater.SteamIn.ObservableTemperatureKelvin));
        Add(Number("zonal_primary_superheater_steam_out_temperature_k", "Observable steam temperature leaving the primary superheater; unavailable at zero material flow.", "K",
            SnapshotDetail.Full, s => Z(s)?.ConvectiveZone2.SuperheaterTrain.PrimarySuperheater.SteamOut.ObservableTemperatureKelvin));
        Add(Number("zonal_primary_superheater_gas_to_metal_power_kw", "Power extracted from gas into primary-superheater metal.", "kW",
            SnapshotDetail.Full, s => Z(s)?.ConvectiveZone2.SuperheaterTrain.PrimarySuperheater.GasToMetalPowerKw));
        Add(Number("zonal_primary_superheater_metal_to_steam_power_kw", "Power transferred from primary-superheater metal to steam.", "kW",
            SnapshotDetail.Full, s => Z(s)?.ConvectiveZone2.SuperheaterTrain.PrimarySuperheater.MetalToSteamPowerKw));
        Add(Number("zonal_primary_superheater_metal_storage_rate_kw", "Signed primary-superheater metal energy-storage rate.", "kW",
            SnapshotDetail.Full, s => Z(s)?.ConvectiveZone2.SuperheaterTrain.PrimarySuperheater.MetalStorageRateKw));
        Add(Number("zonal_primary_superheater_metal_temperature_k", "Primary-superheater metal temperature.", "K",
            SnapshotDetail.Full, s => Z(s)?.ConvectiveZone2.SuperheaterTrain.PrimaryMetalNode.TemperatureKelvin));
        Add(Number("zonal_final_superheater_gas_in_temperature_k", "Gas temperature entering the final superheater.", "K",
            SnapshotDetail.Full, s => Z(s)?.ConvectiveZone2.SuperheaterTrain.FinalSuperheater.Thermal.GasIn.ObservableTemperatureKelvin));
        Add(Number("zonal_final_superheater_gas_out_temperature_k", "Gas temperature leaving the final superheater toward the primary bank.", "K",
            SnapshotDetail.Full, s => Z(s)?.ConvectiveZone2.SuperheaterTrain.FinalSuperheater.Thermal.GasOut.ObservableTemperatureKelvin));
        Add(Number("zonal_final_superheater_steam_in_temperature_k", "Observable steam temperature entering the final superheater; unavailable at zero material flow.", "K",
            SnapshotDetail.Full, s => Z(s)?.ConvectiveZone2.SuperheaterTrain.FinalSuperheater.SteamIn.ObservableTemperatureKelvin));
        Add(Number("zonal_final_superheater_steam_out_temperature_k", "Observable steam temperature leaving the final superheater; unavailable at zero material flow.", "K",
            SnapshotDetail.Full, s => Z(s)?.ConvectiveZone2.SuperheaterTrain.FinalSuperheater.SteamOut.ObservableTemperatureKelvin));
        Add(Number("zonal_final_superheater_gas_to_metal_power_kw", "Power extracted from gas into final-superheater metal.", "kW",
            SnapshotDetail.Full, s => Z(s)?.ConvectiveZone2.SuperheaterTrain.FinalSuperheater.GasToMetalPowerKw));
        Add(Number("zonal_final_superheater_metal_to_steam_power_kw", "Power transferred from final-superheater metal to steam.", "kW",
            SnapshotDetail.Full, s => Z(s)?.ConvectiveZone2.SuperheaterTrain.FinalSuperheater.MetalToSteamPowerKw));
        Add(Number("zonal_final_superheater_metal_storage_rate_kw", "Signed final-superheater metal energy-storage rate.", "kW",
            SnapshotDetail.Full, s => Z(s)?.ConvectiveZone2.SuperheaterTrain.FinalSuperheater.MetalStorageRateKw));
        Add(Number("zonal_final_superheater_metal_temperature_k", "Final-superheater metal temperature.", "K",
            SnapshotDetail.Full, s => Z(s)?.ConvectiveZone2.SuperheaterTrain.FinalMetalNode.TemperatureKelvin));
        Add(Number("zonal_superheater_train_gas_to_metal_power_kw", "Total power extracted from gas into both superheater metals.", "kW",
            SnapshotDetail.Full, s => Z(s)?.ConvectiveZone2.SuperheaterTrain.TotalGasToMetalPowerKw));
        Add(Number("zonal_superheater_train_metal_to_steam_power_kw", "Total useful duty transferred from both superheater metals to steam.", "kW",
            SnapshotDetail.Full, s => Z(s)?.ConvectiveZone2.SuperheaterTrain.TotalMetalToSteamPowerKw));
        Add(Number("zonal_superheater_train_metal_storage_rate_kw", "Signed combined storage rate of both superheater metals.", "kW",
            SnapshotDetail.Full, s => Z(s)?.ConvectiveZone2.SuperheaterTrain.TotalMetalStorageRateKw));
        Add(Number("zonal_superheater_train_solver_iteration_count", "Accepted superheater-train solver evaluations.", "count",
            SnapshotDetail.Full, s => Z(s)?.ConvectiveZone2.SuperheaterTrain.SolverIterationCount));
        Add(Number("zonal_superheater_train_residual_kw", "Complete superheater-train balance residual.", "kW",
            SnapshotDetail.Full, s => Z(s)?.ConvectiveZone2.SuperheaterTrain.OverallBalanceResidual.PowerKw));
        // Reads SteamWaterSystem, whereas zonal_evaporator2_metal_to_water_power_kw further down
        // reads ConvectiveZone2. The registry publishes both and does not compare them.
        Add(Number("zonal_evaporator2_power_kw", "Second evaporator power delivered from metal to the steam-water inventory.", "kW",
            SnapshotDetail.Full, s => Z(s)?.SteamWaterSystem.Evaporator2PowerKw));
        Add(Number("zonal_evaporator2_metal_temperature_k", "Second evaporator tube-metal temperature.", "K",
            SnapshotDetail.Full, s => Z(s)?.ConvectiveZone2.Evaporator2MetalNode.TemperatureKelvin));
        Add(Number("zonal_evaporator2_gas_to_metal_power_kw", "Power transferred from convective gas to second evaporator metal.", "kW",
            SnapshotDetail.Full, s => Z(s)?.ConvectiveZone2.Evaporator2GasToMetalPowerKw));
        Add(Number("zonal_evaporator2_metal_to_water_power_kw", "Power transferred from second evaporator metal to the steam-water inventory.", "kW",
            SnapshotDetail.Full, s => Z(s)?.ConvectiveZone2.Evaporator2MetalToWaterPowerKw));
        Add(Number("zonal_evaporator2_metal_storage_rate_kw", "Signed second evaporator metal energy-storage rate.", "kW",
            SnapshotDetail.Full, s => Z(s)?.ConvectiveZone2.Evaporator2MetalStorageRateKw));
        Add(Number("zonal_evaporator2_metal_balance_residual_kw", "Second evaporator metal-node balance residual.", "kW",
            SnapshotDetail.Full, s => Z(s)?.ConvectiveZone2.Evaporator2MetalBalanceResidual.PowerKw));
        Add(Number("zonal_evaporator2_residual_kw", "Second evaporator stage balance residual.", "kW",
            SnapshotDetail.Full, s => Z(s)?.ConvectiveZone2.Evaporator2.Balance.Residual.PowerKw));
        Add(Number("zonal_evaporator2_relative_residual", "Normalized second evaporator residual.", "fraction",
            SnapshotDetail.Full, s => Z(s)?.ConvectiveZone2.Evaporator2.Balance.Residual.Relative));
        Add(Number("zonal_zone2_environment_loss_kw", "Convective-zone environment loss.", "kW",
            SnapshotDetail.Full, s => Z(s)?.ConvectiveZone2.Common.Balance.EnvironmentLossKw));
        Add(Number("zonal_zone2_environment_heat_gain_kw", "Heat gained by the convective zone from the environment.", "kW",
            SnapshotDetail.Full, s => Z(s)?.ConvectiveZone2.Common.Balance.EnvironmentHeatGainKw));
        Add(Number("zonal_zone2_environment_net_kw", "Signed convective-zone heat flow to the environment; negative means ambient heat gain.", "kW",
            SnapshotDetail.Full, s => Z(s)?.ConvectiveZone2.Common.Balance.EnvironmentNetPowerKw));
        Add(Number("zonal_zone2_envelope_temperature_k", "Convective-zone envelope temperature.", "K",
            SnapshotDetail.Full, s => Z(s)?.ConvectiveZone2.Envelope.Node.TemperatureKelvin));
        Add(Number("zonal_zone2_storage_rate_kw", "Convective-zone storage rate.", "kW",
            SnapshotDetail.Full, s => Z(s)?.ConvectiveZone2.Common.Balance.StorageRateKw));
        Add(Number("zonal_zone2_downstream_power_kw", "Power passed to heat recovery.", "kW",
            SnapshotDetail.Full, s => Z(s)?.ConvectiveZone2.Common.Balance.DownstreamPowerKw));
        Add(Number("zonal_zone2_residual_kw", "Convective-zone balance residual.", "kW",
            SnapshotDetail.Full, s => Z(s)?.ConvectiveZone2.Common.Balance.Residual.PowerKw));
        Add(Number("zonal_zone2_relative_residual", "Normalized convective-zone balance residual.", "fraction",
            SnapshotDetail.Full, s => Z(s)?.ConvectiveZone2.Common.Balance.Residual.Relative));
        // Requested, applied and rejected evaporation power and their closure residual are read
        // separately. None is derived from the others here.
        Add(Number("zonal_evaporation_requested_power_kw", "Requested evaporation sink.", "kW",
            SnapshotDetail.Full, s => Z(s)?.SteamWaterSystem.RequestedEvaporationPowerKw));
        Add(Number("zonal_evaporation_applied_power_kw", "Applied evaporation sink.", "kW",
            SnapshotDetail.Full, s => Z(s)?.SteamWaterSystem.AppliedEvaporationPowerKw));
        Add(Number("zonal_evaporation_rejected_power_kw", "Rejected evaporation power.", "kW",
            SnapshotDetail.Full, s => Z(s)?.SteamWaterSystem.RejectedEvaporationPowerKw));
        Add(Number("zonal_evaporation_application_residual_kw", "Requested/applied/rejected evaporation closure residual.", "kW",
            SnapshotDetail.Full, s => Z(s)?.SteamWaterSystem.EvaporationApplicationResidual.PowerKw));
        Add(Number("zonal_evaporation_application_relative_residual", "Normalized evaporation application residual.", "fraction",
            SnapshotDetail.Full, s => Z(s)?.SteamWaterSystem.EvaporationApplicationResidual.Relative));
        Add(Number("zonal_steam_water_pressure_kpa_absolute", "Shared steam-water absolute pressure.", "kPa(a)",
            SnapshotDetail.Full, s => Z(s)?.SteamWaterSystem.PressureKpaAbsolute));
        Add(Number("zonal_steam_water_temperature_k", "Shared steam-water saturation temperature.", "K",
            SnapshotDetail.Full, s => Z(s)?.SteamWaterSystem.TemperatureKelvin));
        Add(Number("zonal_steam_water_quality_fraction", "Shared inventory vapor quality.", "fraction",
            SnapshotDetail.Full, s => Z(s)?.SteamWaterSystem.VaporQualityFraction));
        Add(Number("zonal_steam_water_mass_residual_kg_s", "Steam-water mass residual.", "kg/s",
            SnapshotDetail.Full, s => Z(s)?.SteamWaterSystem.MassResidualKgPerSecond));
        Add(Number("zonal_steam_water_energy_residual_kw", "Steam-water energy residual.", "kW",
            SnapshotDetail.Full, s => Z(s)?.SteamWaterSystem.EnergyResidual.PowerKw));
        Add(Number("zonal_steam_water_energy_relative_residual", "Normalized steam-water energy residual.",
            "fraction", SnapshotDetail.Full, s => Z(s)?.SteamWaterSystem.EnergyResidual.Relative));
        Add(Number("zonal_drum_metal_temperature_k", "Drum lumped-metal temperature.", "K",
            SnapshotDetail.Full, s => Z(s)?.SteamWaterSystem.DrumMetalNode.TemperatureKelvin));
        Add(Number("zonal_drum_metal_stored_energy_kj", "Energy stored in the drum lumped-metal node.", "kJ",
            SnapshotDetail.Full, s => Z(s)?.SteamWaterSystem.DrumMetalNode.StoredEnergyKj));
        Add(Number("zonal_drum_metal_storage_rate_kw",
            "Signed drum-metal energy-storage rate; positive means metal heating.", "kW",
            SnapshotDetail.Full, s => Z(s)?.SteamWaterSystem.DrumMetalStorageRateKw));
        Add(Number("zonal_inventory_to_drum_metal_power_kw",
            "Signed heat flow from the steam-water inventory to drum metal; negative means metal returns heat to inventory.", "kW",
            SnapshotDetail.Full, s => Z(s)?.SteamWaterSystem.InventoryToDrumMetalPowerKw));
        Add(Number("zonal_drum_metal_environment_net_kw",
            "Signed drum-metal heat flow to the environment; negative means ambient heat gain.",
            "kW", SnapshotDetail.Full,
            s => Z(s)?.SteamWaterSystem.DrumMetalEnvironmentNetPowerKw));
        Add(Number("zonal_drum_metal_environment_loss_kw",
            "Non-negative drum-metal heat loss to the environment.", "kW",
            SnapshotDetail.Full,
            s => Z(s)?.SteamWaterSystem.DrumMetalEnvironmentLossPowerKw));
        Add(Number("zonal_drum_metal_environment_heat_gain_kw",
            "Non-negative drum-metal heat gain from the environment.", "kW",
            SnapshotDetail.Full,
            s => Z(s)?.SteamWaterSystem.DrumMetalEnvironmentHeatGainPowerKw));
        Add(Number("zonal_drum_wall_cooling_power_kw",
            "Non-negative heat returned from drum metal while it cools.", "kW",
            SnapshotDetail.Full, s => Z(s)?.SteamWaterSystem.DrumWallCoolingPowerKw));
        Add(Number("zonal_drum_metal_return_power_kw",
            "Non-negative drum-metal heat return to the steam-water inventory.", "kW",
            SnapshotDetail.Full, s => Z(s)?.SteamWaterSystem.DrumMetalReturnPowerKw));
        // Whatever nullable value the snapshot holds is passed through, so an unavailable value
        // surfaces as null from Resolve.
        Add(Number("zonal_drum_wall_condensation_equivalent_kg_s",
            "Published equivalent condensation mass flow for drum-wall cooling; unavailable when the snapshot reports N/A.",
            "kg/s", SnapshotDetail.Full,
            s => Z(s)?.SteamWaterSystem.DrumWallCondensationEquivalentMassFlowKgPerSecond));
        Add(Number("zonal_drum_metal_balance_residual_kw", "Published drum-metal energy-balance residual.", "kW",
            SnapshotDetail.Full, s => Z(s)?.SteamWaterSystem.DrumMetalBalanceResidual.PowerKw));
        Add(Number("zonal_heat_recovery_cold_side_power_kw", "Total internal recovery transfer to cold sides.", "kW",
            SnapshotDetail.Full, s => Z(s)?.HeatRecovery.TotalRecoveredToColdSidePowerKw));
        Add(Number("zonal_heat_recovery_residual_kw", "Heat-recovery train residual.", "kW",
            SnapshotDetail.Full, s => Z(s)?.HeatRecovery.Balance.Residual.PowerKw));
        Add(Number("zonal_heat_recovery_relative_residual", "Normalized heat-recovery train residual.", "fraction",
            SnapshotDetail.Full, s => Z(s)?.HeatRecovery.Balance.Residual.Relative));
        // Heat-recovery stages are located by StageId through RecoveryStage, not by position, so a
        // missing stage gives null instead of reading a different stage.
        Add(Number("zonal_economizer_cold_side_power_kw", "Economizer internal transfer to feedwater side.", "kW",
            SnapshotDetail.Full, s => RecoveryStage(s, ThermalStageId.Economizer)?.RecoveredToColdSidePowerKw));
        Add(Number("zonal_economizer_residual_kw", "Economizer stage balance residual.", "kW",
            SnapshotDetail.Full, s => RecoveryStage(s, ThermalStageId.Economizer)?.Thermal.Balance.Residual.PowerKw));
        Add(Number("zonal_air_preheater_cold_side_power_kw", "Air-preheater internal transfer to combustion-air side.", "kW",
            SnapshotDetail.Full, s => RecoveryStage(s, ThermalStageId.AirPreheater)?.RecoveredToColdSidePowerKw));
        Add(Number("zonal_air_preheater_residual_kw", "Air-preheater stage balance residual.", "kW",
            SnapshotDetail.Full, s => RecoveryStage(s, ThermalStageId.AirPreheater)?.Thermal.Balance.Residual.PowerKw));
        Add(Number("zonal_heat_recovery_gas_out_temperature_k", "Heat-recovery outlet gas temperature.", "K",
            SnapshotDetail.Full, s => Z(s)?.HeatRecovery.GasOut.ObservableTemperatureKelvin));
        Add(Number("zonal_recovery_feedback_recovered_feedwater_kw", "Power recovered to the feedwater feedback buffer.",
            "kW", SnapshotDetail.Full, s => Z(s)?.HeatRecovery.Feedback.RecoveredToFeedwaterPowerKw));
        Add(Number("zonal_recovery_feedback_recovered_air_kw", "Power recovered to the combustion-air feedback buffer.",
            "kW", SnapshotDetail.Full, s => Z(s)?.HeatRecovery.Feedback.RecoveredToCombustionAirPowerKw));
        Add(Number("zonal_recovery_feedback_applied_feedwater_kw", "Buffered recovery power applied to feedwater.",
            "kW", SnapshotDetail.Full, s => Z(s)?.HeatRecovery.Feedback.AppliedToFeedwaterPowerKw));
        Add(Number("zonal_recovery_feedback_applied_air_kw", "Buffered recovery power applied to combustion air.",
            "kW", SnapshotDetail.Full, s => Z(s)?.HeatRecovery.Feedback.AppliedToCombustionAirPowerKw));
        Add(Number("zonal_recovery_feedback_storage_rate_kw", "Signed recovery-feedback buffer storage rate.",
            "kW", SnapshotDetail.Full, s => Z(s)?.HeatRecovery.Feedback.StorageRateKw));
        Add(Number("zonal_recovery_feedback_residual_kw", "Recovery-feedback balance residual.", "kW",
            SnapshotDetail.Full, s => Z(s)?.HeatRecovery.Feedback.BalanceResidual.PowerKw));
        Add(Number("zonal_stack_shell_loss_kw", "Stack-shell environment loss.", "kW",
            SnapshotDetail.Full, s => Z(s)?.Stack.ShellEnvironmentLossKw));
        Add(Number("zonal_stack_shell_storage_rate_kw", "Stack-shell storage rate.", "kW",
            SnapshotDetail.Full, s => Z(s)?.Stack.ShellStorageRateKw));
        Add(Number("zonal_stack_exhaust_power_kw", "Exhaust enthalpy power leaving the model.", "kW",
            SnapshotDetail.Full, s => Z(s)?.Stack.ExhaustEnthalpyFlowKw));
        Add(Number("zonal_stack_residual_kw", "Stack-system balance residual.", "kW",
            SnapshotDetail.Full, s => Z(s)?.Stack.BalanceResidual.PowerKw));
        Add(Number("zonal_stack_relative_residual", "Normalized stack-system balance residual.", "fraction",
            SnapshotDetail.Full, s => Z(s)?.Stack.BalanceResidual.Relative));
        Add(Number("zonal_energy_balance_chemical_input_kw", "Chemical LHV input power at the energy boundary.", "kW",
            SnapshotDetail.Full, s => Z(s)?.EnergyBalance.ChemicalInputPowerKw));
        Add(Number("zonal_energy_balance_released_chemical_kw", "Released chemical power.", "kW",
            SnapshotDetail.Full, s => Z(s)?.EnergyBalance.ReleasedChemicalPowerKw));
        Add(Number("zonal_energy_balance_unreleased_chemical_kw", "Unreleased chemical power.", "kW",
            SnapshotDetail.Full, s => Z(s)?.EnergyBalance.UnreleasedChemicalPowerKw));
        Add(Number("zonal_energy_balance_evaporation_kw", "Applied evaporation transfer at the working-fluid boundary.", "kW",
            SnapshotDetail.Full, s => Z(s)?.EnergyBalance.SteamWaterHeatTransfer.AppliedEvaporationPowerKw));
        Add(Number("zonal_energy_balance_superheater_train_metal_to_steam_kw", "Superheater-train metal-to-steam transfer at the working-fluid boundary.", "kW",
            SnapshotDetail.Full, s => Z(s)?.EnergyBalance.SteamWaterHeatTransfer.SuperheaterTrainMetalToSteamPowerKw));
        Add(Number("zonal_energy_balance_feedwater_preheat_kw", "Buffered feedwater-preheat transfer at the working-fluid boundary.", "kW",
            SnapshotDetail.Full, s => Z(s)?.EnergyBalance.SteamWaterHeatTransfer.AppliedFeedwaterPreheatPowerKw));
        Add(Number("zonal_energy_balance_gross_steam_water_kw", "Total gross transfer to the steam-water system.", "kW",
            SnapshotDetail.Full, s => Z(s)?.EnergyBalance.SteamWaterHeatTransfer.TotalGrossHeatTransferPowerKw));
        Add(Number("zonal_energy_balance_hot_side_environment_loss_kw", "Direct hot-side environment loss.", "kW",
            SnapshotDetail.Full, s => Z(s)?.EnergyBalance.HotSideDirectEnvironmentLossPowerKw));
        Add(Number("zonal_energy_balance_hot_side_environment_heat_gain_kw",
            "Direct hot-side heat gain from the environment.", "kW",
            SnapshotDetail.Full,
            s => Z(s)?.EnergyBalance.HotSideDirectEnvironmentHeatGainPowerKw));
        Add(Number("zonal_energy_balance_hot_side_environment_net_kw",
            "Signed direct hot-side heat flow to the environment; negative means ambient heat gain.",
            "kW", SnapshotDetail.Full,
            s => Z(s)?.EnergyBalance.HotSideDirectEnvironmentNetPowerKw));
        // The 298.15 K reference appears only in the description text. The value itself is read
        // from the snapshot without any computation here.
        Add(Number("zonal_energy_balance_stack_exhaust_sensible_kw", "Stack exhaust sensible power relative to 298.15 K.", "kW",
            SnapshotDetail.Full, s => Z(s)?.EnergyBalance.StackExhaustSensiblePowerKw));
        Add(Number("zonal_energy_balance_storage_rate_kw", "Signed storage rate inside the hot-side and recovery boundary.", "kW",
            SnapshotDetail.Full, s => Z(s)?.EnergyBalance.HotSideAndRecoveryStorageRateKw));
        Add(Number("zonal_energy_balance_residual_kw", "Energy-boundary instantaneous residual.", "kW",
            SnapshotDetail.Full, s => Z(s)?.EnergyBalance.InstantaneousResidual.PowerKw));
        Add(Number("zonal_energy_balance_relative_residual", "Normalized energy-boundary instantaneous residual.", "fraction",
            SnapshotDetail.Full, s => Z(s)?.EnergyBalance.InstantaneousResidual.Relative));
        Add(Number("zonal_energy_balance_step_residual_energy_kj", "Integrated residual energy for the last step.", "kJ",
            SnapshotDetail.Full, s => Z(s)?.EnergyBalance.StepResidualEnergyKj));
        Add(Number("zonal_energy_balance_accumulated_residual_energy_kj", "Accumulated signed residual energy.", "kJ",
            SnapshotDetail.Full, s => Z(s)?.EnergyBalance.AccumulatedResidualEnergyKj));
        // The 15-second window is stated in the description only. The window length actually used
        // is published separately as zonal_direct_boiler_window_duration_s.
        Add(Number("zonal_direct_boiler_efficiency_fraction",
            "Direct boiler efficiency including blowdown over the trailing 15 simulated seconds.",
            "fraction", SnapshotDetail.Full,
            s => Z(s)?.DirectBoilerEfficiency.EfficiencyFraction));
        Add(Number("zonal_direct_boiler_useful_energy_kj",
            "Integrated useful steam and blowdown energy over the direct-efficiency window.",
            "kJ", SnapshotDetail.Full,
            s => Z(s)?.DirectBoilerEfficiency.UsefulEnergyKj));
        Add(Number("zonal_direct_boiler_chemical_input_energy_kj",
            "Integrated fuel chemical LHV energy over the direct-efficiency window.",
            "kJ", SnapshotDetail.Full,
            s => Z(s)?.DirectBoilerEfficiency.ChemicalInputEnergyKj));
        Add(Number("zonal_direct_boiler_window_duration_s",
            "Effective simulated duration of the direct-efficiency window.",
            "s", SnapshotDetail.Full,
            s => Z(s)?.DirectBoilerEfficiency.EffectiveWindowDurationSeconds));
        // Published alongside the efficiency value so callers can tell an unavailable efficiency
        // from a real number.
        Add(Boolean("zonal_direct_boiler_efficiency_available",
            "Direct boiler efficiency has a complete window, sufficient chemical input, and credited process steam.",
            SnapshotDetail.Full,
            s => Z(s)?.DirectBoilerEfficiency.IsAvailable));
        Add(Number("zonal_efficiency_combustion_release_fraction", "Released chemical power divided by chemical input.", "fraction",
            SnapshotDetail.Full, s => Z(s)?.EnergyBalance.Efficiencies.CombustionReleaseEfficiencyFraction));
        Add(Number("zonal_efficiency_released_heat_utilization_fraction", "Gross steam-water heat transfer divided by released chemical power.", "fraction",
            SnapshotDetail.Full, s => Z(s)?.EnergyBalance.Efficiencies.ReleasedHeatToSteamWaterUtilizationFraction));
        Add(Number("zonal_efficiency_unreleased_chemical_fraction", "Unreleased chemical fraction.", "fraction",
            SnapshotDetail.Full, s => Z(s)?.EnergyBalance.Efficiencies.UnreleasedChemicalFraction));
        Add(Number("zonal_efficiency_hot_side_environment_loss_fraction", "Direct hot-side environment-loss fraction.", "fraction",
            SnapshotDetail.Full, s => Z(s)?.EnergyBalance.Efficiencies.HotSideDirectEnvironmentLossFraction));
        Add(Number("zonal_efficiency_stack_exhaust_sensible_fraction", "Stack exhaust sensible fraction.", "fraction",
            SnapshotDetail.Full, s => Z(s)?.EnergyBalance.Efficiencies.StackExhaustSensibleFraction));
        Add(Number("zonal_efficiency_storage_fraction", "Signed hot-side and recovery storage fraction.", "fraction",
            SnapshotDetail.Full, s => Z(s)?.EnergyBalance.Efficiencies.HotSideAndRecoveryStorageFraction));
        Add(Number("zonal_efficiency_balance_residual_fraction", "Signed balance-residual fraction.", "fraction",
            SnapshotDetail.Full, s => Z(s)?.EnergyBalance.Efficiencies.BalanceResidualFraction));
        // HasAnyClamp is passed as a method group. It fits the Func<SimulationSnapshot, bool?>
        // parameter, so the Boolean factory encodes its result like any other flag.
        Add(Boolean("zonal_any_clamp_active", "At least one zonal numerical or physical clamp is active.",
            SnapshotDetail.Full, HasAnyClamp));
        // Static local function that reads the zonal plant through Z, so it cannot capture the
        // definitions dictionary.
        static bool? HasAnyClamp(SimulationSnapshot snapshot)
        {
            ZonalPlantSnapshot? z = Z(snapshot);
            // Null only when the zonal plant is absent. Otherwise the || chain stops at the first
            // active clamp in any listed group, including the clamps of each ordered heat-recovery
            // stage, and returns false only when no listed clamp is active.
            return z is null
                ? null
                : z.Combustion.Clamps.Any(clamp => clamp.IsActive)
                  || z.FurnaceZone1.Common.Clamps.Any(clamp => clamp.IsActive)
                  || z.ConvectiveZone2.Common.Clamps.Any(clamp => clamp.IsActive)
                  || z.ConvectiveZone2.SuperheaterTrain.Clamps.Any(clamp => clamp.IsActive)
                  || z.ConvectiveZone2.Evaporator2.Clamps.Any(clamp => clamp.IsActive)
                  || z.HeatRecovery.Clamps.Any(clamp => clamp.IsActive)
                  || z.HeatRecovery.OrderedStages.Any(stage => stage.Thermal.Clamps.Any(clamp => clamp.IsActive))
                  || z.Stack.ShellStage.Clamps.Any(clamp => clamp.IsActive);
        }

        // Water-chemistry and performance metrics.
        Add(Number("tds_concentration_ppm", "Drum-water dissolved-solids concentration.", "ppm",
            SnapshotDetail.Full, s => s.Tds?.ConcentrationPpm));
        // Performance is null-checked like Tds, so the value is unavailable rather than zero when
        // timing data is not in the snapshot.
        Add(Number("simulation_step_average_us", "Average engine-step execution time.", "µs",
            SnapshotDetail.Full, s => s.Performance?.SimulationStepAverageMicroseconds));

        // The read-only wrapper keeps the case-insensitive comparer of the dictionary it wraps.
        // Only Add writes to that dictionary, and Add is never called after this return.
        return new ReadOnlyDictionary<string, MetricDefinition>(definitions);

        // Returns the first ordered stage with the requested StageId, or null when the plant is
        // absent or no stage matches.
        static HeatRecoveryStageSnapshot? RecoveryStage(SimulationSnapshot snapshot, ThermalStageId stageId)
            => Z(snapshot)?.HeatRecovery.OrderedStages.FirstOrDefault(stage => stage.Thermal.StageId == stageId);

        // Non-static local function that writes into the definitions dictionary it captures. It is
        // the only path by which entries enter the table.
        void Add(MetricDefinition definition)
        {
            // TryAdd uses the dictionary's case-insensitive comparer, so names that differ only in
            // case are rejected here as duplicates.
            if (!definitions.TryAdd(definition.Descriptor.Name, definition))
            {
                throw new InvalidOperationException($"Duplicate simulation metric '{definition.Descriptor.Name}'.");
            }
        }
    }

    /// <summary>
    /// Wraps a nullable numeric resolver. The value is stored as returned, and Resolve later maps
    /// non-finite results to null.
    /// </summary>
    private static MetricDefinition Number(string name, string description, string? unit, SnapshotDetail detail,
        Func<SimulationSnapshot, double?> resolve) => new(new()
        {
            Name = name,
            Description = description,
            Unit = unit,
            ValueKind = SimulationMetricValueKind.Number,
            RequiredSnapshotDetail = detail
        }, resolve);

    /// <summary>
    /// Boolean descriptors leave Unit unset. The wrapper turns true into 1.0 and false into 0.0,
    /// and keeps null as null, so "false" and "unavailable" stay distinct for callers.
    /// </summary>
    private static MetricDefinition Boolean(string name, string description, SnapshotDetail detail,
        Func<SimulationSnapshot, bool?> resolve) => new(new()
        {
            Name = name,
            Description = description,
            ValueKind = SimulationMetricValueKind.Boolean,
            RequiredSnapshotDetail = detail
        }, snapshot => resolve(snapshot) switch { true => 1.0, false => 0.0, null => null });

    /// <summary>
    /// Returns an array built eagerly on each call, unlike the yield-based generators. It is called
    /// once, from CreateDefinitions. Entries are Compact except the final source-to-factory
    /// residual, which reads ZonalPlant and therefore declares Full.
    /// </summary>
    private static IEnumerable<MetricDefinition> FeedwaterDefinitions() => new[]
        {
            Number("feedwater_pump_water_energy_kj", "Work transferred to both water branches, including hydraulic work.", "kJ", SnapshotDetail.Compact, s => s.FeedwaterPumping?.WaterEnergyKj),
            Number("feedwater_pump_pump_dissipation_energy_kj", "Pump energy rejected to the ideal external heat sink.", "kJ", SnapshotDetail.Compact, s => s.FeedwaterPumping?.PumpDissipationEnergyKj),
            Number("feedwater_pump_hydraulics_water_power_kw", "Work transferred to water, including hydraulic work; not an additional input.", "kW", SnapshotDetail.Compact, s => s.FeedwaterPumping?.Hydraulics.WaterPowerKw),
            Number("feedwater_pump_hydraulics_pump_dissipation_power_kw", "Pump dissipation to the ideal external heat sink.", "kW", SnapshotDetail.Compact, s => s.FeedwaterPumping?.Hydraulics.PumpDissipationPowerKw),
            Number("feedwater_pump_hydraulics_shaft_energy_residual_kw", "Shaft power minus water power and pump dissipation; also defined at zero flow.", "kW", SnapshotDetail.Compact, s => s.FeedwaterPumping?.Hydraulics.ShaftEnergyResidualKw),
            Boolean("feedwater_pump_is_operational", "Accepted pump point: is operational.", SnapshotDetail.Compact, s => s.FeedwaterPumping?.IsOperational),
            Number("feedwater_pump_normalized_speed_fraction", "Accepted pump point: normalized speed.", "fraction", SnapshotDetail.Compact, s => s.FeedwaterPumping?.NormalizedSpeedFraction),
            Number("feedwater_pump_valve_opening_used_fraction", "Accepted pump point: valve opening used.", "fraction", SnapshotDetail.Compact, s => s.FeedwaterPumping?.ValveOpeningUsedFraction),
            Number("feedwater_pump_source_temperature_used_kelvin", "Accepted pump point: source temperature used.", "K", SnapshotDetail.Compact, s => s.FeedwaterPumping?.SourceTemperatureUsedKelvin),
            Number("feedwater_pump_drum_pressure_after_kpa_absolute", "Accepted pump point: drum pressure after.", "kPa(a)", SnapshotDetail.Compact, s => s.FeedwaterPumping?.DrumPressureAfterKpaAbsolute),
            Number("feedwater_pump_delivered_mass_kg", "Accepted pump point: delivered mass.", "kg", SnapshotDetail.Compact, s => s.FeedwaterPumping?.DeliveredMassKg),
            Number("feedwater_pump_hydraulic_energy_kj", "Accepted pump point: hydraulic energy.", "kJ", SnapshotDetail.Compact, s => s.FeedwaterPumping?.HydraulicEnergyKj),
            Number("feedwater_pump_shaft_energy_kj", "Accepted pump point: shaft energy.", "kJ", SnapshotDetail.Compact, s => s.FeedwaterPumping?.ShaftEnergyKj),
            Number("feedwater_pump_electrical_energy_kj", "Accepted pump point: electrical energy.", "kJ", SnapshotDetail.Compact, s => s.FeedwaterPumping?.ElectricalEnergyKj),
            Number("feedwater_pump_motor_loss_energy_kj", "Accepted pump point: motor loss energy.", "kJ", SnapshotDetail.Compact, s => s.FeedwaterPumping?.MotorLossEnergyKj),
            Number("feedwater_pump_hydraulics_source_pressure_kpa_absolute", "Accepted pump point: source pressure.", "kPa(a)", SnapshotDetail.Compact, s => s.FeedwaterPumping?.Hydraulics.SourcePressureKpaAbsolute),
            Number("feedwater_pump_hydraulics_drum_pressure_used_kpa_absolute", "Accepted pump point: drum pressure used.", "kPa(a)", SnapshotDetail.Compact, s => s.FeedwaterPumping?.Hydraulics.DrumPressureUsedKpaAbsolute),
            Number("feedwater_pump_hydraulics_attempted_mass_flow_kg_per_second", "Accepted pump point: attempted mass flow.", "kg/s", SnapshotDetail.Compact, s => s.FeedwaterPumping?.Hydraulics.AttemptedMassFlowKgPerSecond),
            Number("feedwater_pump_hydraulics_attempted_suction_pressure_kpa_absolute", "Accepted pump point: attempted suction pressure.", "kPa(a)", SnapshotDetail.Compact, s => s.FeedwaterPumping?.Hydraulics.AttemptedSuctionPressureKpaAbsolute),
            Number("feedwater_pump_hydraulics_attempted_pump_differential_pressure_kpa", "Accepted pump point: attempted pump differential pressure.", "kPa", SnapshotDetail.Compact, s => s.FeedwaterPumping?.Hydraulics.AttemptedPumpDifferentialPressureKpa),
            Number("feedwater_pump_hydraulics_mass_flow_kg_per_second", "Accepted pump point: mass flow.", "kg/s", SnapshotDetail.Compact, s => s.FeedwaterPumping?.Hydraulics.MassFlowKgPerSecond),
            Number("feedwater_pump_hydraulics_suction_pressure_kpa_absolute", "Accepted pump point: suction pressure.", "kPa(a)", SnapshotDetail.Compact, s => s.FeedwaterPumping?.Hydraulics.SuctionPressureKpaAbsolute),
            Number("feedwater_pump_hydraulics_pump_differential_pressure_kpa", "Accepted pump point: pump differential pressure.", "kPa", SnapshotDetail.Compact, s => s.FeedwaterPumping?.Hydraulics.PumpDifferentialPressureKpa),
            Number("feedwater_pump_hydraulics_hydraulic_residual_kpa", "Accepted pump point: hydraulic residual.", "kPa", SnapshotDetail.Compact, s => s.FeedwaterPumping?.Hydraulics.HydraulicResidualKpa),
            Number("feedwater_pump_hydraulics_held_boundary_differential_kpa", "Accepted pump point: held boundary differential.", "kPa", SnapshotDetail.Compact, s => s.FeedwaterPumping?.Hydraulics.HeldBoundaryDifferentialKpa),
            Number("feedwater_pump_hydraulics_source_specific_enthalpy_kj_per_kg", "Accepted pump point: source specific enthalpy.", "kJ/kg", SnapshotDetail.Compact, s => s.FeedwaterPumping?.Hydraulics.SourceSpecificEnthalpyKjPerKg),
            Number("feedwater_pump_hydraulics_suction_temperature_kelvin", "Accepted pump point: suction temperature.", "K", SnapshotDetail.Compact, s => s.FeedwaterPumping?.Hydraulics.SuctionTemperatureKelvin),
            Number("feedwater_pump_hydraulics_discharge_specific_enthalpy_kj_per_kg", "Accepted pump point: discharge specific enthalpy.", "kJ/kg", SnapshotDetail.Compact, s => s.FeedwaterPumping?.Hydraulics.DischargeSpecificEnthalpyKjPerKg),
            Number("feedwater_pump_hydraulics_delivery_specific_enthalpy_kj_per_kg", "Accepted pump point: delivery specific enthalpy.", "kJ/kg", SnapshotDetail.Compact, s => s.FeedwaterPumping?.Hydraulics.DeliverySpecificEnthalpyKjPerKg),
            Number("feedwater_pump_hydraulics_hydraulic_power_kw", "Accepted pump point: hydraulic power.", "kW", SnapshotDetail.Compact, s => s.FeedwaterPumping?.Hydraulics.HydraulicPowerKw),
            Number("feedwater_pump_hydraulics_shaft_power_kw", "Accepted pump point: shaft power.", "kW", SnapshotDetail.Compact, s => s.FeedwaterPumping?.Hydraulics.ShaftPowerKw),
            Number("feedwater_pump_hydraulics_motor_loss_power_kw", "Accepted pump point: motor loss power.", "kW", SnapshotDetail.Compact, s => s.FeedwaterPumping?.Hydraulics.MotorLossPowerKw),
            Number("feedwater_pump_hydraulics_elevation_power_kw", "Accepted pump point: elevation power.", "kW", SnapshotDetail.Compact, s => s.FeedwaterPumping?.Hydraulics.ElevationPowerKw),
            Number("feedwater_pump_hydraulics_pump_energy_residual_kw", "Accepted pump point: pump energy residual.", "kW", SnapshotDetail.Compact, s => s.FeedwaterPumping?.Hydraulics.PumpEnergyResidualKw),
            Number("feedwater_pump_hydraulics_circuit_energy_residual_kw", "Accepted pump point: circuit energy residual.", "kW", SnapshotDetail.Compact, s => s.FeedwaterPumping?.Hydraulics.CircuitEnergyResidualKw),
            Boolean("feedwater_pump_hydraulics_is_within_domain", "Accepted pump point: is within domain.", SnapshotDetail.Compact, s => s.FeedwaterPumping?.Hydraulics.IsWithinDomain),
            Boolean("feedwater_pump_hydraulics_has_material_flow", "Accepted pump point: has material flow.", SnapshotDetail.Compact, s => s.FeedwaterPumping?.Hydraulics.HasMaterialFlow),
            Number("feedwater_pump_hydraulics_electrical_energy_residual_kw", "Accepted pump point: electrical energy residual.", "kW", SnapshotDetail.Compact, s => s.FeedwaterPumping?.Hydraulics.ElectricalEnergyResidualKw),
            Number("feedwater_pump_hydraulics_mass_residual_kg_per_second", "Accepted pump point: mass residual.", "kg/s", SnapshotDetail.Compact, s => s.FeedwaterPumping?.Hydraulics.MassResidualKgPerSecond),
            Number("feedwater_pump_hydraulics_losses_suction_kpa", "Accepted pump point: suction pressure loss.", "kPa", SnapshotDetail.Compact, s => s.FeedwaterPumping?.Hydraulics.Losses.SuctionKpa),
            Number("feedwater_pump_hydraulics_losses_discharge_line_kpa", "Accepted pump point: discharge line pressure loss.", "kPa", SnapshotDetail.Compact, s => s.FeedwaterPumping?.Hydraulics.Losses.DischargeLineKpa),
            Number("feedwater_pump_hydraulics_losses_economizer_kpa", "Accepted pump point: economizer pressure loss.", "kPa", SnapshotDetail.Compact, s => s.FeedwaterPumping?.Hydraulics.Losses.EconomizerKpa),
            Number("feedwater_pump_hydraulics_losses_control_valve_kpa", "Accepted pump point: control valve pressure loss.", "kPa", SnapshotDetail.Compact, s => s.FeedwaterPumping?.Hydraulics.Losses.ControlValveKpa),
            Number("feedwater_pump_hydraulics_losses_check_valve_kpa", "Accepted pump point: check valve pressure loss.", "kPa", SnapshotDetail.Compact, s => s.FeedwaterPumping?.Hydraulics.Losses.CheckValveKpa),
            Number("feedwater_pump_hydraulics_losses_static_elevation_kpa", "Accepted pump point: static elevation pressure loss.", "kPa", SnapshotDetail.Compact, s => s.FeedwaterPumping?.Hydraulics.Losses.StaticElevationKpa),
            Boolean("feedwater_pump_operating_state_off", "Pump operatingstate: Off.", SnapshotDetail.Compact, s => s.FeedwaterPumping is { } pumping ? pumping.OperatingState == "Off" : null),
            Boolean("feedwater_pump_operating_state_starting", "Pump operatingstate: Starting.", SnapshotDetail.Compact, s => s.FeedwaterPumping is { } pumping ? pumping.OperatingState == "Starting" : null),
            Boolean("feedwater_pump_operating_state_running", "Pump operatingstate: Running.", SnapshotDetail.Compact, s => s.FeedwaterPumping is { } pumping ? pumping.OperatingState == "Running" : null),
            Boolean("feedwater_pump_operating_state_stopping", "Pump operatingstate: Stopping.", SnapshotDetail.Compact, s => s.FeedwaterPumping is { } pumping ? pumping.OperatingState == "Stopping" : null),
            Boolean("feedwater_pump_hydraulics_regime_flowing", "Pump hydraulics.regime: Flowing.", SnapshotDetail.Compact, s => s.FeedwaterPumping is { } pumping ? pumping.Hydraulics.Regime == "Flowing" : null),
            Boolean("feedwater_pump_hydraulics_regime_pump_isolated", "Pump hydraulics.regime: PumpIsolated.", SnapshotDetail.Compact, s => s.FeedwaterPumping is { } pumping ? pumping.Hydraulics.Regime == "PumpIsolated" : null),
            Boolean("feedwater_pump_hydraulics_regime_valve_closed", "Pump hydraulics.regime: ValveClosed.", SnapshotDetail.Compact, s => s.FeedwaterPumping is { } pumping ? pumping.Hydraulics.Regime == "ValveClosed" : null),
            Boolean("feedwater_pump_hydraulics_regime_check_valve_closed", "Pump hydraulics.regime: CheckValveClosed.", SnapshotDetail.Compact, s => s.FeedwaterPumping is { } pumping ? pumping.Hydraulics.Regime == "CheckValveClosed" : null),
            Boolean("feedwater_pump_hydraulics_regime_supply_interlock_closed", "Pump hydraulics.regime: SupplyInterlockClosed.", SnapshotDetail.Compact, s => s.FeedwaterPumping is { } pumping ? pumping.Hydraulics.Regime == "SupplyInterlockClosed" : null),
            Number("feedwater_pump_source_to_factory_energy_residual_kw", "Combined source-to-factory energy residual.", "kW", SnapshotDetail.Full, s => s.ZonalPlant?.SteamWaterLongitudinalEnergy.SourceToFactoryEnergyResidualKw)
        };
    /// <summary>
    /// Lazy iterator for the attemperator water-supply metrics, drained once by CreateDefinitions,
    /// so its names share the global duplicate check.
    /// </summary>
    private static IEnumerable<MetricDefinition> WaterSupplyDefinitions()
    {
        // These fields take the attemperator and the SweetwaterCondenser sub-snapshots, unlike the
        // attemperator fields above, which take FeedwaterPumping. Boolean conversion is the same:
        // non-zero gives 1, zero gives 0 and null stays null.
        foreach (WaterSupplyTelemetryField field in WaterSupplyTelemetry.Fields.Where(f => f.Number is not null))
        {
            yield return field.IsBoolean
                ? Boolean(field.MetricName, field.Name + ". Accepted equipment evidence.", SnapshotDetail.Compact,
                    s => field.ReadNumber(s.Attemperator, s.SweetwaterCondenser) is { } value ? value != 0.0 : null)
                : Number(field.MetricName, field.Name + ". Accepted equipment evidence; missing values remain unavailable.", field.Unit,
                    SnapshotDetail.Compact, s => field.ReadNumber(s.Attemperator, s.SweetwaterCondenser));
        }
        // One flag per source member, null without an attemperator. At most one of them reports 1
        // because each compares WaterSupply.Source with a different member.
        foreach (AttemperatorWaterSupplySource source in Enum.GetValues<AttemperatorWaterSupplySource>())
        {
            yield return Boolean("attemperator_water_supply_source_" + source.ToString().ToLowerInvariant(),
                "Selected canonical water source: " + source, SnapshotDetail.Compact,
                s => s.Attemperator is { } attemperator ? attemperator.WaterSupply.Source == source : null);
        }
        // Treats each enum member as a bit flag, so several restriction metrics can be 1 at once.
        foreach (AttemperatorWaterSupplyRestriction flag in Enum.GetValues<AttemperatorWaterSupplyRestriction>())
        {
            // The member named None is skipped, so it gets no metric of its own.
            if (flag == AttemperatorWaterSupplyRestriction.None) continue;
            // The bitwise test is non-zero when any bit of the member is set in Restrictions. For
            // a member that combines several bits, one matching bit is enough to report 1.
            yield return Boolean("attemperator_water_supply_restriction_" + flag.ToString().ToLowerInvariant(),
                "Selected supply restriction: " + flag, SnapshotDetail.Compact,
                s => s.Attemperator is null ? null : (s.Attemperator.WaterSupply.Restrictions & flag) != 0);
        }
    }

    /// <summary>
    /// Pairs the published descriptor with its resolver. The resolver always returns double?, so
    /// numeric and boolean metrics share one evaluation path.
    /// </summary>
    private sealed record MetricDefinition(SimulationMetricDescriptor Descriptor, Func<SimulationSnapshot, double?> Resolve);
}
