/*
 * Packages one solved superheater stage: the internal constructor takes the stage input, outlet
 * streams, outlet metal state and kernel result, copies the kernel's powers and flags, and derives
 * the rest once. It splits heat to steam into latent and sensible parts and builds gas, steam and
 * overall energy residuals, each scaled against a reference power floor. Only the derived
 * properties at the end compute on read; they test outlet temperature order with a tolerance
 * relative to the hottest temperature.
 */
using System;
using System.Collections.Immutable;
using Sollania.Contracts.Thermal;
using Sollania.Engine.Simulation.Zonal.Streams;
using Sollania.Engine.Simulation.Zonal.State;

namespace Sollania.Engine.Simulation.Zonal.Zones;

public sealed record SuperheaterStageResult
{
    internal SuperheaterStageResult(
        SuperheaterStageInput input,
        ThermalStageId stageId,
        ThermalNodeId metalNodeId,
        HotGasStream gasOut,
        SteamStream steamOut,
        ThermalNodeState metalNodeOut,
        SuperheaterMetalKernelResult kernel,
        ImmutableArray<ThermalClamp> clamps,
        double minimumApproachKelvin,
        double minimumBalanceReferencePowerKw)
    {
        Input = input;
        StageId = stageId;
        MetalNodeId = metalNodeId;
        GasOut = gasOut;
        SteamOut = steamOut;
        MetalNodeOut = metalNodeOut;
        ConductanceFraction = kernel.ConductanceFraction;
        EffectiveMetalToSteamConductanceKwPerKelvin = kernel.EffectiveMetalToSteamConductanceKwPerKelvin;
        RequestedGasToMetalPowerKw = kernel.RequestedGasToMetalPowerKw;
        GasToMetalPowerKw = kernel.GasToMetalPowerKw;
        RequestedMetalToSteamPowerKw = kernel.RequestedMetalToSteamPowerKw;
        MetalToSteamPowerKw = kernel.MetalToSteamPowerKw;
        MetalStorageRateKw = kernel.MetalStorageRateKw;
        // The latent share is capped by the inlet steam's latent heating capacity and the
        // remainder is sensible. For example, 500 kW to steam with 300 kW capacity gives 300
        // latent and 200 sensible; if capacity is 600 kW, all 500 is latent and sensible is zero.
        LatentHeatingPowerKw = Math.Min(
            MetalToSteamPowerKw,
            input.SteamIn.GetLatentHeatingCapacityKw());
        SensibleSuperheatingPowerKw = MetalToSteamPowerKw - LatentHeatingPowerKw;
        // The rise is measured from enthalpy flows rather than taken from MetalToSteamPowerKw, so
        // the steam residual can compare the two.
        SteamEnthalpyRisePowerKw = steamOut.EnthalpyFlowKw
            - input.SteamIn.EnthalpyFlowKw;
        UsedAnalyticSolution = kernel.UsedAnalyticSolution;
        MetalMaximumTemperatureLimited = kernel.MetalMaximumTemperatureLimited;
        IterationCount = kernel.IterationCount;
        Clamps = clamps;
        MinimumApproachKelvin = minimumApproachKelvin;

        // On the gas side, inlet enthalpy flow should equal outlet enthalpy flow plus the power
        // given to the metal.
        GasBalanceResidual = ThermalResidual.FromPowerTerms(
            input.GasIn.EnthalpyFlowKw,
            gasOut.EnthalpyFlowKw + GasToMetalPowerKw,
            minimumBalanceReferencePowerKw);
        SteamBalanceResidual = ThermalResidual.FromPowerTerms(
            MetalToSteamPowerKw,
            SteamEnthalpyRisePowerKw,
            minimumBalanceReferencePowerKw);
        MetalBalanceResidual = kernel.MetalBalanceResidual;
        // The overall check only uses stream boundaries and metal storage, so the metal transfer
        // terms cancel out of it.
        OverallBalanceResidual = ThermalResidual.FromPowerTerms(
            input.GasIn.EnthalpyFlowKw,
            gasOut.EnthalpyFlowKw + SteamEnthalpyRisePowerKw
            + MetalStorageRateKw,
            minimumBalanceReferencePowerKw);
        // Balance uses the kernel's MetalToSteamPowerKw, not the measured steam rise, so it can
        // disagree with OverallBalanceResidual whenever the steam residual is nonzero.
        Balance = new ThermalPowerBalance(
            input.GasIn.EnthalpyFlowKw,
            MetalToSteamPowerKw,
            0.0,
            MetalStorageRateKw,
            gasOut.EnthalpyFlowKw,
            minimumBalanceReferencePowerKw);
    }

