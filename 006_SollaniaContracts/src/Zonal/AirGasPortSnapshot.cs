/*
 * Holds one port's readings as an immutable record with value equality; because every property is
 * required, each object initializer must set all of them.
 */
namespace Sollania.Contracts.Zonal;

public sealed record AirGasPortSnapshot
{
    public required string Id { get; init; }
    public required string NodeId { get; init; }
    /// <summary>
    /// Required yet nullable, so callers must still assign it and pass null explicitly when there
    /// is no value.
    /// </summary>
    public required string? ComponentId { get; init; }
    public required string? AliasOfPortId { get; init; }
    public required string Orientation { get; init; }
    public required bool PressureAvailable { get; init; }
    public required double ElevationMetres { get; init; }
    public required double? AreaSquareMetres { get; init; }
    /// <summary>
    /// Static pressure can't be null in either absolute or gauge form, unlike the nullable dynamic
    /// and total pressures below.
    /// </summary>
    public required double StaticPressurePaAbsolute { get; init; }
    public required double StaticPressurePaGauge { get; init; }
    public required double? DynamicPressurePa { get; init; }
    public required double? TotalPressurePaAbsolute { get; init; }
    public required double? TotalPressurePaGauge { get; init; }
    public required double? MassFlowKgPerSecond { get; init; }
    public required double? VolumeFlowCubicMetresPerSecond { get; init; }
    public required double? TemperatureKelvin { get; init; }
    public required string TemperatureStatus { get; init; }
    /// <summary>
    /// Can't be null even when TemperatureKelvin is null.
    /// </summary>
    public required double DensityTemperatureKelvin { get; init; }
    public required double DensityKgPerCubicMetre { get; init; }
}
