/*
 * Holds the inputs and outcome of one time step of a convective evaporator stage in which hot gas
 * heats a metal node that in turn passes heat to water. The result stores the step's powers and
 * clamps, derives the metal storage rate from the node's temperature change, and checks gas-side,
 * metal-side and whole-stage energy balances against a shared minimum reference power.
 */
namespace Sollania.Engine.Simulation.Zonal.Zones;

public sealed record ConvectiveEvaporatorMetalInput(
    double StepSeconds,
    Streams.HotGasStream GasIn,
    State.ThermalNodeState MetalNodeIn,
    double WaterSideTemperatureKelvin,
    double AvailableWaterAbsorptionPowerKw);

public sealed record ConvectiveEvaporatorMetalResult
{
    public ConvectiveEvaporatorMetalInput Input { get; }

    public Contracts.Thermal.ThermalStageId StageId => Contracts.Thermal.ThermalStageId.ConvectiveEvaporator2;

    public Streams.HotGasStream GasIn => Input.GasIn;

    public Streams.HotGasStream GasOut { get; }

    public State.ThermalNodeState MetalNodeOut { get; }

    public double RequestedGasToMetalPowerKw { get; }

    public double GasToMetalPowerKw { get; }

    public double AppliedConvectiveAbsorptionPowerKw => GasToMetalPowerKw;

    public double RequestedMetalToWaterPowerKw { get; }

    public double MetalToWaterPowerKw { get; }

    public double HeatToCommonInventoryPendingApplicationPowerKw => MetalToWaterPowerKw;

    public double MetalStorageRateKw { get; }

    public System.Collections.Immutable.ImmutableArray<Contracts.Thermal.ThermalClamp> Clamps { get; }

    public double MinimumApproachKelvin { get; }

    public Contracts.Thermal.ThermalResidual GasBalanceResidual { get; }

    public Contracts.Thermal.ThermalResidual MetalBalanceResidual { get; }

    public Contracts.Thermal.ThermalPowerBalance Balance { get; }

    /// <summary>
    /// With no gas-to-metal heat the check passes outright; otherwise the gas outlet must reach the
    /// metal temperature plus the approach, within a tolerance of 1e-9 times the gas temperature
    /// (never below 1e-9 K), e.g. 800 K gas, 780 K metal, 20 K approach passes.
    /// </summary>
    public bool MinimumApproachSatisfied =>
        GasToMetalPowerKw <= 0.0 ||
        GasOut.TemperatureKelvin >= MetalNodeOut.TemperatureKelvin + MinimumApproachKelvin -
            1e-9 * Math.Max(1.0, GasOut.TemperatureKelvin);

    internal ConvectiveEvaporatorMetalResult(
        ConvectiveEvaporatorMetalInput input,
        Streams.HotGasStream gasOut,
        State.ThermalNodeState metalNodeOut,
        double requestedGasToMetalPowerKw,
        double gasToMetalPowerKw,
        double requestedMetalToWaterPowerKw,
        double metalToWaterPowerKw,
        System.Collections.Immutable.ImmutableArray<Contracts.Thermal.ThermalClamp> clamps,
        double minimumApproachKelvin,
        double minimumBalanceReferencePowerKw)
    {
        Input = input;
        GasOut = gasOut;
        MetalNodeOut = metalNodeOut;
        RequestedGasToMetalPowerKw = requestedGasToMetalPowerKw;
        GasToMetalPowerKw = gasToMetalPowerKw;
        RequestedMetalToWaterPowerKw = requestedMetalToWaterPowerKw;
        MetalToWaterPowerKw = metalToWaterPowerKw;
        // Heat capacity times temperature rise over the step, e.g. 50 kJ/K rising 2 K in 10 s
        // gives 10 kW; a zero step yields an infinite or NaN rate.
        MetalStorageRateKw =
            (metalNodeOut.HeatCapacityKjPerKelvin * (metalNodeOut.TemperatureKelvin - input.MetalNodeIn.TemperatureKelvin)) /
            input.StepSeconds;
        Clamps = clamps;
        MinimumApproachKelvin = minimumApproachKelvin;
        // Inlet enthalpy flow should equal outlet enthalpy flow plus the power handed to the
        // metal.
        GasBalanceResidual = Contracts.Thermal.ThermalResidual.FromPowerTerms(
            input.GasIn.EnthalpyFlowKw,
            gasOut.EnthalpyFlowKw + gasToMetalPowerKw,
            minimumBalanceReferencePowerKw);
        // Power absorbed by the metal should equal what it passes to water plus what it stores, so
        // the outlet node temperature must agree with both powers.
        MetalBalanceResidual = Contracts.Thermal.ThermalResidual.FromPowerTerms(
            gasToMetalPowerKw,
            metalToWaterPowerKw + MetalStorageRateKw,
            minimumBalanceReferencePowerKw);
        Balance = new Contracts.Thermal.ThermalPowerBalance(
            input.GasIn.EnthalpyFlowKw,
            metalToWaterPowerKw,
            0.0,
            MetalStorageRateKw,
            gasOut.EnthalpyFlowKw,
            minimumBalanceReferencePowerKw);
    }
}
