/*
 * Converts caller pressures in kPa absolute and temperatures in kelvin into the MPa and degrees
 * Celsius taken by the native SEUIF97 library, reads each property with its own native call, and
 * returns temperatures in kelvin and pressures in kPa. Each public method validates and converts
 * its inputs before any native call, and every native result passes RequireNormal. A bad input or
 * a failed evaluation therefore surfaces as an exception rather than as a returned value.
 * Composite results are built from several independent native calls at the same state point, and
 * the diagnostic counter is the only state kept between calls.
 */
using System.Runtime.InteropServices;
using System.Threading;
using Rca.Physical.If97;

namespace Sollania.Engine.Simulation.Zonal.Thermodynamics;

/// <summary>
/// Adapts the packaged SEUIF97 native primitives without changing the SI seam units used by Sollania.
/// </summary>
internal static class SeuIf97PrimitiveAdapter
{
    /// <summary>
    /// Read and zeroed atomically by ReadAndResetDiagnosticNativeCalls, so callers on different
    /// threads never both receive the same count.
    /// </summary>
    private static long diagnosticNativeCalls;
    /// <summary>
    /// Runs once, before the first member of the class is used: it constructs one managed Water
    /// wrapper object, and GC.KeepAlive keeps that object reachable until the constructor ends.
    /// </summary>
    static SeuIf97PrimitiveAdapter()
    {
        Water water = new Water();
        GC.KeepAlive(water);
    }
    /// <summary>
    /// Added to native Celsius results and subtracted from kelvin inputs; 373.15 K becomes 100
    /// degrees Celsius.
    /// </summary>
    private const double CelsiusOffset = 273.15;
    /// <summary>
    /// Bounds in kPa absolute and kelvin, checked before conversion; values exactly on a bound are
    /// accepted, and anything outside throws ArgumentOutOfRangeException.
    /// </summary>
    private const double MinimumPressureKpaAbsolute = 0.611;
    private const double MaximumPressureKpaAbsolute = 100000.0;
    private const double MinimumTemperatureKelvin = 273.15;
    private const double MaximumTemperatureKelvin = 1073.15;
    /// <summary>
    /// RequireNormal treats a native result exactly equal to this value as a failed evaluation.
    /// </summary>
    private const double NativeErrorSentinel = -1.0;
    /// <summary>
    /// Interlocked.Exchange returns the accumulated count and stores zero in one atomic step, so no
    /// increment made between the read and the reset is lost.
    /// </summary>
    internal static long ReadAndResetDiagnosticNativeCalls() => Interlocked.Exchange(ref diagnosticNativeCalls, 0L);

    /// <summary>
    /// Evaluates the native SEUIF97 saturation enthalpy endpoints at the display-adapter pressure boundary.
    /// </summary>
    /// <remarks>
    /// The packaged public SEUIF97 wrapper exposes the pressure/quality property relationship but not temperature-only
    /// saturation. Pressure is converted exactly from kPa to MPa, every requested property is read from the native
    /// DLL, and no independent saturation polynomial or steam-table file supplements the result.
    /// </remarks>
    public static SaturatedEnthalpyProperties EvaluateSaturatedEnthalpiesAtPressure(double pressureKpaAbsolute)
    {
        // Validation happens here, before any native call, so an out-of-range pressure throws
        // without reaching the DLL.
        double pressureMegapascals = ToPressureMegapascals(pressureKpaAbsolute);
        // Saturation temperature is read at quality 0; at a saturated state the temperature is the
        // same for liquid and vapour. The native value is in Celsius, hence the added offset.
        double temperatureKelvin = EvaluatePressureQuality(pressureMegapascals, 0.0, SeuIf97Property.Temperature) + CelsiusOffset;
        double liquidEnthalpy = EvaluatePressureQuality(pressureMegapascals, 0.0, SeuIf97Property.Enthalpy);
        // Quality 1 selects the saturated-vapour endpoint; this method makes three native calls in
        // total.
        double vaporEnthalpy = EvaluatePressureQuality(pressureMegapascals, 1.0, SeuIf97Property.Enthalpy);
        return new SaturatedEnthalpyProperties(temperatureKelvin, liquidEnthalpy, vaporEnthalpy);
    }

