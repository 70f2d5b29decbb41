/*
 * Models water in a steam line at fixed pressure as an immutable record of mass flow, pressure,
 * temperature, specific enthalpy and, for states on the saturation line, vapor quality. Public
 * factories build saturated or superheated states from quality or temperature. Internal methods
 * turn pressure–enthalpy input or added heat into a new state by first reading saturation data and
 * then, for superheated points, calling the IF97 adapter. Heating is split into two steps:
 * ResolveHeating only computes the result, and WithResolvedHeating builds the new record from that
 * result for the same source stream. Saturation and superheated enthalpy lookups are memoized in
 * per-thread static fields, so neither the cached values nor the inversion counter are shared
 * between threads.
 */
using Sollania.Engine.Simulation.Zonal.Thermodynamics;

namespace Sollania.Engine.Simulation.Zonal.Streams;

/// <summary>A saturated-water or superheated-steam state at fixed pressure.</summary>
public sealed record SteamStream
{
    /// <summary>
    /// Enthalpy slack that lets a target just above saturated-vapor enthalpy still count as
    /// saturated. It is also the lower floor of the relative tolerances used further down.
    /// </summary>
    private const double SaturationToleranceKjPerKg = 1.0E-8;
    /// <summary>
    /// Width of the band above saturation temperature in which temperature and enthalpy are
    /// interpolated linearly instead of evaluated directly from IF97.
    /// </summary>
    private const double SaturationInterpolationBandKelvin = 0.001;
    /// <summary>
    /// A single-entry saturation cache, valid only once this flag is set; on each new thread the
    /// flag starts as false.
    /// </summary>
    [ThreadStatic]
    private static bool s_hasCachedSaturation;
    [ThreadStatic]
    private static double s_cachedSaturationPressureKpaAbsolute;
    [ThreadStatic]
    private static SaturationState s_cachedSaturation;
    /// <summary>
    /// Two superheated-enthalpy cache slots that are overwritten alternately. A default entry has
    /// IsValid false, so it never matches a lookup.
    /// </summary>
    [ThreadStatic]
    private static SuperheatedEnthalpyCacheEntry s_superheatedEnthalpyCache0;
    [ThreadStatic]
    private static SuperheatedEnthalpyCacheEntry s_superheatedEnthalpyCache1;
    /// <summary>
    /// Selects which slot the next cache write replaces: 0 selects the first slot and 1 the second.
    /// </summary>
    [ThreadStatic]
    private static int s_superheatedEnthalpyCacheNext;
    /// <summary>
    /// Counts calls to GetSuperheatedTemperatureKelvin on the current thread only.
    /// </summary>
    [ThreadStatic]
    private static long s_directTemperatureInversionCount;

    /// <summary>
    /// Every factory and materialize path ends here, so these checks apply to every instance.
    /// Specific enthalpy only has to be finite and may be negative.
    /// </summary>
    private SteamStream(
        double massFlowKgPerSecond,
        double pressureKpaAbsolute,
        double temperatureKelvin,
        double specificEnthalpyKjPerKg,
        double? vaporQualityFraction)
    {
        RequireNonNegativeFinite(massFlowKgPerSecond, nameof(massFlowKgPerSecond));
        RequirePositiveFinite(pressureKpaAbsolute, nameof(pressureKpaAbsolute));
        RequirePositiveFinite(temperatureKelvin, nameof(temperatureKelvin));
        RequireFinite(specificEnthalpyKjPerKg, nameof(specificEnthalpyKjPerKg));

        // A null quality is allowed and means the state is superheated.
        if (vaporQualityFraction is { } quality
            && (!double.IsFinite(quality) || quality is < 0 or > 1))
        {
            throw new ArgumentOutOfRangeException(
                nameof(vaporQualityFraction),
                vaporQualityFraction,
                "Vapor quality must be null or finite and between zero and one.");
        }

        // Mass flow times specific enthalpy gives the energy flow. For example, 2 kg/s at 1205
        // kJ/kg gives 2410 kW. Two finite inputs can still overflow to infinity here, which is why
        // the product is checked.
        var enthalpyFlowKw = massFlowKgPerSecond * specificEnthalpyKjPerKg;
        if (!double.IsFinite(enthalpyFlowKw))
        {
            throw new ArgumentOutOfRangeException(
                nameof(massFlowKgPerSecond),
                massFlowKgPerSecond,
                "The resulting steam enthalpy flow must remain finite.");
        }

        MassFlowKgPerSecond = massFlowKgPerSecond;
        PressureKpaAbsolute = pressureKpaAbsolute;
        TemperatureKelvin = temperatureKelvin;
        SpecificEnthalpyKjPerKg = specificEnthalpyKjPerKg;
        VaporQualityFraction = vaporQualityFraction;
        EnthalpyFlowKw = enthalpyFlowKw;
    }

