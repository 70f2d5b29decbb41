/*
 * Defines two immutable records that carry feedwater pumping results and pressure-loss terms as
 * plain values, with no behaviour of their own.
 */
namespace Sollania.Contracts.Zonal;

/// <summary>
/// Every property is required, so an object initializer must set all of them, and init accessors
/// keep them fixed afterwards; the record's generated equality compares every property by value.
/// </summary>
public sealed record FeedwaterPumpingSnapshot
{
    public required double PumpedMassKg { get; init; }
    public required double SprayedMassKg { get; init; }
    public required bool EnabledCommand { get; init; }
    public required bool IsOperational { get; init; }
    public required bool PressureSufficient { get; init; }
    public required string OperatingState { get; init; }
    public required double NormalizedSpeedFraction { get; init; }
    public required double ValveOpeningUsedFraction { get; init; }
    public required double SourceTemperatureUsedKelvin { get; init; }
    public required double DrumPressureAfterKpaAbsolute { get; init; }
    public required string Provenance { get; init; }
    public required string EnergyReference { get; init; }
    public required string PowerModel { get; init; }
    /// <summary>
    /// Equality of two pumping snapshots calls Equals on this nested value, so it depends on how
    /// that type defines equality.
    /// </summary>
    public required FeedwaterHydraulicSnapshot Hydraulics { get; init; }
    public required double DeliveredMassKg { get; init; }
    public required double HydraulicEnergyKj { get; init; }
    public required double WaterEnergyKj { get; init; }
    public required double PumpDissipationEnergyKj { get; init; }
    public required double ShaftEnergyKj { get; init; }
    public required double ElectricalEnergyKj { get; init; }
    public required double MotorLossEnergyKj { get; init; }
}

/// <summary>
/// Each loss is a separate kPa term; nothing here sums them or checks their sign.
/// </summary>
public sealed record FeedwaterPressureLossSnapshot
{
    public required double SuctionKpa { get; init; }
    public required double DischargeLineKpa { get; init; }
    public required double EconomizerKpa { get; init; }
    public required double ControlValveKpa { get; init; }
    public required double CheckValveKpa { get; init; }
    public required double StaticElevationKpa { get; init; }
}
