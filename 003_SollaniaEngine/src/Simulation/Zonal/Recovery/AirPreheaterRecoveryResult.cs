/*
 * Immutable record of one air-preheater step: the gas and combustion-air streams before and after,
 * the line thermal node before and after, the effectiveness, the requested and applied gas-to-line
 * power, the heat passed on toward the air, the line storage rate, and any clamps. Its constructor
 * also derives three power balances. The gas balance compares gas inflow with applied power plus
 * gas outflow. The line balance compares applied power with heat to air plus storage. The boundary
 * balance compares gas inflow with all three outgoing terms.
 */
using Sollania.Contracts.Thermal;
using Sollania.Engine.Simulation.Zonal.State;
using Sollania.Engine.Simulation.Zonal.Streams;
using System.Collections.Immutable;

namespace Sollania.Engine.Simulation.Zonal.Recovery;

public sealed record AirPreheaterRecoveryResult
{
    /// <summary>
    /// Fixed to the air-preheater stage and not set by the constructor, so every instance reports
    /// the same stage.
    /// </summary>
    public ThermalStageId StageId { get; } = ThermalStageId.AirPreheater;
    public bool IsEnabled { get; }
    public HotGasStream GasIn { get; }
    public HotGasStream GasOut { get; }
    public CombustionAirRecoveryStream AirIn { get; }
    public CombustionAirRecoveryStream AirOut { get; }
    public ThermalNodeState LineNodeIn { get; }
    public ThermalNodeState LineNodeOut { get; }
    public double Effectiveness { get; }
    public double RequestedGasToLinePowerKw { get; }
    public double AppliedGasToLinePowerKw { get; }
    /// <summary>
    /// AirPreheaterRecoveryStage fills this with the line solver's useful heat to the cold side, or
    /// zero on bypass.
    /// </summary>
    public double HeatToCombustionAirPendingApplicationPowerKw { get; }
    public double LineStorageRateKw { get; }
    public ImmutableArray<ThermalClamp> Clamps { get; }
    public ThermalResidual GasBalanceResidual { get; }
    public ThermalResidual LineBalanceResidual { get; }
    public ThermalResidual BoundaryBalanceResidual { get; }

    /// <summary>
    /// The constructor is internal so that results come from the stage rather than from outside
    /// callers.
    /// </summary>
    internal AirPreheaterRecoveryResult(
        bool isEnabled,
        HotGasStream gasIn,
        HotGasStream gasOut,
        CombustionAirRecoveryStream airIn,
        CombustionAirRecoveryStream airOut,
        ThermalNodeState lineNodeIn,
        ThermalNodeState lineNodeOut,
        double effectiveness,
        double requestedGasToLinePowerKw,
        double appliedGasToLinePowerKw,
        double heatToCombustionAirPendingApplicationPowerKw,
        double lineStorageRateKw,
        ImmutableArray<ThermalClamp> clamps,
        double minimumBalanceReferencePowerKw)
    {
        IsEnabled = isEnabled;
        GasIn = gasIn;
        GasOut = gasOut;
        AirIn = airIn;
        AirOut = airOut;
        LineNodeIn = lineNodeIn;
        LineNodeOut = lineNodeOut;
        Effectiveness = effectiveness;
        RequestedGasToLinePowerKw = requestedGasToLinePowerKw;
        AppliedGasToLinePowerKw = appliedGasToLinePowerKw;
        HeatToCombustionAirPendingApplicationPowerKw = heatToCombustionAirPendingApplicationPowerKw;
        LineStorageRateKw = lineStorageRateKw;
        Clamps = clamps;
        // The minimum reference power is passed to all three residuals, so they share one
        // reference floor.
        GasBalanceResidual = ThermalResidual.FromPowerTerms(
            gasIn.EnthalpyFlowKw,
            appliedGasToLinePowerKw + gasOut.EnthalpyFlowKw,
            minimumBalanceReferencePowerKw);
        LineBalanceResidual = ThermalResidual.FromPowerTerms(
            appliedGasToLinePowerKw,
            heatToCombustionAirPendingApplicationPowerKw + lineStorageRateKw,
            minimumBalanceReferencePowerKw);
        // These terms are the gas and line balances added together, with applied power cancelled:
        // if gas in = applied + gas out and applied = heat + storage, then gas in = heat + storage
        // + gas out.
        BoundaryBalanceResidual = ThermalResidual.FromPowerTerms(
            gasIn.EnthalpyFlowKw,
            heatToCombustionAirPendingApplicationPowerKw + lineStorageRateKw + gasOut.EnthalpyFlowKw,
            minimumBalanceReferencePowerKw);
    }
}
