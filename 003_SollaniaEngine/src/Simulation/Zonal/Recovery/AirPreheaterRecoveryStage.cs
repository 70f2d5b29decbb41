/*
 * Models combustion-air preheating for one time step, with heat moving from hot gas into a lumped
 * line node and from that node into the air. The constructor validates and copies the
 * configuration once. After that the stage holds no per-step state: each Evaluate call receives
 * the line node and returns the updated node inside its result. Evaluate first checks whether to
 * bypass. Otherwise it asks the effectiveness-NTU helpers for an ideal power and cuts that power
 * down through a fixed chain of limits, each of which can record a clamp. It then lowers the gas
 * enthalpy by the applied power and lets the line solver split that power into heat for the air
 * and storage in the line. Finally it derives the air outlet temperature from the useful heat.
 */
using Sollania.Contracts.Thermal;
using Sollania.Contracts.Zonal;
using Sollania.Engine.Simulation.Zonal.State;
using Sollania.Engine.Simulation.Zonal.Streams;
using System.Collections.Immutable;

namespace Sollania.Engine.Simulation.Zonal.Recovery;

/// <summary>
/// Transfers hot-gas heat to combustion air through one lumped line thermal
/// inventory. The air cannot be heated above the configured maximum outlet
/// temperature.
/// </summary>
public sealed class AirPreheaterRecoveryStage
{
    /// <summary>
    /// These fields are readonly and set only in the constructor, so repeated Evaluate calls with
    /// equal inputs see the same parameters.
    /// </summary>
    private readonly bool _isEnabled;
    private readonly double _conductanceKwPerKelvin;
    private readonly double _minimumApproachKelvin;
    private readonly double _maximumOutletTemperatureKelvin;
    private readonly double _lineHeatCapacityKjPerKelvin;
    private readonly double _initialLineTemperatureKelvin;
    private readonly double _minimumBalanceReferencePowerKw;

    public AirPreheaterRecoveryStage(ZonalHeatRecoveryConfiguration configuration, double initialLineTemperatureKelvin, double minimumBalanceReferencePowerKw)
    {
        ArgumentNullException.ThrowIfNull(configuration);
        RequireNonNegativeFinite(configuration.AirPreheaterConductanceKwPerKelvin, nameof(configuration.AirPreheaterConductanceKwPerKelvin));
        RequireNonNegativeFinite(configuration.AirPreheaterMinimumApproachKelvin, nameof(configuration.AirPreheaterMinimumApproachKelvin));
        RequirePositiveFinite(configuration.AirPreheaterMaximumOutletTemperatureKelvin, nameof(configuration.AirPreheaterMaximumOutletTemperatureKelvin));
        RequirePositiveFinite(configuration.AirPreheaterLineHeatCapacityKjPerKelvin, nameof(configuration.AirPreheaterLineHeatCapacityKjPerKelvin));
        RequirePositiveFinite(initialLineTemperatureKelvin, nameof(initialLineTemperatureKelvin));
        // Keeps the starting line node within the same temperature limit that Evaluate later
        // enforces on the air outlet.
        if (initialLineTemperatureKelvin > configuration.AirPreheaterMaximumOutletTemperatureKelvin)
        {
            throw new ArgumentException("Initial air-preheater line temperature must not exceed the outlet limit.", nameof(configuration));
        }

        RequirePositiveFinite(minimumBalanceReferencePowerKw, nameof(minimumBalanceReferencePowerKw));

        _isEnabled = configuration.AirPreheaterEnabled;
        _conductanceKwPerKelvin = configuration.AirPreheaterConductanceKwPerKelvin;
        _minimumApproachKelvin = configuration.AirPreheaterMinimumApproachKelvin;
        _maximumOutletTemperatureKelvin = configuration.AirPreheaterMaximumOutletTemperatureKelvin;
        _lineHeatCapacityKjPerKelvin = configuration.AirPreheaterLineHeatCapacityKjPerKelvin;
        _initialLineTemperatureKelvin = initialLineTemperatureKelvin;
        _minimumBalanceReferencePowerKw = minimumBalanceReferencePowerKw;
    }

    /// <summary>
    /// Evaluate validates incoming nodes against this node id and this heat capacity.
    /// </summary>
    public ThermalNodeState CreateInitialLineState() => new(
        ThermalNodeId.AirPreheaterLine,
        _lineHeatCapacityKjPerKelvin,
        0d,
        _initialLineTemperatureKelvin);

