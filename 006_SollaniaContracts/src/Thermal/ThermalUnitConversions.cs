namespace Sollania.Contracts.Thermal;

/// <summary>
/// Converts thermodynamic temperatures and pressures between contract-approved units.
/// </summary>
public static class ThermalUnitConversions
{
    /// <summary>
    /// Offset between Celsius and absolute-temperature Kelvin scales.
    /// </summary>
    public const double KelvinOffsetFromCelsius = 273.15;

    /// <summary>
    /// Kilopascals represented by one bar.
    /// </summary>
    public const double KilopascalsPerBar = 100d;

    /// <summary>
    /// Converts temperature from Celsius to absolute Kelvin.
    /// </summary>
    /// <param name="temperatureCelsius">Finite temperature in Celsius.</param>
    /// <returns>Finite absolute temperature in Kelvin.</returns>
    /// <exception cref="System.ArgumentOutOfRangeException">The value is non-finite or below absolute zero.</exception>
    public static double CelsiusToKelvin(double temperatureCelsius)
    {
        // The finite check runs before the sum so NaN is reported as non-finite, not slipped past
        // the later comparison, since NaN < 0 is false.
        RequireFinite(temperatureCelsius, nameof(temperatureCelsius));

        double kelvin = temperatureCelsius + KelvinOffsetFromCelsius;
        // Absolute zero is checked after the offset rather than by comparing with -273.15, so the
        // bound matches exactly the value that is returned; for example -273.15 gives 0 and is
        // accepted.
        if (kelvin < 0d)
        {
            throw new System.ArgumentOutOfRangeException(
                nameof(temperatureCelsius),
                "Temperature cannot be below absolute zero.");
        }

        return kelvin;
    }

    /// <summary>
    /// Converts temperature from absolute Kelvin to Celsius.
    /// </summary>
    /// <param name="temperatureKelvin">Finite non-negative absolute temperature.</param>
    /// <returns>Finite temperature in Celsius.</returns>
    /// <exception cref="System.ArgumentOutOfRangeException">The value is non-finite or below absolute zero.</exception>
    public static double KelvinToCelsius(double temperatureKelvin)
    {
        RequireNonNegativeFinite(temperatureKelvin, nameof(temperatureKelvin));
        // Subtracting a finite value from a finite non-negative one cannot overflow, so no result
        // check is needed; for example 373.15 K gives 100 C.
        return temperatureKelvin - KelvinOffsetFromCelsius;
    }

    /// <summary>
    /// Converts pressure from absolute bar to absolute kilopascals.
    /// </summary>
    /// <param name="pressureBarAbsolute">Finite non-negative absolute pressure in bar.</param>
    /// <returns>Finite absolute pressure in kilopascals.</returns>
    /// <exception cref="System.ArgumentOutOfRangeException">The value is non-finite or negative.</exception>
    public static double BarAbsoluteToKilopascalsAbsolute(double pressureBarAbsolute)
    {
        // Multiplying by 100 can overflow to infinity for inputs near double.MaxValue, so the
        // product is checked after the input is.
        RequireNonNegativeFinite(pressureBarAbsolute, nameof(pressureBarAbsolute));
        return CheckedFinite(
            pressureBarAbsolute * KilopascalsPerBar,
            nameof(pressureBarAbsolute));
    }

    /// <summary>
    /// Converts pressure from absolute kilopascals to absolute bar.
    /// </summary>
    /// <param name="pressureKilopascalsAbsolute">Finite non-negative absolute pressure in kilopascals.</param>
    /// <returns>Finite absolute pressure in bar.</returns>
    /// <exception cref="System.ArgumentOutOfRangeException">The value is non-finite or negative.</exception>
    public static double KilopascalsAbsoluteToBarAbsolute(double pressureKilopascalsAbsolute)
    {
        RequireNonNegativeFinite(pressureKilopascalsAbsolute, nameof(pressureKilopascalsAbsolute));
        // Division by 100 only shrinks the value, so the finite result needs no second check.
        return pressureKilopascalsAbsolute / KilopascalsPerBar;
    }

