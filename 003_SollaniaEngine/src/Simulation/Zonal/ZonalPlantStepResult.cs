/*
 * Gathers one simulation step's results from the combustion, furnace, steam-water, heat recovery
 * and stack, and steam path stages into one immutable record. The constructor stores each stage
 * result. It then adds up envelope losses, envelope gains and storage rates across those stages
 * and passes them to ZonalEnergyBalanceProjector to build the step's energy balance. A separate
 * candidate class pairs a prepared result with its runtime and revision, and only runs the
 * prepared commit after the runtime validates the candidate.
 */
using Sollania.Contracts.Zonal;
using Sollania.Engine.Simulation.Zonal.Combustion;
using Sollania.Engine.Simulation.Zonal.Coupling;
using Sollania.Engine.Simulation.Zonal.Exhaust;
using Sollania.Engine.Simulation.Zonal.Feedwater;
using Sollania.Engine.Simulation.Zonal.Recovery;
using Sollania.Engine.Simulation.Zonal.SteamPath;
using Sollania.Engine.Simulation.Zonal.Efficiency;
using Sollania.Engine.Simulation.Zonal.Zones;
namespace Sollania.Engine.Simulation.Zonal;

public sealed record ZonalPlantStepResult
{
    /// <summary>
    /// Neither tank nor source is set by the constructor, so callers fill them with an object
    /// initializer or a with-expression; otherwise they keep these defaults.
    /// </summary>
    public FeedwaterTankResult FeedwaterTank { get; init; } = default;
    public FeedwaterSourceSnapshot FeedwaterSource { get; init; } = new();

    internal ZonalPlantStepResult(
        CombustionResult combustion,
        DynamicReleaseEfficiencyResult dynamicReleaseEfficiency,
        FurnaceCoupledExchangeResult furnaceZone1,
        SteamWaterCoupledSystemResult steamWater,
        HeatRecoveryStackSystemResult recoveryAndStack,
        IntegratedSteamPathResult steamPath,
        double feedwaterPreheatAppliedPowerKw,
        double combustionAirPreheatAppliedPowerKw,
        double recoveryFeedbackStorageRateKw,
        RecoveryFeedbackState recoveryFeedbackStateAfter,
        double rawFeedwaterTemperatureKelvin,
        double rawFeedwaterSpecificEnthalpyKjPerKg,
        double feedwaterTemperatureAppliedKelvin,
        double combustionAirTemperatureAppliedKelvin,
        double accumulatedGlobalResidualEnergyKj,
        double minimumBalanceReferencePowerKw,
        double stepSeconds,
        AirGasThermalIteration? airGas = null)
    {
        Combustion = combustion;
        // The stage result is wrapped into its telemetry form here, so the public property never
        // exposes the internal efficiency result type.
        DynamicReleaseEfficiency = new(dynamicReleaseEfficiency);
        FurnaceZone1 = furnaceZone1;
        SteamWater = steamWater;
        RecoveryAndStack = recoveryAndStack;
        SteamPath = steamPath;
        FeedwaterPreheatAppliedPowerKw = feedwaterPreheatAppliedPowerKw;
        CombustionAirPreheatAppliedPowerKw = combustionAirPreheatAppliedPowerKw;
        RecoveryFeedbackStorageRateKw = recoveryFeedbackStorageRateKw;
        RecoveryFeedbackStateAfter = recoveryFeedbackStateAfter;
        RawFeedwaterTemperatureKelvin = rawFeedwaterTemperatureKelvin;
        RawFeedwaterSpecificEnthalpyKjPerKg = rawFeedwaterSpecificEnthalpyKjPerKg;
        FeedwaterTemperatureAppliedKelvin = feedwaterTemperatureAppliedKelvin;
        CombustionAirTemperatureAppliedKelvin = combustionAirTemperatureAppliedKelvin;
        MinimumBalanceReferencePowerKw = minimumBalanceReferencePowerKw;
        // The stack contributes a shell loss term but has no matching gain term below, so gains
        // come from only the furnace envelope and convective zone. For example, 12 + 5 + 3 kW of
        // losses give 20 kW.
        var envelopeLossKw = furnaceZone1.EnvelopeEnvironmentLossPowerKw
            + steamWater.PredictorCorrector.ConvectiveZone.EnvironmentLossPowerKw
            + recoveryAndStack.Stack.ShellEnvironmentLossPowerKw;
        var envelopeGainKw = furnaceZone1.EnvelopeEnvironmentHeatGainPowerKw
            + steamWater.PredictorCorrector.ConvectiveZone.EnvironmentHeatGainPowerKw;
        // The recovery feedback storage rate is passed in separately rather than read from a stage
        // result, and it is added alongside the metal and line storage rates.
        var metalStorageKw = furnaceZone1.WaterwallsMetalStorageRateKw
            + furnaceZone1.EnvelopeStorageRateKw
            + steamWater.PredictorCorrector.ConvectiveZone.StorageRateKw
            + recoveryAndStack.HeatRecovery.TotalLineStorageRateKw
            + recoveryAndStack.Stack.ShellStorageRateKw
            + recoveryFeedbackStorageRateKw;
        EnergyBalance = ZonalEnergyBalanceProjector.Create(
            new(
                combustion.TotalChemicalPowerKw,
                combustion.TotalReleasedPowerKw,
                combustion.TotalUnreleasedPowerKw,
                steamWater.Inventory.AppliedEvaporationPowerKw,
                steamWater.PredictorCorrector.SuperheaterMetalToSteamPowerKw,
                feedwaterPreheatAppliedPowerKw,
                envelopeLossKw,
                envelopeGainKw,
                recoveryAndStack.Stack.ExhaustEnthalpyFlowKw,
                metalStorageKw,
                airGas?.AmbientAirPowerKw ?? 0d,
                airGas?.ElectricalPowerKw ?? 0d,
                airGas?.MotorLossPowerKw ?? 0d,
                airGas is not null),
            accumulatedGlobalResidualEnergyKj,
            minimumBalanceReferencePowerKw,
            stepSeconds);
    }

