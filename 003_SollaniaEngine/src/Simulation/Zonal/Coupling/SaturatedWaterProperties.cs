/*
 * Supplies saturated-water and liquid-water properties to the zonal coupling code, passing each
 * fresh evaluation to SeuIf97PrimitiveAdapter and keeping results in per-thread static caches.
 * AtPressure checks a single most-recent entry, then the current macro-step dictionary, then the
 * previous step's dictionary, and only then evaluates. BeginMacroStep rotates those two
 * dictionaries and clears the single-entry pressure and liquid caches, so it belongs at the start
 * of each macro step. AtTemperature keeps a separate small dictionary that BeginMacroStep leaves
 * alone. The instance methods turn one bundle into vapour quality, or into mixture internal energy
 * as mass times (liquid energy plus quality times the vapour-liquid energy gap).
 */
using Sollania.Engine.Simulation.Zonal.Thermodynamics;

namespace Sollania.Engine.Simulation.Zonal.Coupling;

/// <summary>Canonical SEU IF97 saturated-property bundle for one absolute-pressure boundary.</summary>
/// <param name="PressureKpaAbsolute">Saturation pressure in absolute kPa.</param>
/// <param name="TemperatureKelvin">Saturation temperature in Kelvin.</param>
/// <param name="LiquidSpecificVolumeCubicMetresPerKg">Saturated liquid volume.</param>
/// <param name="VaporSpecificVolumeCubicMetresPerKg">Saturated vapour volume.</param>
/// <param name="LiquidSpecificInternalEnergyKjPerKg">Saturated liquid internal energy.</param>
/// <param name="VaporSpecificInternalEnergyKjPerKg">Saturated vapour internal energy.</param>
/// <param name="LiquidSpecificEnthalpyKjPerKg">Saturated liquid enthalpy.</param>
/// <param name="VaporSpecificEnthalpyKjPerKg">Saturated vapour enthalpy.</param>
internal readonly record struct SaturatedWaterProperties(
    double PressureKpaAbsolute,
    double TemperatureKelvin,
    double LiquidSpecificVolumeCubicMetresPerKg,
    double VaporSpecificVolumeCubicMetresPerKg,
    double LiquidSpecificInternalEnergyKjPerKg,
    double VaporSpecificInternalEnergyKjPerKg,
    double LiquidSpecificEnthalpyKjPerKg,
    double VaporSpecificEnthalpyKjPerKg)
{
    /// <summary>
    /// Single most-recent pressure lookup. ThreadStatic gives each solver thread its own copy, so
    /// threads never share or overwrite each other's entries.
    /// </summary>
    [System.ThreadStatic] private static bool s_hasCachedPressureProperties;
    [System.ThreadStatic] private static double s_cachedPressureKpaAbsolute;
    [System.ThreadStatic] private static SaturatedWaterProperties s_cachedPressureProperties;
    /// <summary>
    /// Entry cap for each macro-step dictionary. Once it is reached, further pressures are still
    /// evaluated and returned but are not stored.
    /// </summary>
    private const int MacroStepPressureCacheCapacity = 2048;
    /// <summary>
    /// Both dictionaries stay null until BeginMacroStep runs on this thread; until then AtPressure
    /// uses only the single-entry cache.
    /// </summary>
    [System.ThreadStatic] private static System.Collections.Generic.Dictionary<double, SaturatedWaterProperties>? s_macroStepPressureCache;
    [System.ThreadStatic] private static System.Collections.Generic.Dictionary<double, SaturatedWaterProperties>? s_previousMacroStepPressureCache;

    /// <summary>Starts an immutable macro-step saturation cache on this solver thread.</summary>
    public static void BeginMacroStep()
    {
        // Lazily allocates both dictionaries at the cap size, so filling one up to the cap needs
        // no resizing.
        s_macroStepPressureCache ??= new(MacroStepPressureCacheCapacity);
        s_previousMacroStepPressureCache ??= new(MacroStepPressureCacheCapacity);
        // Swaps roles so last step's entries become the fallback, while the older fallback is
        // reused as the new current dictionary. A pressure stored in step N is still found in step
        // N+1 and copied forward there; if it is not requested in N+1, it is gone in N+2.
        var recycled = s_previousMacroStepPressureCache;
        var current = s_macroStepPressureCache;
        s_macroStepPressureCache = recycled;
        s_previousMacroStepPressureCache = current;
        // Only the reused dictionary is emptied; the fallback keeps last step's entries.
        s_macroStepPressureCache.Clear();
        // Drops both single-entry caches so each macro step starts with no hot entry.
        s_hasCachedPressureProperties = false;
        s_hasCachedLiquidProperties = false;
    }

    /// <summary>
    /// Single-entry liquid cache keyed on both pressure and temperature; a change in either input
    /// forces a fresh evaluation.
    /// </summary>
    [System.ThreadStatic] private static bool s_hasCachedLiquidProperties;
    [System.ThreadStatic] private static double s_cachedLiquidPressureKpaAbsolute;
    [System.ThreadStatic] private static double s_cachedLiquidTemperatureKelvin;
    [System.ThreadStatic] private static LiquidWaterProperties s_cachedLiquidProperties;

    /// <summary>
    /// Holds at most eight entries per thread, and nothing shown clears it, so once eight distinct
    /// temperatures are stored, every other temperature is evaluated on each call.
    /// </summary>
    [System.ThreadStatic] private static System.Collections.Generic.Dictionary<double, SaturatedWaterProperties>? s_temperatureCache;

    /// <summary>Latent enthalpy of evaporation at this pressure.</summary>
    public double LatentEnthalpyKjPerKg => VaporSpecificEnthalpyKjPerKg - LiquidSpecificEnthalpyKjPerKg;

    /// <summary>Resolves saturated-water primitives through SEU Region 4 pressure forward evaluation.</summary>
    /// <param name="pressureKpaAbsolute">Absolute pressure, always in kPa.</param>
    public static SaturatedWaterProperties AtPressure(double pressureKpaAbsolute)
    {
        // NaN, infinities, zero and negative pressures are rejected before any cache read, so no
        // non-finite value ever becomes a cache key.
        if (!double.IsFinite(pressureKpaAbsolute) || pressureKpaAbsolute <= 0.0)
        {
            throw new ArgumentOutOfRangeException(nameof(pressureKpaAbsolute), pressureKpaAbsolute, "Pressure must be finite and greater than zero.");
        }

        // Uses exact double equality: only a bit-identical pressure hits, and a value differing in
        // its last digit goes on to the dictionaries or to evaluation.
        if (s_hasCachedPressureProperties && pressureKpaAbsolute == s_cachedPressureKpaAbsolute)
        {
            return s_cachedPressureProperties;
        }

        // A hit in the current step's dictionary also refreshes the single-entry cache, so
        // repeated calls at this pressure skip the dictionary lookup.
        if (s_macroStepPressureCache is not null
            && s_macroStepPressureCache.TryGetValue(pressureKpaAbsolute, out var cachedProperties))
        {
            s_cachedPressureKpaAbsolute = pressureKpaAbsolute;
            s_cachedPressureProperties = cachedProperties;
            s_hasCachedPressureProperties = true;
            return cachedProperties;
        }
        // A hit in the previous step is copied into the current dictionary when there is room,
        // which lets it survive the next rotation.
        if (s_previousMacroStepPressureCache is not null
            && s_previousMacroStepPressureCache.TryGetValue(pressureKpaAbsolute, out cachedProperties))
        {
            s_cachedPressureKpaAbsolute = pressureKpaAbsolute;
            s_cachedPressureProperties = cachedProperties;
            s_hasCachedPressureProperties = true;
            if (s_macroStepPressureCache is not null
                && s_macroStepPressureCache.Count < MacroStepPressureCacheCapacity)
            {
                s_macroStepPressureCache[pressureKpaAbsolute] = cachedProperties;
            }
            return cachedProperties;
        }

        // Reached only on a miss in every cache. The stored pressure is the caller's value, not
        // one returned by the adapter.
        var properties = SeuIf97PrimitiveAdapter.EvaluateSaturationAtPressure(pressureKpaAbsolute);
        var result = new SaturatedWaterProperties(
            pressureKpaAbsolute,
            properties.TemperatureKelvin,
            properties.LiquidSpecificVolumeCubicMetresPerKg,
            properties.VaporSpecificVolumeCubicMetresPerKg,
            properties.LiquidSpecificInternalEnergyKjPerKg,
            properties.VaporSpecificInternalEnergyKjPerKg,
            properties.LiquidSpecificEnthalpyKjPerKg,
            properties.VaporSpecificEnthalpyKjPerKg);
        s_cachedPressureKpaAbsolute = pressureKpaAbsolute;
        s_cachedPressureProperties = result;
        s_hasCachedPressureProperties = true;
        // The single-entry cache is updated even when the dictionary is full or absent.
        if (s_macroStepPressureCache is not null
            && s_macroStepPressureCache.Count < MacroStepPressureCacheCapacity)
        {
            s_macroStepPressureCache[pressureKpaAbsolute] = result;
        }

        return result;
    }

    /// <summary>Resolves saturated-water primitives through SEU Region 4 temperature forward evaluation.</summary>
    /// <param name="temperatureKelvin">Saturation temperature in Kelvin.</param>
    public static SaturatedWaterProperties AtTemperature(double temperatureKelvin)
    {
        if (!double.IsFinite(temperatureKelvin) || temperatureKelvin <= 0.0)
        {
            throw new ArgumentOutOfRangeException(nameof(temperatureKelvin), temperatureKelvin, "Temperature must be finite and greater than zero.");
        }

        // Created lazily; unlike the pressure caches it needs no BeginMacroStep call.
        s_temperatureCache ??= new(8);
        if (s_temperatureCache.TryGetValue(temperatureKelvin, out var cached)) return cached;

        var properties = SeuIf97PrimitiveAdapter.EvaluateSaturationAtTemperature(temperatureKelvin);
        var result = new SaturatedWaterProperties(
            properties.PressureKpaAbsolute,
            temperatureKelvin,
            properties.LiquidSpecificVolumeCubicMetresPerKg,
            properties.VaporSpecificVolumeCubicMetresPerKg,
            properties.LiquidSpecificInternalEnergyKjPerKg,
            properties.VaporSpecificInternalEnergyKjPerKg,
            properties.LiquidSpecificEnthalpyKjPerKg,
            properties.VaporSpecificEnthalpyKjPerKg);
        // Only the first eight distinct temperatures are stored; later ones are computed and
        // returned without caching.
        if (s_temperatureCache.Count < 8) s_temperatureCache[temperatureKelvin] = result;
        return result;
    }

    /// <summary>Resolves liquid-water volume, internal energy, and enthalpy at pressure and temperature.</summary>
    /// <param name="pressureKpaAbsolute">Absolute pressure, always in kPa.</param>
    /// <param name="temperatureKelvin">Liquid temperature in Kelvin.</param>
    public static LiquidWaterProperties LiquidAtPressureAndTemperature(
        double pressureKpaAbsolute,
        double temperatureKelvin)
    {
        // Both inputs must be finite and positive, checked before the cache so invalid values
        // throw even if they once matched.
        if (!double.IsFinite(pressureKpaAbsolute) || pressureKpaAbsolute <= 0.0)
            throw new ArgumentOutOfRangeException(nameof(pressureKpaAbsolute));
        if (!double.IsFinite(temperatureKelvin) || temperatureKelvin <= 0.0)
            throw new ArgumentOutOfRangeException(nameof(temperatureKelvin));

        if (s_hasCachedLiquidProperties
            && pressureKpaAbsolute == s_cachedLiquidPressureKpaAbsolute
            && temperatureKelvin == s_cachedLiquidTemperatureKelvin)
        {
            return s_cachedLiquidProperties;
        }

        // Evaluates IF97 at the given state; nothing here checks that the point is actually
        // liquid.
        var properties = SeuIf97PrimitiveAdapter.EvaluatePressureTemperature(pressureKpaAbsolute, temperatureKelvin);
        var result = new LiquidWaterProperties(
            properties.SpecificVolumeCubicMetresPerKg,
            properties.SpecificInternalEnergyKjPerKg,
            properties.SpecificEnthalpyKjPerKg);
        // Overwrites the single liquid entry, so alternating between two states re-evaluates on
        // every call.
        s_cachedLiquidPressureKpaAbsolute = pressureKpaAbsolute;
        s_cachedLiquidTemperatureKelvin = temperatureKelvin;
        s_cachedLiquidProperties = result;
        s_hasCachedLiquidProperties = true;
        return result;
    }

    /// <summary>Resolves liquid-water enthalpy at a pressure and temperature.</summary>
    public static double LiquidSpecificEnthalpyAtPressureAndTemperature(
        double pressureKpaAbsolute,
        double temperatureKelvin) =>
        LiquidAtPressureAndTemperature(
            pressureKpaAbsolute,
            temperatureKelvin).SpecificEnthalpyKjPerKg;

    /// <summary>
    /// Calculates vapour quality from total water mass and compressed-water volume.
    /// </summary>
    /// <param name="totalMassKg">Water mass in kilograms.</param>
    /// <param name="volumeCubicMetres">Water volume in cubic metres.</param>
    public double CalculateVaporQuality(double totalMassKg, double volumeCubicMetres)
    {
        // Only mass and volume are validated; the saturation volumes are used as stored.
        if (!double.IsFinite(totalMassKg) || totalMassKg <= 0.0)
            throw new ArgumentOutOfRangeException(nameof(totalMassKg));
        if (!double.IsFinite(volumeCubicMetres) || volumeCubicMetres <= 0.0)
            throw new ArgumentOutOfRangeException(nameof(volumeCubicMetres));

        // Example: 1000 kg in 50.5 m³ gives a specific volume of 0.0505 m³/kg. With a liquid
        // volume of 0.001 and a vapour volume of 1.0, quality = 0.0495 / 0.999 ≈ 0.0495.
        var specificVolume = volumeCubicMetres / totalMassKg;
        // The result is not clamped: a specific volume below the liquid volume gives a negative
        // quality, and one above the vapour volume gives a quality above one.
        return
            (specificVolume - LiquidSpecificVolumeCubicMetresPerKg)
            / (VaporSpecificVolumeCubicMetresPerKg - LiquidSpecificVolumeCubicMetresPerKg);
    }

    /// <summary>
    /// Converts vapour quality into total water internal energy in kilojoules.
    /// </summary>
    /// <param name="totalMassKg">Water mass in kilograms.</param>
    /// <param name="vaporQualityFraction">Dimensionless quality in <c>[0, 1]</c>.</param>
    public double CalculateMixtureInternalEnergyKj(
        double totalMassKg,
        double vaporQualityFraction) =>
        totalMassKg *
        (LiquidSpecificInternalEnergyKjPerKg +
         vaporQualityFraction *
             (VaporSpecificInternalEnergyKjPerKg - LiquidSpecificInternalEnergyKjPerKg));
}