    public double MassFlowKgPerSecond { get; }
    public double PressureKpaAbsolute { get; }
    public double TemperatureKelvin { get; }
    public double SpecificEnthalpyKjPerKg { get; }
    public double? VaporQualityFraction { get; }
    public double EnthalpyFlowKw { get; }
    /// <summary>
    /// Saturated vapor at quality 1 is not superheated; only a missing quality counts.
    /// </summary>
    public bool IsSuperheated => VaporQualityFraction is null;
    /// <summary>
    /// Reads the calling thread's counter, not a total across all threads.
    /// </summary>
    internal static long DirectTemperatureInversionCount => s_directTemperatureInversionCount;

    public static SteamStream CreateSaturatedMixture(
        double massFlowKgPerSecond,
        double pressureKpaAbsolute,
        double vaporQualityFraction)
    {
        RequireNonNegativeFinite(massFlowKgPerSecond, nameof(massFlowKgPerSecond));
        RequirePositiveFinite(pressureKpaAbsolute, nameof(pressureKpaAbsolute));

        if (!double.IsFinite(vaporQualityFraction) || vaporQualityFraction is < 0 or > 1)
        {
            throw new ArgumentOutOfRangeException(
                nameof(vaporQualityFraction),
                vaporQualityFraction,
                "Vapor quality must be finite and between zero and one.");
        }

        // The stream temperature is the saturation temperature, so the caller supplies no
        // temperature. Specific enthalpy is liquid enthalpy plus quality times latent heat. For
        // example, with hf 400, hg 2700 and quality 0.25, the result is 400 + 0.25 × 2300 = 975
        // kJ/kg.
        var saturation = GetSaturationState(pressureKpaAbsolute);
        var specificEnthalpy = saturation.LiquidSpecificEnthalpyKjPerKg
            + vaporQualityFraction * saturation.LatentHeatKjPerKg;

        return new SteamStream(
            massFlowKgPerSecond,
            pressureKpaAbsolute,
            saturation.TemperatureKelvin,
            specificEnthalpy,
            vaporQualityFraction);
    }

    public static SteamStream CreateSuperheated(
        double massFlowKgPerSecond,
        double pressureKpaAbsolute,
        double temperatureKelvin)
    {
        RequireNonNegativeFinite(massFlowKgPerSecond, nameof(massFlowKgPerSecond));
        RequirePositiveFinite(pressureKpaAbsolute, nameof(pressureKpaAbsolute));
        RequirePositiveFinite(temperatureKelvin, nameof(temperatureKelvin));

        // A temperature equal to saturation is rejected, because that state must be described as a
        // saturated mixture with a quality.
        var saturation = GetSaturationState(pressureKpaAbsolute);
        if (temperatureKelvin <= saturation.TemperatureKelvin)
        {
            throw new ArgumentOutOfRangeException(
                nameof(temperatureKelvin),
                temperatureKelvin,
                $"Superheated steam temperature must exceed the saturation temperature "
                + $"of {saturation.TemperatureKelvin:R} K at the specified pressure.");
        }

        // Just above saturation, this enthalpy comes from the interpolation band rather than from
        // IF97 directly.
        var specificEnthalpy = GetSuperheatedSpecificEnthalpyKjPerKg(
            pressureKpaAbsolute,
            temperatureKelvin);

        return new SteamStream(
            massFlowKgPerSecond,
            pressureKpaAbsolute,
            temperatureKelvin,
            specificEnthalpy,
            vaporQualityFraction: null);
    }

