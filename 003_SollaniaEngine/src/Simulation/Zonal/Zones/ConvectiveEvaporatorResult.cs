using System.Collections.Immutable;
using Sollania.Contracts.Thermal;
using Sollania.Engine.Simulation.Zonal.Streams;

namespace Sollania.Engine.Simulation.Zonal.Zones;

/// <summary>
/// Reports the informational convective absorption terms for evaporator 2.
/// Later phases apply the heat to node inventory and water storage explicitly when applicable.
/// </summary>
public sealed record ConvectiveEvaporatorResult
{
    /// <summary>
    /// Gets the zone identity.
    /// </summary>
    public ThermalStageId StageId { get; }

    /// <summary>
    /// Gets the incoming gas stream.
    /// </summary>
    public HotGasStream GasIn { get; }

    /// <summary>
    /// Gets the outgoing gas stream.
    /// </summary>
    public HotGasStream GasOut { get; }

    /// <summary>
    /// Gets the resolved water-side temperature in kelvin.
    /// </summary>
    public double WaterSideTemperatureKelvin { get; }

    /// <summary>
    /// Gets the available water absorption power in kilowatts.
    /// </summary>
    public double AvailableWaterAbsorptionPowerKw { get; }

    /// <summary>
    /// Gets the requested convective absorption power in kilowatts.
    /// </summary>
    public double RequestedConvectiveAbsorptionPowerKw { get; }

    /// <summary>
    /// Gets the applied convective absorption power in kilowatts.
    /// </summary>
    public double AppliedConvectiveAbsorptionPowerKw { get; }

    /// <summary>
    /// Gets the heat that this zone must later apply to its own node and water-side storage.
    /// </summary>
    public double HeatToCommonInventoryPendingApplicationPowerKw { get; }

    /// <summary>
    /// Gets the deterministic clamps that occurred.
    /// </summary>
    public ImmutableArray<ThermalClamp> Clamps { get; }

    /// <summary>
    /// Gets the thermal power balance.
    /// </summary>
    public ThermalPowerBalance Balance { get; }

    /// <summary>
    /// Gets the thermal balance residual.
    /// </summary>
    public ThermalResidual Residual { get; }

    /// <summary>
    /// Builds the result; the applied power is pending application later, not yet added to node or
    /// water storage.
    /// </summary>
    internal ConvectiveEvaporatorResult(
        HotGasStream gasIn,
        HotGasStream gasOut,
        double waterSideTemperatureKelvin,
        double availableWaterAbsorptionPowerKw,
        double requestedConvectiveAbsorptionPowerKw,
        double appliedConvectiveAbsorptionPowerKw,
        ImmutableArray<ThermalClamp> clamps,
        double minimumBalanceReferencePowerKw)
    {
        StageId = ThermalStageId.ConvectiveEvaporator2;
        GasIn = gasIn;
        GasOut = gasOut;
        WaterSideTemperatureKelvin = waterSideTemperatureKelvin;
        AvailableWaterAbsorptionPowerKw = availableWaterAbsorptionPowerKw;
        RequestedConvectiveAbsorptionPowerKw = requestedConvectiveAbsorptionPowerKw;
        AppliedConvectiveAbsorptionPowerKw = appliedConvectiveAbsorptionPowerKw;
        // Set equal to the applied absorption: this stage defers the whole amount to the later
        // inventory step.
        HeatToCommonInventoryPendingApplicationPowerKw = appliedConvectiveAbsorptionPowerKw;
        Clamps = clamps;
        // Gas in must equal absorbed heat plus gas out; the two zero terms have no contribution in
        // this stage.
        Balance = new ThermalPowerBalance(
            gasIn.EnthalpyFlowKw,
            appliedConvectiveAbsorptionPowerKw,
            0.0d,
            0.0d,
            gasOut.EnthalpyFlowKw,
            minimumBalanceReferencePowerKw);
        // Taken from the balance, so it reflects exactly the powers passed in.
        Residual = Balance.Residual;
    }
}
