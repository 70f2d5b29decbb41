/*
 * Holds the required, init-only settings of a process valve: its maximum area, flow
 * characteristic, discharge coefficient, heat capacity ratio, actuator time constant and
 * equal-percentage range. Every property is tagged ResetRequired, with a unit and the shared
 * Source note. Being a sealed record, it compares by value, and changed copies come from `with`
 * expressions.
 */
using Sollania.Contracts.Thermal;

namespace Sollania.Contracts.Zonal;

public sealed record ZonalProcessValveConfiguration
{
    private const string Source = "Uncalibrated engineering seed; requires external plant data and sensitivity analysis.";

    [ZonalConfigurationField(ThermalQuantityUnit.SquareMetres, ZonalConfigurationMutability.ResetRequired, 0.00001d, 1d, Source)]
    public required double MaximumAreaSquareMetres { get; init; }

    /// <summary>
    /// ValveCharacteristic is not a number, so this attribute uses the form without a numeric pair.
    /// </summary>
    [ZonalConfigurationField(ThermalQuantityUnit.None, ZonalConfigurationMutability.ResetRequired, Source)]
    public required ValveCharacteristic Characteristic { get; init; }

    [ZonalConfigurationField(ThermalQuantityUnit.Fraction, ZonalConfigurationMutability.ResetRequired, 0.01d, 1d, Source)]
    public required double DischargeCoefficient { get; init; }

    [ZonalConfigurationField(ThermalQuantityUnit.Ratio, ZonalConfigurationMutability.ResetRequired, 1.01d, 2d, Source)]
    public required double HeatCapacityRatio { get; init; }

    [ZonalConfigurationField(ThermalQuantityUnit.Seconds, ZonalConfigurationMutability.ResetRequired, 0.001d, 60d, Source)]
    public required double ActuatorTimeConstantSeconds { get; init; }

    /// <summary>
    /// Like HeatCapacityRatio's, this numeric pair starts at 1.01 rather than zero.
    /// </summary>
    [ZonalConfigurationField(ThermalQuantityUnit.Ratio, ZonalConfigurationMutability.ResetRequired, 1.01d, 1000d, Source)]
    public required double EqualPercentageRange { get; init; }
}