    /// <summary>
    /// Resolves a state supplied directly in pressure–enthalpy coordinates.
    ///
    /// Values on the saturation line are represented with vapor quality. Values to the right of
    /// that line are inverted directly from IF97 pressure/enthalpy, interpolated linearly just
    /// above the saturation temperature, which is the lower bound of the supported domain.
    /// </summary>
    internal static SteamStream CreateFromPressureEnthalpy(
        double massFlowKgPerSecond,
        double pressureKpaAbsolute,
        double specificEnthalpyKjPerKg)
        => ResolvePressureEnthalpy(
            massFlowKgPerSecond,
            pressureKpaAbsolute,
            specificEnthalpyKjPerKg).Materialize();

    /// <summary>
    /// Does the same work as CreateFromPressureEnthalpy but returns a value struct, so callers can
    /// inspect the result before any instance is built.
    /// </summary>
    internal static ResolvedPressureEnthalpy ResolvePressureEnthalpy(
        double massFlowKgPerSecond,
        double pressureKpaAbsolute,
        double specificEnthalpyKjPerKg)
    {
        RequireNonNegativeFinite(massFlowKgPerSecond, nameof(massFlowKgPerSecond));
        RequireFinite(specificEnthalpyKjPerKg, nameof(specificEnthalpyKjPerKg));

        var saturation = GetSaturationState(pressureKpaAbsolute);

        // Enthalpy exactly equal to the liquid value is accepted and resolves to quality 0.
        if (specificEnthalpyKjPerKg < saturation.LiquidSpecificEnthalpyKjPerKg)
            throw new ArgumentOutOfRangeException(
                nameof(specificEnthalpyKjPerKg),
                "A steam stream cannot represent subcooled liquid.");

        // Enthalpy equal to saturated-vapor enthalpy resolves to quality 1, not to a superheated
        // state. Quality is computed as (h − hf) / (hg − hf).
        if (specificEnthalpyKjPerKg <= saturation.VaporSpecificEnthalpyKjPerKg)
            return new ResolvedPressureEnthalpy(
                massFlowKgPerSecond,
                pressureKpaAbsolute,
                saturation.TemperatureKelvin,
                specificEnthalpyKjPerKg,
                (specificEnthalpyKjPerKg
                    - saturation.LiquidSpecificEnthalpyKjPerKg)
                    / saturation.LatentHeatKjPerKg);

        var temperatureKelvin = GetSuperheatedTemperatureKelvin(
            pressureKpaAbsolute,
            specificEnthalpyKjPerKg,
            saturation);

        // After inversion, a temperature at or below saturation, or above 1073.15 K, is rejected.
        if (temperatureKelvin <= saturation.TemperatureKelvin
            || temperatureKelvin > 1073.15)
        {
            throw new ArgumentOutOfRangeException(
                nameof(specificEnthalpyKjPerKg),
                "The pressure/enthalpy state left the supported superheated domain.");
        }

        return new ResolvedPressureEnthalpy(
            massFlowKgPerSecond,
            pressureKpaAbsolute,
            temperatureKelvin,
            specificEnthalpyKjPerKg,
            VaporQualityFraction: null);
    }

    internal SteamStream WithAddedEnthalpyFlowKw(
        double addedEnthalpyFlowKw,
        double maximumTemperatureKelvin)
    {
        // Adding zero heat returns this same instance, because WithResolvedHeating short-circuits
        // on zero.
        var heating = ResolveHeating(addedEnthalpyFlowKw, maximumTemperatureKelvin);
        return WithResolvedHeating(heating);
    }

