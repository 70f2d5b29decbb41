/*
 * Wraps one superheater stage as the primary superheater by binding it to the primary superheater
 * stage id and metal node id, then forwards every call to that stage. The internal calls form a
 * pipeline. EvaluateKernel yields a kernel result. CreateGasOut and CreateSteamOut build outlet
 * streams from that same input and kernel. Materialize then takes all four values to build the
 * stage result. The kernel result holds the metal step's powers, clamps and solver data, and
 * computes the metal storage rate and energy-balance residual once, when it is constructed.
 */
namespace Sollania.Engine.Simulation.Zonal.Zones;

using Sollania.Contracts.Thermal;
using Sollania.Contracts.Zonal;
using Sollania.Engine.Simulation.Zonal.State;
using Sollania.Engine.Simulation.Zonal.Streams;

/// <summary>
/// Evaluates a replaceable zonal primary superheater / economizer exchanger.
/// </summary>
public sealed class PrimarySuperheater
{
    /// <summary>
    /// Every public and internal member delegates to this stage, so the fixed ids chosen in the
    /// constructor tag all results this class produces.
    /// </summary>
    private readonly SuperheaterStage _stage;

    public PrimarySuperheater(
        ZonalSuperheaterStageConfiguration configuration,
        double unitBalanceAbsoluteToleranceKw,
        double minimumBalanceReferencePowerKw)
    {
        // Both tolerances are handed to the stage unchanged.
        _stage = new SuperheaterStage(
            ThermalStageId.PrimarySuperheater,
            ThermalNodeId.PrimarySuperheaterMetal,
            configuration,
            unitBalanceAbsoluteToleranceKw,
            minimumBalanceReferencePowerKw);
    }

    public ThermalNodeState CreateInitialState(double ambientTemperatureKelvin) =>
        _stage.CreateInitialState(ambientTemperatureKelvin);

    public SuperheaterStageResult Evaluate(SuperheaterStageInput input) => _stage.Evaluate(input);

    /// <summary>
    /// The in modifier passes these record structs by read-only reference, so the call does not
    /// copy them.
    /// </summary>
    internal SuperheaterMetalKernelResult EvaluateKernel(in SuperheaterStageInput input) => _stage.EvaluateKernel(in input);

    internal HotGasStream CreateGasOut(
        in SuperheaterStageInput input,
        in SuperheaterMetalKernelResult kernel) => _stage.CreateGasOut(in input, in kernel);

    internal SteamStream CreateSteamOut(
        in SuperheaterStageInput input,
        in SuperheaterMetalKernelResult kernel) => _stage.CreateSteamOut(in input, in kernel);

    /// <summary>
    /// The kernel, gasOut and steamOut must come from the earlier calls made with this same input,
    /// or the result mixes unrelated steps.
    /// </summary>
    internal SuperheaterStageResult Materialize(
        in SuperheaterStageInput input,
        in SuperheaterMetalKernelResult kernel,
        HotGasStream gasOut,
        SteamStream steamOut) => _stage.Materialize(in input, in kernel, gasOut, steamOut);
}

/// <summary>
/// Holds the step length in seconds, the inlet gas and steam streams, and the metal node state at
/// the start of the step.
/// </summary>
internal readonly record struct SuperheaterMetalKernelInput(
    double StepSeconds,
    HotGasStream GasIn,
    SteamStream SteamIn,
    ThermalNodeState MetalNodeIn);

internal readonly record struct SuperheaterMetalKernelResult
{
    internal SuperheaterMetalKernelResult(
        ThermalStageId stageId,
        ThermalNodeId metalNodeId,
        SuperheaterMetalKernelInput input,
        double conductanceFraction,
        double effectiveMetalToSteamConductanceKwPerKelvin,
        double metalTemperatureKelvin,
        double requestedGasToMetalPowerKw,
        double gasToMetalPowerKw,
        double requestedMetalToSteamPowerKw,
        double metalToSteamPowerKw,
        SteamStream.ResolvedHeating steamHeating,
        ThermalClampReason gasClampReasons,
        ThermalClampReason steamClampReasons,
        bool usedAnalyticSolution,
        bool metalMaximumTemperatureLimited,
        int iterationCount,
        double minimumBalanceReferencePowerKw)
    {
        StageId = stageId;
        MetalNodeId = metalNodeId;
        Input = input;
        ConductanceFraction = conductanceFraction;
        EffectiveMetalToSteamConductanceKwPerKelvin = effectiveMetalToSteamConductanceKwPerKelvin;
        MetalTemperatureKelvin = metalTemperatureKelvin;
        RequestedGasToMetalPowerKw = requestedGasToMetalPowerKw;
        GasToMetalPowerKw = gasToMetalPowerKw;
        RequestedMetalToSteamPowerKw = requestedMetalToSteamPowerKw;
        MetalToSteamPowerKw = metalToSteamPowerKw;
        SteamHeating = steamHeating;
        GasClampReasons = gasClampReasons;
        SteamClampReasons = steamClampReasons;
        UsedAnalyticSolution = usedAnalyticSolution;
        MetalMaximumTemperatureLimited = metalMaximumTemperatureLimited;
        IterationCount = iterationCount;
        // Heat capacity times temperature change over the step gives the stored power, since kJ
        // per second is kW. For example, a capacity of 500 kJ/K rising from 700 K to 702 K over 1
        // s gives 1000 kW. StepSeconds must be nonzero, because double division by zero gives
        // infinity or NaN rather than throwing.
        MetalStorageRateKw =
            input.MetalNodeIn.HeatCapacityKjPerKelvin *
            (metalTemperatureKelvin - input.MetalNodeIn.TemperatureKelvin) /
            input.StepSeconds;
        // Weighs heat entering the metal from gas against heat leaving to steam plus heat stored,
        // with the reference power floor passed through. For example, 1500 kW in against 500 kW to
        // steam and 1000 kW stored is balanced.
        MetalBalanceResidual = ThermalResidual.FromPowerTerms(
            gasToMetalPowerKw,
            metalToSteamPowerKw + MetalStorageRateKw,
            minimumBalanceReferencePowerKw);
    }

    public ThermalStageId StageId { get; }
    public ThermalNodeId MetalNodeId { get; }
    public SuperheaterMetalKernelInput Input { get; }
    public double ConductanceFraction { get; }
    public double EffectiveMetalToSteamConductanceKwPerKelvin { get; }
    public double MetalTemperatureKelvin { get; }
    public double RequestedGasToMetalPowerKw { get; }
    public double GasToMetalPowerKw { get; }
    public double RequestedMetalToSteamPowerKw { get; }
    public double MetalToSteamPowerKw { get; }
    internal SteamStream.ResolvedHeating SteamHeating { get; }
    public double SteamOutletTemperatureKelvin => SteamHeating.TemperatureKelvin;
    public double MetalStorageRateKw { get; }
    public ThermalClampReason GasClampReasons { get; }
    public ThermalClampReason SteamClampReasons { get; }
    /// <summary>
    /// Combines the gas-side and steam-side flags, so a clamp from either side shows here.
    /// </summary>
    public ThermalClampReason ClampReasons => GasClampReasons | SteamClampReasons;
    public bool UsedAnalyticSolution { get; }
    public bool MetalMaximumTemperatureLimited { get; }
    public int IterationCount { get; }
    public ThermalResidual MetalBalanceResidual { get; }

    /// <summary>
    /// Returns true if any bit of reason is set, so HasClamp(A | B) is true when only A occurred.
    /// </summary>
    public bool HasClamp(ThermalClampReason reason) => (ClampReasons & reason) != ThermalClampReason.None;
}
