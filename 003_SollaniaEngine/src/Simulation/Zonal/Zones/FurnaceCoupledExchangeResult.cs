/*
 * Packages the outcome of one furnace coupling step: outlet gas, end state, radiative and
 * convective powers, and the heat balances derived from them. The constructor stores its inputs,
 * then turns the change in metal and envelope temperature over the step into storage rates. From
 * those it computes a residual for each node and a ThermalPowerBalance. Only the net-power sums
 * and the approach check are computed on read; all other values are fixed at construction.
 */
using System;
using System.Collections.Immutable;
using Sollania.Contracts.Thermal;
using Sollania.Engine.Simulation.Zonal.Radiation;
using Sollania.Engine.Simulation.Zonal.Streams;

namespace Sollania.Engine.Simulation.Zonal.Zones;

/// <summary>
/// Holds one coupling iteration's outlet gas, metal and envelope temperatures and residuals, tagged
/// with its substep count and iteration number.
/// </summary>
internal sealed record FurnaceCouplingIteration(
    int InternalSubstepCount,
    int IterationNumber,
    double GasOutTemperatureKelvin,
    double WaterwallsMetalTemperatureKelvin,
    double EnvelopeTemperatureKelvin,
    double GasResidualPowerKw,
    double TerminalApproachResidualKelvin,
    bool AvailabilityLimited);

internal sealed record FurnaceCoupledExchangeResult
{
    internal FurnaceCoupledExchangeResult(
        FurnaceCoupledExchangeInput input,
        HotGasStream gasOut,
        FurnaceCoupledExchangeState stateOut,
        NetRadiativeExchangeResult radiation,
        double waterwallsConvectiveNetPowerFromGasKw,
        double envelopeConvectiveNetPowerFromGasKw,
        double metalToWaterPowerKw,
        double envelopeEnvironmentNetPowerKw,
        double waterwallsMinimumApproachKelvin,
        ImmutableArray<ThermalClamp> clamps,
        int internalSubstepCount,
        ImmutableArray<FurnaceCouplingIteration> iterations,
        double minimumBalanceReferencePowerKw)
    {
        Input = input;
        GasOut = gasOut;
        StateOut = stateOut;
        Radiation = radiation;
        WaterwallsConvectiveNetPowerFromGasKw = waterwallsConvectiveNetPowerFromGasKw;
        EnvelopeConvectiveNetPowerFromGasKw = envelopeConvectiveNetPowerFromGasKw;
        MetalToWaterPowerKw = metalToWaterPowerKw;
        // A positive net environment power is a loss and a negative one is a gain, so exactly one
        // of the two is non-zero; for example, net -5 kW gives loss 0 and gain 5.
        EnvelopeEnvironmentLossPowerKw = Math.Max(0.0, envelopeEnvironmentNetPowerKw);
        EnvelopeEnvironmentHeatGainPowerKw = Math.Max(0.0, -envelopeEnvironmentNetPowerKw);
        EnvelopeEnvironmentNetPowerKw = envelopeEnvironmentNetPowerKw;
        WaterwallsMinimumApproachKelvin = waterwallsMinimumApproachKelvin;
        Clamps = clamps;
        // Heat capacity in kJ/K times temperature change over the step in seconds gives kW; for
        // example, 2000 kJ/K rising 0.5 K over 10 s stores 100 kW. StepSeconds of zero makes these
        // rates infinite or NaN.
        WaterwallsMetalStorageRateKw = stateOut.WaterwallsMetal.HeatCapacityKjPerKelvin *
            (stateOut.WaterwallsMetal.TemperatureKelvin - input.StateIn.WaterwallsMetal.TemperatureKelvin) / input.StepSeconds;
        EnvelopeStorageRateKw = stateOut.Envelope.HeatCapacityKjPerKelvin *
            (stateOut.Envelope.TemperatureKelvin - input.StateIn.Envelope.TemperatureKelvin) / input.StepSeconds;
        InternalSubstepCount = internalSubstepCount;
        Iterations = iterations;
        // TotalNetPowerFromGasKw reads Radiation and the convective powers, so those must be
        // assigned above before this line runs.
        GasResidualPowerKw = input.GasIn.EnthalpyFlowKw - gasOut.EnthalpyFlowKw - TotalNetPowerFromGasKw;
        // Heat reaching the waterwalls minus heat passed to water and heat stored; zero when the
        // metal node balances.
        WaterwallsResidualPowerKw =
            radiation.Waterwalls.NetPowerFromGasKw +
            waterwallsConvectiveNetPowerFromGasKw -
            metalToWaterPowerKw -
            WaterwallsMetalStorageRateKw;
        // Same balance for the envelope, with environment exchange as its outflow.
        EnvelopeResidualPowerKw =
            radiation.Envelope.NetPowerFromGasKw +
            envelopeConvectiveNetPowerFromGasKw -
            envelopeEnvironmentNetPowerKw -
            EnvelopeStorageRateKw;
        // Uses only gas enthalpy in and out, heat to water, environment exchange and storage, so
        // no gas-to-wall exchange term appears.
        ExternalResidualPowerKw =
            input.GasIn.EnthalpyFlowKw - gasOut.EnthalpyFlowKw -
            metalToWaterPowerKw - envelopeEnvironmentNetPowerKw -
            WaterwallsMetalStorageRateKw - EnvelopeStorageRateKw;
        // Storage of both nodes is passed as one combined rate, while loss and gain go in
        // separately.
        Balance = new ThermalPowerBalance(
            input.GasIn.EnthalpyFlowKw,
            metalToWaterPowerKw,
            EnvelopeEnvironmentLossPowerKw,
            EnvelopeEnvironmentHeatGainPowerKw,
            WaterwallsMetalStorageRateKw + EnvelopeStorageRateKw,
            gasOut.EnthalpyFlowKw,
            minimumBalanceReferencePowerKw);
    }

