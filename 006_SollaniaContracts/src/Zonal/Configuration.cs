/*
 * Describes two sets of fixed inputs as immutable records of required doubles: one for a feedwater
 * tank with its makeup control and return limits, and one for a local feedwater supply. Every
 * property carries a ZonalConfigurationField attribute giving its unit, a ResetRequired mutability
 * marker, a lower and an upper bound, and a basis label shared across its record. The attributes
 * bound each value on its own, and none relates one property to another.
 */
namespace Sollania.Contracts.Zonal;

using Thermal;

/// <summary>
/// As a sealed record with required init-only properties, an instance can only be built with every
/// property set in its initializer. It compares by value across all of them and changes only
/// through with-expressions that copy it.
/// </summary>
public sealed record ZonalFeedwaterTankConfiguration
{
    /// <summary>
    /// This must be a const because attribute arguments must be compile-time constants. Every tank
    /// field passes it, so all of them carry one basis label, distinct from the local supply
    /// record's.
    /// </summary>
    private const string Basis = "CondensateReturnDesign";

    [ZonalConfigurationField(ThermalQuantityUnit.KilopascalsAbsolute, ZonalConfigurationMutability.ResetRequired, 50.0, 120.0, Basis)] public required double PressureKpaAbsolute { get; init; }
    [ZonalConfigurationField(ThermalQuantityUnit.CubicMetres, ZonalConfigurationMutability.ResetRequired, 0.1, 10000.0, Basis)] public required double VolumeCubicMetres { get; init; }
    [ZonalConfigurationField(ThermalQuantityUnit.SquareMetres, ZonalConfigurationMutability.ResetRequired, 0.1, 1000.0, Basis)] public required double AreaSquareMetres { get; init; }
    [ZonalConfigurationField(ThermalQuantityUnit.Kilograms, ZonalConfigurationMutability.ResetRequired, 1.0, 10000000.0, Basis)] public required double InitialMassKg { get; init; }
    /// <summary>
    /// The bounds run from 273.16 K to 373.15 K, that is 0.01 °C to 100 °C.
    /// </summary>
    [ZonalConfigurationField(ThermalQuantityUnit.Kelvin, ZonalConfigurationMutability.ResetRequired, 273.16, 373.15, Basis)] public required double InitialTemperatureKelvin { get; init; }
    /// <summary>
    /// Solids concentrations use ThermalQuantityUnit.None rather than a dedicated unit, bounded 0
    /// to 100000 ppm.
    /// </summary>
    [ZonalConfigurationField(ThermalQuantityUnit.None, ZonalConfigurationMutability.ResetRequired, 0.0, 100000.0, Basis)] public required double InitialSolidsPpm { get; init; }
    /// <summary>
    /// This shares InitialMassKg's range of 1 to 10000000 kg, but no attribute requires the initial
    /// mass to be at or above this minimum.
    /// </summary>
    [ZonalConfigurationField(ThermalQuantityUnit.Kilograms, ZonalConfigurationMutability.ResetRequired, 1.0, 10000000.0, Basis)] public required double MinimumMassKg { get; init; }
    /// <summary>
    /// The high, makeup-on and makeup-off levels share one range of 0.01 to 100 m, and their
    /// relative order is not fixed here.
    /// </summary>
    [ZonalConfigurationField(ThermalQuantityUnit.Metres, ZonalConfigurationMutability.ResetRequired, 0.01, 100.0, Basis)] public required double HighLevelMetres { get; init; }
    [ZonalConfigurationField(ThermalQuantityUnit.Metres, ZonalConfigurationMutability.ResetRequired, 0.01, 100.0, Basis)] public required double MakeupOnLevelMetres { get; init; }
    [ZonalConfigurationField(ThermalQuantityUnit.Metres, ZonalConfigurationMutability.ResetRequired, 0.01, 100.0, Basis)] public required double MakeupOffLevelMetres { get; init; }
    [ZonalConfigurationField(ThermalQuantityUnit.KilogramsPerSecond, ZonalConfigurationMutability.ResetRequired, 0.0, 1000.0, Basis)] public required double MakeupMaximumKgPerSecond { get; init; }
    /// <summary>
    /// Makeup water is capped at 363.15 K (90 °C), which is 10 K below the ceiling for the initial
    /// and ambient tank temperatures.
    /// </summary>
    [ZonalConfigurationField(ThermalQuantityUnit.Kelvin, ZonalConfigurationMutability.ResetRequired, 273.16, 363.15, Basis)] public required double MakeupTemperatureKelvin { get; init; }
    [ZonalConfigurationField(ThermalQuantityUnit.None, ZonalConfigurationMutability.ResetRequired, 0.0, 100000.0, Basis)] public required double MakeupSolidsPpm { get; init; }
    [ZonalConfigurationField(ThermalQuantityUnit.KilowattsPerKelvin, ZonalConfigurationMutability.ResetRequired, 0.0, 100.0, Basis)] public required double UaKwPerKelvin { get; init; }
    [ZonalConfigurationField(ThermalQuantityUnit.Kelvin, ZonalConfigurationMutability.ResetRequired, 273.16, 373.15, Basis)] public required double AmbientTemperatureKelvin { get; init; }
    [ZonalConfigurationField(ThermalQuantityUnit.Metres, ZonalConfigurationMutability.ResetRequired, 0.0, 100.0, Basis)] public required double PumpBelowBottomMetres { get; init; }
    [ZonalConfigurationField(ThermalQuantityUnit.Metres, ZonalConfigurationMutability.ResetRequired, 0.0, 100.0, Basis)] public required double NpshrInterceptMetres { get; init; }
    [ZonalConfigurationField(ThermalQuantityUnit.None, ZonalConfigurationMutability.ResetRequired, 0.0, 1.0, Basis)] public required double NpshrQuadratic { get; init; }
    [ZonalConfigurationField(ThermalQuantityUnit.Metres, ZonalConfigurationMutability.ResetRequired, 0.0, 100.0, Basis)] public required double NpshMarginMetres { get; init; }
    [ZonalConfigurationField(ThermalQuantityUnit.None, ZonalConfigurationMutability.ResetRequired, 0.0, 100000.0, Basis)] public required double MaximumReturnSolidsPpm { get; init; }
    /// <summary>
    /// The minimum and maximum return temperatures share the range 273.16 to 473.15 K, so a minimum
    /// set above the maximum still passes both bounds.
    /// </summary>
    [ZonalConfigurationField(ThermalQuantityUnit.Kelvin, ZonalConfigurationMutability.ResetRequired, 273.16, 473.15, Basis)] public required double MinimumReturnTemperatureKelvin { get; init; }
    [ZonalConfigurationField(ThermalQuantityUnit.Kelvin, ZonalConfigurationMutability.ResetRequired, 273.16, 473.15, Basis)] public required double MaximumReturnTemperatureKelvin { get; init; }
}

