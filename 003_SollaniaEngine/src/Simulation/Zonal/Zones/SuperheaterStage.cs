/*
 * Advances one superheater stage by one time step. A metal kernel computes the gas-to-metal and
 * metal-to-steam power, and the stage then derives the outlet gas, the outlet steam and the new
 * metal node state from that one kernel result. Evaluate runs the steps in a fixed order: kernel,
 * gas outlet, steam outlet, then materialize. The internal step methods can also be called on
 * their own, and Materialize takes the outlet streams as arguments next to the kernel result.
 * Materialize records any clamps the kernel applied and throws when the balance residuals, the gas
 * approach or the temperature order fall outside the configured limits.
 */
using System.Collections.Immutable;

using Sollania.Contracts.Thermal;
using Sollania.Contracts.Zonal;
using Sollania.Engine.Simulation.Zonal.State;
using Sollania.Engine.Simulation.Zonal.Streams;

namespace Sollania.Engine.Simulation.Zonal.Zones;

internal sealed class SuperheaterStage {
    /// <summary>
    /// The kernel does the heat-transfer work. The tolerance and reference power it is given are
    /// also kept here: the first is used for validation and the second is passed into every result.
    /// </summary>
    private readonly SuperheaterMetalKernel _kernel;
    private readonly double _unitBalanceAbsoluteToleranceKw;
    private readonly double _minimumBalanceReferencePowerKw;
    private readonly double _minimumApproachKelvin;

    public SuperheaterStage(
        ThermalStageId stageId,
        ThermalNodeId metalNodeId,
        ZonalSuperheaterStageConfiguration configuration,
        double unitBalanceAbsoluteToleranceKw,
        double minimumBalanceReferencePowerKw) {
        ArgumentNullException.ThrowIfNull(configuration);

        _kernel = new SuperheaterMetalKernel(
            stageId,
            metalNodeId,
            configuration,
            unitBalanceAbsoluteToleranceKw,
            minimumBalanceReferencePowerKw);
        _unitBalanceAbsoluteToleranceKw = unitBalanceAbsoluteToleranceKw;
        _minimumBalanceReferencePowerKw = minimumBalanceReferencePowerKw;
        _minimumApproachKelvin = configuration.MinimumApproachKelvin;
    }

    public ThermalNodeState CreateInitialState(double ambientTemperatureKelvin) =>
        _kernel.CreateInitialState(ambientTemperatureKelvin);

    public SuperheaterStageResult Evaluate(SuperheaterStageInput input) {
        SuperheaterMetalKernelResult kernelResult = EvaluateKernel(in input);
        HotGasStream gasOut = CreateGasOut(in input, in kernelResult);
        SteamStream steamOut = CreateSteamOut(in input, in kernelResult);
        return Materialize(in input, in kernelResult, gasOut, steamOut);
    }

    /// <summary>
    /// Repacks the stage input into the kernel's own input type without changing any value.
    /// </summary>
    internal SuperheaterMetalKernelResult EvaluateKernel(in SuperheaterStageInput input) {
        var kernelInput = new SuperheaterMetalKernelInput(
            input.StepSeconds,
            input.GasIn,
            input.SteamIn,
            input.MetalNodeIn);
        return _kernel.Evaluate(in kernelInput);
    }

    /// <summary>
    /// When the kernel moved no power, the inlet gas instance is returned as it is. Otherwise the
    /// gas loses exactly the power given to the metal, so 1000 kW in with 120 kW to the metal
    /// leaves 880 kW of enthalpy flow.
    /// </summary>
    internal HotGasStream CreateGasOut(
        in SuperheaterStageInput input,
        in SuperheaterMetalKernelResult kernel) =>
        kernel.GasToMetalPowerKw == 0.0
            ? input.GasIn
            : input.GasIn.WithEnthalpyFlowKw(
                input.GasIn.EnthalpyFlowKw - kernel.GasToMetalPowerKw);

    /// <summary>
    /// The steam heating the kernel resolved is applied only when the metal-to-steam power is
    /// nonzero; at zero the inlet steam instance passes through.
    /// </summary>
    internal SteamStream CreateSteamOut(
        in SuperheaterStageInput input,
        in SuperheaterMetalKernelResult kernel) =>
        kernel.MetalToSteamPowerKw == 0.0
            ? input.SteamIn
            : input.SteamIn.WithResolvedHeating(kernel.SteamHeating);

