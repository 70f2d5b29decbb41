/*
 * Declares immutable configuration records for a zonal simulation: startup control switches, steam
 * separation, drum level dynamics and a steam outlet system built from other records. Each bool or
 * double property carries a ZonalConfigurationField attribute giving its unit, marking a change as
 * ResetRequired and, on the double fields, an allowed minimum and maximum. Each of these
 * attributes also takes a source note from its record's private constant. Every property is
 * required and init-only, so all values must be supplied in the object initializer and cannot be
 * reassigned afterwards. A changed configuration therefore means building a new instance, for
 * example with a `with` expression.
 */
using Sollania.Contracts.Thermal;

namespace Sollania.Contracts.Zonal;

/// <summary>Students disable startup safety support to isolate power/flow dynamics. Reset required.</summary>
public sealed record ZonalStartupControlConfiguration
{
    /// <summary>
    /// The two switches use the attribute form without bounds, since a bool has no numeric range.
    /// </summary>
    [ZonalConfigurationField(ThermalQuantityUnit.None, ZonalConfigurationMutability.ResetRequired, Source)]
    public required bool CoFiringEnabled { get; init; }
    [ZonalConfigurationField(ThermalQuantityUnit.None, ZonalConfigurationMutability.ResetRequired, Source)]
    public required bool TdsPidEnabled { get; init; }

    /// <summary>
    /// Declared as a const because attribute arguments must be compile-time constants. That is also
    /// why the attributes above can use it even though it appears after them.
    /// </summary>
    private const string Source = "Dimensionally converted educational engineering seed; not a calibrated value.";
}

public sealed record ZonalSteamSeparationConfiguration
{
    /// <summary>
    /// This note is shared by every field attribute in this record, so changing it changes the
    /// source text reported for all of them.
    /// </summary>
    private const string Source = "Uncalibrated engineering seed; requires external plant data and sensitivity analysis.";

    [ZonalConfigurationField(ThermalQuantityUnit.SquareMetres, ZonalConfigurationMutability.ResetRequired, 0.01, 100.0, Source)]
    public required double EffectiveAreaSquareMetres { get; init; }
    /// <summary>
    /// Bounded to 0.01 through 2.0, so a zero or negative coefficient falls outside the declared
    /// range.
    /// </summary>
    [ZonalConfigurationField(ThermalQuantityUnit.None, ZonalConfigurationMutability.ResetRequired, 0.01, 2.0, Source)]
    public required double SoudersBrownCoefficientMetresPerSecond { get; init; }
    [ZonalConfigurationField(ThermalQuantityUnit.Ratio, ZonalConfigurationMutability.ResetRequired, 0.0, 10.0, Source)]
    public required double CarryoverSeverity { get; init; }
    [ZonalConfigurationField(ThermalQuantityUnit.Ratio, ZonalConfigurationMutability.ResetRequired, 0.1, 10.0, Source)]
    public required double CarryoverExponent { get; init; }
    /// <summary>
    /// The lower bound of 0.01 seconds keeps the time constant strictly positive rather than
    /// allowing zero.
    /// </summary>
    [ZonalConfigurationField(ThermalQuantityUnit.Seconds, ZonalConfigurationMutability.ResetRequired, 0.01, 300.0, Source)]
    public required double CarryoverTimeConstantSeconds { get; init; }
    /// <summary>
    /// Restricted to 0.5 through 1.0, so a nominal inlet quality below one half is outside the
    /// declared range.
    /// </summary>
    [ZonalConfigurationField(ThermalQuantityUnit.Fraction, ZonalConfigurationMutability.ResetRequired, 0.5, 1.0, Source)]
    public required double NominalInletVaporQualityFraction { get; init; }
}

public sealed record ZonalDrumLevelDynamicsConfiguration
{
    private const string Source = "Uncalibrated engineering seed; requires external plant data and sensitivity analysis.";

    [ZonalConfigurationField(ThermalQuantityUnit.CubicMetres, ZonalConfigurationMutability.ResetRequired, 0.1, 100.0, Source)]
    public required double DomeVolumeCubicMetres { get; init; }
    [ZonalConfigurationField(ThermalQuantityUnit.SquareMetres, ZonalConfigurationMutability.ResetRequired, 0.1, 100.0, Source)]
    public required double DomeAreaSquareMetres { get; init; }
    /// <summary>
    /// The minimum of 0.001 rather than zero keeps the inventory fraction strictly positive.
    /// </summary>
    [ZonalConfigurationField(ThermalQuantityUnit.Fraction, ZonalConfigurationMutability.ResetRequired, 0.001, 1.0, Source)]
    public required double InventoryFraction { get; init; }
    [ZonalConfigurationField(ThermalQuantityUnit.Fraction, ZonalConfigurationMutability.ResetRequired, 0.0, 1.0, Source)]
    public required double FlashImpactFraction { get; init; }
    [ZonalConfigurationField(ThermalQuantityUnit.Fraction, ZonalConfigurationMutability.ResetRequired, 0.0, 1.0, Source)]
    public required double FeedImpactFraction { get; init; }
    [ZonalConfigurationField(ThermalQuantityUnit.None, ZonalConfigurationMutability.ResetRequired, 0.0, 1.0, Source)]
    public required double MaximumFalseLevelMetres { get; init; }
    [ZonalConfigurationField(ThermalQuantityUnit.Seconds, ZonalConfigurationMutability.ResetRequired, 0.01, 300.0, Source)]
    public required double FalseLevelTimeConstantSeconds { get; init; }
    [ZonalConfigurationField(ThermalQuantityUnit.Ratio, ZonalConfigurationMutability.ResetRequired, 0.0, 10.0, Source)]
    public required double FlashGain { get; init; }
    [ZonalConfigurationField(ThermalQuantityUnit.Ratio, ZonalConfigurationMutability.ResetRequired, 0.0, 10.0, Source)]
    public required double FeedGain { get; init; }
    [ZonalConfigurationField(ThermalQuantityUnit.KelvinDifference, ZonalConfigurationMutability.ResetRequired, 0.1, 200.0, Source)]
    public required double FeedSubcoolingReferenceKelvin { get; init; }
    /// <summary>
    /// This is the only field in these records whose range includes negative values, running from
    /// -500 to 500 millimetres.
    /// </summary>
    [ZonalConfigurationField(ThermalQuantityUnit.Millimetres, ZonalConfigurationMutability.ResetRequired, -500.0, 500.0, Source)]
    public required double ColdAndDarkLevelOffsetMillimetres { get; init; }
    [ZonalConfigurationField(ThermalQuantityUnit.Fraction, ZonalConfigurationMutability.ResetRequired, 0.0, 1.0, Source)]
    public required double CenterLevelFraction { get; init; }
}

public sealed record ZonalSteamOutletSystemConfiguration
{
    /// <summary>
    /// These properties hold nested configuration records and carry no field attributes of their
    /// own.
    /// </summary>
    public required ZonalProcessValveConfiguration ProcessValve { get; init; }
    public required ZonalRigidHeaderConfiguration Header { get; init; }
    public required ZonalFactoryLineConfiguration FactoryLine { get; init; }
    /// <summary>
    /// The drum and superheater safety valves share one record type but are separate required
    /// properties, so each must be given its own value.
    /// </summary>
    public required ZonalSafetyValveConfiguration DrumSafetyValve { get; init; }
    public required ZonalSafetyValveConfiguration SuperheaterSafetyValve { get; init; }
}