    /// <summary>
    /// Evaluates native saturation primitives at one absolute pressure through the same p, x wrapper.
    /// </summary>
    public static SaturatedPrimitiveProperties EvaluateSaturationAtPressure(double pressureKpaAbsolute)
    {
        // The caller's kPa pressure, not the converted MPa value, is stored in the result.
        double pressureMegapascals = ToPressureMegapascals(pressureKpaAbsolute);
        double temperatureKelvin = EvaluatePressureQuality(pressureMegapascals, 0.0, SeuIf97Property.Temperature) + CelsiusOffset;
        // Liquid and vapour take three native calls each, so together with the temperature read
        // this method makes seven.
        PrimitivePhaseProperties liquid = EvaluatePressureQualityPhase(pressureMegapascals, 0.0);
        PrimitivePhaseProperties vapor = EvaluatePressureQualityPhase(pressureMegapascals, 1.0);
        return new SaturatedPrimitiveProperties(
            pressureKpaAbsolute,
            temperatureKelvin,
            liquid.SpecificVolumeCubicMetresPerKg,
            vapor.SpecificVolumeCubicMetresPerKg,
            liquid.SpecificInternalEnergyKjPerKg,
            vapor.SpecificInternalEnergyKjPerKg,
            liquid.SpecificEnthalpyKjPerKg,
            vapor.SpecificEnthalpyKjPerKg);
    }

    /// <summary>
    /// Evaluates native saturation primitives at one Kelvin saturation temperature.
    /// </summary>
    public static SaturatedPrimitiveProperties EvaluateSaturationAtTemperature(double temperatureKelvin)
    {
        // The kelvin input is validated and converted first; the result returns the caller's
        // kelvin value, not one round-tripped through Celsius.
        double temperatureCelsius = ToTemperatureCelsius(temperatureKelvin);
        // The native pressure is in MPa, and multiplying by 1000 gives kPa: 0.101325 MPa becomes
        // 101.325 kPa. Quality 1 is passed because saturation pressure does not depend on quality.
        double pressureKpaAbsolute = 1000.0 * EvaluateTemperatureQuality(temperatureCelsius, 1.0, SeuIf97Property.Pressure);
        PrimitivePhaseProperties liquid = EvaluateTemperatureQualityPhase(temperatureCelsius, 0.0);
        PrimitivePhaseProperties vapor = EvaluateTemperatureQualityPhase(temperatureCelsius, 1.0);
        return new SaturatedPrimitiveProperties(
            pressureKpaAbsolute,
            temperatureKelvin,
            liquid.SpecificVolumeCubicMetresPerKg,
            vapor.SpecificVolumeCubicMetresPerKg,
            liquid.SpecificInternalEnergyKjPerKg,
            vapor.SpecificInternalEnergyKjPerKg,
            liquid.SpecificEnthalpyKjPerKg,
            vapor.SpecificEnthalpyKjPerKg);
    }

    /// <summary>
    /// Evaluates native single-phase primitives at one pressure and Kelvin temperature.
    /// </summary>
    public static PrimitivePhaseProperties EvaluatePressureTemperature(double pressureKpaAbsolute, double temperatureKelvin)
    {
        // Both inputs are range-checked before the three native p,t calls; a failure in any of
        // those calls carries the MPa and Celsius inputs in its message.
        double pressureMegapascals = ToPressureMegapascals(pressureKpaAbsolute);
        double temperatureCelsius = ToTemperatureCelsius(temperatureKelvin);
        return new PrimitivePhaseProperties(
            EvaluatePressureTemperature(pressureMegapascals, temperatureCelsius, SeuIf97Property.Volume),
            EvaluatePressureTemperature(pressureMegapascals, temperatureCelsius, SeuIf97Property.InternalEnergy),
            EvaluatePressureTemperature(pressureMegapascals, temperatureCelsius, SeuIf97Property.Enthalpy));
    }

    /// <summary>
    /// Reads only native enthalpy for paired equal-entropy constant-pressure root evaluations.
    /// </summary>
    public static double EvaluateEnthalpyFromPressureTemperature(double pressureKpaAbsolute, double temperatureKelvin)
        => EvaluatePressureTemperature(ToPressureMegapascals(pressureKpaAbsolute), ToTemperatureCelsius(temperatureKelvin), SeuIf97Property.Enthalpy);

    /// <summary>
    /// Makes a single native p,t call and returns the native specific volume with no unit
    /// conversion of the result, after the same input checks as the other p,t methods.
    /// </summary>
    public static double EvaluateSpecificVolumeFromPressureTemperature(double pressureKpaAbsolute, double temperatureKelvin)
        => EvaluatePressureTemperature(ToPressureMegapascals(pressureKpaAbsolute), ToTemperatureCelsius(temperatureKelvin), SeuIf97Property.Volume);

    /// <summary>
    /// Uses the same temperature-to-saturation-pressure conversion as
    /// EvaluateSaturationAtTemperature, without reading any phase properties.
    /// </summary>
    public static double EvaluateSaturationPressureFromTemperature(double temperatureKelvin)
        => 1000.0 * EvaluateTemperatureQuality(ToTemperatureCelsius(temperatureKelvin), 1.0, SeuIf97Property.Pressure);