    /// <summary>
    /// Combustion can be replaced internally with a with-expression, but EnergyBalance is computed
    /// only in the constructor and is copied unchanged by such a with-expression.
    /// </summary>
    public CombustionResult Combustion { get; internal init; }
    public DynamicReleaseEfficiencyTelemetry DynamicReleaseEfficiency { get; }
    internal FurnaceCoupledExchangeResult FurnaceZone1 { get; }
    public SteamWaterCoupledSystemResult SteamWater { get; }
    public HeatRecoveryStackSystemResult RecoveryAndStack { get; }
    public IntegratedSteamPathResult SteamPath { get; }
    public double FeedwaterPreheatAppliedPowerKw { get; }
    public double CombustionAirPreheatAppliedPowerKw { get; }
    public double RecoveryFeedbackStorageRateKw { get; }
    internal RecoveryFeedbackState RecoveryFeedbackStateAfter { get; }
    public double RawFeedwaterTemperatureKelvin { get; }
    public double RawFeedwaterSpecificEnthalpyKjPerKg { get; }
    public double FeedwaterTemperatureAppliedKelvin { get; }
    public double CombustionAirTemperatureAppliedKelvin { get; }
    /// <summary>
    /// The private init keeps code outside this record from overriding the projected balance.
    /// </summary>
    public ZonalEnergyBalanceSnapshot EnergyBalance { get; private init; }
    public double MinimumBalanceReferencePowerKw { get; }
    /// <summary>
    /// This stays null unless it is assigned through an initializer after construction.
    /// </summary>
    internal DirectBoilerEfficiencyWindowResult? DirectBoilerEfficiency { get; init; }
}

/// <summary>
/// Owner and Revision identify the runtime state this result was prepared against, and
/// commitPrepared holds the deferred work that applies it.
/// </summary>
internal sealed class ZonalPlantStepCandidate(ZonalPlantRuntime owner, long revision, ZonalPlantStepResult result, Func<ZonalPlantStepResult> commitPrepared)
{
    internal ZonalPlantRuntime Owner { get; } = owner;
    internal long Revision { get; } = revision;
    internal ZonalPlantStepResult Result { get; } = result;

    internal ZonalPlantStepResult Commit(ZonalPlantRuntime runtime)
    {
        // Validation runs before the prepared delegate, so the deferred commit is only reached
        // after the runtime has checked this candidate. The returned result comes from the
        // delegate, not from Result.
        runtime.ValidateCommit(this);
        return commitPrepared();
    }
}
