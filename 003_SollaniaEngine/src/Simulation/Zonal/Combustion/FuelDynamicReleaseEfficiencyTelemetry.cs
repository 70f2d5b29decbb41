/*
 * Public, read-only copy of one fuel's result from the dynamic release model, built only by engine
 * code. It takes every value from the result, including released and unreleased power, and derives
 * nothing itself.
 */
using Sollania.Contracts.Thermal;

namespace Sollania.Engine.Simulation.Zonal.Combustion;

/// <summary>
/// Dynamic-release efficiency telemetry for one configured fuel.
/// </summary>
public readonly record struct FuelDynamicReleaseEfficiencyTelemetry
{
    internal FuelDynamicReleaseEfficiencyTelemetry(FuelDynamicReleaseEfficiencyResult result)
    {
        FuelId = result.FuelId;
        NominalReleaseEfficiency = result.NominalReleaseEfficiency;
        TargetReleaseEfficiency = result.TargetReleaseEfficiency;
        DynamicReleaseEfficiency = result.DynamicReleaseEfficiency;
        ChemicalPowerKw = result.ChemicalPowerKw;
        ReleasedPowerKw = result.ReleasedPowerKw;
        UnreleasedPowerKw = result.UnreleasedPowerKw;
        DominantLimitingFactor = result.DominantLimitingFactor;
    }

    public CombustionFuelId FuelId { get; }
    public double NominalReleaseEfficiency { get; }
    public double TargetReleaseEfficiency { get; }
    public double DynamicReleaseEfficiency { get; }
    public double ChemicalPowerKw { get; }
    public double ReleasedPowerKw { get; }
    public double UnreleasedPowerKw { get; }
    /// <summary>
    /// Carries the choice from SelectDominantLimitingFactor: None only when both factors are at
    /// full strength, otherwise whichever factor is smaller, with LowLoad on a tie.
    /// </summary>
    public ReleaseEfficiencyLimitingFactor DominantLimitingFactor { get; }
}