    /// <summary>
    /// Resolves the state produced by adding heat at fixed pressure without allocating a candidate
    /// steam stream. Superheated targets are checked against the supplied maximum temperature;
    /// attempts to create more superheat than that limit are rejected.
    /// </summary>
    internal ResolvedHeating ResolveHeating(
        double addedEnthalpyFlowKw,
        double maximumTemperatureKelvin)
    {
        // Only non-negative heat is accepted, so this method can only raise enthalpy.
        RequireNonNegativeFinite(addedEnthalpyFlowKw, nameof(addedEnthalpyFlowKw));
        RequirePositiveFinite(maximumTemperatureKelvin, nameof(maximumTemperatureKelvin));

        // Zero heat passes the current state through unchanged, even for a zero-mass stream.
        if (addedEnthalpyFlowKw == 0)
            return new ResolvedHeating(
                this,
                0,
                TemperatureKelvin,
                SpecificEnthalpyKjPerKg,
                VaporQualityFraction);

        // This check has to come after the zero case, because the division below would otherwise
        // be by zero.
        if (MassFlowKgPerSecond == 0)
        {
            throw new ArgumentOutOfRangeException(
                nameof(addedEnthalpyFlowKw),
                addedEnthalpyFlowKw,
                "A zero-mass steam stream cannot receive a non-zero enthalpy flow.");
        }

        // The added heat is spread over the mass flow. For example, 460 kW into 2 kg/s at 975
        // kJ/kg gives 975 + 230 = 1205 kJ/kg, which with hf 400 and hg 2700 is quality 0.35.
        var targetSpecificEnthalpyKjPerKg = SpecificEnthalpyKjPerKg
            + addedEnthalpyFlowKw / MassFlowKgPerSecond;
        var resolvedState = ResolveStateFromSpecificEnthalpy(
            PressureKpaAbsolute,
            targetSpecificEnthalpyKjPerKg,
            maximumTemperatureKelvin);

        return new ResolvedHeating(
            this,
            addedEnthalpyFlowKw,
            resolvedState.TemperatureKelvin,
            resolvedState.SpecificEnthalpyKjPerKg,
            resolvedState.VaporQualityFraction);
    }

    internal SteamStream WithResolvedHeating(in ResolvedHeating heating)
    {
        // The result carries no mass flow or pressure, so it is only valid for the stream that
        // produced it; mass flow and pressure are taken from this instance.
        if (!ReferenceEquals(heating.Source, this))
            throw new ArgumentException(
                "The resolved heating belongs to a different steam stream.",
                nameof(heating));

        return heating.AddedEnthalpyFlowKw == 0
            ? this
            : new SteamStream(
                MassFlowKgPerSecond,
                PressureKpaAbsolute,
                heating.TemperatureKelvin,
                heating.SpecificEnthalpyKjPerKg,
                heating.VaporQualityFraction);
    }

    /// <summary>
    /// Computes the resulting temperature without building a new stream, and applies the same
    /// validation and limit checks as ResolveHeating.
    /// </summary>
    internal double GetTemperatureAfterAddedEnthalpyFlowKw(
        double addedEnthalpyFlowKw,
        double maximumTemperatureKelvin)
        => ResolveHeating(addedEnthalpyFlowKw, maximumTemperatureKelvin).TemperatureKelvin;

    internal double GetMaximumAddedEnthalpyFlowKw(double maximumTemperatureKelvin)
    {
        RequirePositiveFinite(maximumTemperatureKelvin, nameof(maximumTemperatureKelvin));

        // This returns zero for a zero-mass stream, a limit below the current temperature, or a
        // superheated stream already at the limit. No heat can be added in those cases without
        // breaking the limit.
        if (MassFlowKgPerSecond == 0
            || maximumTemperatureKelvin < TemperatureKelvin
            || (maximumTemperatureKelvin == TemperatureKelvin && IsSuperheated))
            return 0;

        // If the limit is at or below saturation, only latent heat fits, so the ceiling is
        // saturated-vapor enthalpy. A saturated stream whose limit equals its own temperature
        // passes the early check and ends up here. For example, 2 kg/s at 975 kJ/kg with hg 2700
        // allows 3450 kW.
        var saturation = GetSaturationState(PressureKpaAbsolute);
        var maximumSpecificEnthalpyKjPerKg = maximumTemperatureKelvin
                <= saturation.TemperatureKelvin
            ? saturation.VaporSpecificEnthalpyKjPerKg
            : GetSuperheatedSpecificEnthalpyKjPerKg(
                PressureKpaAbsolute,
                maximumTemperatureKelvin);

        // Math.Max keeps the result from going negative, for example when a saturated stream's
        // enthalpy slightly exceeds hg within tolerance.
        return MassFlowKgPerSecond
            * Math.Max(0, maximumSpecificEnthalpyKjPerKg - SpecificEnthalpyKjPerKg);
    }

