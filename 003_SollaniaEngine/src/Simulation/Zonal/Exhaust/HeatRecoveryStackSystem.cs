using System.Collections.Immutable;
using System.Text;
using Sollania.Contracts.Thermal;
using Sollania.Contracts.Zonal;
using Sollania.Engine.Simulation.Zonal.Recovery;
using Sollania.Engine.Simulation.Zonal.State;
using Sollania.Engine.Simulation.Zonal.Streams;

namespace Sollania.Engine.Simulation.Zonal.Exhaust;

/// <summary>
/// Deterministically sequences the Phase C heat-recovery train and Phase D
/// stack stages. Hot gas passes the heat-recovery train, then the stack;
/// feedwater and combustion air pass through the heat-recovery train.
/// </summary>
public sealed class HeatRecoveryStackSystem
{
    /// <summary>
    /// Runs first on every step: consumes the inlet hot gas, feedwater and combustion air, and
    /// produces the gas that feeds the stack.
    /// </summary>
    private readonly HeatRecoveryTrain _heatRecovery;
    /// <summary>
    /// Receives the heat-recovery train's outlet gas, plus any induced-fan heat, and updates the
    /// stack shell node.
    /// </summary>
    private readonly StackExhaustStage _stack;
    private readonly double _ambientTemperatureKelvin;
    /// <summary>
    /// Passed to both stages and to each combined result as the reference for scaling the
    /// power-balance residual.
    /// </summary>
    private readonly double _minimumBalanceReferencePowerKw;

    /// <summary>
    /// Both stages are built with the same ambient temperature and minimum reference power, so the
    /// train, stack and combined residual all work from one shared basis.
    /// </summary>
    public HeatRecoveryStackSystem(
        ZonalHeatRecoveryConfiguration heatRecoveryConfiguration,
        ZonalStackConfiguration stackConfiguration,
        double ambientTemperatureKelvin,
        double minimumBalanceReferencePowerKw)
    {
        ArgumentNullException.ThrowIfNull(heatRecoveryConfiguration);
        ArgumentNullException.ThrowIfNull(stackConfiguration);
        // Zero, negative, NaN and infinite ambient temperatures are rejected before either stage
        // is built.
        if (!double.IsFinite(ambientTemperatureKelvin) || ambientTemperatureKelvin <= 0d)
        {
            throw new ArgumentOutOfRangeException(
                nameof(ambientTemperatureKelvin),
                ambientTemperatureKelvin,
                "Ambient temperature must be finite and greater than zero.");
        }
        if (!double.IsFinite(minimumBalanceReferencePowerKw)
            || minimumBalanceReferencePowerKw <= 0d)
        {
            throw new ArgumentOutOfRangeException(
                nameof(minimumBalanceReferencePowerKw),
                minimumBalanceReferencePowerKw,
                "Minimum balance reference power must be finite and greater than zero.");
        }

        _heatRecovery = new HeatRecoveryTrain(
            heatRecoveryConfiguration,
            ambientTemperatureKelvin,
            minimumBalanceReferencePowerKw);
        _stack = new StackExhaustStage(
            stackConfiguration,
            ambientTemperatureKelvin,
            minimumBalanceReferencePowerKw);
        _ambientTemperatureKelvin = ambientTemperatureKelvin;
        _minimumBalanceReferencePowerKw = minimumBalanceReferencePowerKw;
    }

    /// <summary>
    /// Pairs the train's initial state with the stack's initial shell node; the state constructor
    /// requires the shell node to carry ThermalNodeId.StackShell.
    /// </summary>
    public HeatRecoveryStackSystemState CreateInitialState() => new(
        _heatRecovery.CreateInitialState(),
        _stack.CreateInitialShellState());

    /// <summary>
    /// Advances all combustion-side recovery and stack nodes for one internal
    /// step. Advanced callers may add induced-fan enthalpy to the gas leaving
    /// the heat-recovery train; it is included only in the stack-inlet
    /// stream and the boundary power-balance residual.
    /// </summary>
    public HeatRecoveryStackSystemResult Evaluate(
        double stepSeconds,
        HotGasStream gasIn,
        FeedwaterRecoveryStream feedwaterIn,
        CombustionAirRecoveryStream airIn,
        HeatRecoveryStackSystemState stateIn,
        double inducedFanHeatPowerKw = 0d)
    {
        // Arguments are checked before any stage runs, so an invalid step or a null stream or
        // state leaves both stages unevaluated.
        if (!double.IsFinite(stepSeconds) || stepSeconds <= 0d)
        {
            throw new ArgumentOutOfRangeException(
                nameof(stepSeconds),
                stepSeconds,
                "Step duration must be finite and greater than zero.");
        }
        ArgumentNullException.ThrowIfNull(gasIn);
        ArgumentNullException.ThrowIfNull(feedwaterIn);
        ArgumentNullException.ThrowIfNull(airIn);
        ArgumentNullException.ThrowIfNull(stateIn);

        // The train uses only its own slice of the combined state; the stack shell slice is passed
        // to the stack stage separately below.
        HeatRecoveryTrainResult heatRecovery = _heatRecovery.Evaluate(
            stepSeconds,
            gasIn,
            feedwaterIn,
            airIn,
            stateIn.HeatRecovery);
        // Fan heat may be zero but not negative or non-finite; this check runs after the train has
        // already been evaluated.
        if (!double.IsFinite(inducedFanHeatPowerKw) || inducedFanHeatPowerKw < 0d)
            throw new ArgumentOutOfRangeException(nameof(inducedFanHeatPowerKw));
        // Fan heat is added only to the stack-inlet enthalpy. For example, a 500 kW train outlet
        // with 20 kW of fan heat enters the stack as 520 kW.
        StackExhaustResult stack = _stack.Evaluate(
            stepSeconds,
            heatRecovery.GasOut.WithEnthalpyFlowKw(heatRecovery.GasOut.EnthalpyFlowKw + inducedFanHeatPowerKw),
            _ambientTemperatureKelvin,
            stateIn.StackShell);
        // The next state combines the train's outlet state with the stack's new shell node, ready
        // to be passed back as stateIn on the following step.
        HeatRecoveryStackSystemState stateOut = new(
            heatRecovery.StateOut,
            stack.ShellNodeOut);

        return new HeatRecoveryStackSystemResult(
            gasIn,
            heatRecovery,
            stack,
            stateOut,
            _minimumBalanceReferencePowerKw,
            inducedFanHeatPowerKw);
    }
}

