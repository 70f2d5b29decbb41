/*
 * Declares an asynchronous, cancellable save of a complete zonal plant configuration.
 */
using Sollania.Contracts.Zonal;

namespace Sollania.Mcp;

public interface ISimulationConfigurationPersistence
{
    Task SaveAsync(ZonalPlantConfiguration configuration, CancellationToken cancellationToken = default);
}
