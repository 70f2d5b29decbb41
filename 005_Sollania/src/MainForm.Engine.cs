/*
 * Lazily creates and starts one simulation engine host on first use, then routes UI commands and
 * state reads through it, falling back to the startup configurations and a placeholder Ready
 * snapshot while no host exists. Commands pass through SendUiCommandAsync, which first awaits host
 * creation, wraps the command in a UI-sourced envelope with optional revision checks and awaits
 * the host's result. Snapshot capture, fault logging and alarm presentation read host state, and
 * fields remember the last fault and flameout sequence so each is reported once. Status messages
 * are applied on the UI thread and, unless persistent, cleared by a one-shot timer after ten
 * seconds.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Sollania.Engine.Hosting;
using Sollania.Engine.Hosting.RemotePlant;
using Sollania.Contracts.Commands;
using Sollania.Contracts.Lifecycle;
using Sollania.Contracts.Snapshots;
using Sollania.Contracts.Zonal;
using Sollania.Mcp;

namespace Sollania
{
    public partial class MainForm : Form
    {
        private async Task EnsureSimulationEngineAsync(CancellationToken cancellationToken)
        {
            // Fast path without taking the gate once the host has been published.
            if (_simulationEngineHost is not null)
            {
                return;
            }

            await _engineCompositionGate.WaitAsync(cancellationToken).ConfigureAwait(true);
            try
            {
                // Checked again under the gate because another caller may have created the host
                // while this one was waiting.
                if (_simulationEngineHost is not null)
                {
                    return;
                }

                // The engine is built with no plant, and the host has remote plant hosting
                // disabled.
                var engine = new SimulationEngine(
                    plant: null,
                    fixedStepSeconds: simDt,
                    initialZonalConfiguration: _startupZonalConfiguration);

                var host = new SimulationEngineHost(
                    options: new SimulationEngineHostOptions
                    {
                        FixedStepSeconds = simDt,
                        RemotePlant = new RemotePlantHostOptions
                        {
                            Enabled = false,
                        },
                    },
                    engine: engine);

                try
                {
                    // The field is assigned only after a successful start, so a failed or
                    // cancelled start leaves it null and the next call tries again.
                    await host.StartHostAsync(cancellationToken).ConfigureAwait(true);
                    _simulationEngineHost = host;
                }
                catch
                {
                    // The unpublished host is disposed before the exception is rethrown.
                    await host.DisposeAsync().ConfigureAwait(true);
                    throw;
                }
            }
            finally
            {
                // Released in finally so a failed start does not block later callers; a cancelled
                // WaitAsync throws before the try and never reaches this.
                _engineCompositionGate.Release();
            }
        }

        private async ValueTask<EngineCommandResult> SendUiCommandAsync(
            EngineCommand command,
            CancellationToken cancellationToken = default,
            long? expectedConfigurationRevision = null,
            long? expectedActuatorRevision = null)
        {
            // Every UI command may be the one that creates the engine.
            await EnsureSimulationEngineAsync(cancellationToken).ConfigureAwait(true);

            // UI commands never check the snapshot sequence; only the revisions supplied by the
            // caller go into the envelope.
            var envelope = EngineCommandEnvelope.Create(
                command,
                source: EngineCommandSource.Ui,
                expectedSnapshotSequence: null,
                expectedConfigurationRevision: expectedConfigurationRevision,
                expectedActuatorRevision: expectedActuatorRevision);

            // EnsureSimulationEngineAsync returns normally only after the field has been set.
            return await _simulationEngineHost!
                .SendCommandAsync(envelope, cancellationToken)
                .ConfigureAwait(true);
        }

        /// <summary>
        /// Before the engine exists, this returns a placeholder snapshot in the Ready state
        /// with the configured step size.
        /// </summary>
        private EngineSnapshot GetEngineSnapshot()
        {
            return _simulationEngineHost?.GetSnapshot() ?? new EngineSnapshot
            {
                FixedStepSeconds = simDt,
                Lifecycle = EngineLifecycleState.Ready,
            };
        }

        private Configuration GetActiveConfigurationCopy()
        {
            // The startup configuration is cloned so callers cannot alter it through the returned
            // object.
            return _simulationEngineHost?.GetActiveConfigurationCopy()
                ?? _startupConfiguration.Clone();
        }

        private ZonalPlantConfiguration GetActiveZonalConfiguration()
        {
            // Unlike the full configuration, the startup zonal configuration is returned as is,
            // not copied.
            return _simulationEngineHost?.GetActiveZonalConfiguration()
                ?? _startupZonalConfiguration;
        }

        private async Task<ZonalConfigurationEditorOperationResult> ValidateZonalConfigurationFromEditorAsync(
            ZonalPlantConfiguration candidate,
            long expectedConfigurationRevision,
            CancellationToken cancellationToken)
        {
            // The editor's revision travels with the validation request so the result is tied to
            // the configuration it was edited from.
            var result = await SendUiCommandAsync(
                    new ValidateZonalConfigurationCommand(candidate),
                    cancellationToken,
                    expectedConfigurationRevision: expectedConfigurationRevision)
                .ConfigureAwait(true);

            return ToEditorResult(result);
        }

        private static ZonalConfigurationEditorOperationResult ToEditorResult(EngineCommandResult result)
        {
            // Errors take precedence over the message: errors "A" and "B" give "A" and "B" on
            // separate lines, while an empty error list gives result.Message.
            string message = result.Errors.IsEmpty
                ? result.Message
                : string.Join(Environment.NewLine, result.Errors);

            return new ZonalConfigurationEditorOperationResult
            {
                Success = result.Succeeded,
                Message = message,
                ConfigurationRevision = result.ConfigurationRevision,
            };
        }

        private SimulationSnapshot CapturePublicSnapshot(
            out ZonalPlantConfiguration zonalConfiguration)
        {
            // Without a host, a compact projection of the placeholder snapshot is paired with the
            // startup zonal configuration.
            if (_simulationEngineHost is null)
            {
                zonalConfiguration = _startupZonalConfiguration;
                return McpSnapshotAdapter.Project(
                    GetEngineSnapshot(),
                    SnapshotDetail.Compact,
                    DateTime.UtcNow);
            }

            // The zonal configuration is read between two snapshots and accepted only if the
            // configuration revision did not change across them, so it matches the returned
            // snapshot; before revision 4 and after revision 5 means a change happened mid-read
            // and the loop retries.
            while (true)
            {
                var beforeSnapshot = _simulationEngineHost.GetSnapshot();
                var capturedZonalConfiguration = _simulationEngineHost.GetActiveZonalConfiguration();
                var afterSnapshot = _simulationEngineHost.GetSnapshot();

                if (beforeSnapshot.ConfigurationRevision != afterSnapshot.ConfigurationRevision)
                {
                    // Yields so a concurrent configuration change can finish before the next
                    // attempt.
                    Thread.Yield();
                    continue;
                }

                zonalConfiguration = capturedZonalConfiguration;
                return McpSnapshotAdapter.Project(
                    afterSnapshot,
                    SnapshotDetail.Full,
                    DateTime.UtcNow);
            }
        }

        /// <summary>
        /// Writes at most one log per distinct fault and returns a status line describing the
        /// outcome.
        /// </summary>
        private string? EnsureFaultLog(EngineSnapshot engineSnapshot)
        {
            var fault = engineSnapshot.Fault
                ?? throw new ArgumentException("A faulted engine snapshot must contain fault detail.", nameof(engineSnapshot));

            // The R format keeps the full double value in the text, so two faults differing only
            // slightly in time get different identities.
            string identity = $"{fault.StepIndex}|{fault.SimulationTimeSeconds:R}|{fault.Type}|{fault.Message}";

            if (string.Equals(identity, _lastFaultLogIdentity, StringComparison.Ordinal))
            {
                return _lastFaultLogStatus ?? string.Empty;
            }

            // Recorded before writing, so a failed write is not retried for the same fault; later
            // calls return the failure text instead.
            _lastFaultLogIdentity = identity;

            try
            {
                var publicSnapshot = CapturePublicSnapshot(out var zonalConfiguration);
                string path = EngineFaultFileLogger.Write(
                    AppContext.BaseDirectory,
                    fault,
                    publicSnapshot,
                    GetActiveConfigurationCopy(),
                    zonalConfiguration);

                _lastFaultLogStatus = "Fault log: " + Path.GetFileName(path);
            }
            catch (Exception ex)
            {
                // Write failures become status text rather than propagating to the refresh path.
                _lastFaultLogStatus = "Fault log could not be written: " + ex.Message;
            }

            return _lastFaultLogStatus;
        }

        private void RefreshFlameoutAlarm(EngineSnapshot snapshot)
        {
            var alarms = snapshot.AlarmsAndInterlocks;
            // Sequence zero with no active flameout means the alarm is clear, so the presented
            // sequence and warning are reset.
            if (alarms.FlameoutSequence == 0L && !alarms.Flameout)
            {
                _presentedFlameoutSequence = 0L;
                FlameoutAlarm.ResetWarning();
            }
            else if (alarms.FlameoutSequence != _presentedFlameoutSequence)
            {
                _presentedFlameoutSequence = alarms.FlameoutSequence;
                FlameoutAlarm.Trigger(true);
                SetStatusStrip("FLAMEOUT: " + alarms.FlameoutDiagnostic, persistent: true);
            }

            // Shown only on the change from not paused to paused, not on every refresh while
            // paused.
            if (alarms.AirGasRecoveryPaused && !_presentedAirGasRecoveryPause)
            {
                SetStatusStrip(
                    "Air/gas recovery paused: set SPD OFF for fan speeds and/or Air-Fuel CTR OFF for dampers, correct air controls and resume. "
                        + alarms.FlameoutDiagnostic,
                    persistent: true);
            }

            // Stored on every call so the next refresh can detect the next transition.
            _presentedAirGasRecoveryPause = alarms.AirGasRecoveryPaused;
        }

        private void SetStatusStrip(string msg, bool persistent = false)
        {
            // Re-posts itself to the UI thread when called from another thread.
            if (InvokeRequired)
            {
                BeginInvoke(new Action<string, bool>(SetStatusStrip), msg, persistent);
                return;
            }

            StatusLabel.Text = msg;

            // The previous countdown is dropped so it does not apply to the new message.
            statusTimer?.Dispose();
            statusTimer = null;

            if (!persistent)
            {
                // One-shot timer: fires once after 10000 ms with no period; its callback runs off
                // the UI thread, so it posts the clear back to the form, and only while the form
                // is undisposed and has a handle.
                statusTimer = new System.Threading.Timer(_ =>
                {
                    try
                    {
                        if (!IsDisposed && IsHandleCreated)
                        {
                            BeginInvoke(new Action(ClearStatusLabel));
                        }
                    }
                    catch { }
                }, null, 10000, Timeout.Infinite);
            }
        }

        private void ClearStatusLabel()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action(ClearStatusLabel));
                return;
            }

            // Also disposes the timer when the label is cleared directly.
            statusTimer?.Dispose();
            statusTimer = null;
            StatusLabel.Text = string.Empty;
        }
    }
}
