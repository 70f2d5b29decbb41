/*
 * Sits between external callers and a simulation engine client, exposing snapshot and
 * configuration reads, a control lease, and commands that change the running plant. Reads take
 * engine snapshots and project them, caching one projection per detail level until the engine's
 * sequence or configuration revision moves. Every write goes through SendAuthorizedAsync: it
 * renews the caller's lease, can veto start and resume, wraps the command with optional revision
 * preconditions and the lease id, and maps the engine's reply. Operating-input and control-mode
 * patches are checked in full and then sent as one batch command, or rejected without any change.
 * Configuration replacement runs one at a time under a semaphore: it checks the revision,
 * validates, persists, applies, and restores the previously persisted configuration if applying
 * fails.
 */
using System.Collections.Concurrent;
using System.Security.Cryptography;
using ModelContextProtocol;
using ModelContextProtocol.Server;
using Sollania.Contracts.Commands;
using Sollania.Contracts.Hosting;
using Sollania.Contracts.Lifecycle;
using Sollania.Contracts.Snapshots;
using Sollania.Contracts.Zonal;

namespace Sollania.Mcp;

/// <summary>
/// The transaction gate may be supplied so other code can serialize with configuration replacement.
/// When canEnterRunning is null, start and resume are not vetoed.
/// </summary>
public sealed class EngineSimulationControlService(
    ISimulationEngineClient engine,
    ISimulationConfigurationPersistence persistence,
    SemaphoreSlim? configurationTransactionGate = null,
    Func<bool>? canEnterRunning = null) : ISimulationControlService
{
    private readonly ISimulationEngineClient _engine = engine ?? throw new ArgumentNullException(nameof(engine));
    private readonly ISimulationConfigurationPersistence _persistence = persistence ?? throw new ArgumentNullException(nameof(persistence));
    /// <summary>
    /// The default gate admits one holder, so only one ReplaceConfigurationAsync call at a time
    /// runs its transaction.
    /// </summary>
    private readonly SemaphoreSlim _configurationTransactionGate = configurationTransactionGate ?? new SemaphoreSlim(1, 1);
    private readonly Func<bool>? _canEnterRunning = canEnterRunning;
    /// <summary>
    /// Holds the single control lease; every mutating call validates and renews a lease id against
    /// it before acting.
    /// </summary>
    private readonly SimulationControlLeaseManager _leases = new();
    /// <summary>
    /// Guards both cache fields, so a compact and a full request cannot interleave their
    /// compare-and-replace steps.
    /// </summary>
    private readonly object _snapshotCacheGate = new();
    private SimulationSnapshot? _compactCache;
    private SimulationSnapshot? _fullCache;

    public string? ControlLeaseOwner => _leases.Owner;
    public SimulationSnapshot GetSnapshot(SnapshotDetail detail = SnapshotDetail.Compact)
    {
        // The engine snapshot is read outside the lock, so the lock covers only the cache check
        // and projection. A cached projection is reused only when both sequence and configuration
        // revision match: cached sequence 41 at revision 3 against engine sequence 42 at revision
        // 3 causes a new projection.
        var engineSnapshot = _engine.GetSnapshot();
        lock (_snapshotCacheGate)
        {
            var cached = detail == SnapshotDetail.Compact ? _compactCache : _fullCache;
            if (cached is not null &&
                cached.Sequence == engineSnapshot.SnapshotSequence &&
                cached.ConfigurationRevision == engineSnapshot.ConfigurationRevision) return cached;
            // The projection is stamped with the current UTC time, so a cache hit returns the time
            // of its first projection, not of this call.
            var projected = McpSnapshotAdapter.Project(engineSnapshot, detail, DateTime.UtcNow);
            if (detail == SnapshotDetail.Compact) _compactCache = projected;
            else _fullCache = projected;
            return projected;
        }
    }
    public ConfigurationReadResult GetConfiguration(string? section = null)
    {
        // Reads through the retry loop so the revision reported alongside the values belongs to
        // the same configuration they were taken from.
        var (snapshot, configuration) = ReadConsistentZonalConfiguration();
        // The registry resolves the section and supplies the canonical name returned in Section,
        // which may differ from the caller's text; an unresolved section throws.
        if (!SimulationConfigurationRegistry.TryGetSection(configuration, section, out var values, out var sectionName))
            throw new ArgumentException($"Unknown configuration section '{section}'.", nameof(section));
        return new ConfigurationReadResult
        {
            Revision = snapshot.ConfigurationRevision,
            Section = sectionName!,
            Values = values!
        };
    }
    /// <summary>
    /// Lease rules, including how the TTL in seconds is applied, live in the lease manager; these
    /// three members only forward to it.
    /// </summary>
    public ControlLeaseResult AcquireControl(string owner, int ttlSeconds = 300) => _leases.Acquire(owner, ttlSeconds);
    public ControlLeaseResult ReleaseControl(string leaseId) => _leases.Release(leaseId);
    public void RevokeControl() => _leases.Revoke();

    /// <summary>
    /// Each single-setting command is built directly and sent through SendAuthorizedAsync, which
    /// performs the lease check, the optional preconditions and the result mapping.
    /// </summary>
    public Task<CommandResult> SetAttemperatorEnabledAsync(string leaseId, bool enabled, CommandPrecondition? precondition = null, CancellationToken cancellationToken = default)
        => SendAuthorizedAsync(leaseId, new SetAttemperatorEnabledCommand(enabled), precondition, cancellationToken);

    public Task<CommandResult> SetAttemperatorManualOpeningAsync(string leaseId, double openingFraction, CommandPrecondition? precondition = null, CancellationToken cancellationToken = default)
        => SendAuthorizedAsync(leaseId, new SetAttemperatorManualOpeningCommand(openingFraction), precondition, cancellationToken);

    public Task<CommandResult> SetAttemperatorPidEnabledAsync(string leaseId, bool enabled, CommandPrecondition? precondition = null, CancellationToken cancellationToken = default)
        => SendAuthorizedAsync(leaseId, new SetAttemperatorPidEnabledCommand(enabled), precondition, cancellationToken);

    public Task<CommandResult> SetAttemperatorTemperatureSetpointAsync(string leaseId, double temperatureKelvin, CommandPrecondition? precondition = null, CancellationToken cancellationToken = default)
        => SendAuthorizedAsync(leaseId, new SetAttemperatorTemperatureSetpointCommand(temperatureKelvin), precondition, cancellationToken);

    public Task<CommandResult> SetFeedwaterPumpEnabledAsync(string leaseId, bool enabled, CommandPrecondition? precondition = null, CancellationToken cancellationToken = default)
        => SendAuthorizedAsync(leaseId, new SetFeedwaterPumpEnabledCommand(enabled), precondition, cancellationToken);

    public Task<CommandResult> SetLifecycleAsync(string leaseId, SimulationLifecycleAction action, CommandPrecondition? precondition = null, CancellationToken cancellationToken = default)
    {
        // An undefined action value throws here, before any lease check, rather than returning a
        // failure result.
        var command = action switch
        {
            SimulationLifecycleAction.Initialize => (EngineCommand)new InitializeSimulationCommand(),
            SimulationLifecycleAction.Start => new StartSimulationCommand(),
            SimulationLifecycleAction.Pause => new PauseSimulationCommand(),
            SimulationLifecycleAction.Resume => new ResumeSimulationCommand(),
            SimulationLifecycleAction.Stop => new StopSimulationCommand(),
            SimulationLifecycleAction.Reset => new ResetSimulationCommand(),
            _ => throw new ArgumentOutOfRangeException(nameof(action), action, null)
        };
        return SendAuthorizedAsync(leaseId, command, precondition, cancellationToken);
    }

    public Task<CommandResult> SetOperatingInputsAsync(string leaseId, OperatingInputPatch patch, CommandPrecondition? precondition = null, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(patch);
        // The lease is checked up front so an unauthorized caller gets no validation detail;
        // SendAuthorizedAsync checks and renews it again before sending.
        if (!TryValidateLease(leaseId, out var failure)) return Task.FromResult(failure!);
        // Limits come from three reads: fuel maxima from the zonal configuration, water feed and
        // purge maxima from the active configuration copy, and control-mode ownership from the
        // snapshot.
        var snapshot = _engine.GetSnapshot();
        var configuration = _engine.GetActiveConfigurationCopy();
        var zonal = _engine.GetActiveZonalConfiguration();
        var errors = new List<string>();
        // Each range check skips a null field and appends a message instead of throwing, so one
        // reply lists every fault. With a base-fuel maximum of 2.5, a value of 3.0 adds
        // "BaseFuelFlowKgPerSecond must be finite and between 0 and 2.5."
        ValidateRange(patch.BaseFuelFlowKgPerSecond, 0, zonal.Combustion.BaseFuel.MaximumMassFlowKgPerSecond, nameof(patch.BaseFuelFlowKgPerSecond), errors);
        ValidateRange(patch.AssistFuelFlowKgPerSecond, 0, zonal.Combustion.AssistFuel.MaximumMassFlowKgPerSecond, nameof(patch.AssistFuelFlowKgPerSecond), errors);
        ValidateRange(patch.BagasseAirDamperOpening, 0, 1, nameof(patch.BagasseAirDamperOpening), errors);
        ValidateRange(patch.GasAirDamperOpening, 0, 1, nameof(patch.GasAirDamperOpening), errors);
        ValidateRange(patch.SteamValveOpening, 0, 1, nameof(patch.SteamValveOpening), errors);
        ValidateRange(patch.WaterFeedKgPerSecond, 0, configuration.Boiler.MaxWaterFeed, nameof(patch.WaterFeedKgPerSecond), errors);
        ValidateRange(patch.WaterPurgeKgPerSecond, 0, configuration.Boiler.MaxWaterPurge, nameof(patch.WaterPurgeKgPerSecond), errors);
        ValidateRange(patch.FuelMoistureFraction, 0, 0.95, nameof(patch.FuelMoistureFraction), errors);
        // With the pressure PID on, it owns base fuel when co-firing is off and assist fuel when
        // co-firing is on, so a manual value is refused only for the fuel it currently drives.
        if (patch.BaseFuelFlowKgPerSecond.HasValue && snapshot.ControlModes.PressurePidEnabled && !configuration.Burner.CoFiringEnabled)
            errors.Add("Base fuel flow is controlled by the pressure PID. Disable PressurePidEnabled first.");
        if (patch.AssistFuelFlowKgPerSecond.HasValue && snapshot.ControlModes.PressurePidEnabled && configuration.Burner.CoFiringEnabled)
            errors.Add("Assist fuel flow is controlled by the pressure PID. Disable PressurePidEnabled first.");
        // A manual value for any input held by an enabled automatic mode is refused; the message
        // names the mode to turn off first.
        if (patch.SteamValveOpening.HasValue && snapshot.ControlModes.AutomaticConsumptionEnabled) errors.Add("Steam valve opening is controlled by automatic consumption. Disable AutoConsumptionEnabled first.");
        if (patch.WaterFeedKgPerSecond.HasValue && snapshot.ControlModes.WaterPidEnabled) errors.Add("Water feed is controlled by the level PID. Disable WaterLevelPidEnabled first.");
        if (patch.WaterPurgeKgPerSecond.HasValue && snapshot.ControlModes.TdsPidEnabled) errors.Add("Water purge is controlled by the TDS PID. Disable TdsPidEnabled first.");
        if (patch.FuelMoistureFraction.HasValue && snapshot.ControlModes.AutomaticMoistureEnabled) errors.Add("Fuel moisture is controlled by automatic moisture. Disable AutoMoistureEnabled first.");
        if ((patch.BagasseAirDamperOpening.HasValue || patch.GasAirDamperOpening.HasValue) && snapshot.ControlModes.AirGasAutomaticEnabled)
            errors.Add("Air dampers are controlled automatically. Disable AirGasAutomaticEnabled first.");
        // Errors are reported in two passes: a patch with a bad fuel flow and a bad fan speed
        // reports only the fuel error until that is corrected.
        if (errors.Count > 0) return Task.FromResult(CreateFailure("No operating inputs were applied.", errors));

        // Fan speed limits are ratios taken from the snapshot's operating limits, not from
        // configuration.
        ValidateRange(patch.ForcedDraftSpeed, 0, snapshot.OperatingLimits.MaximumForcedDraftSpeedRatio, nameof(patch.ForcedDraftSpeed), errors);
        ValidateRange(patch.InducedDraftSpeed, 0, snapshot.OperatingLimits.MaximumInducedDraftSpeedRatio, nameof(patch.InducedDraftSpeed), errors);
        if ((patch.ForcedDraftSpeed.HasValue || patch.InducedDraftSpeed.HasValue) && snapshot.ControlModes.FanSpeedAutomaticEnabled)
            errors.Add("Disable FanSpeedAutomaticEnabled before commanding fan speeds.");
        if (errors.Count > 0) return Task.FromResult(CreateFailure("No operating inputs were applied.", errors));
        // Only fields present in the patch become actuator values, so absent fields keep their
        // current engine setting.
        var values = new List<EngineActuatorValue>();
        Add(values, patch.ForcedDraftSpeed, EngineActuatorId.ForcedDraftSpeed);
        Add(values, patch.InducedDraftSpeed, EngineActuatorId.InducedDraftSpeed);
        Add(values, patch.BaseFuelFlowKgPerSecond, EngineActuatorId.FuelFlowBase);
        Add(values, patch.AssistFuelFlowKgPerSecond, EngineActuatorId.FuelFlowAssist);
        Add(values, patch.BagasseAirDamperOpening, EngineActuatorId.BagasseAirDamperOpening);
        Add(values, patch.GasAirDamperOpening, EngineActuatorId.GasAirDamperOpening);
        Add(values, patch.SteamValveOpening, EngineActuatorId.SteamValveOpening);
        Add(values, patch.WaterFeedKgPerSecond, EngineActuatorId.WaterFeed);
        Add(values, patch.WaterPurgeKgPerSecond, EngineActuatorId.WaterPurge);
        Add(values, patch.FuelMoistureFraction, EngineActuatorId.FuelMoistureFraction);
        // The safety-valve requests are booleans, sent as override value 1 for open and 0
        // otherwise, and need no range check.
        if (patch.SafetyValveOpenRequested.HasValue)
            values.Add(new EngineActuatorValue(EngineActuatorId.SafetyValveOverride, patch.SafetyValveOpenRequested.Value ? 1 : 0));
        if (patch.SuperheaterSafetyValveOpenRequested.HasValue)
            values.Add(new EngineActuatorValue(EngineActuatorId.SuperheaterSafetyValveOverride, patch.SuperheaterSafetyValveOpenRequested.Value ? 1 : 0));
        // A patch with no fields sends no command and reports success with the current snapshot's
        // revisions.
        return values.Count == 0
            ? Task.FromResult(CreateSuccess("Operating inputs applied atomically; lifecycle state unchanged.", []))
            : SendAuthorizedAsync(leaseId, new SetActuatorsBatchCommand(values), precondition, cancellationToken);
    }

    public Task<CommandResult> SetControlModesAsync(string leaseId, ControlModePatch patch, CommandPrecondition? precondition = null, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(patch);
        if (!TryValidateLease(leaseId, out var failure)) return Task.FromResult(failure!);
        var zonal = _engine.GetActiveZonalConfiguration();
        var errors = new List<string>();
        // Converts the absolute pressure limit in kPa to gauge bar, floored at zero: a 1101.325
        // kPa maximum with 101.325 kPa atmosphere gives 10 bar gauge.
        var maximumPressureGaugeBar = Math.Max(0, (zonal.SteamWaterSystem.MaximumPressureKpaAbsolute - zonal.Environment.AtmosphericPressureKpaAbsolute) / 100.0);
        ValidateRange(patch.PressureSetpointGaugeBar, 0, maximumPressureGaugeBar, nameof(patch.PressureSetpointGaugeBar), errors);
        var snapshot = _engine.GetSnapshot();
        // Capacities are checked for the modes as they would be after the patch: a patch value
        // where given, otherwise the current mode. A patch that only touches TdsPid still fails if
        // the pressure PID is already on and the active fuel capacity is zero.
        errors.AddRange(ValidateEnabledControlCapacities(
            zonal,
            patch.PressurePidEnabled ?? snapshot.ControlModes.PressurePidEnabled,
            patch.WaterLevelPidEnabled ?? snapshot.ControlModes.WaterPidEnabled,
            patch.TdsPidEnabled ?? snapshot.ControlModes.TdsPidEnabled));
        if (errors.Count > 0) return Task.FromResult(CreateFailure("No control modes were applied.", errors));
        var values = new List<EngineControlModeValue>();
        Add(values, patch.PressurePidEnabled, EngineControlModeId.PressurePid);
        Add(values, patch.WaterLevelPidEnabled, EngineControlModeId.WaterLevelPid);
        Add(values, patch.TdsPidEnabled, EngineControlModeId.TdsPid);
        Add(values, patch.AirGasAutomaticEnabled, EngineControlModeId.AirGasAutomatic);
        Add(values, patch.FanSpeedAutomaticEnabled, EngineControlModeId.FanSpeedAutomatic);
        Add(values, patch.OxygenTrimEnabled, EngineControlModeId.OxygenTrim);
        Add(values, patch.AutoConsumptionEnabled, EngineControlModeId.AutomaticConsumption);
        Add(values, patch.AutoMoistureEnabled, EngineControlModeId.AutomaticMoisture);
        // The engine takes the setpoint in absolute bar, so atmospheric kPa divided by 100 is
        // added: 10 bar gauge at 101.325 kPa becomes 11.01325 bar absolute.
        EngineControllerSetpointValue? setpoint = patch.PressureSetpointGaugeBar is null
            ? null
            : new EngineControllerSetpointValue(
                EngineControllerSetpointId.PressureAbsoluteBar,
                patch.PressureSetpointGaugeBar.Value + zonal.Environment.AtmosphericPressureKpaAbsolute / 100.0);
        // An empty patch, with no mode changes and no setpoint, succeeds without contacting the
        // engine.
        return values.Count == 0 && setpoint is null
            ? Task.FromResult(CreateSuccess("Control modes applied; lifecycle state unchanged.", []))
            : SendAuthorizedAsync(leaseId, new SetControlModesBatchCommand(values, setpoint), precondition, cancellationToken);
    }

    /// <summary>
    /// Validation needs no lease and carries no preconditions or authority token; it asks the
    /// engine to judge the configuration without applying it.
    /// </summary>
    public async Task<CommandResult> ValidateConfigurationAsync(ZonalPlantConfiguration configuration, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(configuration);
        var envelope = EngineCommandEnvelope.Create(new ValidateZonalConfigurationCommand(configuration), EngineCommandSource.Mcp);
        var result = await _engine.SendCommandAsync(envelope, cancellationToken).ConfigureAwait(false);
        return MapResult(result);
    }

    public async Task<CommandResult> ReplaceConfigurationAsync(string leaseId, ZonalPlantConfiguration configuration, long expectedConfigurationRevision, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(configuration);
        // The lease is checked before waiting on the gate, so an unauthorized call never queues.
        // The wait sits outside the try, so the finally releases only a gate that was actually
        // acquired.
        if (!TryValidateLease(leaseId, out var failure)) return failure!;
        await _configurationTransactionGate.WaitAsync(cancellationToken).ConfigureAwait(false);
        // The active configuration is captured under the gate as the rollback target for the
        // persisted copy.
        var previous = _engine.GetActiveZonalConfiguration();
        var candidatePersisted = false;
        var replacementApplied = false;
        try
        {
            var before = _engine.GetSnapshot();
            // The revision is checked early to fail fast, and is passed again as a precondition on
            // the replace command so the engine rechecks it when applying.
            if (before.ConfigurationRevision != expectedConfigurationRevision)
                return CreateFailure("Command precondition failed; no changes were applied.", [$"Expected configuration revision {expectedConfigurationRevision}, actual {before.ConfigurationRevision}."]);
            // An invalid configuration returns before anything is persisted.
            var validation = await ValidateConfigurationAsync(configuration, cancellationToken).ConfigureAwait(false);
            if (!validation.Success) return validation;
            // The candidate is persisted before the engine applies it; the two flags record how
            // far the transaction got, for the catch block.
            await _persistence.SaveAsync(configuration, cancellationToken).ConfigureAwait(false);
            candidatePersisted = true;
            var replacement = await SendAuthorizedAsync(
                leaseId,
                new ReplaceZonalConfigurationCommand(configuration),
                new CommandPrecondition { ExpectedConfigurationRevision = expectedConfigurationRevision },
                cancellationToken).ConfigureAwait(false);
            if (!replacement.Success)
            {
                // Rolls back with CancellationToken.None so a cancelled caller cannot leave the
                // candidate persisted. If this save throws, the catch block attempts the same
                // restore once more.
                await _persistence.SaveAsync(previous, CancellationToken.None).ConfigureAwait(false);
                return replacement;
            }
            replacementApplied = true;
            return CreateSuccess("Configuration applied and persisted atomically.", ["Configuration.json", "Configuration"]);
        }
        catch (Exception exception)
        {
            // Restores only when the candidate was saved but not applied; a failure during the
            // first save leaves nothing to undo. Cancellation exceptions are also turned into
            // failure results here.
            if (candidatePersisted && !replacementApplied)
            {
                try
                {
                    await _persistence.SaveAsync(previous, CancellationToken.None).ConfigureAwait(false);
                }
                catch (Exception rollbackException)
                {
                    // Both messages are returned so the caller can see that the persisted
                    // configuration may still hold the rejected candidate.
                    return CreateFailure("Configuration transaction and rollback failed.", [
                        exception.Message,
                        rollbackException.Message
                    ]);
                }
            }
            return CreateFailure("Configuration transaction failed.", [exception.Message]);
        }
        finally
        {
            // Runs on every exit after the gate is acquired, including the early revision and
            // validation returns.
            _configurationTransactionGate.Release();
        }
    }

    /// <summary>
    /// Checks capacities only for modes that would be enabled, collecting all failures. The
    /// pressure PID drives assist fuel when startup co-firing is on and base fuel otherwise, so the
    /// capacity of that fuel must be positive.
    /// </summary>
    private static IReadOnlyList<string> ValidateEnabledControlCapacities(
        ZonalPlantConfiguration configuration,
        bool pressurePidEnabled,
        bool waterLevelPidEnabled,
        bool tdsPidEnabled)
    {
        var errors = new List<string>();
        if (pressurePidEnabled)
        {
            var fuelCapacity = configuration.Operational.StartupControls.CoFiringEnabled
                ? configuration.Combustion.AssistFuel.MaximumMassFlowKgPerSecond
                : configuration.Combustion.BaseFuel.MaximumMassFlowKgPerSecond;
            if (fuelCapacity <= 0)
                errors.Add("Pressure PID requires a positive active-fuel capacity.");
        }

        if (waterLevelPidEnabled &&
            configuration.Operational.Feedwater.MaximumCommandMassFlowKgPerSecond <= 0)
        {
            errors.Add("Water level PID requires a positive feedwater-pump capacity.");
        }

        if (tdsPidEnabled &&
            configuration.AuxiliaryEquipment.BlowdownValveMaximumMassFlowKgPerSecond <= 0)
        {
            errors.Add("TDS PID requires a positive blowdown-valve capacity.");
        }

        return errors;
    }

    public async Task<WaitConditionResult> WaitForConditionAsync(
        string metric,
        WaitComparison comparison,
        double value,
        double? secondValue,
        int stableForMs,
        int timeoutMs,
        CancellationToken cancellationToken = default)
    {
        // A non-finite second value is also reported under the name of value.
        if (!double.IsFinite(value) || (secondValue.HasValue && !double.IsFinite(secondValue.Value)))
            throw new ArgumentOutOfRangeException(nameof(value), "Condition values must be finite.");
        if (comparison == WaitComparison.Between && secondValue is null)
            throw new ArgumentException("Between requires a second value.", nameof(secondValue));
        if (!SimulationMetricRegistry.TryGetMetric(metric, out var descriptor))
            throw new ArgumentException($"Unknown simulation metric '{metric}'. Use list_simulation_metrics to discover valid metric names.", nameof(metric));
        // Clamps the inputs rather than rejecting them: stable time to 0–300000 ms and timeout to
        // 100–600000 ms, so a timeout of 0 waits 100 ms.
        stableForMs = Math.Clamp(stableForMs, 0, 300_000);
        timeoutMs = Math.Clamp(timeoutMs, 100, 600_000);
        var started = DateTime.UtcNow;
        var deadline = started.AddMilliseconds(timeoutMs);
        DateTime? stableSince = null;
        // Seeds the snapshot so a timed-out result still carries one if the deadline passes before
        // the first poll.
        var snapshot = GetSnapshot(descriptor.RequiredSnapshotDetail);
        double? observed = null;
        while (DateTime.UtcNow < deadline)
        {
            cancellationToken.ThrowIfCancellationRequested();
            snapshot = GetSnapshot(descriptor.RequiredSnapshotDetail);
            // A metric that resolves to null counts as not meeting the condition and resets the
            // stability window.
            observed = SimulationMetricRegistry.Resolve(snapshot, descriptor.Name);
            if (observed is not null && Compare(observed.Value, comparison, value, secondValue))
            {
                // The window starts at the first matching poll and resets on any miss. With
                // stableForMs 250 and polls about 100 ms apart, matches at 0, 100, 200 and 300 ms
                // return at the 300 ms poll; stableForMs 0 returns at the first match.
                stableSince ??= DateTime.UtcNow;
                if ((DateTime.UtcNow - stableSince.Value).TotalMilliseconds >= stableForMs)
                    return CreateWaitResult(true, false, descriptor, observed, snapshot);
            }
            else stableSince = null;
            // The delay observes the token, so cancellation during the pause throws instead of
            // returning a result.
            await Task.Delay(100, cancellationToken).ConfigureAwait(false);
        }
        // On timeout the last observed value, possibly null, and its snapshot are reported.
        return CreateWaitResult(false, true, descriptor, observed, snapshot);
    }

    private async Task<CommandResult> SendAuthorizedAsync(string leaseId, EngineCommand command, CommandPrecondition? precondition, CancellationToken cancellationToken)
    {
        // Every send validates and renews the lease, so active command traffic keeps the lease
        // alive.
        if (!TryValidateLease(leaseId, out var failure)) return failure!;
        // Only start and resume are gated by the predicate; initialize, pause, stop, reset and all
        // other commands pass through.
        if ((command is StartSimulationCommand || command is ResumeSimulationCommand) && !CanEnterRunning())
            return CreateFailure("Simulation start was not authorized.", []);
        // Precondition fields left null impose no check. The lease id travels as the authority
        // token so the engine sees which lease issued the command.
        var envelope = EngineCommandEnvelope.Create(
            command,
            EngineCommandSource.Mcp,
            precondition?.ExpectedSnapshotSequence,
            precondition?.ExpectedConfigurationRevision,
            precondition?.ExpectedActuatorRevision,
            authorityToken: leaseId);
        var result = await _engine.SendCommandAsync(envelope, cancellationToken).ConfigureAwait(false);
        return MapResult(result);
    }
    private bool CanEnterRunning()
    {
        // A missing predicate allows running; a predicate that throws is treated as a denial.
        if (_canEnterRunning is null) return true;
        try { return _canEnterRunning(); } catch { return false; }
    }
    private (Sollania.Contracts.Snapshots.EngineSnapshot Snapshot, ZonalPlantConfiguration Configuration) ReadConsistentZonalConfiguration()
    {
        // Repeats until the configuration revision is unchanged across the configuration read, so
        // a replacement landing mid-read forces another attempt; the later snapshot is returned
        // with the configuration.
        while (true)
        {
            var before = _engine.GetSnapshot();
            var configuration = _engine.GetActiveZonalConfiguration();
            var after = _engine.GetSnapshot();
            if (before.ConfigurationRevision == after.ConfigurationRevision)
                return (after, configuration);
            Thread.Yield();
        }
    }
    private bool TryValidateLease(string leaseId, out CommandResult? failure)
    {
        // The lease manager supplies the failure message, which becomes the result's message with
        // no error entries.
        if (_leases.ValidateAndRenew(leaseId, out var message)) { failure = null; return true; }
        failure = CreateFailure(message!, []); return false;
    }
    /// <summary>
    /// Copies the engine's own result fields, so revisions and state reflect the moment the engine
    /// handled the command.
    /// </summary>
    private CommandResult MapResult(EngineCommandResult result) => new()
    {
        Success = result.Succeeded,
        Message = result.Message,
        Applied = result.AppliedProperties,
        Warnings = result.Warnings,
        Errors = result.Errors,
        State = MapLifecycle(result.Lifecycle),
        ConfigurationRevision = result.ConfigurationRevision,
        ActuatorRevision = result.ActuatorRevision,
        SnapshotSequence = result.SnapshotSequence
    };
    /// <summary>
    /// Results built locally take a fresh snapshot so callers still receive the current lifecycle
    /// state and revisions.
    /// </summary>
    private CommandResult CreateSuccess(string message, IReadOnlyList<string> applied)
    {
        var snapshot = _engine.GetSnapshot();
        return new CommandResult
        {
            Success = true, Message = message, Applied = applied,
            State = MapLifecycle(snapshot.Lifecycle),
            ConfigurationRevision = snapshot.ConfigurationRevision,
            ActuatorRevision = snapshot.ActuatorRevision,
            SnapshotSequence = snapshot.SnapshotSequence
        };
    }
    private CommandResult CreateFailure(string message, IReadOnlyList<string> errors)
    {
        var snapshot = _engine.GetSnapshot();
        return new CommandResult
        {
            Success = false, Message = message, Errors = errors,
            State = MapLifecycle(snapshot.Lifecycle),
            ConfigurationRevision = snapshot.ConfigurationRevision,
            ActuatorRevision = snapshot.ActuatorRevision,
            SnapshotSequence = snapshot.SnapshotSequence
        };
    }
    private static void Add(List<EngineActuatorValue> values, double? value, EngineActuatorId id)
    { if (value is not null) values.Add(new EngineActuatorValue(id, value.Value)); }
    private static void Add(List<EngineControlModeValue> values, bool? value, EngineControlModeId id)
    { if (value is not null) values.Add(new EngineControlModeValue(id, value.Value)); }
    /// <summary>
    /// NaN and infinity fail, and both bounds are inclusive; the R format prints the bounds exactly
    /// as stored.
    /// </summary>
    private static void ValidateRange(double? value, double minimum, double maximum, string name, List<string> errors)
    { if (value is not null && (!double.IsFinite(value.Value) || value.Value < minimum || value.Value > maximum)) errors.Add($"{name} must be finite and between {minimum:R} and {maximum:R}."); }
    /// <summary>
    /// Equal and NotEqual use exact double comparison. Between is inclusive and order-agnostic: 5
    /// and 2 accept anything from 2 to 5. An unrecognized comparison never matches, so the wait
    /// runs until timeout.
    /// </summary>
    private static bool Compare(double observed, WaitComparison comparison, double value, double? secondValue) => comparison switch
    {
        WaitComparison.LessThan => observed < value,
        WaitComparison.LessThanOrEqual => observed <= value,
        WaitComparison.GreaterThan => observed > value,
        WaitComparison.GreaterThanOrEqual => observed >= value,
        WaitComparison.Equal => observed == value,
        WaitComparison.NotEqual => observed != value,
        WaitComparison.Between => observed >= Math.Min(value, secondValue!.Value) && observed <= Math.Max(value, secondValue!.Value),
        _ => false
    };
    private static WaitConditionResult CreateWaitResult(bool satisfied, bool timedOut, SimulationMetricDescriptor descriptor, double? observed, SimulationSnapshot snapshot) => new()
    {
        Satisfied = satisfied,
        TimedOut = timedOut,
        Metric = descriptor.Name,
        ObservedValue = observed,
        Unit = descriptor.Unit,
        ValueKind = descriptor.ValueKind,
        SnapshotDetail = descriptor.RequiredSnapshotDetail,
        Snapshot = snapshot
    };

    /// <summary>
    /// Any engine state without a counterpart here is reported as Faulted.
    /// </summary>
    private static SimulationLifecycleState MapLifecycle(EngineLifecycleState value) => value switch
    {
        EngineLifecycleState.Stopped => SimulationLifecycleState.Stopped,
        EngineLifecycleState.Ready => SimulationLifecycleState.Ready,
        EngineLifecycleState.Running => SimulationLifecycleState.Running,
        EngineLifecycleState.Paused => SimulationLifecycleState.Paused,
        _ => SimulationLifecycleState.Faulted
    };
}