    /// <summary>
    /// Returns the heat in kW that would bring a saturated stream to quality 1. Superheated and
    /// zero-mass streams have no latent capacity and return zero.
    /// </summary>
    internal double GetLatentHeatingCapacityKw()
    {
        if (MassFlowKgPerSecond == 0 || VaporQualityFraction is null)
            return 0;

        var saturation = GetSaturationState(PressureKpaAbsolute);
        return MassFlowKgPerSecond
            * Math.Max(0, saturation.VaporSpecificEnthalpyKjPerKg - SpecificEnthalpyKjPerKg);
    }

    private static ResolvedSteamState ResolveStateFromSpecificEnthalpy(
        double pressureKpaAbsolute,
        double targetSpecificEnthalpyKjPerKg,
        double maximumTemperatureKelvin)
    {
        var saturation = GetSaturationState(pressureKpaAbsolute);

        // A target up to the tolerance above hg is treated as saturated. The clamp then pins the
        // quality to 1 while the stored enthalpy keeps the exact target.
        if (targetSpecificEnthalpyKjPerKg
            <= saturation.VaporSpecificEnthalpyKjPerKg + SaturationToleranceKjPerKg)
        {
            var vaporQualityFraction = Math.Clamp(
                (targetSpecificEnthalpyKjPerKg
                    - saturation.LiquidSpecificEnthalpyKjPerKg)
                    / saturation.LatentHeatKjPerKg,
                0,
                1);

            return new ResolvedSteamState(
                saturation.TemperatureKelvin,
                targetSpecificEnthalpyKjPerKg,
                vaporQualityFraction);
        }

        // If the target lies past hg but the limit does not allow any superheat, the state cannot
        // be reached.
        if (maximumTemperatureKelvin <= saturation.TemperatureKelvin)
        {
            throw new ArgumentOutOfRangeException(
                nameof(targetSpecificEnthalpyKjPerKg),
                targetSpecificEnthalpyKjPerKg,
                "The requested enthalpy requires superheated steam above the "
                + "supplied temperature limit.");
        }

        var limitSpecificEnthalpyKjPerKg = GetSuperheatedSpecificEnthalpyKjPerKg(
            pressureKpaAbsolute,
            maximumTemperatureKelvin);
        // The tolerance scales with the magnitude of the enthalpy, with the constant as a floor.
        // This way, a target computed at the limit temperature is not rejected because of
        // rounding.
        var enthalpyTolerance = Math.Max(
            SaturationToleranceKjPerKg,
            1e-10 * Math.Abs(limitSpecificEnthalpyKjPerKg));
        if (targetSpecificEnthalpyKjPerKg > limitSpecificEnthalpyKjPerKg + enthalpyTolerance)
        {
            throw new ArgumentOutOfRangeException(
                nameof(targetSpecificEnthalpyKjPerKg),
                targetSpecificEnthalpyKjPerKg,
                "The requested steam enthalpy exceeds the supplied temperature limit.");
        }

        // The enthalpy has already been bounded by the limit, so this inversion should land
        // between saturation and the limit. The check after it guards against results outside that
        // range.
        var temperatureKelvin = GetSuperheatedTemperatureKelvin(
            pressureKpaAbsolute,
            targetSpecificEnthalpyKjPerKg,
            saturation);

        var temperatureTolerance = Math.Max(
            SaturationToleranceKjPerKg,
            1e-10 * maximumTemperatureKelvin);
        if (!double.IsFinite(temperatureKelvin)
            || temperatureKelvin <= saturation.TemperatureKelvin
            || temperatureKelvin > maximumTemperatureKelvin + temperatureTolerance)
        {
            throw new ArgumentOutOfRangeException(
                nameof(targetSpecificEnthalpyKjPerKg),
                targetSpecificEnthalpyKjPerKg,
                "The direct IF97 pressure/enthalpy inversion left the supported "
                + "superheated domain.");
        }

        return new ResolvedSteamState(
            temperatureKelvin,
            targetSpecificEnthalpyKjPerKg,
            VaporQualityFraction: null);
    }

