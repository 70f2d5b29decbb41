using System.Collections.Immutable;
using Sollania.Contracts.Thermal;
using Sollania.Contracts.Zonal;
using Sollania.Engine.Simulation.Zonal.Streams;

namespace Sollania.Engine.Simulation.Zonal.Recovery;

/// <summary>
/// Stores one sequential recovery-train evaluation plus an aggregate signed local thermal balance term.
/// </summary>
public sealed record HeatRecoveryTrainResult
{
    internal HeatRecoveryTrainResult(
        HeatRecoverySeriesOrder seriesOrder,
        HotGasStream gasIn,
        HotGasStream gasOut,
        EconomizerRecoveryResult economizer,
        AirPreheaterRecoveryResult airPreheater,
        ImmutableArray<ThermalStageId> orderedStageIds,
        HeatRecoveryTrainState stateOut,
        double minimumBalanceReferencePowerKw)
    {
        SeriesOrder = seriesOrder;
        GasIn = gasIn;
        GasOut = gasOut;
        Economizer = economizer;
        AirPreheater = airPreheater;
        OrderedStageIds = orderedStageIds;
        StateOut = stateOut;
        // Recovered heat counts only the pending application power of each stage, so the balance
        // uses what the stages report as delivered.
        TotalRecoveredToColdSidePowerKw =
            economizer.HeatToFeedwaterPendingApplicationPowerKw +
            airPreheater.HeatToCombustionAirPendingApplicationPowerKw;
        TotalLineStorageRateKw = economizer.LineStorageRateKw + airPreheater.LineStorageRateKw;
        TotalGasToRecoveryPowerKw =
            economizer.AppliedGasToLinePowerKw + airPreheater.AppliedGasToLinePowerKw;
        // Add step diagnostics to the already immutable per-stage collection instead of erasing its provenance.
        Clamps = economizer.Clamps.AddRange(airPreheater.Clamps);
#pragma warning disable CS0618 // Calculated power remains the calculation truth; kJ is retained only as trace.
        // Gas inlet enthalpy should equal cold-side recovery plus line storage plus outlet
        // enthalpy. Storage can be negative when the lines release heat. The floor keeps the
        // relative residual bounded when the flows are near zero.
        BalanceResidual = ThermalResidual.FromPowerTerms(
            gasIn.EnthalpyFlowKw,
            TotalRecoveredToColdSidePowerKw + TotalLineStorageRateKw + gasOut.EnthalpyFlowKw,
            minimumBalanceReferencePowerKw);
#pragma warning restore CS0618
    }

    /// <summary>Gets the explicit order that produced this immutable sequential downstream gas state.</summary>
    public HeatRecoverySeriesOrder SeriesOrder { get; }

    /// <summary>Gets the hot exhaust entering the first recovery element.</summary>
    public HotGasStream GasIn { get; }

    /// <summary>Gets the hot exhaust leaving the last recovery element.</summary>
    public HotGasStream GasOut { get; }

    /// <summary>Gets the complete feedwater-economizer stage result.</summary>
    public EconomizerRecoveryResult Economizer { get; }

    /// <summary>Gets the complete combustion-air-preheater stage result.</summary>
    public AirPreheaterRecoveryResult AirPreheater { get; }

    /// <summary>Gets the deterministic stage sequence used by this result.</summary>
    public ImmutableArray<ThermalStageId> OrderedStageIds { get; }

    /// <summary>Gets the shared immutable line-node state to persist after a completed step.</summary>
    public HeatRecoveryTrainState StateOut { get; }

    /// <summary>Gets useful heat designated to flow into feedwater and air.</summary>
    public double TotalRecoveredToColdSidePowerKw { get; }

    /// <summary>Gets the combined signed heat accumulated or released from both persisted line nodes.</summary>
    public double TotalLineStorageRateKw { get; }

    /// <summary>Gets the combined burner heat absorbed by both recovery elements before unusable exhaust remains.</summary>
    public double TotalGasToRecoveryPowerKw { get; }

    /// <summary>Gets every deterministic limit that reduced the train relative to its unconstrained request.</summary>
    public ImmutableArray<ThermalClamp> Clamps { get; }

    /// <summary>Gets the gas train's own boundary residual without assigning it to the whole-plant aggregate.</summary>
    public ThermalResidual BalanceResidual { get; }
}