    public AirPreheaterRecoveryResult Evaluate(
        double stepSeconds,
        HotGasStream gasIn,
        CombustionAirRecoveryStream airIn,
        ThermalNodeState lineNodeIn)
    {
        RequirePositiveFinite(stepSeconds, nameof(stepSeconds));
        ArgumentNullException.ThrowIfNull(gasIn);
        ArgumentNullException.ThrowIfNull(airIn);
        HeatRecoveryStageUtilities.ValidateLineNode(
            lineNodeIn,
            ThermalNodeId.AirPreheaterLine,
            _lineHeatCapacityKjPerKelvin,
            nameof(lineNodeIn));

        // A bypass returns the input streams and the line node unchanged, with zero effectiveness
        // and zero for every power.
        bool bypass = !_isEnabled || _conductanceKwPerKelvin == 0d || !gasIn.IsActive || airIn.MassFlowKgPerSecond == 0d;
        if (bypass)
        {
            // A clamp is recorded only when zero air flow is the sole reason for the bypass.
            var bypassClamps = CreateBypassClamps(gasIn, airIn);
            return CreateResult(
                gasIn,
                gasIn,
                airIn,
                airIn,
                lineNodeIn,
                lineNodeIn,
                effectiveness: 0d,
                requestedPowerKw: 0d,
                appliedPowerKw: 0d,
                usefulPowerKw: 0d,
                storageRateKw: 0d,
                bypassClamps);
        }

        // Effectiveness is computed here only for reporting. CalculateIdealTransferPowerKw
        // computes it again internally to get the requested power.
        double effectiveness = CounterflowEffectivenessNtu.CalculateEffectiveness(
            _conductanceKwPerKelvin,
            gasIn.HeatCapacityRateKwPerKelvin,
            airIn.HeatCapacityRateKwPerKelvin);
        double requestedPowerKw = CounterflowEffectivenessNtu.CalculateIdealTransferPowerKw(
            _conductanceKwPerKelvin,
            gasIn.HeatCapacityRateKwPerKelvin,
            airIn.HeatCapacityRateKwPerKelvin,
            gasIn.TemperatureKelvin,
            airIn.TemperatureKelvin);

        var clamps = ImmutableArray.CreateBuilder<ThermalClamp>();
        // Each limit below works on the result of the one before it, and all of them share one
        // clamp builder, so recorded clamps follow this order.
        double appliedPowerKw = requestedPowerKw;

        appliedPowerKw = HeatRecoveryStageUtilities.ApplyPowerLimit(
            ThermalStageId.AirPreheater,
            appliedPowerKw,
            gasIn.MaximumCoolingPowerKw,
            ThermalClampReason.AvailableEnergy,
            clamps);

        // This caps the power so the gas is cooled no further than the air inlet temperature plus
        // the minimum approach. For example, with air at 300 K and an approach of 20 K, the gas is
        // cooled to 320 K at the lowest.
        double gasCoolingCapacityKw = HeatRecoveryStageUtilities.CalculateGasCoolingCapacityKw(
            gasIn,
            airIn.TemperatureKelvin + _minimumApproachKelvin);

        appliedPowerKw = HeatRecoveryStageUtilities.ApplyPowerLimit(
            ThermalStageId.AirPreheater,
            appliedPowerKw,
            gasCoolingCapacityKw,
            ThermalClampReason.MinimumApproachTemperature,
            clamps);

        // This is air heat-capacity rate times the headroom up to the maximum outlet temperature.
        // For example, 2 kW/K × (600 − 350) K = 500 kW. It is zero if the air already meets or
        // exceeds the limit.
        double lineCapacityKelvin = airIn.HeatCapacityRateKwPerKelvin
            * Math.Max(0d, _maximumOutletTemperatureKelvin - airIn.TemperatureKelvin);

        double inputCapacityKw = HeatRecoveryLineSolver.CalculateInputPowerCapacityForMaximumLineTemperature(
            stepSeconds,
            _maximumOutletTemperatureKelvin,
            lineCapacityKelvin,
            lineNodeIn);

        appliedPowerKw = HeatRecoveryStageUtilities.ApplyPowerLimit(
            ThermalStageId.AirPreheater,
            appliedPowerKw,
            inputCapacityKw,
            ThermalClampReason.MaximumTemperature,
            clamps);

        // At the counterflow hot end, the air cannot get closer to the gas inlet than the minimum
        // approach. With gas at 700 K, an approach of 20 K, air at 350 K and 2 kW/K, the cap is 2
        // × 330 = 660 kW.
        double coldPerspectiveHotOutlet = gasIn.TemperatureKelvin - _minimumApproachKelvin;

        double outletApproachCapacityKw = airIn.HeatCapacityRateKwPerKelvin
            * Math.Max(0d, coldPerspectiveHotOutlet - airIn.TemperatureKelvin);

        appliedPowerKw = HeatRecoveryStageUtilities.ApplyPowerLimit(
            ThermalStageId.AirPreheater,
            appliedPowerKw,
            outletApproachCapacityKw,
            ThermalClampReason.MinimumApproachTemperature,
            clamps);

        // The gas loses exactly the applied power, which the gas balance residual in the result
        // checks.
        var gasOut = gasIn.WithEnthalpyFlowKw(gasIn.EnthalpyFlowKw - appliedPowerKw);
        // The same headroom value goes to the line solver and to the clamp check, so both use the
        // same limit.
        double lineApproachCapacityKelvin = lineCapacityKelvin;

        var lineTransfer = HeatRecoveryLineSolver.Solve(
            stepSeconds,
            appliedPowerKw,
            airIn.TemperatureKelvin,
            airIn.HeatCapacityRateKwPerKelvin,
            lineApproachCapacityKelvin,
            lineNodeIn);

        AddColdSideClampIfBinding(
            lineTransfer,
            lineApproachCapacityKelvin,
            ThermalClampReason.MaximumTemperature,
            clamps);

        // Outlet temperature is the inlet temperature plus useful heat divided by the air
        // heat-capacity rate. For example, 350 K + 200 kW / 2 kW/K = 450 K.
        double airOutTemperatureKelvin = airIn.TemperatureKelvin
            + lineTransfer.UsefulHeatToColdPowerKw / airIn.HeatCapacityRateKwPerKelvin;

        var airOut = airIn.WithTemperatureKelvin(airOutTemperatureKelvin);

        return CreateResult(
            gasIn,
            gasOut,
            airIn,
            airOut,
            lineNodeIn,
            lineTransfer.LineNodeOut,
            effectiveness,
            requestedPowerKw,
            appliedPowerKw,
            lineTransfer.UsefulHeatToColdPowerKw,
            lineTransfer.StorageRateKw,
            clamps.ToImmutable());
    }

