/*
 * Steps the convective pass by chaining three units. The superheater train runs on the zone inlet
 * gas, the second evaporator's metal runs on the primary-superheater outlet gas, and the casing
 * envelope runs on the evaporator outlet gas. Evaluate builds a candidate result, and Commit then
 * stores it. Commit first runs every stale-state check, then passes each unit its part and keeps
 * the new evaporator metal node. Advance does both in one call. EvaluateFromPrecomputed accepts
 * superheater and evaporator results computed elsewhere, but only if they chain by reference from
 * the given gas.
 */
using Sollania.Contracts.Zonal;
using Sollania.Engine.Simulation.Zonal.Attemperation;
using Sollania.Engine.Simulation.Zonal.State;
using Sollania.Engine.Simulation.Zonal.Streams;

namespace Sollania.Engine.Simulation.Zonal.Zones;

public sealed class ConvectivePassZone
{
    private readonly SuperheaterTrain _superheaterTrain;
    private readonly ConvectiveEvaporatorMetalKernel _evaporator2;
    private readonly ConvectivePassEnvelope _envelope;
    private readonly double _stepSeconds;
    private readonly double _minimumBalanceReferencePowerKw;

    /// <summary>
    /// Evaporator 2 metal state is held here rather than in its kernel; it is fed into every
    /// evaluation and replaced only in Commit.
    /// </summary>
    private ThermalNodeState _evaporator2MetalNode;

    public ConvectivePassZone(ZonalPlantConfiguration configuration)
    {
        ArgumentNullException.ThrowIfNull(configuration);
        ArgumentNullException.ThrowIfNull(configuration.SuperheaterTrain);
        ArgumentNullException.ThrowIfNull(configuration.ConvectivePass);
        ArgumentNullException.ThrowIfNull(configuration.Environment);
        ArgumentNullException.ThrowIfNull(configuration.Numerics);

        _superheaterTrain = new SuperheaterTrain(
            configuration.SuperheaterTrain,
            configuration.Environment.AmbientTemperatureKelvin,
            configuration.Numerics.UnitBalanceAbsoluteToleranceKw,
            configuration.Numerics.MinimumBalanceReferencePowerKw);
        _evaporator2 = new ConvectiveEvaporatorMetalKernel(
            configuration.ConvectivePass,
            configuration.Numerics.UnitBalanceAbsoluteToleranceKw,
            configuration.Numerics.MinimumBalanceReferencePowerKw);
        // The evaporator metal starts at the configured ambient temperature.
        _evaporator2MetalNode = _evaporator2.CreateInitialState(
            configuration.Environment.AmbientTemperatureKelvin);
        _envelope = new ConvectivePassEnvelope(
            configuration.ConvectivePass,
            configuration.Environment.AmbientTemperatureKelvin,
            configuration.Numerics.MacroStepSeconds,
            configuration.Numerics.MinimumBalanceReferencePowerKw);

        _minimumBalanceReferencePowerKw = configuration.Numerics.MinimumBalanceReferencePowerKw;
        // The same macro step length is given to every unit input in Evaluate, and to the envelope
        // at construction.
        _stepSeconds = configuration.Numerics.MacroStepSeconds;
    }

    public ThermalNodeState EnvelopeNode => _envelope.EnvelopeNode;

    public ThermalNodeState Evaporator2MetalNode => _evaporator2MetalNode;

    public ThermalNodeState PrimarySuperheaterMetalNode =>
        _superheaterTrain.PrimaryMetalNode;

    public ThermalNodeState FinalSuperheaterMetalNode =>
        _superheaterTrain.FinalMetalNode;

    public ConvectivePassZoneResult Advance(
        HotGasStream gasIn,
        SteamStream steamIn,
        double evaporatorWaterSideTemperatureKelvin,
        double evaporatorAvailableWaterAbsorptionPowerKw,
        Func<SteamStream, AttemperatorWaterSupplyResult> attemperate)
    {
        // Evaluating and committing back to back means the commit checks see the same state the
        // evaluation read.
        var result = Evaluate(
            gasIn,
            steamIn,
            evaporatorWaterSideTemperatureKelvin,
            evaporatorAvailableWaterAbsorptionPowerKw,
            attemperate);
        Commit(result);
        return result;
    }