/// <summary>Combined result for Phase C sequencing plus Phase D stack shell.</summary>
public sealed record HeatRecoveryStackSystemResult
{
    /// <summary>
    /// The constructor is internal, so results are created by Evaluate, which supplies matching
    /// inputs, stage results and state.
    /// </summary>
    internal HeatRecoveryStackSystemResult(
        HotGasStream gasIn,
        HeatRecoveryTrainResult heatRecovery,
        StackExhaustResult stack,
        HeatRecoveryStackSystemState stateOut,
        double minimumBalanceReferencePowerKw,
        double inducedFanHeatPowerKw = 0d)
    {
        GasIn = gasIn;
        InducedFanHeatPowerKw = inducedFanHeatPowerKw;
        HeatRecovery = heatRecovery;
        Stack = stack;
        ExhaustGasOut = stack.GasOut;
        StateOut = stateOut;
        // Stage order follows the solve sequence: the train's own stages first, then stack
        // exhaust, then stack shell.
        OrderedStageIds = heatRecovery.OrderedStageIds
            .Add(ThermalStageId.StackExhaust)
            .Add(ThermalStageId.StackShell);
        // Clamps are listed with the train's clamps first and the stack's clamps after them.
        Clamps = heatRecovery.Clamps.AddRange(stack.Clamps);
        // Inflow is the inlet gas plus fan heat; outflow is the heat recovered to the cold side,
        // line storage, shell loss, shell storage and exhaust enthalpy. For example, 1000 + 20 kW
        // in against 600 + 10 + 5 + 5 + 400 kW out makes both sides 1020 kW.
        BalanceResidual = ThermalResidual.FromPowerTerms(
            gasIn.EnthalpyFlowKw + inducedFanHeatPowerKw,
            heatRecovery.TotalRecoveredToColdSidePowerKw
                + heatRecovery.TotalLineStorageRateKw
                + stack.ShellEnvironmentLossPowerKw
                + stack.ShellStorageRateKw
                + stack.ExhaustEnthalpyFlowKw,
            minimumBalanceReferencePowerKw);
    }

    public double InducedFanHeatPowerKw { get; }
    public HotGasStream GasIn { get; }
    public HeatRecoveryTrainResult HeatRecovery { get; }
    public StackExhaustResult Stack { get; }
    public HotGasStream ExhaustGasOut { get; }
    public HeatRecoveryStackSystemState StateOut { get; }
    public ImmutableArray<ThermalStageId> OrderedStageIds { get; }
    public ImmutableArray<ThermalClamp> Clamps { get; }
    public ThermalResidual BalanceResidual { get; }

    /// <summary>
    /// Uses the record's PrintMembers to list every property between braces.
    /// </summary>
    public override string ToString()
    {
        StringBuilder builder = new();
        builder.Append("HeatRecoveryStackSystemResult");
        builder.Append(" { ");
        // The separating space is added only when PrintMembers wrote at least one member, so an
        // empty member list still prints as "{ }".
        if (PrintMembers(builder))
        {
            builder.Append(' ');
        }
        builder.Append('}');
        return builder.ToString();
    }
}

/// <summary>Combustion-side nodes in Phase C/D solve order.</summary>
public sealed record HeatRecoveryStackSystemState
{
    public HeatRecoveryStackSystemState(
        HeatRecoveryTrainState heatRecovery,
        ThermalNodeState stackShell)
    {
        ArgumentNullException.ThrowIfNull(heatRecovery);
        ArgumentNullException.ThrowIfNull(stackShell);
        // Evaluate builds its output state through this constructor, so a stack stage that returns
        // a shell node with any other id makes Evaluate throw.
        if (stackShell.NodeId != ThermalNodeId.StackShell)
        {
            throw new ArgumentException(
                "The final stack state must use ThermalNodeId.StackShell.",
                nameof(stackShell));
        }

        HeatRecovery = heatRecovery;
        StackShell = stackShell;
    }

    public HeatRecoveryTrainState HeatRecovery { get; }
    public ThermalNodeState StackShell { get; }

    public override string ToString()
    {
        StringBuilder builder = new();
        builder.Append("HeatRecoveryStackSystemState");
        builder.Append(" { ");
        if (PrintMembers(builder))
        {
            builder.Append(' ');
        }
        builder.Append('}');
        return builder.ToString();
    }
}
