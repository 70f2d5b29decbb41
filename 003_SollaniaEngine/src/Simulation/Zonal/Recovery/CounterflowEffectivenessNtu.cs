/*
 * Computes counterflow heat-exchanger effectiveness from conductance and the two heat-capacity
 * rates, using the effectiveness-NTU relation. It also computes the resulting ideal transfer power
 * as effectiveness × smaller capacity rate × the inlet temperature difference, with the difference
 * floored at zero. When the capacity rates are nearly equal, the general formula turns into 0/0,
 * so its limiting form is used instead. Results that are not finite raise exceptions, and
 * effectiveness is clamped to [0, 1].
 */
namespace Sollania.Engine.Simulation.Zonal.Recovery;

public static class CounterflowEffectivenessNtu
{
    /// <summary>
    /// Within this distance of a capacity ratio of 1, the exponential form loses precision, so the
    /// equal-rate formula is used instead.
    /// </summary>
    private const double EqualCapacityRatioTolerance = 1.0e-8;

    public static double CalculateEffectiveness(
        double conductanceKwPerKelvin,
        double hotHeatCapacityRateKwPerKelvin,
        double coldHeatCapacityRateKwPerKelvin)
    {
        RequireNonNegativeFinite(conductanceKwPerKelvin, nameof(conductanceKwPerKelvin));
        RequireNonNegativeFinite(hotHeatCapacityRateKwPerKelvin, nameof(hotHeatCapacityRateKwPerKelvin));
        RequireNonNegativeFinite(coldHeatCapacityRateKwPerKelvin, nameof(coldHeatCapacityRateKwPerKelvin));

        // Zero conductance or a zero capacity rate on either side means no exchange is possible.
        // Returning here also avoids dividing by a zero minimum rate.
        if (conductanceKwPerKelvin == 0d ||
            hotHeatCapacityRateKwPerKelvin == 0d ||
            coldHeatCapacityRateKwPerKelvin == 0d)
        {
            return 0d;
        }

        double minimumCapacityRate = Math.Min(
            hotHeatCapacityRateKwPerKelvin,
            coldHeatCapacityRateKwPerKelvin);

        double maximumCapacityRate = Math.Max(
            hotHeatCapacityRateKwPerKelvin,
            coldHeatCapacityRateKwPerKelvin);

        double capacityRateRatio =
            minimumCapacityRate / maximumCapacityRate;

        // For example, a conductance of 4 kW/K and a smaller rate of 2 kW/K give NTU = 2.
        double ntu =
            conductanceKwPerKelvin / minimumCapacityRate;

        double effectiveness;

        // With equal rates, effectiveness is NTU / (1 + NTU), so NTU 2 gives 0.667. If NTU
        // overflows to infinity, the limit 1 is used instead of ∞/∞.
        if (Math.Abs(1d - capacityRateRatio) <=
            EqualCapacityRatioTolerance)
        {
            effectiveness =
                double.IsPositiveInfinity(ntu)
                    ? 1d
                    : ntu / (1d + ntu);
        }
        else
        {
            // With a capacity ratio of 0.5 and NTU 2, exp(−1) = 0.368, so effectiveness = 0.632 /
            // (1 − 0.184) = 0.775.
            double exponential =
                Math.Exp(-ntu * (1d - capacityRateRatio));

            effectiveness =
                (1d - exponential) /
                (1d - capacityRateRatio * exponential);
        }

        if (!double.IsFinite(effectiveness))
        {
            throw new InvalidOperationException(
                "Counterflow effectiveness must remain finite.");
        }

        // Clamping catches rounding that lands just outside the physical range.
        return Math.Clamp(effectiveness, 0d, 1d);
    }

    public static double CalculateIdealTransferPowerKw(
        double conductanceKwPerKelvin,
        double hotHeatCapacityRateKwPerKelvin,
        double coldHeatCapacityRateKwPerKelvin,
        double hotInletTemperatureKelvin,
        double coldInletTemperatureKelvin)
    {
        // Only the temperatures are checked here. The rates and conductance are checked by
        // CalculateEffectiveness.
        RequirePositiveFinite(
            hotInletTemperatureKelvin,
            nameof(hotInletTemperatureKelvin));

        RequirePositiveFinite(
            coldInletTemperatureKelvin,
            nameof(coldInletTemperatureKelvin));

        double effectiveness = CalculateEffectiveness(
            conductanceKwPerKelvin,
            hotHeatCapacityRateKwPerKelvin,
            coldHeatCapacityRateKwPerKelvin);

        double minimumCapacityRate = Math.Min(
            hotHeatCapacityRateKwPerKelvin,
            coldHeatCapacityRateKwPerKelvin);

        // No heat moves when the cold inlet is as hot as the hot inlet or hotter. For example,
        // 0.775 × 2 kW/K × 400 K = 620 kW.
        double idealTransferPower =
            effectiveness *
            minimumCapacityRate *
            Math.Max(
                0d,
                hotInletTemperatureKelvin -
                coldInletTemperatureKelvin);

        if (!double.IsFinite(idealTransferPower))
        {
            throw new InvalidOperationException(
                "Ideal transfer power must remain finite.");
        }

        return idealTransferPower;
    }

    private static void RequireNonNegativeFinite(
        double value,
        string parameterName)
    {
        if (!double.IsFinite(value) || value < 0d)
        {
            throw new ArgumentOutOfRangeException(
                parameterName,
                value,
                "Value must be finite and non-negative.");
        }
    }

    private static void RequirePositiveFinite(
        double value,
        string parameterName)
    {
        if (!double.IsFinite(value) || value <= 0d)
        {
            throw new ArgumentOutOfRangeException(
                parameterName,
                value,
                "Value must be finite and greater than zero.");
        }
    }
}
