using System.Collections.Immutable;
using Sollania.Contracts.Thermal;
using Sollania.Contracts.Zonal;
using Sollania.Engine.Simulation.Zonal.Streams;

namespace Sollania.Engine.Simulation.Zonal.Recovery;

/// <summary>Evaluates the minimal serial stack of economizer and air-preheater hot-gas recovery elements.</summary>
public sealed class HeatRecoveryTrain
{
    private readonly HeatRecoverySeriesOrder _seriesOrder;
    private readonly EconomizerRecoveryStage _economizer;
    private readonly AirPreheaterRecoveryStage _airPreheater;
    private readonly double _minimumBalanceReferencePowerKw;

    /// <summary>
    /// Initializes a calculation-only recovery train from validated immutable configuration records.
    /// </summary>
    /// <param name="configuration">Versioned serial order plus economizer and air-preheater configurations.</param>
    /// <param name="ambientTemperatureKelvin">The finite site reference temperature.</param>
    /// <param name="minimumBalanceReferencePowerKw">Positive relative-residual floor shared with the outer boundary.</param>
    public HeatRecoveryTrain(
        ZonalHeatRecoveryConfiguration configuration,
        double ambientTemperatureKelvin,
        double minimumBalanceReferencePowerKw)
    {
        ArgumentNullException.ThrowIfNull(configuration);
        // An undefined enum value would otherwise fall into the else branch of Evaluate and run
        // air-preheater-first without any error.
        if (!Enum.IsDefined<HeatRecoverySeriesOrder>(configuration.SeriesOrder))
        {
            throw new ArgumentOutOfRangeException(
                nameof(configuration),
                configuration.SeriesOrder,
                "Only the two approved serial recovery orders are valid.");
        }

        // The floor is checked here because the result uses it as the reference for the balance
        // residual. A zero or negative floor would make the relative residual meaningless.
        if (!double.IsFinite(minimumBalanceReferencePowerKw) || minimumBalanceReferencePowerKw <= 0.0d)
        {
            throw new ArgumentOutOfRangeException(
                nameof(minimumBalanceReferencePowerKw),
                minimumBalanceReferencePowerKw,
                "Minimum balance reference power must be finite and greater than zero.");
        }

        _seriesOrder = configuration.SeriesOrder;
        _minimumBalanceReferencePowerKw = minimumBalanceReferencePowerKw;
        // Both stages take the same configuration, ambient temperature and floor. Each one picks
        // out its own settings.
        _economizer = new EconomizerRecoveryStage(
            configuration,
            ambientTemperatureKelvin,
            minimumBalanceReferencePowerKw);
        _airPreheater = new AirPreheaterRecoveryStage(
            configuration,
            ambientTemperatureKelvin,
            minimumBalanceReferencePowerKw);
    }

    /// <summary>Creates validated ambient/reference-initialized states for both recovery line nodes.</summary>
    public HeatRecoveryTrainState CreateInitialState()
    {
        return new HeatRecoveryTrainState(
            _economizer.CreateInitialLineState(),
            _airPreheater.CreateInitialLineState());
    }

    /// <summary>
    /// Evaluates feedwater and air recovery once, in the explicitly selected physical order.
    /// </summary>
    /// <param name="stepSeconds">Positive finite engine timestep in seconds.</param>
    /// <param name="gasIn">The hot exhaust gas generated at atmospheric pressure.</param>
    /// <param name="feedwaterIn">The active feedwater recovery demand and efficiency policy record.</param>
    /// <param name="airIn">The fixed rated-mass-flow atmospheric air boundary.</param>
    /// <param name="stateIn">The validated start-of-step recovery line states.</param>
    /// <returns>The complete sequential train result and updated immutable line-state bundle.</returns>
    public HeatRecoveryTrainResult Evaluate(
        double stepSeconds,
        HotGasStream gasIn,
        FeedwaterRecoveryStream feedwaterIn,
        CombustionAirRecoveryStream airIn,
        HeatRecoveryTrainState stateIn)
    {
        if (!double.IsFinite(stepSeconds) || stepSeconds <= 0.0d)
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

        EconomizerRecoveryResult economizer;
        AirPreheaterRecoveryResult airPreheater;
        ImmutableArray<ThermalStageId> orderedStageIds;

        // The second stage always receives the first stage's outlet gas, so the order changes both
        // the temperatures seen and which stage gets first claim on the heat.
        if (_seriesOrder == HeatRecoverySeriesOrder.EconomizerThenAirPreheater)
        {
            economizer = _economizer.Evaluate(
                stepSeconds,
                gasIn,
                feedwaterIn,
                stateIn.EconomizerLine);
            airPreheater = _airPreheater.Evaluate(
                stepSeconds,
                economizer.GasOut,
                airIn,
                stateIn.AirPreheaterLine);
            // The stage IDs are recorded in evaluation order, so the last element names the stage
            // whose outlet leaves the train.
            orderedStageIds = [
                ThermalStageId.Economizer,
                ThermalStageId.AirPreheater];
        }
        else
        {
            airPreheater = _airPreheater.Evaluate(
                stepSeconds,
                gasIn,
                airIn,
                stateIn.AirPreheaterLine);
            // Each stage reads only its own line state from stateIn, so both line states start
            // from the same point whichever order runs.
            economizer = _economizer.Evaluate(
                stepSeconds,
                airPreheater.GasOut,
                feedwaterIn,
                stateIn.EconomizerLine);
            orderedStageIds = [
                ThermalStageId.AirPreheater,
                ThermalStageId.Economizer];
        }

        // The state bundle always lists the economizer line first, whatever the evaluation order.
        var stateOut = new HeatRecoveryTrainState(
            economizer.LineNodeOut,
            airPreheater.LineNodeOut);

        // The outlet gas is chosen from the last stage evaluated. Taking the economizer's gas in
        // air-first order would skip the second stage's cooling.
        var downstreamGas = economizer.StageId == orderedStageIds[^1]
            ? economizer.GasOut
            : airPreheater.GasOut;

        return new HeatRecoveryTrainResult(
            _seriesOrder,
            gasIn,
            downstreamGas,
            economizer,
            airPreheater,
            orderedStageIds,
            stateOut,
            _minimumBalanceReferencePowerKw);
    }
}