    internal SuperheaterStageResult Materialize(
        in SuperheaterStageInput input,
        in SuperheaterMetalKernelResult kernel,
        HotGasStream gasOut,
        SteamStream steamOut) {

        ArgumentNullException.ThrowIfNull(gasOut);
        ArgumentNullException.ThrowIfNull(steamOut);

        // An exactly equal temperature reuses the inlet node rather than building a new state.
        ThermalNodeState metalOut = kernel.MetalTemperatureKelvin == input.MetalNodeIn.TemperatureKelvin
            ? input.MetalNodeIn
            : input.MetalNodeIn.WithTemperatureKelvin(kernel.MetalTemperatureKelvin);
        // Clamps come from the kernel's reason flags alone, so the streams passed in do not affect
        // them.
        ImmutableArray<ThermalClamp> clamps = CreateClamps(kernel);

        var result = new SuperheaterStageResult(
            input,
            kernel.StageId,
            kernel.MetalNodeId,
            gasOut,
            steamOut,
            metalOut,
            kernel,
            clamps,
            _minimumApproachKelvin,
            _minimumBalanceReferencePowerKw);

        // Validation runs after the result is built because the residuals and checks are read from
        // the result.
        ValidateResult(result);
        return result;
    }

    /// <summary>
    /// Produces at most two clamps, the gas clamp first and then the steam clamp. Each records the
    /// kernel's requested power next to the power it actually applied, and nonzero reason flags are
    /// what trigger it.
    /// </summary>
    private static ImmutableArray<ThermalClamp> CreateClamps(
        SuperheaterMetalKernelResult kernel) {
        if (kernel.GasClampReasons == 0
            && kernel.SteamClampReasons == 0) {
            return ImmutableArray<ThermalClamp>.Empty;
        }

        ImmutableArray<ThermalClamp>.Builder builder =
            ImmutableArray.CreateBuilder<ThermalClamp>(2);
        if (kernel.GasClampReasons != 0) {
            builder.Add(new ThermalClamp(
                kernel.StageId,
                kernel.GasClampReasons,
                ThermalQuantityUnit.Kilowatts,
                kernel.RequestedGasToMetalPowerKw,
                kernel.GasToMetalPowerKw,
                kernel.GasToMetalPowerKw));
        }

        if (kernel.SteamClampReasons != 0) {
            builder.Add(new ThermalClamp(
                kernel.StageId,
                kernel.SteamClampReasons,
                ThermalQuantityUnit.Kilowatts,
                kernel.RequestedMetalToSteamPowerKw,
                kernel.MetalToSteamPowerKw,
                kernel.MetalToSteamPowerKw));
        }

        return builder.ToImmutable();
    }

    /// <summary>
    /// The four residuals share one absolute tolerance. With 0.01 kW, a steam residual of -0.02 kW
    /// throws. Balance is checked before approach and temperature order, so the first failing check
    /// decides the message.
    /// </summary>
    private void ValidateResult(SuperheaterStageResult result) {
        bool unbalanced =
            Math.Abs(result.GasBalanceResidual.PowerKw) > _unitBalanceAbsoluteToleranceKw
            || Math.Abs(result.SteamBalanceResidual.PowerKw) > _unitBalanceAbsoluteToleranceKw
            || Math.Abs(result.MetalBalanceResidual.PowerKw) > _unitBalanceAbsoluteToleranceKw
            || Math.Abs(result.OverallBalanceResidual.PowerKw) > _unitBalanceAbsoluteToleranceKw;
        if (unbalanced) {
            throw new InvalidOperationException(
                "The isolated superheater stage exceeded its configured balance tolerance.");
        }

        if (!result.MinimumApproachSatisfied) {
            throw new InvalidOperationException(
                "The isolated superheater stage violated its gas terminal approach.");
        }

        if (!result.MetalToSteamTemperatureOrderSatisfied) {
            throw new InvalidOperationException(
                "The isolated superheater stage produced a steam-to-metal temperature cross.");
        }
    }
}

/// <summary>
/// Holds the inputs for one step. The stage methods pass it by in reference.
/// </summary>
public readonly record struct SuperheaterStageInput(
    double StepSeconds,
    HotGasStream GasIn,
    SteamStream SteamIn,
    ThermalNodeState MetalNodeIn);