    /// <summary>
    /// Inverts native p,h temperature at one validated mass-based pressure and specific enthalpy.
    /// </summary>
    public static double EvaluateTemperatureFromPressureEnthalpy(double pressureKpaAbsolute, double specificEnthalpyKjPerKg)
    {
        // Enthalpy is checked only for finiteness, with no range check, so zero and negative
        // values reach the native call; its result must still pass RequireNormal.
        RequireFinite(specificEnthalpyKjPerKg, nameof(specificEnthalpyKjPerKg));
        double temperatureCelsius = EvaluatePressureEnthalpy(
            ToPressureMegapascals(pressureKpaAbsolute),
            specificEnthalpyKjPerKg,
            SeuIf97Property.Temperature);
        return temperatureCelsius + CelsiusOffset;
    }

    public static double EvaluateSpecificVolumeFromPressureEnthalpy(double pressureKpaAbsolute, double specificEnthalpyKjPerKg)
    {
        RequireFinite(specificEnthalpyKjPerKg, nameof(specificEnthalpyKjPerKg));
        return EvaluatePressureEnthalpy(ToPressureMegapascals(pressureKpaAbsolute), specificEnthalpyKjPerKg, SeuIf97Property.Volume);
    }

    /// <summary>
    /// Specific volume must be finite and above zero; the pressure is then range-checked and
    /// converted. Two native p,v calls then give temperature, converted to kelvin, and specific
    /// internal energy.
    /// </summary>
    public static PressureVolumePrimitiveProperties EvaluatePressureVolume(double pressureKpaAbsolute, double specificVolumeCubicMetresPerKg)
    {
        RequirePositiveFinite(specificVolumeCubicMetresPerKg, nameof(specificVolumeCubicMetresPerKg));
        double pressureMegapascals = ToPressureMegapascals(pressureKpaAbsolute);
        double temperatureKelvin = EvaluatePressureVolume(pressureMegapascals, specificVolumeCubicMetresPerKg, SeuIf97Property.Temperature) + CelsiusOffset;
        double specificInternalEnergyKjPerKg = EvaluatePressureVolume(pressureMegapascals, specificVolumeCubicMetresPerKg, SeuIf97Property.InternalEnergy);
        return new PressureVolumePrimitiveProperties(temperatureKelvin, specificInternalEnergyKjPerKg);
    }

    /// <summary>
    /// Reads volume, internal energy and enthalpy in the same order that
    /// EvaluatePressureTemperature passes them to the PrimitivePhaseProperties constructor.
    /// </summary>
    private static PrimitivePhaseProperties EvaluatePressureQualityPhase(double pressureMegapascals, double quality)
        => new(
            EvaluatePressureQuality(pressureMegapascals, quality, SeuIf97Property.Volume),
            EvaluatePressureQuality(pressureMegapascals, quality, SeuIf97Property.InternalEnergy),
            EvaluatePressureQuality(pressureMegapascals, quality, SeuIf97Property.Enthalpy));

    private static PrimitivePhaseProperties EvaluateTemperatureQualityPhase(double temperatureCelsius, double quality)
        => new(
            EvaluateTemperatureQuality(temperatureCelsius, quality, SeuIf97Property.Volume),
            EvaluateTemperatureQuality(temperatureCelsius, quality, SeuIf97Property.InternalEnergy),
            EvaluateTemperatureQuality(temperatureCelsius, quality, SeuIf97Property.Enthalpy));

    /// <summary>
    /// Rejects NaN, infinities and values at or below zero first, then anything outside the
    /// validity bounds. For example, 101.325 kPa returns 0.101325 MPa, while 0.5 kPa throws.
    /// </summary>
    private static double ToPressureMegapascals(double pressureKpaAbsolute)
    {
        RequirePositiveFinite(pressureKpaAbsolute, nameof(pressureKpaAbsolute));
        if (pressureKpaAbsolute < MinimumPressureKpaAbsolute || pressureKpaAbsolute > MaximumPressureKpaAbsolute)
        {
            throw new ArgumentOutOfRangeException(
                nameof(pressureKpaAbsolute),
                pressureKpaAbsolute,
                "Pressure is outside the IAPWS-IF97 validity range.");
        }

        return pressureKpaAbsolute / 1000.0;
    }

