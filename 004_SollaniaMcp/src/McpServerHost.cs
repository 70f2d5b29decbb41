/*
 * Runs an in-process MCP server over HTTP on the loopback interface and exposes the simulation
 * service to SollaniaMcpTools through dependency injection. StartAsync builds and starts a web
 * application, and StopAsync tears it down. Both run under one semaphore, and the _application
 * field alone records whether a server is live. Every start attempt and every stop raises
 * StatusChanged, and LastError holds the message of the last failed start.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ModelContextProtocol.AspNetCore;

namespace Sollania.Mcp;

public sealed class McpServerHost : IAsyncDisposable
{
    private readonly ISimulationControlService _simulation;
    private readonly SemaphoreSlim _lifecycleLock = new(1, 1);
    private WebApplication? _application;

    public McpServerHost(ISimulationControlService simulation, McpServerSettings? settings = null)
    {
        _simulation = simulation;
        Settings = settings ?? McpServerSettings.Load();
    }

    public McpServerSettings Settings { get; }
    public bool IsRunning => _application is not null;
    public string? LastError { get; private set; }
    public string Endpoint => Settings.Endpoint;
    public event EventHandler? StatusChanged;

    public async Task<bool> StartAsync(CancellationToken cancellationToken = default)
    {
        // Startup and shutdown must use one gate, otherwise a concurrent disable/enable
        // sequence can leave an orphaned Kestrel listener.
        await _lifecycleLock.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            // A second start while a server is running does nothing and reports success.
            if (_application is not null)
            {
                return true;
            }

            LastError = null;
            WebApplication? startingApplication = null;
            try
            {
                var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions
                {
                    ApplicationName = typeof(McpServerHost).Assembly.FullName,
                    Args = [],
                });
                // With every logging provider removed, startup failures surface only through
                // LastError.
                builder.Logging.ClearProviders();
                builder.WebHost.ConfigureKestrel(options => options.Listen(System.Net.IPAddress.Loopback, Settings.Port));
                builder.Services.AddSingleton(_simulation);
                // With Stateless turned off, the HTTP transport keeps per-client sessions between
                // requests.
                builder.Services.AddMcpServer().WithHttpTransport(options => options.Stateless = false).WithTools<SollaniaMcpTools>();
                startingApplication = builder.Build();
                startingApplication.MapGet("/health", () => Microsoft.AspNetCore.Http.Results.Ok(new
                {
                    product = "Sollania MCP",
                    status = "ready",
                    mode = "read-write",
                }));
                // This route matches the path in Settings.Endpoint.
                startingApplication.MapMcp("/mcp");
                await startingApplication.StartAsync(cancellationToken).ConfigureAwait(false);
                _application = startingApplication;
                // Ownership moves to _application here, so the catch block never disposes the
                // instance that is now live.
                startingApplication = null;
                StatusChanged?.Invoke(this, EventArgs.Empty);
                return true;
            }
            catch (Exception exception)
            {
                // A built application that was never recorded is disposed, so a failed start
                // leaves no half-started listener behind.
                if (startingApplication is not null)
                {
                    await startingApplication.DisposeAsync().ConfigureAwait(false);
                }

                LastError = exception.Message;
                StatusChanged?.Invoke(this, EventArgs.Empty);
                return false;
            }
        }
        finally
        {
            _lifecycleLock.Release();
        }

    }

    public async Task StopAsync(CancellationToken cancellationToken = default)
    {
        await _lifecycleLock.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            var application = _application;
            // The field is cleared before the awaits, so IsRunning reads false while shutdown is
            // still in progress.
            _application = null;
            // Control is revoked on every stop, even when no server was running.
            _simulation.RevokeControl();
            if (application is not null)
            {
                await application.StopAsync(cancellationToken).ConfigureAwait(false);
                await application.DisposeAsync().ConfigureAwait(false);
            }

            StatusChanged?.Invoke(this, EventArgs.Empty);
        }
        finally
        {
            _lifecycleLock.Release();
        }
    }

    public void SaveSettings() => Settings.Save();

    public async ValueTask DisposeAsync()
    {
        // The semaphore is disposed only after StopAsync has released it.
        await StopAsync().ConfigureAwait(false);
        _lifecycleLock.Dispose();
    }
}
