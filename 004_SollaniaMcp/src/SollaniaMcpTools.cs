/*
 * Exposes the Sollania simulation to MCP clients as named tools, and each method is a thin
 * pass-through with no logic of its own. Reads, commands and waits go to the injected
 * ISimulationControlService. The configuration-section and metric indexes come from the static
 * SimulationConfigurationRegistry and SimulationMetricRegistry instead. Every command that alters
 * the plant or its configuration takes a lease id first, and eight of them share the
 * PreconditionGuidance text for their optional precondition. The attribute flags and Description
 * strings are what clients see as tool hints and schema text, so editing them changes what clients
 * are told without touching any code path.
 */
using System.ComponentModel;
using ModelContextProtocol.Server;

namespace Sollania.Mcp;

/// <summary>
/// Marks the class so the MCP server scans it and registers each McpServerTool method as a tool.
/// </summary>
[McpServerToolType]
public sealed class SollaniaMcpTools
{
    /// <summary>
    /// This is a const rather than a static field because attribute arguments must be compile-time
    /// constants. It is the description on all eight precondition parameters, so one edit updates
    /// every one of those schemas.
    /// </summary>
    private const string PreconditionGuidance =
        "Optional optimistic concurrency checks. Use ExpectedSnapshotSequence only for read-modify-write values calculated from that exact snapshot; omit it for absolute commands and after wait_for_simulation_condition because the sequence changes continuously while Running. ExpectedConfigurationRevision is normally sufficient; include ExpectedActuatorRevision when the command depends on accepted actuator or mode orders.";

    /// <summary>
    /// No results are cached in this class, so each tool call goes straight to this service.
    /// </summary>
    private readonly ISimulationControlService _simulation;

    /// <summary>
    /// The server builds this class through dependency injection, so ISimulationControlService must
    /// be registered for any tool here to be callable.
    /// </summary>
    public SollaniaMcpTools(ISimulationControlService simulation)
    {
        _simulation = simulation;
    }

    /// <summary>
    /// ReadOnly and Idempotent become MCP tool hints. detail defaults to Compact here and on the
    /// service alike, so a request that omits it gets the compact form.
    /// </summary>
    [McpServerTool(Name = "get_simulation_snapshot", ReadOnly = true, Idempotent = true)]
    [Description("Gets a consistent Sollania snapshot. Use Compact for operational control loops and Full for the authoritative zonal plant, steam path, clamps and balances.")]
    public SimulationSnapshot GetSimulationSnapshot(
        [Description("Compact or Full snapshot detail.")] SnapshotDetail detail = SnapshotDetail.Compact)
        => _simulation.GetSnapshot(detail);

    /// <summary>
    /// A null section is forwarded unchanged. The revision in the result is the value
    /// replace_simulation_configuration later expects as expectedConfigurationRevision.
    /// </summary>
    [McpServerTool(Name = "get_simulation_configuration", ReadOnly = true, Idempotent = true)]
    [Description("Gets the active unified Sollania configuration and its revision, complete or by section. The response excludes engineering metadata for low token cost.")]
    public ConfigurationReadResult GetSimulationConfiguration(
        [Description("Optional exact section name returned by list_configuration_sections. Omit it to read all values.")] string? section = null)
        => _simulation.GetConfiguration(section);

    /// <summary>
    /// Goes to the static registry rather than the injected service. The section names it returns
    /// are the exact strings DescribeConfigurationSection and GetSimulationConfiguration take.
    /// </summary>
    [McpServerTool(Name = "list_configuration_sections", ReadOnly = true, Idempotent = true)]
    [Description("Returns the compact index of unified configuration sections and their hot-mutable or reset-required replacement gate. Call once per conversation and reuse it.")]
    public ConfigurationSectionIndex ListConfigurationSections()
        => SimulationConfigurationRegistry.GetIndex();

