/*
 * Holds a scalar snapshot of a steam drum's water and steam inventory and maps its liquid volume
 * to a drum level. Project checks the reference and geometry inputs, then takes the state's liquid
 * volume. It moves a center level by a fixed offset plus a scaled volume difference spread over
 * the dome area, then clamps the result to the drum height. The result keeps both the raw and the
 * clamped levels and flags when they differ. The exception type pairs a message with a quality
 * value and a state snapshot.
 */
namespace Sollania.Engine.Simulation.Zonal.Coupling;

/// <summary>Immutable scalar saturated-superheated carrier for drum water/level reconciliation.</summary>
public sealed record class SteamWaterInventoryState
{
    /// <summary>
    /// The constructor is internal, so only this assembly can build states, and it stores every
    /// value as given without checks.
    /// </summary>
    internal SteamWaterInventoryState(
        double drumVolumeCubicMetres,
        double totalMassKg,
        double liquidMassKg,
        double vaporMassKg,
        double pressureKpaAbsolute,
        double waterVaporPressureKpaAbsolute,
        double temperatureKelvin,
        double vaporQualityFraction,
        double liquidSpecificVolumeCubicMetresPerKg,
        double vaporSpecificVolumeCubicMetresPerKg,
        double storedInternalEnergyKj,
        double cumulativeAppliedEvaporationEnergyKj)
    {
        DrumVolumeCubicMetres = drumVolumeCubicMetres;
        TotalMassKg = totalMassKg;
        LiquidMassKg = liquidMassKg;
        VaporMassKg = vaporMassKg;
        PressureKpaAbsolute = pressureKpaAbsolute;
        WaterVaporPressureKpaAbsolute = waterVaporPressureKpaAbsolute;
        TemperatureKelvin = temperatureKelvin;
        VaporQualityFraction = vaporQualityFraction;
        LiquidSpecificVolumeCubicMetresPerKg = liquidSpecificVolumeCubicMetresPerKg;
        VaporSpecificVolumeCubicMetresPerKg = vaporSpecificVolumeCubicMetresPerKg;
        StoredInternalEnergyKj = storedInternalEnergyKj;
        CumulativeAppliedEvaporationEnergyKj = cumulativeAppliedEvaporationEnergyKj;
    }

    public double DrumVolumeCubicMetres { get; }

    public double TotalMassKg { get; }

    public double LiquidMassKg { get; }

    public double VaporMassKg { get; }

    public double PressureKpaAbsolute { get; }

    public double WaterVaporPressureKpaAbsolute { get; }

    public double TemperatureKelvin { get; }

    public double VaporQualityFraction { get; }

    public double LiquidSpecificVolumeCubicMetresPerKg { get; }

    public double VaporSpecificVolumeCubicMetresPerKg { get; }

    /// <summary>
    /// Computed on each read rather than stored, so it follows whatever mass and specific volume
    /// the state holds; for example, 1000 kg at 0.001 m³/kg gives 1 m³.
    /// </summary>
    public double LiquidVolumeCubicMetres => LiquidMassKg * LiquidSpecificVolumeCubicMetresPerKg;

    public double VaporVolumeCubicMetres => VaporMassKg * VaporSpecificVolumeCubicMetresPerKg;

    public double StoredInternalEnergyKj { get; }

    public double CumulativeAppliedEvaporationEnergyKj { get; }
}

