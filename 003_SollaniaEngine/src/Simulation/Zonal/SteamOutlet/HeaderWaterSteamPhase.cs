namespace Sollania.Engine.Simulation.Zonal.SteamOutlet;

/// <summary>
/// Header water/steam phase retained by the result.
/// </summary>
public enum HeaderWaterSteamPhase
{
    /// <summary>
    /// Phases range from pure air through air and steam mixtures to superheated vapor.
    /// </summary>
    AtmosphericAir,
    AirSteamMixture,
    AirSteamCondensate,
    SaturatedMixture,
    SaturatedVapor,
    SuperheatedVapor,
}
