/*
 * Immutable record holding one set of process values, filled once through init accessors:
 * temperature, pressure, masses, water level, flows and valve openings. Units are carried in the
 * property names.
 */
namespace Sollania.Contracts.Snapshots;

public sealed record EngineProcessSnapshot
{
    public double TemperatureC { get; init; }
    public double PressureAbsoluteBar { get; init; }
    public double PressureGaugeBar { get; init; }
    public double TotalMassKg { get; init; }
    public double LiquidMassKg { get; init; }
    public double GlobalQuality { get; init; }
    /// <summary>
    /// This is nullable, so consumers must handle a missing outlet quality, unlike the non-nullable
    /// global quality above.
    /// </summary>
    public double? OutletQuality { get; init; }
    public double WaterLevelTrueMm { get; init; }
    public double WaterLevelIndicatedMm { get; init; }
    public double WaterLevelMaximumM { get; init; }
    public double AvailableDrumWithdrawalKgPerSecond { get; init; }
    /// <summary>
    /// Requested and effective valve openings are stored as separate values, so the two may differ.
    /// </summary>
    public double ProcessValveRequestedOpening { get; init; }
    public double ProcessValveEffectiveOpening { get; init; }
    public double PostDemisterProcessFlowKgPerSecond { get; init; }
    public double FactorySteamFlowKgPerSecond { get; init; }
    public double FactoryDryAirFlowKgPerSecond { get; init; }
    public double CarryoverLiquidKgPerSecond { get; init; }
    public double SafetyFlowKgPerSecond { get; init; }
    public double SuperheaterSafetyFlowKgPerSecond { get; init; }
    public double? FinalSuperheaterOutletTemperatureC { get; init; }
    public double HeaderPressureBar { get; init; }
    public double HeaderInletFlowKgPerSecond { get; init; }
}