    /// <summary>
    /// Records a clamp only when the solver's unconstrained useful heat is more than the limit by a
    /// margin larger than rounding. The clamp keeps the unconstrained value, the delivered value
    /// and the limit.
    /// </summary>
    private static void AddColdSideClampIfBinding(
        HeatRecoveryLineTransfer lineTransfer,
        double limitPowerKw,
        ThermalClampReason reason,
        ImmutableArray<ThermalClamp>.Builder clamps)
    {
        // The tolerance is relative, with an absolute floor. An unconstrained value of 1e6 kW
        // gives 1e-6 kW, while small values fall back to 1e-10 kW.
        double tolerance = Math.Max(
            1.0e-10,
            1.0e-12 * lineTransfer.UnconstrainedUsefulHeatToColdPowerKw);

        if (lineTransfer.UnconstrainedUsefulHeatToColdPowerKw
            <= limitPowerKw + tolerance)
        {
            return;
        }

        clamps.Add(new ThermalClamp(
            ThermalStageId.AirPreheater,
            reason,
            ThermalQuantityUnit.Kilowatts,
            lineTransfer.UnconstrainedUsefulHeatToColdPowerKw,
            lineTransfer.UsefulHeatToColdPowerKw,
            limitPowerKw));
    }

    /// <summary>
    /// These are the bypass conditions minus the air-flow test. A disabled stage, zero conductance
    /// or inactive gas yields no clamps, so only a bypass caused by zero air flow records the
    /// all-zero cold-side flow clamp.
    /// </summary>
    private ImmutableArray<ThermalClamp> CreateBypassClamps(HotGasStream gasIn, CombustionAirRecoveryStream airIn)
    {
        if (!_isEnabled || _conductanceKwPerKelvin == 0d || !gasIn.IsActive)
        {
            return ImmutableArray<ThermalClamp>.Empty;
        }

        return [new ThermalClamp(
            ThermalStageId.AirPreheater,
            ThermalClampReason.ColdSideFlowAvailability,
            ThermalQuantityUnit.Kilowatts,
            0d,
            0d,
            0d)];
    }

    /// <summary>
    /// Adds the stage's enabled flag and minimum balance reference power, so every result, bypass
    /// or not, carries them.
    /// </summary>
    private AirPreheaterRecoveryResult CreateResult(
        HotGasStream gasIn,
        HotGasStream gasOut,
        CombustionAirRecoveryStream airIn,
        CombustionAirRecoveryStream airOut,
        ThermalNodeState lineNodeIn,
        ThermalNodeState lineNodeOut,
        double effectiveness,
        double requestedPowerKw,
        double appliedPowerKw,
        double usefulPowerKw,
        double storageRateKw,
        ImmutableArray<ThermalClamp> clamps) => new(
        _isEnabled,
        gasIn,
        gasOut,
        airIn,
        airOut,
        lineNodeIn,
        lineNodeOut,
        effectiveness,
        requestedPowerKw,
        appliedPowerKw,
        usefulPowerKw,
        storageRateKw,
        clamps,
        _minimumBalanceReferencePowerKw);

    /// <summary>
    /// Allows zero, which is how conductance and minimum approach can disable or relax the stage.
    /// </summary>
    private static void RequireNonNegativeFinite(double value, string parameterName)
    {
        if (!double.IsFinite(value) || value < 0d)
        {
            throw new ArgumentOutOfRangeException(parameterName, value, "Value must be finite and non-negative.");
        }
    }

    /// <summary>
    /// Rejects zero as well, so heat capacity, temperatures, step length and reference power are
    /// strictly positive.
    /// </summary>
    private static void RequirePositiveFinite(double value, string parameterName)
    {
        if (!double.IsFinite(value) || value <= 0d)
        {
            throw new ArgumentOutOfRangeException(parameterName, value, "Value must be finite and greater than zero.");
        }
    }
}
