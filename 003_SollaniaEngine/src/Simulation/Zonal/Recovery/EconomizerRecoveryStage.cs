/*
 * Computes one time step of heat recovery from a hot gas stream into feedwater through a line node
 * that has its own heat capacity. Evaluate starts from the ideal counterflow transfer power and
 * caps it in turn at the gas cooling limit, the gas-side approach limit, the saturation-subcooling
 * limit and the feedwater-side approach limit. The capped power is then given to the line solver,
 * which divides it between useful heat to the feedwater and storage in the line. Each limit that
 * takes effect is recorded as a ThermalClamp. The caller keeps the line state: it starts from
 * CreateInitialLineState and passes each returned LineNodeOut into the next Evaluate.
 */
using System.Collections.Immutable;
using Sollania.Contracts.Thermal;
using Sollania.Contracts.Zonal;
using Sollania.Engine.Simulation.Zonal.State;
using Sollania.Engine.Simulation.Zonal.Streams;

namespace Sollania.Engine.Simulation.Zonal.Recovery;

/// <summary>
/// Gas-side economizer recovery from counterflow NTU/effectiveness, the shared finite heat-recovery line,
/// and a residual cap that prevents heated feedwater from rising above the feedwater saturation reference.
/// </summary>
public sealed class EconomizerRecoveryStage
{
    /// <summary>
    /// These settings are read once in the constructor. Nothing in this class changes them
    /// afterwards.
    /// </summary>
    private readonly bool _isEnabled;
    private readonly double _conductanceKwPerKelvin;
    private readonly double _saturationSubcoolingMarginKelvin;
    private readonly double _minimumGasToFeedApproachKelvin;
    private readonly double _lineHeatCapacityKjPerKelvin;
    private readonly double _initialLineTemperatureKelvin;
    private readonly double _minimumBalanceReferencePowerKw;

    /// <summary>
    /// Conductance, subcooling margin and approach may be zero, but the line heat capacity, initial
    /// temperature and reference power must be greater than zero. A NaN or infinite value is
    /// rejected.
    /// </summary>
    public EconomizerRecoveryStage(
        ZonalHeatRecoveryConfiguration configuration,
        double initialLineTemperatureKelvin,
        double minimumBalanceReferencePowerKw)
    {
        ArgumentNullException.ThrowIfNull(configuration);
        RequireNonNegativeFinite(configuration.EconomizerConductanceKwPerKelvin, nameof(configuration.EconomizerConductanceKwPerKelvin));
        RequireNonNegativeFinite(configuration.EconomizerSaturationSubcoolingMarginKelvin, nameof(configuration.EconomizerSaturationSubcoolingMarginKelvin));
        RequireNonNegativeFinite(configuration.EconomizerMinimumGasToFeedApproachKelvin, nameof(configuration.EconomizerMinimumGasToFeedApproachKelvin));
        RequirePositiveFinite(configuration.EconomizerLineHeatCapacityKjPerKelvin, nameof(configuration.EconomizerLineHeatCapacityKjPerKelvin));
        RequirePositiveFinite(initialLineTemperatureKelvin, nameof(initialLineTemperatureKelvin));
        RequirePositiveFinite(minimumBalanceReferencePowerKw, nameof(minimumBalanceReferencePowerKw));

        _isEnabled = configuration.EconomizerEnabled;
        _conductanceKwPerKelvin = configuration.EconomizerConductanceKwPerKelvin;
        _saturationSubcoolingMarginKelvin = configuration.EconomizerSaturationSubcoolingMarginKelvin;
        _minimumGasToFeedApproachKelvin = configuration.EconomizerMinimumGasToFeedApproachKelvin;
        _lineHeatCapacityKjPerKelvin = configuration.EconomizerLineHeatCapacityKjPerKelvin;
        _initialLineTemperatureKelvin = initialLineTemperatureKelvin;
        _minimumBalanceReferencePowerKw = minimumBalanceReferencePowerKw;
    }

    /// <summary>
    /// The energy reference is 0 K. The heat capacity set here must match the one ValidateLineNode
    /// checks in Evaluate, so a line node from another source would be rejected there.
    /// </summary>
    public ThermalNodeState CreateInitialLineState()
    {
        return new ThermalNodeState(
            ThermalNodeId.EconomizerLine,
            _lineHeatCapacityKjPerKelvin,
            energyReferenceTemperatureKelvin: 0d,
            temperatureKelvin: _initialLineTemperatureKelvin);
    }