public sealed record ZonalLocalFeedwaterConfiguration
{
    private const string Basis = "AssumedLocalProcessSupply";

    [ZonalConfigurationField(ThermalQuantityUnit.Kelvin, ZonalConfigurationMutability.ResetRequired, 273.16, 623.15, Basis)] public required double ReturnTemperatureKelvin { get; init; }
    /// <summary>
    /// This is the only field using the Fraction unit, bounded 0 to 1.
    /// </summary>
    [ZonalConfigurationField(ThermalQuantityUnit.Fraction, ZonalConfigurationMutability.ResetRequired, 0.0, 1.0, Basis)] public required double ReturnMassFraction { get; init; }
    [ZonalConfigurationField(ThermalQuantityUnit.Kelvin, ZonalConfigurationMutability.ResetRequired, 273.16, 623.15, Basis)] public required double MakeupTemperatureKelvin { get; init; }
    /// <summary>
    /// Supply pressure spans 1 to 20000 kPa absolute, far wider than the tank's 50 to 120 kPa.
    /// </summary>
    [ZonalConfigurationField(ThermalQuantityUnit.KilopascalsAbsolute, ZonalConfigurationMutability.ResetRequired, 1.0, 20000.0, Basis)] public required double SupplyPressureKpaAbsolute { get; init; }
    [ZonalConfigurationField(ThermalQuantityUnit.None, ZonalConfigurationMutability.ResetRequired, 0.0, 100000.0, Basis)] public required double MakeupSolidsPpm { get; init; }
    [ZonalConfigurationField(ThermalQuantityUnit.None, ZonalConfigurationMutability.ResetRequired, 0.0, 100000.0, Basis)] public required double ReturnSolidsPpm { get; init; }
}