    /// <summary>
    /// The section string reaches GetSectionMetadata as sent, with no trimming or case change here.
    /// </summary>
    [McpServerTool(Name = "describe_configuration_section", ReadOnly = true, Idempotent = true)]
    [Description("Returns metadata for one configuration section: leaf paths, solver units, hot/reset mutability, expected engineering ranges, enum values and assumption provenance. Coupled validation remains authoritative in the engine.")]
    public ConfigurationSectionMetadataResult DescribeConfigurationSection(
        [Description("Exact section name returned by list_configuration_sections.")] string section)
        => SimulationConfigurationRegistry.GetSectionMetadata(section);

    /// <summary>
    /// Also backed by a static registry. Its names are the exact strings WaitForSimulationCondition
    /// forwards as metric.
    /// </summary>
    [McpServerTool(Name = "list_simulation_metrics", ReadOnly = true, Idempotent = true)]
    [Description("Returns a compact index of every metric accepted by wait_for_simulation_condition. Call at most once per conversation; request descriptions only for selected metrics with describe_simulation_metrics.")]
    public SimulationMetricIndex ListSimulationMetrics()
        => SimulationMetricRegistry.GetIndex();

    /// <summary>
    /// The array goes to the registry unchanged, and nothing here filters empty input or duplicate
    /// names.
    /// </summary>
    [McpServerTool(Name = "describe_simulation_metrics", ReadOnly = true, Idempotent = true)]
    [Description("Returns descriptions for selected exact metric names. Request only the metrics relevant to the current task and reuse the result.")]
    public SimulationMetricMetadataResult DescribeSimulationMetrics(
        [Description("One or more exact names returned by list_simulation_metrics.")] string[] metrics)
        => SimulationMetricRegistry.DescribeMetrics(metrics);

    /// <summary>
    /// Marked ReadOnly but not Idempotent. timeoutMs defaults to 30000, which is 30 seconds. value
    /// and secondValue are both doubles, and stableForMs and timeoutMs are both ints, so a swapped
    /// pair in the positional call below would still compile; keep the order matched to
    /// WaitForConditionAsync.
    /// </summary>
    [McpServerTool(Name = "wait_for_simulation_condition", ReadOnly = true)]
    [Description("Waits for one registered telemetry metric to satisfy a comparison without high-frequency polling by the LLM. Boolean metrics use false=0 and true=1. The result includes the triggering snapshot: reuse it and avoid an extra snapshot before an immediate absolute action. Waiting and writing are separate operations, so exact-threshold execution is not guaranteed.")]
    public Task<WaitConditionResult> WaitForSimulationCondition(
        [Description("Exact metric name returned by list_simulation_metrics.")] string metric,
        WaitComparison comparison,
        double value,
        double? secondValue = null,
        int stableForMs = 0,
        int timeoutMs = 30000,
        CancellationToken cancellationToken = default)
        => _simulation.WaitForConditionAsync(
            metric,
            comparison,
            value,
            secondValue,
            stableForMs,
            timeoutMs,
            cancellationToken);

    /// <summary>
    /// Neither ReadOnly nor Destructive is set. ttlSeconds defaults to 300, which is five minutes,
    /// and both arguments are forwarded unchecked.
    /// </summary>
    [McpServerTool(Name = "acquire_simulation_control")]
    [Description("Acquires the single write-control lease while the MCP server is active. Reuse the lease for consecutive writes; release it before a long wait or when the write block ends.")]
    public ControlLeaseResult AcquireSimulationControl(string owner, int ttlSeconds = 300)
        => _simulation.AcquireControl(owner, ttlSeconds);

    /// <summary>
    /// The lease id is the only input.
    /// </summary>
    [McpServerTool(Name = "release_simulation_control")]
    [Description("Releases the active simulation control lease. Release it before a long wait or when the current write block ends.")]
    public ControlLeaseResult ReleaseSimulationControl(string leaseId)
        => _simulation.ReleaseControl(leaseId);

