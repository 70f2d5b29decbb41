/*
 * Couples a predictor-corrector pass with a steam/water inventory so that each step is computed as
 * a candidate and only then committed. Evaluate limits the requested header steam by what the
 * inventory can supply and by a process limit, runs the predictor-corrector, and then evaluates
 * the inventory. If the superheater train extracted steam for attemperation water, the inventory
 * boundary is rebuilt around the resulting condensate before the inventory runs. Commit first
 * validates the candidate and then commits the predictor-corrector before the inventory. Advance
 * performs Evaluate and Commit in one call.
 */
using System;
using System.Runtime.CompilerServices;
using Sollania.Contracts.Thermal;
using Sollania.Contracts.Zonal;
using Sollania.Engine.Simulation.Zonal.Attemperation;
using Sollania.Engine.Simulation.Zonal.State;
using Sollania.Engine.Simulation.Zonal.Streams;

namespace Sollania.Engine.Simulation.Zonal.Coupling;

/// <summary>
/// Holds the two stateful parts, so a result is only valid against the states it was evaluated
/// from.
/// </summary>
public sealed class SteamWaterCoupledSystem
{
    private readonly SteamWaterPredictorCorrector _predictorCorrector;
    private readonly SteamWaterInventory _inventory;
    /// <summary>
    /// Floor for the reference power used when the evaporation power balance is turned into a
    /// residual.
    /// </summary>
    private readonly double _minimumBalanceReferencePowerKw;

    public SteamWaterCoupledSystem(ZonalPlantConfiguration configuration)
    {
        ArgumentNullException.ThrowIfNull(configuration);
        ArgumentNullException.ThrowIfNull(configuration.Numerics);
        _predictorCorrector = new SteamWaterPredictorCorrector(configuration);
        _inventory = new SteamWaterInventory(configuration);
        _minimumBalanceReferencePowerKw = configuration.Numerics.MinimumBalanceReferencePowerKw;
    }

    /// <summary>
    /// These properties pass through to the component that owns the state and keep no copy of their
    /// own.
    /// </summary>
    public SteamWaterInventoryState InventoryState => _inventory.State;
    public ThermalNodeState DrumMetalNode => _inventory.DrumMetalNode;
    public double StepSeconds => _inventory.StepSeconds;
    public ThermalNodeState ConvectiveEnvelopeNode => _predictorCorrector.ConvectiveEnvelopeNode;
    public ThermalNodeState Evaporator2MetalNode => _predictorCorrector.Evaporator2MetalNode;
    public ThermalNodeState PrimarySuperheaterMetalNode => _predictorCorrector.PrimarySuperheaterMetalNode;
    public ThermalNodeState FinalSuperheaterMetalNode => _predictorCorrector.FinalSuperheaterMetalNode;

    public double GetMaximumWithdrawalMassFlowKgPerSecond(SteamWaterInventoryBoundary boundary)
        => _inventory.GetMaximumHeaderSteamFlowKgPerSecond(boundary);

    /// <summary>
    /// Use Evaluate followed by Commit instead when the candidate must be checked before it is
    /// applied.
    /// </summary>
    public SteamWaterCoupledSystemResult Advance(
        HotGasStream gasIntoConvectiveZone,
        double evaporator1PendingApplicationPowerKw,
        SteamWaterInventoryBoundary boundary,
        double evaporator2AvailableWaterAbsorptionPowerKw,
        Func<SteamStream, AttemperatorWaterSupplyResult> attemperate)
    {
        var result = Evaluate(
            gasIntoConvectiveZone,
            evaporator1PendingApplicationPowerKw,
            boundary,
            evaporator2AvailableWaterAbsorptionPowerKw,
            attemperate);
        Commit(result);
        return result;
    }