    private static double GetSuperheatedTemperatureKelvin(
        double pressureKpaAbsolute,
        double specificEnthalpyKjPerKg,
        SaturationState saturation)
    {
        // The counter is incremented before the adapter call, so it also counts calls that end in
        // an exception.
        ++s_directTemperatureInversionCount;
        var temperatureKelvin = SeuIf97PrimitiveAdapter.EvaluateTemperatureFromPressureEnthalpy(
            pressureKpaAbsolute,
            specificEnthalpyKjPerKg);

        // IF97 results very close to saturation are replaced by linear interpolation between
        // saturated vapor and a point 0.001 K above saturation. This keeps temperature continuous
        // with the saturated branch.
        var referenceTemperatureKelvin = saturation.TemperatureKelvin
            + SaturationInterpolationBandKelvin;
        // The direct result only triggers the check when it lies within two band widths of
        // saturation. The enthalpy comparison below then decides whether to interpolate.
        if (temperatureKelvin <= referenceTemperatureKelvin + SaturationInterpolationBandKelvin)
        {
            var referenceEnthalpyKjPerKg = GetSuperheatedSpecificEnthalpyKjPerKg(
                pressureKpaAbsolute,
                referenceTemperatureKelvin);

            if (specificEnthalpyKjPerKg <= referenceEnthalpyKjPerKg)
            {
                // For example, with Tsat 400, hg 2700 and reference enthalpy 2700.002 at 400.001
                // K, an input of 2700.001 gives a fraction of 0.5 and a temperature of 400.0005 K.
                var interpolationFraction =
                    (specificEnthalpyKjPerKg - saturation.VaporSpecificEnthalpyKjPerKg)
                    / (referenceEnthalpyKjPerKg - saturation.VaporSpecificEnthalpyKjPerKg);
                return saturation.TemperatureKelvin
                    + interpolationFraction
                        * (referenceTemperatureKelvin - saturation.TemperatureKelvin);
            }
        }

        return temperatureKelvin;
    }

    /// <summary>
    /// The cache is keyed on exact pressure equality. A NaN pressure never matches, because NaN is
    /// not equal to itself.
    /// </summary>
    private static SaturationState GetSaturationState(double pressureKpaAbsolute)
    {
        if (s_hasCachedSaturation
            && pressureKpaAbsolute == s_cachedSaturationPressureKpaAbsolute)
        {
            return s_cachedSaturation;
        }

        var properties = SeuIf97PrimitiveAdapter.EvaluateSaturatedEnthalpiesAtPressure(
            pressureKpaAbsolute);
        var saturation = new SaturationState(
            properties.TemperatureKelvin,
            properties.LiquidSpecificEnthalpyKjPerKg,
            properties.VaporSpecificEnthalpyKjPerKg);
        // The pressure and state are written before the flag is set, so the flag is only true once
        // both fields hold the new entry.
        s_cachedSaturationPressureKpaAbsolute = pressureKpaAbsolute;
        s_cachedSaturation = saturation;
        s_hasCachedSaturation = true;
        return saturation;
    }

    private static double GetSuperheatedSpecificEnthalpyKjPerKg(
        double pressureKpaAbsolute,
        double temperatureKelvin)
    {
        if (Matches(in s_superheatedEnthalpyCache0, pressureKpaAbsolute, temperatureKelvin))
            return s_superheatedEnthalpyCache0.SpecificEnthalpyKjPerKg;
        if (Matches(in s_superheatedEnthalpyCache1, pressureKpaAbsolute, temperatureKelvin))
            return s_superheatedEnthalpyCache1.SpecificEnthalpyKjPerKg;

        // This uses the same band as GetSuperheatedTemperatureKelvin, so the forward and inverse
        // mappings agree near saturation.
        var saturation = GetSaturationState(pressureKpaAbsolute);
        var referenceTemperatureKelvin = saturation.TemperatureKelvin
            + SaturationInterpolationBandKelvin;
        double specificEnthalpyKjPerKg;

        // Temperatures at or below saturation fall through to the direct IF97 evaluation. The
        // interpolation only covers the open band between saturation and the reference point.
        if (temperatureKelvin > saturation.TemperatureKelvin
            && temperatureKelvin < referenceTemperatureKelvin)
        {
            var referenceEnthalpy = SeuIf97PrimitiveAdapter
                .EvaluateEnthalpyFromPressureTemperature(
                    pressureKpaAbsolute,
                    referenceTemperatureKelvin);
            var interpolationFraction = (temperatureKelvin
                - saturation.TemperatureKelvin)
                / (referenceTemperatureKelvin - saturation.TemperatureKelvin);
            specificEnthalpyKjPerKg = saturation.VaporSpecificEnthalpyKjPerKg
                + interpolationFraction
                    * (referenceEnthalpy - saturation.VaporSpecificEnthalpyKjPerKg);
        }
        else
        {
            specificEnthalpyKjPerKg = SeuIf97PrimitiveAdapter
                .EvaluateEnthalpyFromPressureTemperature(
                    pressureKpaAbsolute,
                    temperatureKelvin);
        }

        var entry = new SuperheatedEnthalpyCacheEntry(
            IsValid: true,
            pressureKpaAbsolute,
            temperatureKelvin,
            specificEnthalpyKjPerKg);
        // Writes go to the two slots in turn, so the two most recently computed points stay
        // cached. A lookup hit does not change which slot is replaced next.
        if (s_superheatedEnthalpyCacheNext == 0)
            s_superheatedEnthalpyCache0 = entry;
        else
            s_superheatedEnthalpyCache1 = entry;
        s_superheatedEnthalpyCacheNext ^= 1;

        return specificEnthalpyKjPerKg;
    }

