namespace Sollania.Engine.Simulation.Zonal.Radiation;

/// <summary>
/// Carries the gas state and current wall temperatures for the net radiative exchange.
/// </summary>
/// <param name="GasInTemperatureKelvin">
/// Gas temperature at the inlet, in kelvin.
/// </param>
/// <param name="GasOutTemperatureKelvin">
/// Gas temperature at the outlet, in kelvin.
/// </param>
/// <param name="WaterwallsSurfaceTemperatureKelvin">
/// Waterwall surface temperature, in kelvin.
/// </param>
/// <param name="EnvelopeSurfaceTemperatureKelvin">
/// Envelope surface temperature, in kelvin.
/// </param>
/// <param name="WaterwallsEffectiveExchangeAreaSquareMetres">
/// Effective waterwall exchange area, in square metres.
/// </param>
/// <param name="EnvelopeEffectiveExchangeAreaSquareMetres">
/// Effective envelope exchange area, in square metres.
/// </param>
internal sealed record NetRadiativeExchangeInput(
    double GasInTemperatureKelvin,
    double GasOutTemperatureKelvin,
    double WaterwallsSurfaceTemperatureKelvin,
    double EnvelopeSurfaceTemperatureKelvin,
    double WaterwallsEffectiveExchangeAreaSquareMetres,
    double EnvelopeEffectiveExchangeAreaSquareMetres);