    public SteamWaterCoupledSystemResult Evaluate(
        HotGasStream gasIntoConvectiveZone,
        double evaporator1PendingApplicationPowerKw,
        SteamWaterInventoryBoundary boundary,
        double evaporator2AvailableWaterAbsorptionPowerKw,
        Func<SteamStream, AttemperatorWaterSupplyResult> attemperate)
    {
        ArgumentNullException.ThrowIfNull(gasIntoConvectiveZone);
        ArgumentNullException.ThrowIfNull(boundary);
        // The limit is read from the inventory state as it stands before this step.
        var maximumHeaderFlow = _inventory.GetMaximumHeaderSteamFlowKgPerSecond(boundary);
        // Safety and dry-extraction steam come out of the same header capacity before any process
        // steam does. For example, a maximum of 10 kg/s minus safety 1 and extraction 2 leaves 7.
        // If they add up to more than the maximum, the result is clamped to 0.
        var availableHeaderFlow = Math.Max(
            0.0,
            maximumHeaderFlow
                - boundary.SafetySteamMassFlowKgPerSecond
                - boundary.DrySteamExtractionMassFlowKgPerSecond);
        // With 7 kg/s available and 8 kg/s requested, 7 kg/s goes on to the process limit.
        var inventoryLimitedRequest = Math.Min(boundary.RequestedHeaderSteamFlowKgPerSecond, availableHeaderFlow);
        // Narrows the flow further using the current drum pressure and the macro step length.
        var effectiveProcessFlow = _predictorCorrector.ResolveMaximumVaporFlowForProcessLimit(
            _inventory.State.PressureKpaAbsolute,
            inventoryLimitedRequest,
            boundary.MacroStepSeconds);
        var predictorCorrector = _predictorCorrector.Evaluate(new SteamWaterPredictorCorrectorInput(
            gasIntoConvectiveZone,
            evaporator1PendingApplicationPowerKw,
            _inventory.State.PressureKpaAbsolute,
            _inventory.State.TemperatureKelvin,
            effectiveProcessFlow,
            evaporator2AvailableWaterAbsorptionPowerKw,
            boundary.MacroStepSeconds)
        {
            Attemperate = attemperate
        });

        // Water supplied to the attemperator can draw steam out of the train, and that steam comes
        // back as condensate.
        var syntheticWaterExtraction = predictorCorrector.ConvectiveZone.SuperheaterTrain.WaterSupply;
        // Condensate is only used when steam was actually extracted. Zero extracted flow leaves
        // the boundary unchanged.
        var oneShotCondensate = syntheticWaterExtraction.ExtractedSteamMassFlowKgPerSecond > 0.0
            ? syntheticWaterExtraction.Condensate
            : null;
        if (oneShotCondensate is not null)
        {
            // The condenser's hot-side outlet temperature replaces the feedwater temperature,
            // falling back to the original value when HotSide is null. The post-condenser enthalpy
            // and the extracted steam flow are passed in, and the original boundary's
            // DrySteamExtractionMassFlowKgPerSecond is not carried into the new boundary.
            boundary = new SteamWaterInventoryBoundary(
                boundary.RequestedHeaderSteamFlowKgPerSecond,
                boundary.FeedwaterMassFlowKgPerSecond,
                oneShotCondensate.Condenser.HotSide?.FeedwaterOutletTemperatureKelvin
                    ?? boundary.FeedwaterTemperatureKelvin,
                boundary.RequestedBlowdownMassFlowKgPerSecond,
                oneShotCondensate.Condenser.PostCondenserFeedwaterSpecificEnthalpyKjPerKg,
                boundary.MacroStepSeconds,
                boundary.SafetySteamMassFlowKgPerSecond,
                syntheticWaterExtraction.ExtractedSteamMassFlowKgPerSecond);
        }

        // The inventory sees the rebuilt boundary, while the header limit above came from the
        // original one.
        var inventory = _inventory.Evaluate(predictorCorrector, boundary);

        // The caller's requested flow is recorded, not the flow reduced by inventory and process
        // limits.
        var result = new SteamWaterCoupledSystemResult(
            predictorCorrector,
            inventory,
            boundary.RequestedHeaderSteamFlowKgPerSecond,
            maximumHeaderFlow,
            _minimumBalanceReferencePowerKw);

        return result;
    }

