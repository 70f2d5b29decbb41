namespace Sollania.Engine.Simulation.Zonal.Recovery;

/// <summary>
/// Previous-interval recovery heat to be combined into the next boiler mass/energy balance.
/// </summary>
/// <param name="FeedwaterEnergyKj">
/// Non-negative feedwater heat absorbed, in kJ during the previous interval.
/// </param>
/// <param name="CombustionAirEnergyKj">
/// Non-negative combustion-air heat absorbed, in kJ during the previous interval.
/// </param>
public readonly record struct RecoveryFeedbackState(
    double FeedwaterEnergyKj,
    double CombustionAirEnergyKj)
{
    /// <summary>Gets zero feedback for the first interval or an idle boiler.</summary>
    public static RecoveryFeedbackState Empty => new(0d, 0d);
}
