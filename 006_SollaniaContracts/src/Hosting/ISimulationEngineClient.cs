/*
 * Lets callers read the current snapshot and the active configurations, and submit enveloped
 * commands, each answered asynchronously with a per-command result.
 */
using Sollania.Contracts.Commands;
using Sollania.Contracts.Snapshots;
using Sollania.Contracts.Zonal;

namespace Sollania.Contracts.Hosting;

/// <summary>
/// UI/MCP command-admission surface.
/// </summary>
public interface ISimulationEngineClient
{
    EngineSnapshot GetSnapshot();

    Configuration GetActiveConfigurationCopy();

    ZonalPlantConfiguration GetActiveZonalConfiguration();

    ValueTask<EngineCommandResult> SendCommandAsync(
        EngineCommandEnvelope envelope,
        CancellationToken cancellationToken = default);
}
