namespace Sollania.Engine.Simulation.Zonal.Safety;

/// <summary>Explicit regime retained with a no-hunting relief result.</summary>
public enum SafetySteamFlowRegime
{
    /// <summary>
    /// Closed and NoPressureDrop mean no flow; Choked and Subchoked name the flow regime once flow
    /// exists.
    /// </summary>
    Closed,
    NoPressureDrop,
    Choked,
    Subchoked,
}