    /// <summary>
    /// Flagged Destructive without Idempotent, unlike the pump and attemperator switches, so
    /// clients are not told that a repeat is harmless.
    /// </summary>
    [McpServerTool(Name = "set_simulation_lifecycle", Destructive = true)]
    [Description("Changes the simulation lifecycle only when the user explicitly requested that lifecycle action. Never infer a lifecycle change. Zonal configuration replacement is permitted only in Stopped or Ready, so ask the user to authorize any required Stop separately.")]
    public Task<CommandResult> SetSimulationLifecycle(
        string leaseId,
        [Description("Exact lifecycle action explicitly requested by the user. Start, Stop, Pause, and Resume must never be inferred or invoked autonomously.")] SimulationLifecycleAction action,
        [Description(PreconditionGuidance)] CommandPrecondition? precondition = null,
        CancellationToken cancellationToken = default)
        => _simulation.SetLifecycleAsync(leaseId, action, precondition, cancellationToken);

    /// <summary>
    /// Destructive and Idempotent: sending the same enabled value twice is declared to have the
    /// same effect as sending it once. precondition defaults to null, so clients may omit it.
    /// </summary>
    [McpServerTool(Name = "set_feedwater_pump_enabled", Destructive = true, Idempotent = true)]
    [Description("Commands the feedwater pump through the engine authority without changing simulation lifecycle. Valve opening and the level PID do not start the pump. Pressure and delivered flow depend on the liquid domain, circuit losses and pump ramp.")]
    public Task<CommandResult> SetFeedwaterPumpEnabled(
        string leaseId,
        bool enabled,
        [Description(PreconditionGuidance)] CommandPrecondition? precondition = null,
        CancellationToken cancellationToken = default)
        => _simulation.SetFeedwaterPumpEnabledAsync(leaseId, enabled, precondition, cancellationToken);

    /// <summary>
    /// Same lease, flag and precondition shape as the pump switch. Only the forwarded service
    /// method differs.
    /// </summary>
    [McpServerTool(Name = "set_attemperator_enabled", Destructive = true, Idempotent = true)]
    [Description("Enables the attemperator ideal shutoff without starting the common pump or changing lifecycle. Steam, liquid and nozzle permissives remain authoritative.")]
    public Task<CommandResult> SetAttemperatorEnabled(
        string leaseId,
        bool enabled,
        [Description(PreconditionGuidance)] CommandPrecondition? precondition = null,
        CancellationToken cancellationToken = default)
        => _simulation.SetAttemperatorEnabledAsync(leaseId, enabled, precondition, cancellationToken);

    /// <summary>
    /// openingFraction is not clamped here, so a value such as 1.2 or -0.1 reaches the service as
    /// sent.
    /// </summary>
    [McpServerTool(Name = "set_attemperator_manual_opening", Destructive = true, Idempotent = true)]
    [Description("Sets manual spray regulator demand in fraction [0,1]. Rejected while temperature PID owns the valve. Actual flow is limited by the common pump, both branches and complete evaporation.")]
    public Task<CommandResult> SetAttemperatorManualOpening(
        string leaseId,
        double openingFraction,
        [Description(PreconditionGuidance)] CommandPrecondition? precondition = null,
        CancellationToken cancellationToken = default)
        => _simulation.SetAttemperatorManualOpeningAsync(
            leaseId,
            openingFraction,
            precondition,
            cancellationToken);

    /// <summary>
    /// Pairs with set_attemperator_manual_opening, whose description says manual demand is rejected
    /// while this PID owns the valve.
    /// </summary>
    [McpServerTool(Name = "set_attemperator_pid_enabled", Destructive = true, Idempotent = true)]
    [Description("Selects final-steam temperature PID with bumpless tracking of admitted opening. Does not change equipment enable or lifecycle.")]
    public Task<CommandResult> SetAttemperatorPidEnabled(
        string leaseId,
        bool enabled,
        [Description(PreconditionGuidance)] CommandPrecondition? precondition = null,
        CancellationToken cancellationToken = default)
        => _simulation.SetAttemperatorPidEnabledAsync(leaseId, enabled, precondition, cancellationToken);

