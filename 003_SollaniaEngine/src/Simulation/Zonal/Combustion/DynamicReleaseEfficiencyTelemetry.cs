/*
 * Public, read-only snapshot of one model result, built only by engine code through the internal
 * constructor. Each fuel's result is wrapped in its own per-fuel telemetry, and the zone totals
 * are copied as the result exposes them; none are computed here.
 */
namespace Sollania.Engine.Simulation.Zonal.Combustion;

/// <summary>
/// Dynamic-release efficiency telemetry for the confirmed zone.
/// </summary>
public readonly record struct DynamicReleaseEfficiencyTelemetry
{
    internal DynamicReleaseEfficiencyTelemetry(DynamicReleaseEfficiencyResult result)
    {
        BaseFuel = new FuelDynamicReleaseEfficiencyTelemetry(result.BaseFuel);
        AssistFuel = new FuelDynamicReleaseEfficiencyTelemetry(result.AssistFuel);
        ConfirmedThermalReadinessTemperatureKelvin =
            result.ConfirmedThermalReadinessTemperatureKelvin;
        TotalChemicalPowerKw = result.TotalChemicalPowerKw;
        TotalReleasedPowerKw = result.TotalReleasedPowerKw;
        TotalUnreleasedPowerKw = result.TotalUnreleasedPowerKw;
        TotalNominalReleaseEfficiency = result.TotalNominalReleaseEfficiency;
        TotalTargetReleaseEfficiency = result.TotalTargetReleaseEfficiency;
        TotalDynamicReleaseEfficiency = result.TotalDynamicReleaseEfficiency;
        TotalDominantLimitingFactor = result.TotalDominantLimitingFactor;
    }

    public FuelDynamicReleaseEfficiencyTelemetry BaseFuel { get; }
    public FuelDynamicReleaseEfficiencyTelemetry AssistFuel { get; }
    /// <summary>
    /// The temperature used for this evaluation, which is the same for both fuels.
    /// </summary>
    public double ConfirmedThermalReadinessTemperatureKelvin { get; }
    public double TotalChemicalPowerKw { get; }
    public double TotalReleasedPowerKw { get; }
    public double TotalUnreleasedPowerKw { get; }
    /// <summary>
    /// These totals are nullable because the result exposes them that way; this type passes a null
    /// through without substituting a default.
    /// </summary>
    public double? TotalNominalReleaseEfficiency { get; }
    public double? TotalTargetReleaseEfficiency { get; }
    public double? TotalDynamicReleaseEfficiency { get; }
    public Sollania.Contracts.Thermal.ReleaseEfficiencyLimitingFactor TotalDominantLimitingFactor { get; }
}
