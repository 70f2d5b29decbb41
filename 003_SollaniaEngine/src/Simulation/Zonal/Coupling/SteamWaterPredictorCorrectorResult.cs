using System;
using System.Collections.Immutable;
using System.Runtime.CompilerServices;
using Sollania.Contracts.Thermal;
using Sollania.Engine.Simulation.Zonal.Separation;
using Sollania.Engine.Simulation.Zonal.Streams;
using Sollania.Engine.Simulation.Zonal.Zones;

namespace Sollania.Engine.Simulation.Zonal.Coupling;

/// <summary>
/// Immutable predictor–corrector coupling result for the convective pass, steam drum, and superheater.
/// </summary>
/// <remarks>
/// The object is deliberately static after construction. It carries only predictor–corrector inputs,
/// the predicted branch states, separated vapor flow, pending power terms, and explicit residuals. No
/// inventory arithmetic or state mutation occurs here. The total evaporation value is made up of the
/// evaporator-1 and evaporator-2 pending contributions; a common-header demand for more saturated steam
/// than this exchange can provide remains explicit in the result metadata.
/// </remarks>
public sealed record SteamWaterPredictorCorrectorResult
{
    internal SteamWaterPredictorCorrectorResult(
        SteamWaterPredictorCorrectorInput input,
        ConvectivePassZoneResult convectiveZone,
        SteamSeparationResult separation,
        double latentHeatKjPerKg,
        ImmutableArray<PredictorCorrectorIteration> iterations,
        double minimumBalanceReferencePowerKw)
    {
        Input = input;
        ConvectiveZone = convectiveZone;
        Separation = separation;
        SteamIntoSuperheaterTrain = convectiveZone.SuperheaterTrain.SteamIn;
        SteamOutOfSuperheaterTrain = convectiveZone.SuperheaterTrain.Final.SteamOut;
        // Evaporator 1 power comes from the input while evaporator 2 power comes from the
        // convective zone result, so the total mixes a given term with a computed one.
        Evaporator1PendingApplicationPowerKw = input.Evaporator1PendingApplicationPowerKw;
        Evaporator2PendingApplicationPowerKw = convectiveZone.Evaporator2.HeatToCommonInventoryPendingApplicationPowerKw;
        TotalEvaporationPendingApplicationPowerKw = Evaporator1PendingApplicationPowerKw + Evaporator2PendingApplicationPowerKw;
        LatentHeatKjPerKg = latentHeatKjPerKg;
        RequestedHeaderSteamFlowKgPerSecond = input.RequestedHeaderSteamFlowKgPerSecond;
        // Pending evaporation power over latent heat gives an equivalent steam flow, e.g. 2,257 kW
        // at 2,257 kJ/kg is 1 kg/s. A zero latent heat yields infinity or NaN rather than an
        // exception.
        EvaporationEquivalentSteamFlowKgPerSecond = TotalEvaporationPendingApplicationPowerKw / latentHeatKjPerKg;
        AvailableSteamFlowKgPerSecond = SteamIntoSuperheaterTrain.MassFlowKgPerSecond;
        // The relative tolerance keeps rounding noise from flagging a limit: at a 10 kg/s request
        // the margin is 1e-11 kg/s, and the 1e-12 floor still applies when the request is zero.
        EvaporationEquivalentExceedsWithdrawal = EvaporationEquivalentSteamFlowKgPerSecond
            > RequestedHeaderSteamFlowKgPerSecond
            + FlowComparisonTolerance(RequestedHeaderSteamFlowKgPerSecond);
        AvailableVaporFlowKgPerSecond = separation.InletVaporMassFlowKgPerSecond;
        // Latent equivalent is taken from the separated inlet vapor flow, not from the steam
        // entering the superheater train.
        WithdrawalLatentEquivalentPowerKw = AvailableVaporFlowKgPerSecond * latentHeatKjPerKg;
        // This copies the total, so EvaporationAllocationResidual compares equal terms and reports
        // no imbalance unless the two assignments diverge.
        EvaporationPowerPendingInventoryKw = TotalEvaporationPendingApplicationPowerKw;
        SuperheaterMetalToSteamPowerKw = convectiveZone.SuperheaterMetalToSteamPowerKw;
        Iterations = iterations;
        IterationCount = iterations.Length;
        // The last iteration is read without a length check, so iterations must hold at least one
        // entry; an empty array throws here.
        PredictorCorrectorConverged = iterations[^1].Converged;
        SteamFlowResidualKgPerSecond = iterations[^1].SteamFlowResidualKgPerSecond;
        LatentPowerResidualKw = iterations[^1].LatentPowerResidualKw;
        RelativeSteamFlowError = iterations[^1].RelativeSteamFlowError;
        RelativePowerError = iterations[^1].RelativePowerError;
        EvaporationAllocationResidual = ThermalResidual.FromPowerTerms(
            TotalEvaporationPendingApplicationPowerKw,
            EvaporationPowerPendingInventoryKw,
            minimumBalanceReferencePowerKw);
        // Checks that the gas enthalpy flow handed to the convective zone matches the one it
        // reports receiving.
        ConvectiveInputContinuityResidual = ThermalResidual.FromPowerTerms(
            input.GasIntoConvectiveZone.EnthalpyFlowKw,
            convectiveZone.GasIn.EnthalpyFlowKw,
            minimumBalanceReferencePowerKw);
    }