    /// <summary>
    /// stepSeconds must be greater than zero. lineNodeIn must be the economizer line node with this
    /// stage's heat capacity, usually the LineNodeOut of the previous step.
    /// </summary>
    public EconomizerRecoveryResult Evaluate(
        double stepSeconds,
        HotGasStream gasIn,
        FeedwaterRecoveryStream feedwaterIn,
        ThermalNodeState lineNodeIn)
    {
        RequirePositiveFinite(stepSeconds, nameof(stepSeconds));
        ArgumentNullException.ThrowIfNull(gasIn);
        ArgumentNullException.ThrowIfNull(feedwaterIn);
        HeatRecoveryStageUtilities.ValidateLineNode(
            lineNodeIn,
            ThermalNodeId.EconomizerLine,
            _lineHeatCapacityKjPerKelvin,
            nameof(lineNodeIn));

        // The stage is bypassed if any of four conditions holds. In that case the streams and line
        // node pass through unchanged with all powers at zero, and the line keeps its temperature
        // for this step.
        bool isBypassed = !_isEnabled
            || _conductanceKwPerKelvin == 0d
            || !gasIn.IsActive
            || feedwaterIn.MassFlowKgPerSecond == 0d;
        if (isBypassed)
        {
            ImmutableArray<ThermalClamp> bypassClamps = CreateBypassClamps(gasIn, feedwaterIn);
            return CreateResult(
                gasIn,
                gasIn,
                feedwaterIn,
                feedwaterIn,
                lineNodeIn,
                lineNodeIn,
                0d,
                0d,
                0d,
                0d,
                0d,
                bypassClamps);
        }

        // Effectiveness is only reported in the result; the power below comes from a separate
        // call.
        double effectiveness = CounterflowEffectivenessNtu.CalculateEffectiveness(
            _conductanceKwPerKelvin,
            gasIn.HeatCapacityRateKwPerKelvin,
            feedwaterIn.HeatCapacityRateKwPerKelvin);
        double idealPowerKw = CounterflowEffectivenessNtu.CalculateIdealTransferPowerKw(
            _conductanceKwPerKelvin,
            gasIn.HeatCapacityRateKwPerKelvin,
            feedwaterIn.HeatCapacityRateKwPerKelvin,
            gasIn.TemperatureKelvin,
            feedwaterIn.TemperatureKelvin);
        ImmutableArray<ThermalClamp>.Builder clamps = ImmutableArray.CreateBuilder<ThermalClamp>();
        // From here on requestedPowerKw holds the running minimum. Each ApplyPowerLimit call
        // returns the smaller value and records a clamp when it binds.
        double requestedPowerKw = idealPowerKw;

        requestedPowerKw = HeatRecoveryStageUtilities.ApplyPowerLimit(
            ThermalStageId.Economizer,
            requestedPowerKw,
            gasIn.MaximumCoolingPowerKw,
            ThermalClampReason.MinimumTemperature,
            clamps);

        // The gas may not be cooled below the feedwater inlet temperature plus the minimum
        // approach.
        double gasApproachLimitKw = HeatRecoveryStageUtilities.CalculateGasCoolingCapacityKw(
            gasIn,
            feedwaterIn.TemperatureKelvin + _minimumGasToFeedApproachKelvin);
        requestedPowerKw = HeatRecoveryStageUtilities.ApplyPowerLimit(
            ThermalStageId.Economizer,
            requestedPowerKw,
            gasApproachLimitKw,
            ThermalClampReason.MinimumApproachTemperature,
            clamps);

        // Feedwater must stay this many kelvin below its saturation temperature.
        double saturationRiseTargetKelvin =
            feedwaterIn.SaturationTemperatureKelvin - _saturationSubcoolingMarginKelvin;
        // The heat the feedwater may absorb is the smaller of its available absorption power and
        // the heat that raises it to the target. For example, inlet 400 K, saturation 450 K,
        // margin 10 K and heat capacity rate 2 kW/K allow 80 kW; with 60 kW available, the limit
        // is 60 kW. If the inlet is already at or above the target, the Max floors the limit at
        // zero.
        double residualAbsorptionPowerKw = System.Math.Min(
            feedwaterIn.AvailableAbsorptionPowerKw,
            feedwaterIn.HeatCapacityRateKwPerKelvin
            * System.Math.Max(0d, saturationRiseTargetKelvin - feedwaterIn.TemperatureKelvin));
        // The solver turns the feedwater limit into a cap on line input power for this step, using
        // the target as the maximum line temperature, so the line's current temperature and heat
        // capacity enter the cap.
        double residualColdPowerCapacityKw =
            HeatRecoveryLineSolver.CalculateInputPowerCapacityForMaximumLineTemperature(
                stepSeconds,
                saturationRiseTargetKelvin,
                residualAbsorptionPowerKw,
                lineNodeIn);
        requestedPowerKw = HeatRecoveryStageUtilities.ApplyPowerLimit(
            ThermalStageId.Economizer,
            requestedPowerKw,
            residualColdPowerCapacityKw,
            ThermalClampReason.SaturationSubcooling,
            clamps);

        // The second approach limit works on the feedwater side: the feedwater may not exceed the
        // gas inlet temperature minus the approach. Both approach limits use
        // MinimumApproachTemperature, so Clamps can hold two entries with that reason.
        double allowedFeedwaterTemperatureKelvin =
            gasIn.TemperatureKelvin - _minimumGasToFeedApproachKelvin;
        double feedwaterApproachAbsorptionPowerKw = System.Math.Min(
            feedwaterIn.AvailableAbsorptionPowerKw,
            feedwaterIn.HeatCapacityRateKwPerKelvin
            * System.Math.Max(0d, allowedFeedwaterTemperatureKelvin - feedwaterIn.TemperatureKelvin));
        double feedwaterApproachColdPowerCapacityKw =
            HeatRecoveryLineSolver.CalculateInputPowerCapacityForMaximumLineTemperature(
                stepSeconds,
                allowedFeedwaterTemperatureKelvin,
                feedwaterApproachAbsorptionPowerKw,
                lineNodeIn);
        requestedPowerKw = HeatRecoveryStageUtilities.ApplyPowerLimit(
            ThermalStageId.Economizer,
            requestedPowerKw,
            feedwaterApproachColdPowerCapacityKw,
            ThermalClampReason.MinimumApproachTemperature,
            clamps);

        // The gas gives up the full capped power whether or not it all reaches the feedwater. Any
        // shortfall appears as line storage in the balances.
        HotGasStream gasOut = gasIn.WithEnthalpyFlowKw(
            gasIn.EnthalpyFlowKw - requestedPowerKw);
        // Only the tighter of the two feedwater temperature limits goes to the solver;
        // availability is already part of both.
        double allowedAbsorptionPowerKw = System.Math.Min(
            residualAbsorptionPowerKw,
            feedwaterApproachAbsorptionPowerKw);
        HeatRecoveryLineTransfer lineTransfer = HeatRecoveryLineSolver.Solve(
            stepSeconds,
            requestedPowerKw,
            feedwaterIn.TemperatureKelvin,
            feedwaterIn.HeatCapacityRateKwPerKelvin,
            allowedAbsorptionPowerKw,
            lineNodeIn);
        // Each cold-side limit is checked separately after solving, so one step can record up to
        // three cold-side clamps.
        AddColdSideClampIfBinding(
            lineTransfer,
            residualAbsorptionPowerKw,
            ThermalClampReason.SaturationSubcooling,
            clamps);
        AddColdSideClampIfBinding(
            lineTransfer,
            feedwaterApproachAbsorptionPowerKw,
            ThermalClampReason.MinimumApproachTemperature,
            clamps);
        AddColdSideClampIfBinding(
            lineTransfer,
            feedwaterIn.AvailableAbsorptionPowerKw,
            ThermalClampReason.ColdSideFlowAvailability,
            clamps);
        // The outlet temperature follows from the useful heat; for example, 400 K + 60 kW / 2 kW/K
        // gives 430 K.
        double feedwaterOutTemperatureKelvin = feedwaterIn.TemperatureKelvin
                               + lineTransfer.UsefulHeatToColdPowerKw
                               / feedwaterIn.HeatCapacityRateKwPerKelvin;
        FeedwaterRecoveryStream feedwaterOut = feedwaterIn.WithTemperatureKelvin(feedwaterOutTemperatureKelvin);

        // The ideal, unclamped power is reported as the requested power, and the fully capped
        // power as the applied power.
        return CreateResult(
            gasIn,
            gasOut,
            feedwaterIn,
            feedwaterOut,
            lineNodeIn,
            lineTransfer.LineNodeOut,
            effectiveness,
            idealPowerKw,
            requestedPowerKw,
            lineTransfer.UsefulHeatToColdPowerKw,
            lineTransfer.StorageRateKw,
            clamps.ToImmutable());
    }