    /// <summary>
    /// Converts gauge pressure to absolute kilopascals using an atmospheric reference.
    /// </summary>
    /// <param name="pressureBarGauge">Finite gauge pressure in bar; negative vacuum values are valid.</param>
    /// <param name="atmosphericPressureKilopascalsAbsolute">Finite positive absolute atmospheric pressure in kilopascals.</param>
    /// <returns>Finite non-negative absolute pressure in kilopascals.</returns>
    /// <exception cref="System.ArgumentOutOfRangeException">The inputs are invalid or imply negative absolute pressure.</exception>
    public static double BarGaugeToKilopascalsAbsolute(
        double pressureBarGauge,
        double atmosphericPressureKilopascalsAbsolute)
    {
        RequireFinite(pressureBarGauge, nameof(pressureBarGauge));
        RequirePositiveFinite(
            atmosphericPressureKilopascalsAbsolute,
            nameof(atmosphericPressureKilopascalsAbsolute));

        // The gauge term may be negative for vacuum; for example -0.5 bar at 101.325 kPa gives
        // 51.325 kPa absolute, and -1.1 bar gives -8.675 kPa, which is rejected.
        double pressureKilopascalsAbsolute =
            atmosphericPressureKilopascalsAbsolute + (pressureBarGauge * KilopascalsPerBar);

        // The sum is checked for infinity because a large finite gauge value times 100 can
        // overflow even though both inputs passed their checks.
        if (!double.IsFinite(pressureKilopascalsAbsolute) || pressureKilopascalsAbsolute < 0d)
        {
            // The error names the gauge value rather than the atmosphere, since the atmosphere has
            // already been confirmed positive.
            throw new System.ArgumentOutOfRangeException(
                nameof(pressureBarGauge),
                "Gauge pressure cannot imply a negative absolute pressure.");
        }

        return pressureKilopascalsAbsolute;
    }

    /// <summary>
    /// Converts absolute kilopascals to gauge bar using an atmospheric reference.
    /// </summary>
    /// <param name="pressureKilopascalsAbsolute">Finite non-negative absolute pressure in kilopascals.</param>
    /// <param name="atmosphericPressureKilopascalsAbsolute">Finite positive absolute atmospheric pressure in kilopascals.</param>
    /// <returns>Finite gauge pressure in bar; negative values represent vacuum.</returns>
    /// <exception cref="System.ArgumentOutOfRangeException">The inputs are non-finite, negative, or have invalid atmospheric pressure.</exception>
    public static double KilopascalsAbsoluteToBarGauge(
        double pressureKilopascalsAbsolute,
        double atmosphericPressureKilopascalsAbsolute)
    {
        // Absolute pressure may be zero, but the atmosphere must be strictly positive to be a
        // usable reference.
        RequireNonNegativeFinite(pressureKilopascalsAbsolute, nameof(pressureKilopascalsAbsolute));
        RequirePositiveFinite(
            atmosphericPressureKilopascalsAbsolute,
            nameof(atmosphericPressureKilopascalsAbsolute));

        // A result below zero means vacuum; for example 50 kPa absolute at 100 kPa atmosphere
        // gives -0.5 bar gauge. Both operands are finite and non-negative, so the difference
        // cannot overflow.
        return (pressureKilopascalsAbsolute - atmosphericPressureKilopascalsAbsolute)
            / KilopascalsPerBar;
    }

    private static void RequireFinite(double value, string parameterName)
    {
        if (!double.IsFinite(value))
        {
            throw new System.ArgumentOutOfRangeException(parameterName, "Value must be finite.");
        }
    }

    private static void RequireNonNegativeFinite(double value, string parameterName)
    {
        RequireFinite(value, parameterName);
        // Zero passes, so a perfect vacuum or 0 K is accepted.
        if (value < 0d)
        {
            throw new System.ArgumentOutOfRangeException(
                parameterName,
                "Value must be greater than or equal to zero.");
        }
    }

    private static void RequirePositiveFinite(double value, string parameterName)
    {
        RequireFinite(value, parameterName);
        if (value <= 0d)
        {
            throw new System.ArgumentOutOfRangeException(parameterName, "Value must be greater than zero.");
        }
    }

    /// <summary>
    /// Separate from RequireFinite so a failure names a converted value, not a bad input.
    /// </summary>
    private static double CheckedFinite(double value, string parameterName)
    {
        if (!double.IsFinite(value))
        {
            throw new System.ArgumentOutOfRangeException(parameterName, "Converted value must be finite.");
        }

        return value;
    }
}