    public ConvectivePassZoneResult Evaluate(
        HotGasStream gasIn,
        SteamStream steamIn,
        double evaporatorWaterSideTemperatureKelvin,
        double evaporatorAvailableWaterAbsorptionPowerKw,
        Func<SteamStream, AttemperatorWaterSupplyResult> attemperate)
    {
        ArgumentNullException.ThrowIfNull(gasIn);
        ArgumentNullException.ThrowIfNull(steamIn);

        // The attemperation callback goes to the superheater train through its init property; it
        // may be null, since only gas and steam are checked.
        var superheaterTrain = _superheaterTrain.Evaluate(
            new SuperheaterTrainInput(_stepSeconds, gasIn, steamIn)
            {
                Attemperate = attemperate
            });
        // The evaporator takes the primary superheater's outlet gas, so its input depends on the
        // train result above.
        var evaporator2 = _evaporator2.Evaluate(
            new ConvectiveEvaporatorMetalInput(
                _stepSeconds,
                superheaterTrain.Primary.GasOut,
                _evaporator2MetalNode,
                evaporatorWaterSideTemperatureKelvin,
                evaporatorAvailableWaterAbsorptionPowerKw));

        return EvaluateFromPrecomputed(gasIn, superheaterTrain, evaporator2);
    }

    internal ConvectivePassZoneResult EvaluateFromPrecomputed(
        HotGasStream gasIn,
        SuperheaterTrainResult superheaterTrain,
        ConvectiveEvaporatorMetalResult evaporator2)
    {
        ArgumentNullException.ThrowIfNull(gasIn);
        ArgumentNullException.ThrowIfNull(superheaterTrain);
        ArgumentNullException.ThrowIfNull(evaporator2);

        // Reference equality, not value equality: a structurally equal copy of the inlet gas is
        // rejected.
        if (!ReferenceEquals(superheaterTrain.GasIn, gasIn))
        {
            throw new InvalidOperationException(
                "The precomputed superheater candidate must use the supplied zone inlet gas.");
        }

        // Rejects an evaporator result that did not start from this exact primary-superheater
        // outlet object, keeping the gas chain unbroken.
        if (!ReferenceEquals(
            evaporator2.Input.GasIn,
            superheaterTrain.Primary.GasOut))
        {
            throw new InvalidOperationException(
                "The precomputed evaporator candidate must use the primary-superheater outlet gas.");
        }

        // The envelope is always evaluated here against its current node, so no precomputed
        // envelope result is accepted.
        var envelope = _envelope.Evaluate(
            evaporator2.GasOut,
            _envelope.EnvelopeNode);
        return new ConvectivePassZoneResult(
            gasIn,
            superheaterTrain,
            evaporator2,
            envelope,
            _minimumBalanceReferencePowerKw);
    }

    internal void Commit(ConvectivePassZoneResult result)
    {
        // Every check runs before any unit commits, so a rejected result throws before any commit
        // call is made.
        ValidateCommit(result);
        _superheaterTrain.CommitValidated(result.SuperheaterTrain);
        // This node becomes the input reference that the next ValidateCommit compares against.
        _evaporator2MetalNode = result.Evaporator2.MetalNodeOut;
        _envelope.CommitValidated(result.Envelope);
    }

    internal void ValidateCommit(ConvectivePassZoneResult result)
    {
        ArgumentNullException.ThrowIfNull(result);
        _superheaterTrain.ValidateCommit(result.SuperheaterTrain);
        // Compares against the node currently held; a result evaluated before a commit that
        // replaced this node is rejected as stale.
        if (!ReferenceEquals(
            result.Evaporator2.Input.MetalNodeIn,
            _evaporator2MetalNode))
        {
            throw new InvalidOperationException(
                "Cannot commit an evaporator 2 result evaluated from stale metal state.");
        }

        // The envelope check comes last but still precedes every commit, since Commit calls this
        // whole method first.
        _envelope.ValidateCommit(result.Envelope);
    }
}