/// <summary>Pure mapping from a finite scalar inventory to drum geometry, before visible publication clamping.</summary>
public static class SteamWaterLevelReferenceProjector
{
    public static SteamWaterLevelReferenceProjection Project(
        SteamWaterInventoryState state,
        double referenceMassKg,
        double referenceQuality,
        double referenceLiquidVolumeCubicMetres,
        double domeAreaSquareMetres,
        double maximumLevelMetres,
        double inventoryFraction,
        double coldAndDarkLevelOffsetMetres,
        double centerLevelFraction)
    {
        ArgumentNullException.ThrowIfNull(state);
        RequirePositiveFinite(referenceMassKg, nameof(referenceMassKg));
        // Reference quality is only range-checked and copied into the result; it does not affect
        // the computed level.
        if (!double.IsFinite(referenceQuality) || referenceQuality < 0.0 || referenceQuality > 1.0)
        {
            throw new ArgumentOutOfRangeException(nameof(referenceQuality), "Reference quality must be finite and in [0, 1].");
        }

        RequirePositiveFinite(referenceLiquidVolumeCubicMetres, nameof(referenceLiquidVolumeCubicMetres));
        RequirePositiveFinite(domeAreaSquareMetres, nameof(domeAreaSquareMetres));
        RequirePositiveFinite(maximumLevelMetres, nameof(maximumLevelMetres));
        // Zero is excluded, so the volume difference always moves the level by some amount.
        if (!double.IsFinite(inventoryFraction) || inventoryFraction <= 0.0 || inventoryFraction > 1.0)
        {
            throw new ArgumentOutOfRangeException(nameof(inventoryFraction), "Inventory fraction must be finite and in (0, 1].");
        }

        if (!double.IsFinite(centerLevelFraction) || centerLevelFraction < 0.0 || centerLevelFraction > 1.0)
        {
            throw new ArgumentOutOfRangeException(nameof(centerLevelFraction), "Center level fraction must be finite and in [0, 1].");
        }

        if (!double.IsFinite(coldAndDarkLevelOffsetMetres))
        {
            throw new ArgumentOutOfRangeException(nameof(coldAndDarkLevelOffsetMetres), "Cold-and-dark level offset must be finite.");
        }

        double actualLiquidVolume = state.LiquidVolumeCubicMetres;
        // The derived volume is checked separately because the carrier does no validation; a
        // negative mass, or an infinite mass times a zero specific volume (which gives NaN), is
        // rejected here.
        RequireNonNegativeFinite(actualLiquidVolume, nameof(state.LiquidVolumeCubicMetres));
        double centerLevel = centerLevelFraction * maximumLevelMetres;
        double volumeDelta = actualLiquidVolume - referenceLiquidVolumeCubicMetres;
        // Worked example: maximum 2 m and center fraction 0.5 give a center of 1 m. Add an offset
        // of 0.1 m. Actual volume 3 m³ against a 2 m³ reference gives a delta of 1 m³. With an
        // inventory fraction of 0.5 and a dome area of 4 m², the level is 1 + 0.1 + 0.5 × 1 / 4 =
        // 1.225 m.
        double unconstrainedLevel = centerLevel + coldAndDarkLevelOffsetMetres + inventoryFraction * volumeDelta / domeAreaSquareMetres;
        // Clamps to the drum's range; in the example above, a raw level of 2.3 m would become 2 m.
        double projectedLevel = Math.Clamp(unconstrainedLevel, 0.0, maximumLevelMetres);
        // The exact inequality in the last argument is reliable because Math.Clamp returns its
        // input unchanged when it lies within range.
        return new SteamWaterLevelReferenceProjection(
            referenceMassKg,
            referenceQuality,
            referenceLiquidVolumeCubicMetres,
            coldAndDarkLevelOffsetMetres,
            actualLiquidVolume,
            volumeDelta,
            unconstrainedLevel,
            projectedLevel,
            unconstrainedLevel != projectedLevel);
    }

    /// <summary>
    /// A NaN input fails double.IsFinite, so it is rejected with the same exception as an
    /// out-of-range value.
    /// </summary>
    private static void RequirePositiveFinite(double value, string parameterName)
    {
        if (!double.IsFinite(value) || value <= 0.0) throw new ArgumentOutOfRangeException(parameterName, "Value must be finite and positive.");
    }

    private static void RequireNonNegativeFinite(double value, string parameterName)
    {
        if (!double.IsFinite(value) || value < 0.0) throw new ArgumentOutOfRangeException(parameterName, "Value must be finite and non-negative.");
    }
}

/// <summary>
/// UnconstrainedLevelMetres may fall outside [0, maximum], while ProjectedLevelMetres never does;
/// GeometryClamped is true exactly when the two differ.
/// </summary>
public readonly record struct SteamWaterLevelReferenceProjection(
    double ReferenceMassKg,
    double ReferenceQuality,
    double ReferenceLiquidVolumeCubicMetres,
    double ColdAndDarkLevelOffsetMetres,
    double ActualLiquidVolumeCubicMetres,
    double LiquidVolumeDeltaCubicMetres,
    double UnconstrainedLevelMetres,
    double ProjectedLevelMetres,
    bool GeometryClamped);

/// <summary>Reference projection exception carrying the actual quality estimate and preserved scalar state.</summary>
public sealed class SteamWaterLevelReferenceProjectionException : InvalidOperationException
{
    /// <summary>
    /// Keeps the given state reference and quality as passed, so a handler can inspect the
    /// inventory that failed.
    /// </summary>
    public SteamWaterLevelReferenceProjectionException(string message, double referenceQuality, SteamWaterInventoryState state)
        : base(message)
    {
        ReferenceQuality = referenceQuality;
        State = state;
    }

    public double ReferenceQuality { get; }

    public SteamWaterInventoryState State { get; }
}
