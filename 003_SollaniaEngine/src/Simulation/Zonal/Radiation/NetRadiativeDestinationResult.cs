namespace Sollania.Engine.Simulation.Zonal.Radiation;

/// <summary>
/// Net linearized radiation for one spatial destination exposed to a homogeneous gas volume.
/// </summary>
/// <param name="EffectiveExchangeAreaSquareMetres">
/// Local effective gas-to-surface exchange area in m².
/// </param>
/// <param name="SurfaceTemperatureKelvin">
/// Local receiving-surface temperature in K.
/// </param>
/// <param name="RequestedNetPowerFromGasKw">
/// Attempted net gas power in kW before any limit is applied.
/// Positive values leave the gas and negative values return heat to the gas.
/// </param>
/// <param name="NetPowerFromGasKw">
/// Admitted net gas power in kW.
/// </param>
internal sealed record NetRadiativeDestinationResult(
    double EffectiveExchangeAreaSquareMetres,
    double SurfaceTemperatureKelvin,
    double RequestedNetPowerFromGasKw,
    double NetPowerFromGasKw)
{
    /// <summary>
    /// A result built without a separate request is treated as unlimited: requested and admitted
    /// power are the same, so IsAvailabilityLimited is false.
    /// </summary>
    public NetRadiativeDestinationResult(
        double effectiveExchangeAreaSquareMetres,
        double surfaceTemperatureKelvin,
        double netPowerFromGasKw)
        : this(
            effectiveExchangeAreaSquareMetres,
            surfaceTemperatureKelvin,
            netPowerFromGasKw,
            netPowerFromGasKw)
    {
    }

    /// <summary>
    /// Only heat leaving the gas counts here; a negative net value gives zero.
    /// </summary>
    public double AbsorbedFromGasPowerKw => Math.Max(NetPowerFromGasKw, 0d);

    /// <summary>
    /// The mirror of the absorbed power: -12 kW net gives 12 kW returned and 0 kW absorbed.
    /// </summary>
    public double ReturnedToGasPowerKw => Math.Max(-NetPowerFromGasKw, 0d);

    /// <summary>
    /// Exact equality is tested, so any change made by a limit, however small, reports the result
    /// as limited.
    /// </summary>
    public bool IsAvailabilityLimited =>
        RequestedNetPowerFromGasKw != NetPowerFromGasKw;
}
