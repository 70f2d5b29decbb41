namespace Sollania.Engine.Simulation.Zonal.SteamOutlet;

/// <summary>
/// Explicit admissibility cause retained with a process-user steam result.
/// </summary>
public enum ProcessSteamFlowRegime
{
    /// <summary>
    /// Members mirror SafetySteamFlowRegime one for one, so keep both enums in step.
    /// </summary>
    Closed,
    NoPressureDrop,
    Choked,
    Subchoked,
}