    public SuperheaterStageInput Input { get; }
    public ThermalStageId StageId { get; }
    public ThermalNodeId MetalNodeId { get; }
    public HotGasStream GasIn => Input.GasIn;
    public HotGasStream GasOut { get; }
    public SteamStream SteamIn => Input.SteamIn;
    public SteamStream SteamOut { get; }
    public ThermalNodeState MetalNodeIn => Input.MetalNodeIn;
    public ThermalNodeState MetalNodeOut { get; }
    public double ConductanceFraction { get; }
    public double EffectiveMetalToSteamConductanceKwPerKelvin { get; }
    public double RequestedGasToMetalPowerKw { get; }
    public double GasToMetalPowerKw { get; }
    public double RequestedMetalToSteamPowerKw { get; }
    public double MetalToSteamPowerKw { get; }
    public double MetalStorageRateKw { get; }
    public double LatentHeatingPowerKw { get; }
    public double SensibleSuperheatingPowerKw { get; }
    public double SteamEnthalpyRisePowerKw { get; }
    public bool UsedAnalyticSolution { get; }
    public bool MetalMaximumTemperatureLimited { get; }
    public int IterationCount { get; }
    public ImmutableArray<ThermalClamp> Clamps { get; }
    public double MinimumApproachKelvin { get; }
    public ThermalResidual GasBalanceResidual { get; }
    public ThermalResidual SteamBalanceResidual { get; }
    public ThermalResidual MetalBalanceResidual { get; }
    public ThermalResidual OverallBalanceResidual { get; }
    public ThermalPowerBalance Balance { get; }
    public bool MinimumApproachSatisfied
        => SatisfiesGasTerminalApproach(
            GasToMetalPowerKw,
            GasOut.TemperatureKelvin,
            SteamOut.TemperatureKelvin,
            MetalNodeOut.TemperatureKelvin,
            MinimumApproachKelvin);
    /// <summary>
    /// This is true outright when no heat flows from gas to metal. Otherwise gas outlet plus
    /// tolerance must reach both the metal temperature and steam outlet plus the approach. For
    /// example, gas 700 K, steam 650 K, metal 680 K and approach 30 K need 680 K and pass; an
    /// approach of 60 K needs 710 K and fails.
    /// </summary>
    internal static bool SatisfiesGasTerminalApproach(
        double gasToMetalPowerKw,
        double gasOutletTemperatureKelvin,
        double steamOutletTemperatureKelvin,
        double metalTemperatureKelvin,
        double minimumApproachKelvin)
        => gasToMetalPowerKw <= 0.0
           || gasOutletTemperatureKelvin
                + TemperatureTolerance(
                    gasOutletTemperatureKelvin,
                    steamOutletTemperatureKelvin,
                    metalTemperatureKelvin)
           >= Math.Max(
               metalTemperatureKelvin,
               steamOutletTemperatureKelvin + minimumApproachKelvin);

    /// <summary>
    /// When heat flows from metal to steam, the outlet metal must not be colder than the outlet
    /// steam beyond the tolerance; with no such flow the check passes.
    /// </summary>
    public bool MetalToSteamTemperatureOrderSatisfied
        => MetalToSteamPowerKw <= 0.0
           || MetalNodeOut.TemperatureKelvin + TemperatureToleranceKelvin
           >= SteamOut.TemperatureKelvin;

    private double TemperatureToleranceKelvin
        => TemperatureTolerance(
            GasOut.TemperatureKelvin,
            SteamOut.TemperatureKelvin,
            MetalNodeOut.TemperatureKelvin);

    /// <summary>
    /// The tolerance is 1e-9 times the largest of the three temperatures, floored at 1e-9 K. At 800
    /// K it is 8e-7 K, which only absorbs rounding in near-equal comparisons.
    /// </summary>
    private static double TemperatureTolerance(
        double gasOutletTemperatureKelvin,
        double steamOutletTemperatureKelvin,
        double metalTemperatureKelvin)
        => 1e-9 * Math.Max(
            1.0,
            Math.Max(
                gasOutletTemperatureKelvin,
                Math.Max(
                    steamOutletTemperatureKelvin,
                    metalTemperatureKelvin)));
}
