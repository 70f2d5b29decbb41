/*
 * Defines the contract between the MCP tool layer and the simulation: snapshot and configuration
 * reads, a control lease, lease-bound commands, configuration validation and replacement, and a
 * condition wait. Every command that changes the plant or its configuration names a lease id, the
 * same kind of id ReleaseControl takes. Most of these commands also accept an optional
 * CommandPrecondition. Reads, validation and waits take no lease.
 */
using Sollania.Contracts.Zonal;

namespace Sollania.Mcp;

public interface ISimulationControlService
{
    string ControlLeaseOwner { get; }
    SimulationSnapshot GetSnapshot(SnapshotDetail detail = SnapshotDetail.Compact);
    ConfigurationReadResult GetConfiguration(string? section = null);
    /// <summary>
    /// ttlSeconds defaults to 300 seconds, and the tool wrapper repeats that default rather than
    /// relying on this one.
    /// </summary>
    ControlLeaseResult AcquireControl(string owner, int ttlSeconds = 300);
    ControlLeaseResult ReleaseControl(string leaseId);
    /// <summary>
    /// Ends control without a lease id, unlike ReleaseControl, and the tool class exposes no tool
    /// for it.
    /// </summary>
    void RevokeControl();
    Task<CommandResult> SetAttemperatorEnabledAsync(string leaseId, bool enabled, CommandPrecondition? precondition = null, CancellationToken cancellationToken = default);
    Task<CommandResult> SetAttemperatorManualOpeningAsync(string leaseId, double openingFraction, CommandPrecondition? precondition = null, CancellationToken cancellationToken = default);
    Task<CommandResult> SetAttemperatorPidEnabledAsync(string leaseId, bool enabled, CommandPrecondition? precondition = null, CancellationToken cancellationToken = default);
    Task<CommandResult> SetAttemperatorTemperatureSetpointAsync(string leaseId, double temperatureKelvin, CommandPrecondition? precondition = null, CancellationToken cancellationToken = default);
    Task<CommandResult> SetFeedwaterPumpEnabledAsync(string leaseId, bool enabled, CommandPrecondition? precondition = null, CancellationToken cancellationToken = default);
    Task<CommandResult> SetLifecycleAsync(string leaseId, SimulationLifecycleAction action, CommandPrecondition? precondition = null, CancellationToken cancellationToken = default);
    Task<CommandResult> SetOperatingInputsAsync(string leaseId, OperatingInputPatch patch, CommandPrecondition? precondition = null, CancellationToken cancellationToken = default);
    Task<CommandResult> SetControlModesAsync(string leaseId, ControlModePatch patch, CommandPrecondition? precondition = null, CancellationToken cancellationToken = default);
    Task<CommandResult> ValidateConfigurationAsync(ZonalPlantConfiguration configuration, CancellationToken cancellationToken = default);
    /// <summary>
    /// The revision is a required long instead of an optional CommandPrecondition, so every
    /// replacement call carries an expected revision.
    /// </summary>
    Task<CommandResult> ReplaceConfigurationAsync(string leaseId, ZonalPlantConfiguration configuration, long expectedConfigurationRevision, CancellationToken cancellationToken = default);
    Task<WaitConditionResult> WaitForConditionAsync(string metric, WaitComparison comparison, double value, double? secondValue, int stableForMs, int timeoutMs, CancellationToken cancellationToken = default);
}
