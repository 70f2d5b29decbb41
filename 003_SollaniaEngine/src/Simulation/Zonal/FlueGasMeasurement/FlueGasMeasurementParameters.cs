/*
 * Holds the validated settings for the flue-gas measurement model: reference pressure and
 * temperature for normal volumes, oxygen setpoints per fuel, analyzer filter and delay, and the PI
 * trim gains and limits. The constructor checks every value before storing it. Any existing
 * instance therefore has positive reference conditions, setpoint fractions from zero to one,
 * non-negative timing and gains, and ordered minimum/maximum pairs. FromConfiguration maps a zone
 * configuration onto the constructor. The two selection methods turn a fuel kind and moisture, or
 * two fuels weighted by released power, into an oxygen setpoint fraction.
 */
using System;
using Sollania.Engine.Simulation.Zonal.Streams;
using Sollania.Contracts.Zonal;

namespace Sollania.Engine.Simulation.Zonal.FlueGasMeasurement;

/// <summary>
/// Measurement reference conditions, deterministic analyzer delay, and bounded
/// PI oxygen-trim gains.
/// </summary>
public sealed record FlueGasMeasurementParameters
{
    public FlueGasMeasurementParameters(
        double normalPressureKpaAbsolute,
        double normalTemperatureKelvin,
        double naturalGasOxygenSetpointFraction,
        double biomassMinimumOxygenSetpointFraction,
        double biomassMaximumOxygenSetpointFraction,
        double analyzerFilterTimeConstantSeconds,
        double analyzerMeasurementDelaySeconds,
        double oxygenTrimProportionalGain,
        double oxygenTrimIntegralGainPerSecond,
        double oxygenTrimMinimum,
        double oxygenTrimMaximum)
    {
        // Reference pressure and temperature must be positive because normal volumes divide by the
        // pressure and scale with the temperature.
        RequirePositive(normalPressureKpaAbsolute, nameof(normalPressureKpaAbsolute));
        RequirePositive(normalTemperatureKelvin, nameof(normalTemperatureKelvin));
        RequireFraction(
            naturalGasOxygenSetpointFraction,
            nameof(naturalGasOxygenSetpointFraction));
        RequireFraction(
            biomassMinimumOxygenSetpointFraction,
            nameof(biomassMinimumOxygenSetpointFraction));
        RequireFraction(
            biomassMaximumOxygenSetpointFraction,
            nameof(biomassMaximumOxygenSetpointFraction));
        // A zero filter time constant is allowed and means samples pass through unfiltered. A zero
        // delay makes the measured value equal the latest filtered one.
        RequireNonNegative(
            analyzerFilterTimeConstantSeconds,
            nameof(analyzerFilterTimeConstantSeconds));
        RequireNonNegative(
            analyzerMeasurementDelaySeconds,
            nameof(analyzerMeasurementDelaySeconds));
        RequireNonNegative(oxygenTrimProportionalGain, nameof(oxygenTrimProportionalGain));
        RequireNonNegative(
            oxygenTrimIntegralGainPerSecond,
            nameof(oxygenTrimIntegralGainPerSecond));
        // Trim limits need only be finite, not positive; the trim is added to the base lambda, so
        // a negative minimum lets it lower lambda.
        RequireFinite(oxygenTrimMinimum, nameof(oxygenTrimMinimum));
        RequireFinite(oxygenTrimMaximum, nameof(oxygenTrimMaximum));
        if (biomassMaximumOxygenSetpointFraction < biomassMinimumOxygenSetpointFraction)
        {
            throw new ArgumentOutOfRangeException(
                nameof(biomassMaximumOxygenSetpointFraction),
                biomassMaximumOxygenSetpointFraction,
                "Maximum biomass oxygen setpoint must not be below the minimum.");
        }

        // Equal limits are accepted and pin the trim output to that single value.
        if (oxygenTrimMaximum < oxygenTrimMinimum)
        {
            throw new ArgumentOutOfRangeException(
                nameof(oxygenTrimMaximum),
                oxygenTrimMaximum,
                "Maximum oxygen trim must not be below the minimum.");
        }

        NormalPressureKpaAbsolute = normalPressureKpaAbsolute;
        NormalTemperatureKelvin = normalTemperatureKelvin;
        NaturalGasOxygenSetpointFraction = naturalGasOxygenSetpointFraction;
        BiomassMinimumOxygenSetpointFraction = biomassMinimumOxygenSetpointFraction;
        BiomassMaximumOxygenSetpointFraction = biomassMaximumOxygenSetpointFraction;
        AnalyzerFilterTimeConstantSeconds = analyzerFilterTimeConstantSeconds;
        AnalyzerMeasurementDelaySeconds = analyzerMeasurementDelaySeconds;
        OxygenTrimProportionalGain = oxygenTrimProportionalGain;
        OxygenTrimIntegralGainPerSecond = oxygenTrimIntegralGainPerSecond;
        OxygenTrimMinimum = oxygenTrimMinimum;
        OxygenTrimMaximum = oxygenTrimMaximum;
    }