    /// <summary>
    /// Uses exact floating-point equality, so even a tiny difference in pressure or temperature is
    /// a cache miss.
    /// </summary>
    private static bool Matches(
        in SuperheatedEnthalpyCacheEntry entry,
        double pressureKpaAbsolute,
        double temperatureKelvin)
        => entry.IsValid
            && entry.PressureKpaAbsolute == pressureKpaAbsolute
            && entry.TemperatureKelvin == temperatureKelvin;

    private static void RequireFinite(double value, string parameterName)
    {
        if (!double.IsFinite(value))
            throw new ArgumentOutOfRangeException(parameterName, value, "Value must be finite.");
    }

    private static void RequireNonNegativeFinite(double value, string parameterName)
    {
        RequireFinite(value, parameterName);

        if (value < 0)
        {
            throw new ArgumentOutOfRangeException(
                parameterName,
                value,
                "Value must be non-negative.");
        }
    }

    private static void RequirePositiveFinite(double value, string parameterName)
    {
        RequireFinite(value, parameterName);

        if (value <= 0)
        {
            throw new ArgumentOutOfRangeException(
                parameterName,
                value,
                "Value must be greater than zero.");
        }
    }

    /// <summary>
    /// Holds a resolved pressure–enthalpy state. Materialize sends it back through the constructor,
    /// which validates it again.
    /// </summary>
    internal readonly record struct ResolvedPressureEnthalpy(
        double MassFlowKgPerSecond,
        double PressureKpaAbsolute,
        double TemperatureKelvin,
        double SpecificEnthalpyKjPerKg,
        double? VaporQualityFraction)
    {
        internal SteamStream Materialize()
            => new(
                MassFlowKgPerSecond,
                PressureKpaAbsolute,
                TemperatureKelvin,
                SpecificEnthalpyKjPerKg,
                VaporQualityFraction);
    }

    /// <summary>
    /// Holds the outcome of ResolveHeating together with the stream that produced it.
    /// WithResolvedHeating uses Source to check that the result belongs to the stream it is applied
    /// to.
    /// </summary>
    internal readonly record struct ResolvedHeating(
        SteamStream Source,
        double AddedEnthalpyFlowKw,
        double TemperatureKelvin,
        double SpecificEnthalpyKjPerKg,
        double? VaporQualityFraction);

    private readonly record struct ResolvedSteamState(
        double TemperatureKelvin,
        double SpecificEnthalpyKjPerKg,
        double? VaporQualityFraction);

    private readonly record struct SuperheatedEnthalpyCacheEntry(
        bool IsValid,
        double PressureKpaAbsolute,
        double TemperatureKelvin,
        double SpecificEnthalpyKjPerKg);

    /// <summary>
    /// Saturation data at one pressure. The latent heat is derived from the two enthalpies rather
    /// than stored.
    /// </summary>
    private readonly record struct SaturationState(
        double TemperatureKelvin,
        double LiquidSpecificEnthalpyKjPerKg,
        double VaporSpecificEnthalpyKjPerKg)
    {
        public double LatentHeatKjPerKg
            => VaporSpecificEnthalpyKjPerKg - LiquidSpecificEnthalpyKjPerKg;
    }
}