    /// <summary>
    /// A clamp is recorded only when the line's unconstrained useful heat exceeds the limit by more
    /// than a tolerance. The tolerance is relative, 1e-12 of that heat, with a floor of 1e-10 kW:
    /// 500 kW gives 5e-10 and 50 kW gives the floor.
    /// </summary>
    private static void AddColdSideClampIfBinding(
        HeatRecoveryLineTransfer lineTransfer,
        double limitPowerKw,
        ThermalClampReason reason,
        ImmutableArray<ThermalClamp>.Builder clamps)
    {
        double activationTolerance = System.Math.Max(
            1e-10,
            1e-12
            * lineTransfer.UnconstrainedUsefulHeatToColdPowerKw);
        if (lineTransfer.UnconstrainedUsefulHeatToColdPowerKw <= limitPowerKw + activationTolerance)
        {
            return;
        }

        clamps.Add(new ThermalClamp(
            ThermalStageId.Economizer,
            reason,
            ThermalQuantityUnit.Kilowatts,
            requestedValue: lineTransfer.UnconstrainedUsefulHeatToColdPowerKw,
            appliedValue: lineTransfer.UsefulHeatToColdPowerKw,
            limitValue: limitPowerKw));
    }

    /// <summary>
    /// This returns an empty array when the stage is disabled, the conductance is zero or the gas
    /// is inactive. The only other bypass cause is zero feedwater flow, which is recorded as a
    /// ColdSideFlowAvailability clamp with zero requested, applied and limit values.
    /// </summary>
    private ImmutableArray<ThermalClamp> CreateBypassClamps(
        HotGasStream gasIn,
        FeedwaterRecoveryStream feedwaterIn)
    {
        if (!_isEnabled
            || _conductanceKwPerKelvin == 0d
            || !gasIn.IsActive)
        {
            return ImmutableArray<ThermalClamp>.Empty;
        }

        return ImmutableArray.Create(new ThermalClamp(
            ThermalStageId.Economizer,
            reason: ThermalClampReason.ColdSideFlowAvailability,
            unit: ThermalQuantityUnit.Kilowatts,
            0d,
            0d,
            0d));
    }