    /// <summary>
    /// Follows the same pattern for temperature: 273.15 K is accepted and gives 0 degrees Celsius,
    /// 1073.15 K gives 800, and 1100 K throws.
    /// </summary>
    private static double ToTemperatureCelsius(double temperatureKelvin)
    {
        RequirePositiveFinite(temperatureKelvin, nameof(temperatureKelvin));
        if (temperatureKelvin < MinimumTemperatureKelvin || temperatureKelvin > MaximumTemperatureKelvin)
        {
            throw new ArgumentOutOfRangeException(
                nameof(temperatureKelvin),
                temperatureKelvin,
                "Temperature is outside the IAPWS-IF97 validity range.");
        }

        return temperatureKelvin - CelsiusOffset;
    }

    private static void RequireFinite(double value, string parameterName)
    {
        if (!double.IsFinite(value))
        {
            throw new ArgumentOutOfRangeException(parameterName, value, "Value must be finite.");
        }
    }

    /// <summary>
    /// The finiteness check must come first, because NaN compares false with zero and would
    /// otherwise pass the greater-than-zero test.
    /// </summary>
    private static void RequirePositiveFinite(double value, string parameterName)
    {
        RequireFinite(value, parameterName);
        if (value <= 0.0)
        {
            throw new ArgumentOutOfRangeException(parameterName, value, "Value must be greater than zero.");
        }
    }

    /// <summary>
    /// Rejects NaN, infinities, zero, subnormal values and exactly -1, the native error marker. The
    /// operation label names the native input pair that was called, and a failure is thrown as an
    /// ArgumentException rather than reported as a flag.
    /// </summary>
    private static double RequireNormal(double value, string operation, SeuIf97Property property)
    {
        if (!double.IsNormal(value) || value == NativeErrorSentinel)
        {
            throw new ArgumentException($"SEUIF97 {operation} returned {value:R} for {property}.");
        }

        return value;
    }

    /// <summary>
    /// Only the p,t path wraps failures to add its inputs; the other native paths throw
    /// RequireNormal's message unchanged.
    /// </summary>
    private static double EvaluatePressureTemperature(double pressureMegapascals, double temperatureCelsius, SeuIf97Property property)
    {
        try
        {
            return RequireNormal(NativeMethods.seupt(pressureMegapascals, temperatureCelsius, property), "p,t", property);
        }
        catch (ArgumentException exception)
        {
            // Formats the inputs with the invariant culture in the native MPa and Celsius units,
            // and keeps the original exception as the inner exception.
            throw new ArgumentException(
                exception.Message + FormattableString.Invariant(
                    $" Pressure={pressureMegapascals:R} MPa(a); Temperature={temperatureCelsius:R} degC."),
                exception);
        }
    }

    private static double EvaluatePressureEnthalpy(double pressureMegapascals, double specificEnthalpyKjPerKg, SeuIf97Property property)
        => RequireNormal(NativeMethods.seuph(pressureMegapascals, specificEnthalpyKjPerKg, property), "p,h", property);

    private static double EvaluatePressureVolume(double pressureMegapascals, double specificVolumeCubicMetresPerKg, SeuIf97Property property)
        => RequireNormal(NativeMethods.seupv(pressureMegapascals, specificVolumeCubicMetresPerKg, property), "p,v", property);

    /// <summary>
    /// Quality 0 and 1 select the saturated-liquid and saturated-vapour endpoints at the given
    /// pressure.
    /// </summary>
    private static double EvaluatePressureQuality(double pressureMegapascals, double quality, SeuIf97Property property)
        => RequireNormal(NativeMethods.seupx(pressureMegapascals, quality, property), "p,x", property);

    private static double EvaluateTemperatureQuality(double temperatureCelsius, double quality, SeuIf97Property property)
        => RequireNormal(NativeMethods.seutx(temperatureCelsius, quality, property), "t,x", property);

    /// <summary>
    /// These values are passed straight through to the DLL as property selectors, so renumbering
    /// them changes which property the library returns.
    /// </summary>
    private enum SeuIf97Property
    {
        Pressure = 0,
        Temperature = 1,
        Volume = 3,
        Enthalpy = 4,
        InternalEnergy = 7
    }

    /// <summary>
    /// Each of the five entry points takes two doubles and a property selector and returns one
    /// double. ExactSpelling makes the runtime look up each name exactly as written, and StdCall
    /// must match the library's exported calling convention.
    /// </summary>
    private static class NativeMethods
    {
        [DllImport("libseuif97.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        internal static extern double seupt(double pressure, double temperature, SeuIf97Property property);

        [DllImport("libseuif97.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        internal static extern double seuph(double pressure, double specificEnthalpy, SeuIf97Property property);

        [DllImport("libseuif97.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        internal static extern double seupv(double pressure, double specificVolume, SeuIf97Property property);

        [DllImport("libseuif97.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        internal static extern double seupx(double pressure, double quality, SeuIf97Property property);

        [DllImport("libseuif97.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        internal static extern double seutx(double temperature, double quality, SeuIf97Property property);
    }
}
