/*
 * Immutable record holding one set of combustion readings, with each property's unit written in
 * its name. Properties are init-only, so values are set in an object initializer and changed
 * copies come from a with expression. Two snapshots compare equal when every property matches.
 */
namespace Sollania.Contracts.Snapshots;

public sealed record EngineCombustionSnapshot
{
    public double BaseFuelPowerKw { get; init; }
    public double AssistFuelPowerKw { get; init; }
    public double FuelMassFlowKgPerSecond { get; init; }
    public double AirMassFlowKgPerSecond { get; init; }
    /// <summary>
    /// Nullable, unlike the other numeric readings here, so consumers must handle a missing value
    /// rather than read zero.
    /// </summary>
    public double? EffectiveLambda { get; init; }
    public double ChemicalPowerKw { get; init; }
    public double CombustionHeatKw { get; init; }
    public double DynamicReleaseEfficiencyPercent { get; init; }
    public double CombustionAirInletTemperatureC { get; init; }
    public double CombustionAirAppliedTemperatureC { get; init; }
    public double CombustionAirPreheatPowerKw { get; init; }
    public double FurnaceTemperatureC { get; init; }
    public double WallTemperatureC { get; init; }
    /// <summary>
    /// Also nullable, so a stack temperature can be absent from an otherwise complete snapshot.
    /// </summary>
    public double? StackTemperatureC { get; init; }
    public double OxygenDryVolumePercent { get; init; }
    public double CarbonDioxideDryVolumePercent { get; init; }
    public bool BurnerHeating { get; init; }
    public double FlueGasWetMassFlowKgPerSecond { get; init; }
    public double FlueGasDryMassFlowKgPerSecond { get; init; }
    public double FlueGasActualVolumeFlowM3PerSecond { get; init; }
    public double FlueGasNormalVolumeFlowM3PerSecond { get; init; }
}
