namespace Sollania.Engine.Simulation.Zonal.Radiation;

/// <summary>
/// Reports the computed radiative exchange, preserving signs per destination.
/// A negative power means the gas receives heat from that destination.
/// </summary>
/// <param name="EffectiveGasRadiativeTemperatureKelvin">
/// Effective gas temperature derived from the mean of the inlet and outlet temperature
/// fourth powers.
/// </param>
/// <param name="Waterwalls">Exchange for the waterwalls destination.</param>
/// <param name="Envelope">Exchange for the envelope destination.</param>
internal sealed record NetRadiativeExchangeResult(
    double EffectiveGasRadiativeTemperatureKelvin,
    NetRadiativeDestinationResult Waterwalls,
    NetRadiativeDestinationResult Envelope)
{
    /// <summary>
    /// Gets the net power from gas to both destinations.
    /// </summary>
    public double TotalNetPowerFromGasKw => Waterwalls.NetPowerFromGasKw + Envelope.NetPowerFromGasKw;

    /// <summary>
    /// Gets the total absorbed power on destination sides across both destinations.
    /// </summary>
    public double TotalAbsorbedFromGasPowerKw =>
        Waterwalls.AbsorbedFromGasPowerKw + Envelope.AbsorbedFromGasPowerKw;

    /// <summary>
    /// Gets the total returned power on destination sides across both destinations.
    /// </summary>
    public double TotalReturnedToGasPowerKw =>
        Waterwalls.ReturnedToGasPowerKw + Envelope.ReturnedToGasPowerKw;
}