    /// <summary>
    /// Every result carries the stage's enabled flag and reference power. The argument order maps
    /// requested, applied, useful and storage power onto the result's constructor.
    /// </summary>
    private EconomizerRecoveryResult CreateResult(
        HotGasStream gasIn,
        HotGasStream gasOut,
        FeedwaterRecoveryStream feedwaterIn,
        FeedwaterRecoveryStream feedwaterOut,
        ThermalNodeState lineNodeIn,
        ThermalNodeState lineNodeOut,
        double effectiveness,
        double requestedPowerKw,
        double appliedPowerKw,
        double usefulPowerKw,
        double storageRateKw,
        ImmutableArray<ThermalClamp> clamps)
    {
        return new EconomizerRecoveryResult(
            _isEnabled,
            gasIn,
            gasOut,
            feedwaterIn,
            feedwaterOut,
            lineNodeIn,
            lineNodeOut,
            effectiveness,
            requestedPowerKw,
            appliedPowerKw,
            usefulPowerKw,
            storageRateKw,
            clamps,
            _minimumBalanceReferencePowerKw);
    }

    /// <summary>
    /// double.IsFinite rejects NaN and both infinities before the sign is checked.
    /// </summary>
    private static void RequireNonNegativeFinite(double value, string parameterName)
    {
        if (!double.IsFinite(value) || value < 0d)
        {
            throw new ArgumentOutOfRangeException(parameterName, value, "Value must be finite and non-negative.");
        }
    }

    private static void RequirePositiveFinite(double value, string parameterName)
    {
        if (!double.IsFinite(value) || value <= 0d)
        {
            throw new ArgumentOutOfRangeException(parameterName, value, "Value must be finite and greater than zero.");
        }
    }
}
