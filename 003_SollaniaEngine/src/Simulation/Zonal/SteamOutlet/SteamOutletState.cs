namespace Sollania.Engine.Simulation.Zonal.SteamOutlet;

/// <summary>
/// Factory-sink boundary state carried between macro-steps.
/// </summary>
public sealed record SteamOutletState
{
    internal SteamOutletState(double effectiveProcessValveOpening, HeaderThermodynamicState header)
    {
        // The opening is stored as given with no clamping here. Relaxation in later steps starts
        // from this value.
        EffectiveProcessValveOpening = effectiveProcessValveOpening;
        Header = header;
    }

    /// <summary>Relaxed process-valve opening currently applied to the flow.</summary>
    public double EffectiveProcessValveOpening { get; }

    /// <summary>Persistent header thermodynamic state.</summary>
    public HeaderThermodynamicState Header { get; }

    /// <summary>
    /// Creates a factory-sink state before the physical header has filled with steam.
    /// </summary>
    public static SteamOutletState CreateInitial(SteamOutletParameters parameters)
    {
        // The check fails fast on a null parameters object, before the header resolver is called.
        ArgumentNullException.ThrowIfNull(parameters);

        // A cold start begins at the minimum opening rather than zero. Later relaxation therefore
        // moves from a valid opening, with the header at an atmospheric initial state.
        return new SteamOutletState(
            effectiveProcessValveOpening: parameters.MinimumOpening,
            header: HeaderAirWaterStateResolver.CreateAtmosphericInitial(parameters));
    }
}
