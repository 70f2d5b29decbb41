namespace Sollania.Engine.Hosting.RemotePlant;

/// <summary>
/// Records whether boundary pressure came from local configuration or from a headless remote
/// session.
/// </summary>
public enum FactoryBoundaryPressureAuthority
{
    StandaloneConfigured,
    HeadlessRemote,
}

public interface IFactoryBoundaryPressureProvider
{
    /// <summary>
    /// Implementations return the boundary pressure condition for one request.
    /// </summary>
    FactoryBoundaryPressureCondition Resolve(
        FactoryBoundaryPressureRequest request);
}

/// <summary>
/// Stale follows Active when the remote session is no longer current.
/// </summary>
public enum RemotePlantSessionPhase
{
    Standalone,
    Active,
    Stale,
}
