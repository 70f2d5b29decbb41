namespace Sollania.Contracts.Hosting;

/// <summary>
/// Host lifecycle and integration surface.
/// </summary>
public interface ISimulationEngineHost : IAsyncDisposable
{
    bool IsAvailable { get; }

    /// <summary>
    /// Completes when the host has finished running; pair it with StopHostAsync for an orderly
    /// shutdown.
    /// </summary>
    Task Completion { get; }

    Task StartHostAsync(CancellationToken cancellationToken = default);

    Task StopHostAsync(CancellationToken cancellationToken = default);
}
