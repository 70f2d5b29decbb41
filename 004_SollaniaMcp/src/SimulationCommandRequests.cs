/*
 * Defines the request and result shapes for simulation metrics and commands, and checks a
 * command's optimistic-concurrency expectations against current counters. The metric index,
 * metadata result and catalog carry descriptors and polling limits for clients. The two patch
 * types use nullable properties throughout, so a single request can carry any subset of fields.
 * CommandPreconditionValidator compares only the expectations a caller supplied and reports every
 * mismatch it finds.
 */
using System.ComponentModel;
using System.Text.Json.Serialization;

namespace Sollania.Mcp;

public sealed class SimulationMetricDescriptor
{
    public string Name { get; init; } = string.Empty;
    public string Description { get; init; } = string.Empty;
    /// <summary>
    /// System.Text.Json omits Unit from the output when it is null instead of writing an explicit
    /// null.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Unit { get; init; }
    public SimulationMetricValueKind ValueKind { get; init; }
    public SnapshotDetail RequiredSnapshotDetail { get; init; }
}

public sealed class SimulationMetricIndex
{
    public int MetricCount { get; init; }
    public int PollIntervalMs { get; init; }
    public int MaximumStableForMs { get; init; }
    public int MaximumTimeoutMs { get; init; }
    /// <summary>
    /// Tells clients that boolean metrics are reported as the numbers 0 and 1.
    /// </summary>
    public string BooleanEncoding { get; init; } = "false=0, true=1";
    /// <summary>
    /// Defaults to an empty array so the serialized list is never null.
    /// </summary>
    public IReadOnlyList<string> Metrics { get; init; } = Array.Empty<string>();
}

public sealed class SimulationMetricMetadataResult
{
    public IReadOnlyList<SimulationMetricDescriptor> Metrics { get; init; } = Array.Empty<SimulationMetricDescriptor>();
    /// <summary>
    /// Omitted from JSON when null, so the field appears only when a response sets it.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public IReadOnlyList<string>? UnknownMetrics { get; init; }
}

public sealed class SimulationMetricCatalog
{
    public int PollIntervalMs { get; init; }
    public int MaximumStableForMs { get; init; }
    public int MaximumTimeoutMs { get; init; }
    public string BooleanEncoding { get; init; } = "false=0, true=1";
    public IReadOnlyList<SimulationMetricDescriptor> Metrics { get; init; } = Array.Empty<SimulationMetricDescriptor>();
}

public sealed class OperatingInputPatch
{
    public double? BaseFuelFlowKgPerSecond { get; set; }
    public double? AssistFuelFlowKgPerSecond { get; set; }
    public double? BagasseAirDamperOpening { get; set; }
    public double? GasAirDamperOpening { get; set; }
    public double? SteamValveOpening { get; set; }
    [Description("Feedwater valve command on Operational.Feedwater.MaximumCommandMassFlowKgPerSecond scale. Actual flow requires the pump enabled and a valid hydraulic supply.")]
    public double? WaterFeedKgPerSecond { get; set; }
    public double? WaterPurgeKgPerSecond { get; set; }
    public double? FuelMoistureFraction { get; set; }
    public bool? SafetyValveOpenRequested { get; set; }
    public bool? SuperheaterSafetyValveOpenRequested { get; set; }
    public double? ForcedDraftSpeed { get; set; }
    public double? InducedDraftSpeed { get; set; }
}

public sealed class ControlModePatch
{
    public bool? PressurePidEnabled { get; set; }
    public double? PressureSetpointGaugeBar { get; set; }
    public bool? WaterLevelPidEnabled { get; set; }
    public bool? TdsPidEnabled { get; set; }
    public bool? AirGasAutomaticEnabled { get; set; }
    public bool? FanSpeedAutomaticEnabled { get; set; }
    public bool? OxygenTrimEnabled { get; set; }
    public bool? AutoConsumptionEnabled { get; set; }
    public bool? AutoMoistureEnabled { get; set; }
}

/// <summary>
/// Each expectation is optional, and a null value is not checked at all.
/// </summary>
public sealed class CommandPrecondition
{
    public long? ExpectedSnapshotSequence { get; set; }
    public long? ExpectedConfigurationRevision { get; set; }
    public long? ExpectedActuatorRevision { get; set; }
}

public static class CommandPreconditionValidator
{
    /// <summary>
    /// Collects every failed expectation rather than stopping at the first one, so an empty list
    /// means the command may proceed. For example, an expected snapshot of 41 with a current value
    /// of 42 and no other expectations yields a single message containing "expected 41, current
    /// 42".
    /// </summary>
    public static IReadOnlyList<string> Validate(CommandPrecondition? precondition, long currentSnapshotSequence,
        long currentConfigurationRevision, long currentActuatorRevision)
    {
        // A missing precondition imposes no checks.
        if (precondition is null) return Array.Empty<string>();
        var failures = new List<string>();

        // The `is { } x` pattern tests for a value and unwraps it in one step, so an unset
        // expectation skips this comparison.
        if (precondition.ExpectedSnapshotSequence is { } expectedSnapshot &&
            expectedSnapshot != currentSnapshotSequence)
        {
            failures.Add($"Snapshot sequence precondition failed: expected {expectedSnapshot}, current {currentSnapshotSequence}.");
        }

        if (precondition.ExpectedConfigurationRevision is { } expectedConfiguration &&
            expectedConfiguration != currentConfigurationRevision)
        {
            failures.Add($"Configuration revision precondition failed: expected {expectedConfiguration}, current {currentConfigurationRevision}.");
        }

        if (precondition.ExpectedActuatorRevision is { } expectedActuator &&
            expectedActuator != currentActuatorRevision)
        {
            failures.Add($"Actuator revision precondition failed: expected {expectedActuator}, current {currentActuatorRevision}.");
        }

        return failures;
    }
}