    public void ValidateCommit(SteamWaterCoupledSystemResult result)
    {
        ArgumentNullException.ThrowIfNull(result);
        // Reference identity is compared, not value equality. A result built from an earlier state
        // object is refused even if its values match the current ones.
        if (!ReferenceEquals(result.Inventory.StateBefore, _inventory.State))
        {
            throw new InvalidOperationException(
                "Steam/water candidate was evaluated against stale inventory state.");
        }

        _predictorCorrector.ValidateCommit(result.PredictorCorrector);
        _inventory.ValidateCommit(result.Inventory);
    }

    /// <summary>
    /// Validation covers both parts before either is changed. The predictor-corrector is then
    /// committed ahead of the inventory.
    /// </summary>
    public void Commit(SteamWaterCoupledSystemResult result)
    {
        ValidateCommit(result);
        _predictorCorrector.Commit(result.PredictorCorrector);
        _inventory.Commit(result.Inventory);
    }
}

/// <summary>
/// Derives the figures a caller needs to judge the step, all computed once in the constructor.
/// </summary>
public sealed record SteamWaterCoupledSystemResult
{
    internal SteamWaterCoupledSystemResult(
        SteamWaterPredictorCorrectorResult predictorCorrector,
        SteamWaterInventoryResult inventory,
        double requestedHeaderSteamFlowKgPerSecond,
        double inventoryHeaderLimitKgPerSecond,
        double minimumBalanceReferencePowerKw)
    {
        PredictorCorrector = predictorCorrector;
        Inventory = inventory;
        RequestedHeaderSteamFlowKgPerSecond = requestedHeaderSteamFlowKgPerSecond;
        InventoryHeaderLimitKgPerSecond = inventoryHeaderLimitKgPerSecond;
        // Taken from the predictor-corrector result, so it reflects the demand it actually ran
        // with.
        EffectivePredictorVaporDemandKgPerSecond =
            predictorCorrector.RequestedHeaderSteamFlowKgPerSecond;
        DeliveredHeaderSteamFlowKgPerSecond = inventory.DeliveredHeaderSteamFlowKgPerSecond;
        // If more steam is delivered than was requested, the shortfall is 0 rather than negative.
        HeaderSteamShortfallKgPerSecond = Math.Max(
            0.0,
            requestedHeaderSteamFlowKgPerSecond - DeliveredHeaderSteamFlowKgPerSecond);
        // The request is compared with the full inventory maximum, not with the flow left after
        // safety and extraction steam. A request of exactly the limit is not counted as limited.
        InventoryLimited = requestedHeaderSteamFlowKgPerSecond
            > inventoryHeaderLimitKgPerSecond + FlowTolerance(inventoryHeaderLimitKgPerSecond);
        SteamSystemUsefulPowerKw = inventory.SteamSystemUsefulPowerKw;
        // Checks that the pending evaporation power was fully accounted for, either applied or
        // rejected, by the inventory.
        EvaporationSingleApplicationResidual = ThermalResidual.FromPowerTerms(
            predictorCorrector.TotalEvaporationPendingApplicationPowerKw,
            inventory.AppliedEvaporationPowerKw
                + inventory.RejectedEvaporationPowerKw,
            minimumBalanceReferencePowerKw);
    }

    public SteamWaterPredictorCorrectorResult PredictorCorrector { get; }
    public SteamWaterInventoryResult Inventory { get; }
    public double RequestedHeaderSteamFlowKgPerSecond { get; }
    public double InventoryHeaderLimitKgPerSecond { get; }
    public double EffectivePredictorVaporDemandKgPerSecond { get; }
    public double DeliveredHeaderSteamFlowKgPerSecond { get; }
    public double HeaderSteamShortfallKgPerSecond { get; }
    public bool InventoryLimited { get; }
    public double SteamSystemUsefulPowerKw { get; }
    public ThermalResidual EvaporationSingleApplicationResidual { get; }

    /// <summary>
    /// The tolerance is relative with an absolute floor: a reference of 5 kg/s gives 5e-12, while 0
    /// gives 1e-12.
    /// </summary>
    private static double FlowTolerance(double referenceFlowKgPerSecond)
        => Math.Max(1e-12, 1e-12 * Math.Abs(referenceFlowKgPerSecond));
}
