/*
 * Computes the net gray-body radiative power from a gas to two surfaces, the waterwalls and the
 * envelope. Evaluate checks that all temperatures are positive and both areas non-negative, then
 * computes the mean of the inlet and outlet fourth powers once. That mean goes to
 * CreateDestination for each surface, and its fourth root is reported as the effective gas
 * temperature.
 */
namespace Sollania.Engine.Simulation.Zonal.Radiation;

/// <summary>
/// Computes the net gray-body Stefan-Boltzmann exchange between the gas and the
/// waterwall and envelope surfaces, per destination from (T_gas^4 - T_surface^4).
/// </summary>
internal sealed class GrayNetRadiativeExchange : INetRadiativeExchangeModel
{
    /// <summary>
    /// Gets the Stefan-Boltzmann constant in kW/(m^2 K^4).
    /// </summary>
    public const double StefanBoltzmannKwPerSquareMetreKelvinFourth = 5.670374419e-11;

    /// <inheritdoc />
    public NetRadiativeExchangeResult Evaluate(NetRadiativeExchangeInput input)
    {
        ArgumentNullException.ThrowIfNull(input);
        RequirePositiveFinite(input.GasInTemperatureKelvin, nameof(input.GasInTemperatureKelvin));
        RequirePositiveFinite(input.GasOutTemperatureKelvin, nameof(input.GasOutTemperatureKelvin));
        RequirePositiveFinite(input.WaterwallsSurfaceTemperatureKelvin, nameof(input.WaterwallsSurfaceTemperatureKelvin));
        RequirePositiveFinite(input.EnvelopeSurfaceTemperatureKelvin, nameof(input.EnvelopeSurfaceTemperatureKelvin));
        // Areas may be zero, which gives zero net power for that destination rather than an error.
        RequireNonNegativeFinite(input.WaterwallsEffectiveExchangeAreaSquareMetres, nameof(input.WaterwallsEffectiveExchangeAreaSquareMetres));
        RequireNonNegativeFinite(input.EnvelopeEffectiveExchangeAreaSquareMetres, nameof(input.EnvelopeEffectiveExchangeAreaSquareMetres));

        // Mean of the inlet and outlet fourth powers:
        // T_gas = sqrt[ sqrt{0.5 (T_in^4 + T_out^4)} ].
        double meanFourthPower =
            0.5 * (FourthPower(input.GasInTemperatureKelvin) + FourthPower(input.GasOutTemperatureKelvin));
        // The fourth root weights the hotter end. For example, with 1200 K in and 800 K out, the
        // fourth powers average to about 1.2416e12 and the root is about 1055.6 K, not the
        // arithmetic 1000 K.
        double effectiveGasTemperatureKelvin = Math.Sqrt(Math.Sqrt(meanFourthPower));
        NetRadiativeDestinationResult waterwalls =
            CreateDestination(
                input.WaterwallsEffectiveExchangeAreaSquareMetres,
                input.WaterwallsSurfaceTemperatureKelvin,
                meanFourthPower);
        NetRadiativeDestinationResult envelope =
            CreateDestination(
                input.EnvelopeEffectiveExchangeAreaSquareMetres,
                input.EnvelopeSurfaceTemperatureKelvin,
                meanFourthPower);

        return new NetRadiativeExchangeResult(
            effectiveGasTemperatureKelvin,
            waterwalls,
            envelope);
    }

    private static NetRadiativeDestinationResult CreateDestination(
        double areaSquareMetres,
        double surfaceTemperatureKelvin,
        double gasFourthPower)
    {
        // The sign follows the fourth-power difference: positive when the gas is hotter than the
        // surface, negative when the surface returns heat to the gas.
        double netPowerFromGasKw =
            StefanBoltzmannKwPerSquareMetreKelvinFourth
            * areaSquareMetres
            * (gasFourthPower - FourthPower(surfaceTemperatureKelvin));

        // The inputs are finite, but fourth powers of very large temperatures can overflow to
        // infinity, so a non-finite product raises an exception here instead of being returned.
        if (!double.IsFinite(netPowerFromGasKw))
        {
            throw new InvalidOperationException("The net radiative exchange must remain finite.");
        }

        return new NetRadiativeDestinationResult(
            areaSquareMetres,
            surfaceTemperatureKelvin,
            netPowerFromGasKw);
    }

    /// <summary>
    /// Squaring twice takes two multiplications, and the result is never negative.
    /// </summary>
    private static double FourthPower(double temperatureKelvin)
    {
        double temperatureSquared = temperatureKelvin * temperatureKelvin;
        return temperatureSquared * temperatureSquared;
    }

    private static void RequirePositiveFinite(double value, string parameterName)
    {
        if (!double.IsFinite(value) || value <= 0d)
        {
            throw new ArgumentOutOfRangeException(parameterName, value, "Value must be finite and greater than zero.");
        }
    }

    private static void RequireNonNegativeFinite(double value, string parameterName)
    {
        if (!double.IsFinite(value) || value < 0d)
        {
            throw new ArgumentOutOfRangeException(parameterName, value, "Value must be finite and non-negative.");
        }
    }
}