    /// <summary>
    /// The described range of 273.15 to 1073.15 K is 0 to 800 degrees Celsius, because Celsius is
    /// kelvin minus 273.15 (623.15 − 273.15 = 350). The value is forwarded in kelvin, with no
    /// conversion or bounds check here.
    /// </summary>
    [McpServerTool(Name = "set_attemperator_temperature_setpoint", Destructive = true, Idempotent = true)]
    [Description("Sets final-steam temperature in kelvin [273.15,1073.15]; 623.15 K equals 350 degrees Celsius. This cooling-only controller reports unattainable demand through limits.")]
    public Task<CommandResult> SetAttemperatorTemperatureSetpoint(
        string leaseId,
        double temperatureKelvin,
        [Description(PreconditionGuidance)] CommandPrecondition? precondition = null,
        CancellationToken cancellationToken = default)
        => _simulation.SetAttemperatorTemperatureSetpointAsync(
            leaseId,
            temperatureKelvin,
            precondition,
            cancellationToken);

    /// <summary>
    /// The patch is forwarded whole, so which inputs change is decided by OperatingInputPatch and
    /// the service, not by this method.
    /// </summary>
    [McpServerTool(Name = "set_operating_inputs", Destructive = true)]
    [Description("Primary tool for normal operational adjustments to fuel, air, steam-valve opening, feedwater, purge, fuel moisture, or the safety-valve request. Prefer these manual manipulators over reconfiguring devices to reach an operating target. Applies atomically while preserving the current lifecycle state and works while Running; never pause or stop first. Conflicting PID or automatic modes must be disabled first.")]
    public Task<CommandResult> SetOperatingInputs(
        string leaseId,
        OperatingInputPatch patch,
        [Description(PreconditionGuidance)] CommandPrecondition? precondition = null,
        CancellationToken cancellationToken = default)
        => _simulation.SetOperatingInputsAsync(leaseId, patch, precondition, cancellationToken);

    /// <summary>
    /// Same shape as set_operating_inputs but carries a ControlModePatch. The two descriptions send
    /// mode and setpoint changes here and manipulated values there.
    /// </summary>
    [McpServerTool(Name = "set_control_modes", Destructive = true)]
    [Description("Changes PID, automatic activity, combustion-air control modes, and the pressure setpoint while preserving the current lifecycle state. Use this tool when the user requests a control-mode or setpoint change; do not reconfigure device parameters merely to reach an operating target. Works while Running; never pause or stop first.")]
    public Task<CommandResult> SetControlModes(
        string leaseId,
        ControlModePatch patch,
        [Description(PreconditionGuidance)] CommandPrecondition? precondition = null,
        CancellationToken cancellationToken = default)
        => _simulation.SetControlModesAsync(leaseId, patch, precondition, cancellationToken);

    /// <summary>
    /// Takes no lease id or precondition, so a client can validate without holding control.
    /// </summary>
    [McpServerTool(Name = "validate_simulation_configuration", ReadOnly = true)]
    [Description("Validates one complete unified configuration through the authoritative engine without changing physical state, configuration revision, or persistence.")]
    public Task<CommandResult> ValidateSimulationConfiguration(
        Sollania.Contracts.Zonal.ZonalPlantConfiguration configuration,
        CancellationToken cancellationToken = default)
        => _simulation.ValidateConfigurationAsync(configuration, cancellationToken);

    /// <summary>
    /// expectedConfigurationRevision has no default, so the schema marks it required, and no
    /// CommandPrecondition is taken. Typical order: read the revision with
    /// get_simulation_configuration, optionally validate, acquire control, then replace using that
    /// revision and lease.
    /// </summary>
    [McpServerTool(Name = "replace_simulation_configuration", Destructive = true)]
    [Description("Atomically applies and persists the complete Sollania configuration. While Running or Paused, only hot-mutable fields may change and physical state is preserved. Reset-required changes require Stopped or Ready. expectedConfigurationRevision is mandatory.")]
    public Task<CommandResult> ReplaceSimulationConfiguration(
        string leaseId,
        Sollania.Contracts.Zonal.ZonalPlantConfiguration configuration,
        [Description("Mandatory optimistic concurrency revision returned by get_simulation_configuration.")] long expectedConfigurationRevision,
        CancellationToken cancellationToken = default)
        => _simulation.ReplaceConfigurationAsync(leaseId, configuration, expectedConfigurationRevision, cancellationToken);
}
