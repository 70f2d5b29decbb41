using Sollania.Contracts.Zonal;
using Sollania.Engine.Simulation.Zonal.Coupling;

namespace Sollania.Engine.Simulation.Zonal.DrumLevel;

/// <summary>
/// Algebraic constants for SUNDER's compressed drum-level model.
/// </summary>
/// <remarks>
/// These are not separate state variables. At initial conditions, SUNDER balances
/// FSC = FLASH + TOT on its reference-quality false-level algebraic loop; these
/// values must reproduce that initialization, so SUNDER's PDVAR/LWCF/LVDLC/DCFL
/// initialization constants are not user-tunable in the archival build.
/// </remarks>
public sealed record DrumLevelDynamicsParameters
{
    /// <summary>
    /// Initializes dynamic parameters after independent physical validation.
    /// </summary>
    /// <param name="domeVolumeCubicMetres">Steam-dome working volume in cubic metres.</param>
    /// <param name="domeAreaSquareMetres">Steam-dome cross-sectional area in square metres.</param>
    /// <param name="inventoryFraction">SUNDER DLTC fraction of inventory in the steam-dome nondrainage volume.</param>
    /// <param name="flashImpactFraction">SUNDER DLMC multiplier on flash-driven algebraic impact.</param>
    /// <param name="feedImpactFraction">SUNDER DLMC multiplier on feedwater-driven algebraic impact.</param>
    /// <param name="maximumFalseLevelMetres">SUNDER DLNV false-level amplitude limit, in metres.</param>
    /// <param name="falseLevelTimeConstantSeconds">SUNDER DLDC weighted false-level time constant, in seconds.</param>
    /// <param name="flashGain">SUNDER DLMC resistance gain derived from its flash mass/property coefficient.</param>
    /// <param name="feedGain">SUNDER DLMC resistance gain derived from its feedwater mass/property coefficients.</param>
    /// <param name="feedSubcoolingReferenceKelvin">SUNDER balance-pair subcooling reference, in kelvin.</param>
    /// <param name="referenceMassKg">SUNDER balance-pair total-mass reference, in kg.</param>
    /// <param name="referenceQuality">SUNDER balance-pair vapor-quality reference.</param>
    /// <param name="referenceLiquidVolumeCubicMetres">SUNDER balance-pair collapsed-liquid reference, in cubic metres.</param>
    /// <param name="coldAndDarkLevelOffsetMetres">SUNDER drum-placement offset used in DLVLC initialization, in metres.</param>
    /// <param name="centerLevelFraction">SUNDER DLLC center-to-span level fraction.</param>
    /// <param name="pressureFilterTimeConstantSeconds">SUNDER's fixed 0.35 s pressure-impact filter.</param>
    /// <param name="feedFilterTimeConstantSeconds">SUNDER's fixed 0.5 s feedwater-impact filter.</param>
    /// <param name="fshActivationThresholdMetres">Positive algebraic FSH activation threshold, in metres.</param>
    /// <param name="fshDeactivationThresholdMetres">Non-negative FSH deactivation threshold; must be below activation.</param>
    /// <param name="journalCapacity">Finite non-overwriting event-journal capacity.</param>
    public DrumLevelDynamicsParameters(
        double domeVolumeCubicMetres,
        double domeAreaSquareMetres,
        double inventoryFraction,
        double flashImpactFraction,
        double feedImpactFraction,
        double maximumFalseLevelMetres,
        double falseLevelTimeConstantSeconds,
        double flashGain,
        double feedGain,
        double feedSubcoolingReferenceKelvin,
        double referenceMassKg,
        double referenceQuality,
        double referenceLiquidVolumeCubicMetres,
        double coldAndDarkLevelOffsetMetres,
        double centerLevelFraction,
        double pressureFilterTimeConstantSeconds = 0.35,
        double feedFilterTimeConstantSeconds = 0.5,
        double fshActivationThresholdMetres = 0.001,
        double fshDeactivationThresholdMetres = 0.0005,
        int journalCapacity = 256)
    {
        // Every argument is checked before any property is set, so a failing argument throws
        // before a partly built instance can exist, and the order of the checks only decides which
        // parameter name the exception reports first.
        RequirePositiveFinite(domeVolumeCubicMetres, nameof(domeVolumeCubicMetres));
        // The area must be strictly positive because MaximumLevelMetres divides the dome volume by
        // it; for example 6 cubic metres over 4 square metres gives a maximum level of 1.5 m.
        RequirePositiveFinite(domeAreaSquareMetres, nameof(domeAreaSquareMetres));
        // The inventory fraction may not be zero, whereas the impact fractions, the reference
        // quality and the center level fraction below all accept zero; every fraction is capped at
        // 1.
        RequireFraction(inventoryFraction, nameof(inventoryFraction), allowZero: false);
        RequireFraction(flashImpactFraction, nameof(flashImpactFraction), allowZero: true);
        RequireFraction(feedImpactFraction, nameof(feedImpactFraction), allowZero: true);
        // A false-level limit of zero is accepted, as are zero flash and feed gains, while the
        // time constants and reference values further down must be strictly positive.
        RequireNonNegativeFinite(maximumFalseLevelMetres, nameof(maximumFalseLevelMetres));
        RequirePositiveFinite(falseLevelTimeConstantSeconds,
            nameof(falseLevelTimeConstantSeconds));
        RequireNonNegativeFinite(flashGain, nameof(flashGain));
        RequireNonNegativeFinite(feedGain, nameof(feedGain));
        RequirePositiveFinite(feedSubcoolingReferenceKelvin,
            nameof(feedSubcoolingReferenceKelvin));
        RequirePositiveFinite(referenceMassKg, nameof(referenceMassKg));
        RequireFraction(referenceQuality, nameof(referenceQuality), allowZero: true);
        RequirePositiveFinite(referenceLiquidVolumeCubicMetres,
            nameof(referenceLiquidVolumeCubicMetres));
        // The cold-and-dark offset is the only value that may be negative, so the only check on it
        // is that it is finite.
        RequireFinite(coldAndDarkLevelOffsetMetres, nameof(coldAndDarkLevelOffsetMetres));
        RequireFraction(centerLevelFraction, nameof(centerLevelFraction), allowZero: true);
        RequirePositiveFinite(pressureFilterTimeConstantSeconds,
            nameof(pressureFilterTimeConstantSeconds));
        RequirePositiveFinite(feedFilterTimeConstantSeconds,
            nameof(feedFilterTimeConstantSeconds));
        RequirePositiveFinite(fshActivationThresholdMetres,
            nameof(fshActivationThresholdMetres));
        RequireNonNegativeFinite(fshDeactivationThresholdMetres,
            nameof(fshDeactivationThresholdMetres));
        // The deactivation threshold must sit strictly below the activation threshold, which gives
        // the FSH switching a gap of hysteresis; with the defaults the gap is 0.001 m minus 0.0005
        // m, or 0.5 mm, and equal thresholds are rejected.
        if (fshDeactivationThresholdMetres >= fshActivationThresholdMetres)
        {
            throw new ArgumentOutOfRangeException(
                nameof(fshDeactivationThresholdMetres),
                "FSH deactivation threshold must be below its activation threshold.");
        }

        // Zero or a negative capacity is rejected, so the journal always has room for at least one
        // event.
        if (journalCapacity <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(journalCapacity));
        }