    public FurnaceCoupledExchangeInput Input { get; }
    public HotGasStream GasOut { get; }
    public FurnaceCoupledExchangeState StateOut { get; }
    public NetRadiativeExchangeResult Radiation { get; }
    public double WaterwallsConvectiveNetPowerFromGasKw { get; }
    public double EnvelopeConvectiveNetPowerFromGasKw { get; }
    public double MetalToWaterPowerKw { get; }
    public double EnvelopeEnvironmentLossPowerKw { get; }
    public double EnvelopeEnvironmentHeatGainPowerKw { get; }
    public double EnvelopeEnvironmentNetPowerKw { get; }
    public double WaterwallsMinimumApproachKelvin { get; }
    public ImmutableArray<ThermalClamp> Clamps { get; }
    public double WaterwallsMetalStorageRateKw { get; }
    public double EnvelopeStorageRateKw { get; }
    public double TotalNetPowerFromGasKw =>
        Radiation.TotalNetPowerFromGasKw + WaterwallsConvectiveNetPowerFromGasKw + EnvelopeConvectiveNetPowerFromGasKw;
    public double WaterwallsNetPowerFromGasKw =>
        Radiation.Waterwalls.NetPowerFromGasKw + WaterwallsConvectiveNetPowerFromGasKw;
    public double GasResidualPowerKw { get; }
    public double WaterwallsResidualPowerKw { get; }
    public double EnvelopeResidualPowerKw { get; }
    public double ExternalResidualPowerKw { get; }
    public ThermalPowerBalance Balance { get; }
    public int InternalSubstepCount { get; }
    public ImmutableArray<FurnaceCouplingIteration> Iterations { get; }
    /// <summary>
    /// Passes when the walls take no net heat from the gas, or when outlet gas is at least the
    /// approach above metal; for example, metal 600 K with a 50 K approach needs gas of 650 K or
    /// more.
    /// </summary>
    public bool WaterwallsMinimumApproachSatisfied =>
        WaterwallsNetPowerFromGasKw <= 0.0 ||
        GasOut.TemperatureKelvin >= StateOut.WaterwallsMetal.TemperatureKelvin + WaterwallsMinimumApproachKelvin;
}
