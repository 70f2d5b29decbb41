/*
 * Packages one economizer evaluation for a single step: the gas, feedwater and heat-recovery line
 * states before and after, the effectiveness, the requested and applied powers, and any clamps
 * that limited them. The constructor derives three energy-balance residuals from these values. The
 * gas residual checks the gas side, the line residual checks the line, and the boundary residual
 * checks both together. The instance cannot be changed after construction.
 */
using Sollania.Contracts.Thermal;
using Sollania.Engine.Simulation.Zonal.Streams;
using Sollania.Engine.Simulation.Zonal.State;

namespace Sollania.Engine.Simulation.Zonal.Recovery;

/// <summary>
/// Internal per-step economizer recovery result using the common feedwater/heat-recovery stream model.
/// </summary>
public sealed record EconomizerRecoveryResult
{
    /// <summary>
    /// Only the recovery stage in this assembly builds results, so every residual is computed once
    /// here from the same values that are stored.
    /// </summary>
    internal EconomizerRecoveryResult(
        bool isEnabled,
        HotGasStream gasIn,
        HotGasStream gasOut,
        FeedwaterRecoveryStream feedwaterIn,
        FeedwaterRecoveryStream feedwaterOut,
        ThermalNodeState lineNodeIn,
        ThermalNodeState lineNodeOut,
        double effectiveness,
        double requestedGasToLinePowerKw,
        double appliedGasToLinePowerKw,
        double heatToFeedwaterPendingApplicationPowerKw,
        double lineStorageRateKw,
        System.Collections.Immutable.ImmutableArray<ThermalClamp> clamps,
        double minimumBalanceReferencePowerKw)
    {
        // The stage id is fixed rather than passed in, so every result reports itself as the
        // economizer.
        StageId = ThermalStageId.Economizer;
        IsEnabled = isEnabled;
        GasIn = gasIn;
        GasOut = gasOut;
        FeedwaterIn = feedwaterIn;
        FeedwaterOut = feedwaterOut;
        LineNodeIn = lineNodeIn;
        LineNodeOut = lineNodeOut;
        Effectiveness = effectiveness;
        RequestedGasToLinePowerKw = requestedGasToLinePowerKw;
        AppliedGasToLinePowerKw = appliedGasToLinePowerKw;
        HeatToFeedwaterPendingApplicationPowerKw = heatToFeedwaterPendingApplicationPowerKw;
        LineStorageRateKw = lineStorageRateKw;
        Clamps = clamps;
        // Gas enthalpy in is balanced against the power applied to the line plus the gas enthalpy
        // out; for example, 500 kW in, 100 kW applied and 400 kW out give matching terms.
        GasBalanceResidual = ThermalResidual.FromPowerTerms(
            gasIn.EnthalpyFlowKw,
            appliedGasToLinePowerKw + gasOut.EnthalpyFlowKw,
            minimumBalanceReferencePowerKw);
        // The power the line receives is balanced against the heat passed to the feedwater plus
        // the heat stored in the line; for example, 100 kW applied, 80 kW useful and 20 kW stored.
        LineBalanceResidual = ThermalResidual.FromPowerTerms(
            appliedGasToLinePowerKw,
            heatToFeedwaterPendingApplicationPowerKw + lineStorageRateKw,
            minimumBalanceReferencePowerKw);
        // This balance leaves out the applied power, which the two balances above share, so it
        // checks the whole stage from gas inlet to feedwater and storage: 500 kW against 80 + 20 +
        // 400 kW.
        BoundaryBalanceResidual = ThermalResidual.FromPowerTerms(
            gasIn.EnthalpyFlowKw,
            heatToFeedwaterPendingApplicationPowerKw + lineStorageRateKw + gasOut.EnthalpyFlowKw,
            minimumBalanceReferencePowerKw);
    }

    public ThermalStageId StageId { get; }

    public bool IsEnabled { get; }

    public HotGasStream GasIn { get; }

    public HotGasStream GasOut { get; }

    public FeedwaterRecoveryStream FeedwaterIn { get; }

    public FeedwaterRecoveryStream FeedwaterOut { get; }

    public ThermalNodeState LineNodeIn { get; }

    public ThermalNodeState LineNodeOut { get; }

    public double Effectiveness { get; }

    public double RequestedGasToLinePowerKw { get; }

    public double AppliedGasToLinePowerKw { get; }

    public double HeatToFeedwaterPendingApplicationPowerKw { get; }

    public double LineStorageRateKw { get; }

    public System.Collections.Immutable.ImmutableArray<ThermalClamp> Clamps { get; }

    public ThermalResidual GasBalanceResidual { get; }

    public ThermalResidual LineBalanceResidual { get; }

    public ThermalResidual BoundaryBalanceResidual { get; }
}