        DomeVolumeCubicMetres = domeVolumeCubicMetres;
        DomeAreaSquareMetres = domeAreaSquareMetres;
        InventoryFraction = inventoryFraction;
        FlashImpactFraction = flashImpactFraction;
        FeedImpactFraction = feedImpactFraction;
        MaximumFalseLevelMetres = maximumFalseLevelMetres;
        FalseLevelTimeConstantSeconds = falseLevelTimeConstantSeconds;
        FlashGain = flashGain;
        FeedGain = feedGain;
        FeedSubcoolingReferenceKelvin = feedSubcoolingReferenceKelvin;
        ReferenceMassKg = referenceMassKg;
        ReferenceQuality = referenceQuality;
        ReferenceLiquidVolumeCubicMetres = referenceLiquidVolumeCubicMetres;
        ColdAndDarkLevelOffsetMetres = coldAndDarkLevelOffsetMetres;
        CenterLevelFraction = centerLevelFraction;
        PressureFilterTimeConstantSeconds = pressureFilterTimeConstantSeconds;
        FeedFilterTimeConstantSeconds = feedFilterTimeConstantSeconds;
        FshActivationThresholdMetres = fshActivationThresholdMetres;
        FshDeactivationThresholdMetres = fshDeactivationThresholdMetres;
        JournalCapacity = journalCapacity;
    }

    /// <summary>Steam-dome working volume, in cubic metres.</summary>
    public double DomeVolumeCubicMetres { get; }

    /// <summary>Steam-dome cross-sectional area, in square metres.</summary>
    public double DomeAreaSquareMetres { get; }

    /// <summary>Dimensionless SUNDER DLTC fraction of inventory in the dome volume.</summary>
    public double InventoryFraction { get; }

    /// <summary>Dimensionless SUNDER DLMC multiplier on the flash-driven algebraic mass-impact term.</summary>
    public double FlashImpactFraction { get; }

    /// <summary>Dimensionless SUNDER DLMC multiplier on the feedwater-driven algebraic mass-impact term.</summary>
    public double FeedImpactFraction { get; }

    /// <summary>False-level amplitude limit, in metres.</summary>
    public double MaximumFalseLevelMetres { get; }

    /// <summary>Time constant of the weighted false-level algebraic loop, in seconds.</summary>
    public double FalseLevelTimeConstantSeconds { get; }

    /// <summary>Resistance gain derived from SUNDER DLMC's flash coefficient product, in metres per kilogram per second.</summary>
    public double FlashGain { get; }

    /// <summary>Resistance gain derived from SUNDER DLMC's feedwater mass/property coefficients, in metres per kilogram per second.</summary>
    public double FeedGain { get; }

    /// <summary>Feedwater-subcooling reference, in kelvin, for SUNDER's balance-pair initialization.</summary>
    public double FeedSubcoolingReferenceKelvin { get; }

    /// <summary>Reference total water mass, in kilograms, for SUNDER's balance-pair initialization.</summary>
    public double ReferenceMassKg { get; }

    /// <summary>Reference vapor-quality fraction for SUNDER's balance-pair initialization.</summary>
    public double ReferenceQuality { get; }

    /// <summary>Reference collapsed-liquid volume, in cubic metres, for SUNDER's balance-pair initialization.</summary>
    public double ReferenceLiquidVolumeCubicMetres { get; }

    /// <summary>Cold-drum geometric level offset, in metres, from SUNDER's DLVLC initialization.</summary>
    public double ColdAndDarkLevelOffsetMetres { get; }

    /// <summary>Center-to-span drum level fraction used by SUNDER's DLLC value table.</summary>
    public double CenterLevelFraction { get; }

    /// <summary>Pressure-impact first-order filter time constant, in seconds.</summary>
    public double PressureFilterTimeConstantSeconds { get; }

    /// <summary>Feedwater-impact first-order filter time constant, in seconds.</summary>
    public double FeedFilterTimeConstantSeconds { get; }

    /// <summary>Positive algebraic FSH activation threshold, in metres; SUNDER's false-threshold bootstrap constant.</summary>
    public double FshActivationThresholdMetres { get; }

    /// <summary>Non-negative algebraic FSH deactivation threshold, in metres; below the activation threshold.</summary>
    public double FshDeactivationThresholdMetres { get; }

    /// <summary>Highest representable level in the isothermal dome, in metres.</summary>
    public double MaximumLevelMetres =>
        DomeVolumeCubicMetres / DomeAreaSquareMetres;

    /// <summary>Finite non-overwriting event-journal capacity.</summary>
    public int JournalCapacity { get; }

    /// <summary>
    /// Derives drum-level parameters only from already-validated zonal configuration
    /// and the actual hydrothermal initial state.
    /// </summary>
    /// <param name="zonal">Validated zonal plant configuration that supplies
    /// drum geometry and drum-level dynamics parameters.</param>
    /// <param name="initialInventoryState">The hydrothermal initial inventory
    /// state used to anchor the drum-level model.</param>
    /// <returns>A populated <see cref="DrumLevelDynamicsParameters"/> instance.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="zonal"/> or
    /// <paramref name="initialInventoryState"/> is <see langword="null"/>.</exception>
    /// <exception cref="ArgumentException">The inventory state does not match the
    /// configured initial water mass or drum volume.</exception>
    public static DrumLevelDynamicsParameters FromConfiguration(
        ZonalPlantConfiguration zonal,
        SteamWaterInventoryState initialInventoryState)
    {
        // Both arguments are checked for null before either is read, so a null state fails with
        // ArgumentNullException rather than on a member access.
        ArgumentNullException.ThrowIfNull(zonal);
        ArgumentNullException.ThrowIfNull(initialInventoryState);

        ZonalDrumLevelDynamicsConfiguration d = zonal.DrumLevelDynamics;
        // Exact double equality is used, so a state whose mass was recomputed and differs only by
        // rounding is rejected; the state must carry the configured initial mass value unchanged.
        bool initialStateFromConfig =
            initialInventoryState.TotalMassKg == zonal.SteamWaterSystem.InitialWaterMassKg;
        if (!initialStateFromConfig)
        {
            throw new ArgumentException(
                "The drum-level reference state must contain the configured initial water mass.",
                nameof(initialInventoryState));
        }

        // Like the mass check, this compares the drum volume exactly, so the reference state must
        // be built from the configured steam-water volume itself.
        bool volumeFromConfig =
            initialInventoryState.DrumVolumeCubicMetres == zonal.SteamWaterSystem.DrumVolumeCubicMetres;
        if (!volumeFromConfig)
        {
            throw new ArgumentException(
                "The drum-level reference state must use the configured steam-water volume.",
                nameof(initialInventoryState));
        }

        // The filter time constants, the FSH thresholds and the journal capacity are not passed
        // here, so this path always uses the constructor defaults of 0.35 s, 0.5 s, 0.001 m,
        // 0.0005 m and 256 entries.
        return new DrumLevelDynamicsParameters(
            d.DomeVolumeCubicMetres,
            d.DomeAreaSquareMetres,
            d.InventoryFraction,
            d.FlashImpactFraction,
            d.FeedImpactFraction,
            d.MaximumFalseLevelMetres,
            d.FalseLevelTimeConstantSeconds,
            d.FlashGain,
            d.FeedGain,
            d.FeedSubcoolingReferenceKelvin,
            initialInventoryState.TotalMassKg,
            initialInventoryState.VaporQualityFraction,
            initialInventoryState.LiquidVolumeCubicMetres,
            d.ColdAndDarkLevelOffsetMillimetres / 1000.0,
            d.CenterLevelFraction);
    }

    private static void RequirePositiveFinite(double value, string parameterName)
    {
        // The negated IsFinite test also rejects NaN; a plain comparison such as value <= 0 is
        // false for NaN and would let it through.
        if (!double.IsFinite(value) || value <= 0)
        {
            throw new ArgumentOutOfRangeException(
                parameterName,
                "Value must be finite and positive.");
        }
    }

    private static void RequireNonNegativeFinite(double value, string parameterName)
    {
        if (!double.IsFinite(value) || value < 0)
        {
            throw new ArgumentOutOfRangeException(
                parameterName,
                "Value must be finite and non-negative.");
        }
    }

    private static void RequireFinite(double value, string parameterName)
    {
        if (!double.IsFinite(value))
        {
            throw new ArgumentOutOfRangeException(
                parameterName,
                "Value must be finite.");
        }
    }

    private static void RequireFraction(
        double value,
        string parameterName,
        bool allowZero = true)
    {
        // With allowZero false the lower bound is double.Epsilon, the smallest positive double, so
        // exactly zero is rejected while any positive value up to and including 1 passes; negative
        // values, NaN and infinities are always rejected.
        double minimum = allowZero ? 0 : double.Epsilon;
        if (!double.IsFinite(value) || value < minimum || value > 1)
        {
            throw new ArgumentOutOfRangeException(
                parameterName,
                "Value must be a finite fraction.");
        }
    }
}