    /// <summary>
    /// The properties are get-only and set only by the constructor, so stored values always passed
    /// validation.
    /// </summary>
    public double NormalPressureKpaAbsolute { get; }

    public double NormalTemperatureKelvin { get; }

    public double NaturalGasOxygenSetpointFraction { get; }

    public double BiomassMinimumOxygenSetpointFraction { get; }

    public double BiomassMaximumOxygenSetpointFraction { get; }

    public double AnalyzerFilterTimeConstantSeconds { get; }

    public double AnalyzerMeasurementDelaySeconds { get; }

    public double OxygenTrimProportionalGain { get; }

    public double OxygenTrimIntegralGainPerSecond { get; }

    public double OxygenTrimMinimum { get; }

    public double OxygenTrimMaximum { get; }

    /// <summary>
    /// Construct measurement parameters from a zone configuration.
    /// </summary>
    public static FlueGasMeasurementParameters FromConfiguration(ZonalFlueGasMeasurementConfiguration configuration)
    {
        ArgumentNullException.ThrowIfNull(configuration);

        // Arguments are positional and follow the constructor's order; the configuration's
        // reference and delay values map onto the normal-condition and measurement-delay
        // parameters.
        return new FlueGasMeasurementParameters(
            configuration.ReferencePressureKpaAbsolute,
            configuration.ReferenceTemperatureKelvin,
            configuration.NaturalGasOxygenSetpointFraction,
            configuration.BiomassMinimumOxygenSetpointFraction,
            configuration.BiomassMaximumOxygenSetpointFraction,
            configuration.AnalyzerFilterTimeConstantSeconds,
            configuration.AnalyzerDelaySeconds,
            configuration.OxygenTrimProportionalGain,
            configuration.OxygenTrimIntegralGainPerSecond,
            configuration.OxygenTrimMinimum,
            configuration.OxygenTrimMaximum);
    }

    /// <summary>
    /// Natural gas always gets its fixed setpoint. Every other fuel kind is interpolated linearly
    /// by moisture between the biomass minimum and maximum; for example, minimum 0.04, maximum 0.08
    /// and moisture 0.5 give 0.06.
    /// </summary>
    public double SelectOxygenSetpointFraction(FuelKind fuelKind, double moistureFraction)
    {
        // Moisture is validated even for natural gas, where its value is otherwise ignored.
        RequireFraction(moistureFraction, nameof(moistureFraction));
        if (fuelKind == FuelKind.NaturalGas)
        {
            return NaturalGasOxygenSetpointFraction;
        }

        return BiomassMinimumOxygenSetpointFraction +
            (BiomassMaximumOxygenSetpointFraction - BiomassMinimumOxygenSetpointFraction) *
            moistureFraction;
    }

    /// <summary>
    /// Blend the fuel-specific setpoints by released chemical power.
    /// </summary>
    public double SelectBlendedOxygenSetpointFraction(
        FuelKind baseFuelKind,
        double baseMoistureFraction,
        double baseReleasedPowerKw,
        FuelKind assistFuelKind,
        double assistMoistureFraction,
        double assistReleasedPowerKw)
    {
        RequireNonNegative(baseReleasedPowerKw, nameof(baseReleasedPowerKw));
        RequireNonNegative(assistReleasedPowerKw, nameof(assistReleasedPowerKw));
        double baseSetpoint =
            SelectOxygenSetpointFraction(baseFuelKind, baseMoistureFraction);
        double assistSetpoint =
            SelectOxygenSetpointFraction(assistFuelKind, assistMoistureFraction);
        // Setpoints are weighted by released power; for example, base 0.03 at 300 kW and assist
        // 0.06 at 100 kW give (9 + 6) / 400 = 0.0375. When neither fuel releases power, the base
        // setpoint is returned, which avoids dividing by zero.
        double totalPower = baseReleasedPowerKw + assistReleasedPowerKw;
        return totalPower > 0.0
            ? (baseSetpoint * baseReleasedPowerKw +
                assistSetpoint * assistReleasedPowerKw) / totalPower
            : baseSetpoint;
    }

    /// <summary>
    /// All four guards reject NaN and infinities and throw ArgumentOutOfRangeException carrying the
    /// parameter name and value. The other three add range bounds, and the fraction range includes
    /// both zero and one.
    /// </summary>
    private static void RequireFinite(double value, string parameterName)
    {
        if (!double.IsFinite(value)) throw new ArgumentOutOfRangeException(parameterName, value, "Value must be finite.");
    }

    private static void RequirePositive(double value, string parameterName)
    {
        if (!double.IsFinite(value) || value <= 0.0) throw new ArgumentOutOfRangeException(parameterName, value, "Value must be finite and greater than zero.");
    }

    private static void RequireNonNegative(double value, string parameterName)
    {
        if (!double.IsFinite(value) || value < 0.0) throw new ArgumentOutOfRangeException(parameterName, value, "Value must be finite and non-negative.");
    }

    private static void RequireFraction(double value, string parameterName)
    {
        if (!double.IsFinite(value) || value < 0.0 || value > 1.0) throw new ArgumentOutOfRangeException(parameterName, value, "Value must be a finite fraction from zero to one.");
    }
}