    public SteamWaterPredictorCorrectorInput Input { get; }

    public ConvectivePassZoneResult ConvectiveZone { get; }

    public SteamSeparationResult Separation { get; }

    public SteamStream SteamIntoSuperheaterTrain { get; }

    public SteamStream SteamOutOfSuperheaterTrain { get; }

    public double Evaporator1PendingApplicationPowerKw { get; }

    public double Evaporator2PendingApplicationPowerKw { get; }

    public double TotalEvaporationPendingApplicationPowerKw { get; }

    public double LatentHeatKjPerKg { get; }

    public double RequestedHeaderSteamFlowKgPerSecond { get; }

    public double EvaporationEquivalentSteamFlowKgPerSecond { get; }

    public double UnconstrainedAvailableSteamFlowKgPerSecond => EvaporationEquivalentSteamFlowKgPerSecond;

    public double AvailableSteamFlowKgPerSecond { get; }

    public double AvailableVaporFlowKgPerSecond { get; }

    public bool EvaporationEquivalentExceedsWithdrawal { get; }

    public bool HeaderDemandLimited => EvaporationEquivalentExceedsWithdrawal;

    /// <summary>
    /// Clamped at zero so surplus steam never shows as a negative shortfall.
    /// </summary>
    public double HeaderSteamShortfallKgPerSecond =>
        Math.Max(0.0, RequestedHeaderSteamFlowKgPerSecond - AvailableSteamFlowKgPerSecond);

    public double WithdrawalLatentEquivalentPowerKw { get; }

    /// <summary>
    /// Latent power represented by the available saturated vapor flow, not an observation of how much latent
    /// power the drum can actually produce this instant. The explicit shortfall/residual indicates whether
    /// the request is satisfiable.
    /// </summary>
    public double LatentPowerRepresentedByAvailableSteamKw => WithdrawalLatentEquivalentPowerKw;

    public double EvaporationPowerPendingInventoryKw { get; }

    /// <summary>
    /// Clamped at zero; only pending evaporation power above the withdrawn latent power counts as
    /// excess.
    /// </summary>
    public double ExcessEvaporationPowerPendingInventoryKw =>
        Math.Max(0.0, EvaporationPowerPendingInventoryKw - WithdrawalLatentEquivalentPowerKw);

    public double SuperheaterMetalToSteamPowerKw { get; }

    public ImmutableArray<PredictorCorrectorIteration> Iterations { get; }

    public int IterationCount { get; }

    public bool PredictorCorrectorConverged { get; }

    public double SteamFlowResidualKgPerSecond { get; }

    public double LatentPowerResidualKw { get; }

    public double RelativeSteamFlowError { get; }

    public double RelativePowerError { get; }

    public ThermalResidual EvaporationAllocationResidual { get; }

    public ThermalResidual ConvectiveInputContinuityResidual { get; }

    /// <summary>
    /// Floor of 1e-12 kg/s keeps the tolerance positive when the reference flow is zero.
    /// </summary>
    private static double FlowComparisonTolerance(double referenceFlowKgPerSecond) =>
        Math.Max(1e-12, 1e-12 * Math.Abs(referenceFlowKgPerSecond));
}
