/*
 * Holds one lumped thermal node for the convective-pass wall and steps it forward by one fixed
 * time step per commit. Evaluate uses bisection to find the gas-to-envelope power that equals a
 * conductance times the outlet-gas-minus-envelope temperature difference. In that balance the
 * envelope temperature comes from an implicit storage-and-ambient-loss equation. Evaluate returns
 * the outlet gas, the new node and the power terms without changing state. Commit then replaces
 * the stored node, but only if the result was evaluated from the exact node instance currently
 * held.
 */
using System.Collections.Immutable;
using Sollania.Contracts.Thermal;
using Sollania.Contracts.Zonal;
using Sollania.Engine.Simulation.Zonal.State;
using Sollania.Engine.Simulation.Zonal.Streams;

namespace Sollania.Engine.Simulation.Zonal.Zones;

/// <summary>
/// Single lumped solid-envelope capacity of the convective pass. Gas
/// temperature decrements do not create internal solid nodes or additional
/// dynamic states.
/// </summary>
public sealed class ConvectivePassEnvelope
{
    /// <summary>
    /// Envelope energy is measured from 0 K, which is also the lowest envelope temperature
    /// CalculateEnvelopeTemperatureKelvin accepts.
    /// </summary>
    private const double AbsoluteEnergyReferenceTemperatureKelvin = 0;
    /// <summary>
    /// Each bisection pass halves the bracket, so reaching 1e-12 of the starting width takes 40
    /// passes (2^-40 ≈ 9.1e-13); the 120-pass cap only ends the loop if that width test never
    /// passes.
    /// </summary>
    private const int MaximumSolveIterations = 120;
    private const double PowerSolveRelativeTolerance = 1e-12;
    /// <summary>
    /// The gas enthalpy at 2500 K bounds how much heat the envelope may return to the gas and caps
    /// the outlet enthalpy in CreateGasOut.
    /// </summary>
    private const double MaximumGasTemperatureKelvin = 2500;

    private readonly double _gasToEnvelopeConductanceKwPerKelvin;
    private readonly double _lossConductanceKwPerKelvin;
    private readonly double _ambientTemperatureKelvin;
    private readonly double _stepSeconds;
    private readonly double _minimumBalanceReferencePowerKw;
    /// <summary>
    /// The only mutable state, replaced only in CommitValidated; it starts at ambient temperature.
    /// </summary>
    private ThermalNodeState _envelopeNode;

    public ConvectivePassEnvelope(
        ZonalConvectivePassConfiguration configuration,
        double ambientTemperatureKelvin,
        double stepSeconds,
        double minimumBalanceReferencePowerKw)
    {
        ArgumentNullException.ThrowIfNull(configuration);
        RequirePositiveFinite(
            configuration.EnvelopeHeatCapacityKjPerKelvin,
            nameof(configuration.EnvelopeHeatCapacityKjPerKelvin));
        RequireNonNegativeFinite(
            configuration.GasToEnvelopeConductanceKwPerKelvin,
            nameof(configuration.GasToEnvelopeConductanceKwPerKelvin));
        RequireNonNegativeFinite(
            configuration.EnvelopeLossConductanceKwPerKelvin,
            nameof(configuration.EnvelopeLossConductanceKwPerKelvin));
        RequirePositiveFinite(ambientTemperatureKelvin, nameof(ambientTemperatureKelvin));
        RequirePositiveFinite(stepSeconds, nameof(stepSeconds));
        RequirePositiveFinite(
            minimumBalanceReferencePowerKw,
            nameof(minimumBalanceReferencePowerKw));

        _gasToEnvelopeConductanceKwPerKelvin =
            configuration.GasToEnvelopeConductanceKwPerKelvin;
        _lossConductanceKwPerKelvin = configuration.EnvelopeLossConductanceKwPerKelvin;
        _ambientTemperatureKelvin = ambientTemperatureKelvin;
        _stepSeconds = stepSeconds;
        _minimumBalanceReferencePowerKw = minimumBalanceReferencePowerKw;
        _envelopeNode = new ThermalNodeState(
            ThermalNodeId.ConvectiveEnvelope,
            configuration.EnvelopeHeatCapacityKjPerKelvin,
            AbsoluteEnergyReferenceTemperatureKelvin,
            ambientTemperatureKelvin);
    }

    /// <summary>
    /// Current committed node; callers of the Evaluate overloads should pass this instance so the
    /// later commit passes its reference check.
    /// </summary>
    public ThermalNodeState EnvelopeNode => _envelopeNode;

    /// <summary>
    /// Advances the uncoupled envelope using the terminal gas temperature
    /// reduced by evaporator 2.
    /// </summary>
    public ConvectivePassEnvelopeResult Advance(ConvectiveEvaporatorResult evaporator2)
    {
        ArgumentNullException.ThrowIfNull(evaporator2);
        // Evaluates from the held node and commits immediately, so any result evaluated earlier
        // from the old node can no longer be committed.
        ConvectivePassEnvelopeResult result = Evaluate(
            evaporator2.GasOut,
            _envelopeNode);
        Commit(result);
        return result;
    }

    /// <summary>
    /// Evaluates the explicit gas-to-envelope exchange without mutating state.
    /// Call only from the zonal coupling root solver; commit once afterwards.
    /// </summary>
    public ConvectivePassEnvelopeResult Evaluate(
        ConvectiveEvaporatorResult evaporator2,
        ThermalNodeState nodeBefore)
    {
        ArgumentNullException.ThrowIfNull(evaporator2);
        return Evaluate(evaporator2.GasOut, nodeBefore);
    }

    /// <summary>
    /// Evaluates gas-to-envelope exchange from an explicit, possibly partial
    /// terminal gas path. The caller owns clamp diagnostics for missing stages.
    /// </summary>
    public ConvectivePassEnvelopeResult Evaluate(
        HotGasStream gasIn,
        ThermalNodeState nodeBefore)
    {
        ArgumentNullException.ThrowIfNull(gasIn);
        ArgumentNullException.ThrowIfNull(nodeBefore);
        // Heat capacity and reference temperature feed the envelope equation and its floor, so a
        // node with other values would not describe the configured envelope; only the temperature
        // may differ.
        if (nodeBefore.NodeId != ThermalNodeId.ConvectiveEnvelope ||
            nodeBefore.HeatCapacityKjPerKelvin != _envelopeNode.HeatCapacityKjPerKelvin ||
            nodeBefore.EnergyReferenceTemperatureKelvin !=
            _envelopeNode.EnergyReferenceTemperatureKelvin)
        {
            throw new ArgumentException(
                "Envelope state must match the configured convective-envelope node.",
                nameof(nodeBefore));
        }

        var clamps = ImmutableArray.CreateBuilder<ThermalClamp>();
        // Positive power cools the gas and heats the envelope; negative power flows the other way.
        double netGasToEnvelopePowerKw = SolveNetGasToEnvelopePowerKw(
            gasIn,
            nodeBefore,
            clamps);
        // The envelope temperature uses the solved power, before the outlet-enthalpy clamp below
        // can alter it.
        double envelopeTemperatureKelvin = CalculateEnvelopeTemperatureKelvin(
            netGasToEnvelopePowerKw,
            nodeBefore);
        HotGasStream gasOut = CreateGasOut(gasIn, netGasToEnvelopePowerKw);
        // Reported net power is re-derived from the actual enthalpy drop, so it matches the outlet
        // stream even when CreateGasOut clamps the outlet.
        netGasToEnvelopePowerKw = gasIn.EnthalpyFlowKw - gasOut.EnthalpyFlowKw;
        double lossPowerKw = _lossConductanceKwPerKelvin *
            (envelopeTemperatureKelvin - _ambientTemperatureKelvin);
        // For the power given to CalculateEnvelopeTemperatureKelvin, storage plus loss equals that
        // power exactly, as rearranging its formula shows.
        double storagePowerKw = nodeBefore.HeatCapacityKjPerKelvin *
            (envelopeTemperatureKelvin - nodeBefore.TemperatureKelvin) /
            _stepSeconds;
        if (!double.IsFinite(lossPowerKw) ||
            !double.IsFinite(storagePowerKw) ||
            !double.IsFinite(netGasToEnvelopePowerKw))
        {
            throw new InvalidOperationException(
                "The convective envelope power terms must remain finite.");
        }

        ThermalNodeState nodeAfter = nodeBefore.WithTemperatureKelvin(
            envelopeTemperatureKelvin);
        return new ConvectivePassEnvelopeResult(
            gasIn,
            gasOut,
            nodeBefore,
            nodeAfter,
            lossPowerKw,
            storagePowerKw,
            netGasToEnvelopePowerKw,
            clamps.ToImmutable(),
            _minimumBalanceReferencePowerKw);
    }

    internal void Commit(ConvectivePassEnvelopeResult result)
    {
        ValidateCommit(result);
        CommitValidated(result);
    }

    /// <summary>
    /// Compares by reference, not by value, so a result built from an equal but different node
    /// instance is also rejected; it changes no state and can run ahead of CommitValidated.
    /// </summary>
    internal void ValidateCommit(ConvectivePassEnvelopeResult result)
    {
        ArgumentNullException.ThrowIfNull(result);
        if (!ReferenceEquals(result.EnvelopeNodeBefore, _envelopeNode))
        {
            throw new InvalidOperationException(
                "Cannot commit a convective-envelope result evaluated from stale state.");
        }
    }

    internal void CommitValidated(ConvectivePassEnvelopeResult result)
    {
        _envelopeNode = result.EnvelopeNodeAfter;
    }

    /// <summary>
    /// Returns zero without clamps for inactive gas or zero conductance. Otherwise it brackets the
    /// root of CalculateCouplingResidualKw between a heating bound and the stream's maximum cooling
    /// power. It returns a bound, with a clamp, when the residual does not change sign between
    /// them, and bisects otherwise.
    /// </summary>
    private double SolveNetGasToEnvelopePowerKw(
        HotGasStream gasIn,
        ThermalNodeState nodeBefore,
        ImmutableArray<ThermalClamp>.Builder clamps)
    {
        if (!gasIn.IsActive || _gasToEnvelopeConductanceKwPerKelvin == 0)
        {
            return 0;
        }

        HotGasStream gasAtMaximumTemperature = gasIn.WithTemperatureKelvin(
            MaximumGasTemperatureKelvin);
        double maximumHeatingPowerKw = gasIn.EnthalpyFlowKw -
            gasAtMaximumTemperature.EnthalpyFlowKw;
        // The envelope cannot release more than brings it to its energy reference in this step.
        // At that bound the envelope sits at the reference, so the residual there is negative.
        double storageCoefficientKwPerKelvin = nodeBefore.HeatCapacityKjPerKelvin / _stepSeconds;
        // Rearranging the envelope formula for T = Tref gives P = (s + L)·Tref − s·Tb − L·Tamb.
        // With Tref 0, s 50 kW/K, Tb 400 K, L 1 kW/K and Tamb 300 K this is −20300 kW.
        double envelopeLimitedHeatingPowerKw =
            (storageCoefficientKwPerKelvin + _lossConductanceKwPerKelvin) *
            nodeBefore.EnergyReferenceTemperatureKelvin -
            storageCoefficientKwPerKelvin * nodeBefore.TemperatureKelvin -
            _lossConductanceKwPerKelvin * _ambientTemperatureKelvin;
        // The larger bound is kept; when the envelope bound wins, its residual is taken as −∞, so
        // the heating clamp cannot fire and bisection starts from it.
        bool heatingLimitedByEnvelope = envelopeLimitedHeatingPowerKw > maximumHeatingPowerKw;
        maximumHeatingPowerKw = Math.Max(maximumHeatingPowerKw, envelopeLimitedHeatingPowerKw);
        double maximumCoolingPowerKw = gasIn.MaximumCoolingPowerKw;
        double residualAtHeatingLimit = heatingLimitedByEnvelope
            ? double.NegativeInfinity
            : CalculateCouplingResidualKw(
                maximumHeatingPowerKw,
                gasIn,
                nodeBefore);
        double residualAtCoolingLimit = CalculateCouplingResidualKw(
            maximumCoolingPowerKw,
            gasIn,
            nodeBefore);
        // A residual already non-negative at the heating bound brackets no sign change; the bound
        // is returned, and the clamp's requested value, bound minus residual, is the UA duty
        // there.
        if (residualAtHeatingLimit >= 0)
        {
            clamps.Add(CreateGasEnergyClamp(
                ThermalClampReason.MaximumTemperature,
                maximumHeatingPowerKw - residualAtHeatingLimit,
                maximumHeatingPowerKw));
            return maximumHeatingPowerKw;
        }

        // Likewise, a non-positive residual at the cooling bound returns that bound with a
        // MinimumTemperature clamp.
        if (residualAtCoolingLimit <= 0)
        {
            clamps.Add(CreateGasEnergyClamp(
                ThermalClampReason.MinimumTemperature,
                maximumCoolingPowerKw - residualAtCoolingLimit,
                maximumCoolingPowerKw));
            return maximumCoolingPowerKw;
        }

        // From here the residual is negative at low and positive at high, so a sign change lies
        // between them.
        double low = maximumHeatingPowerKw;
        double high = maximumCoolingPowerKw;
        double initialBracketWidthKw = high - low;
        for (int iteration = 0; iteration < MaximumSolveIterations; iteration++)
        {
            double candidatePowerKw = 0.5 * (low + high);
            double residual = CalculateCouplingResidualKw(candidatePowerKw, gasIn, nodeBefore);
            // A negative residual means the candidate power is below the UA duty, so the sign
            // change lies above it.
            if (residual < 0)
            {
                low = candidatePowerKw;
            }
            else
            {
                high = candidatePowerKw;
            }

            if (high - low <= PowerSolveRelativeTolerance * initialBracketWidthKw)
            {
                break;
            }
        }

        return 0.5 * (low + high);
    }

    /// <summary>
    /// r(P) = P − UA·(T_gas_out(P) − T_env(P)), with both temperatures recomputed for each
    /// candidate P.
    /// </summary>
    private double CalculateCouplingResidualKw(
        double candidatePowerKw,
        HotGasStream gasIn,
        ThermalNodeState nodeBefore)
    {
        HotGasStream gasOut = CreateGasOut(gasIn, candidatePowerKw);
        // Recompute the node from the same state used by
        // CalculateEnvelopeTemperatureKelvin so the solved and committed
        // temperatures are computed identically.
        double envelopeTemperatureKelvin = CalculateEnvelopeTemperatureKelvin(
            candidatePowerKw,
            nodeBefore);
        double equivalentGasCoolingPowerKw =
            _gasToEnvelopeConductanceKwPerKelvin *
            (gasOut.TemperatureKelvin - envelopeTemperatureKelvin);

        // candidatePowerKw is the material cooling power removed from the gas
        // stream. The equivalent value is the temperature-independent-UA gas
        // cooling duty required by the explicit solid-node equation. The
        // residual is zero only when candidate enthalpy-flow cooling equals
        // that gas-side requirement, so heat-capacity variation is discharged
        // by the enthalpy-defined stream update.
        return candidatePowerKw - equivalentGasCoolingPowerKw;
    }

    /// <summary>
    /// Solves the implicit one-step balance s·(T − Tb) + L·(T − Tamb) = P with s = C/Δt. Example: C
    /// 500 kJ/K, Δt 10 s (s = 50 kW/K), L 1 kW/K, Tb 400 K, Tamb 300 K and P 100 kW give 20400 / 51
    /// = 400 K, so loss takes all 100 kW and storage is zero.
    /// </summary>
    private double CalculateEnvelopeTemperatureKelvin(
        double netInputPowerKw,
        ThermalNodeState nodeBefore)
    {
        // At rest with no input, the stored temperature is returned exactly instead of going
        // through the division.
        if (netInputPowerKw == 0 &&
            nodeBefore.TemperatureKelvin == _ambientTemperatureKelvin)
        {
            return nodeBefore.TemperatureKelvin;
        }

        // s is positive because heat capacity and step were validated positive, so the denominator
        // is never zero.
        double storageCoefficientKwPerKelvin =
            nodeBefore.HeatCapacityKjPerKelvin / _stepSeconds;
        double envelopeTemperatureKelvin =
            (netInputPowerKw +
             storageCoefficientKwPerKelvin * nodeBefore.TemperatureKelvin +
             _lossConductanceKwPerKelvin * _ambientTemperatureKelvin) /
            (storageCoefficientKwPerKelvin + _lossConductanceKwPerKelvin);
        // Power that would push the envelope below its 0 K reference throws here rather than being
        // clamped.
        if (!double.IsFinite(envelopeTemperatureKelvin) ||
            envelopeTemperatureKelvin < nodeBefore.EnergyReferenceTemperatureKelvin)
        {
            throw new InvalidOperationException(
                "The explicit convective-envelope UA produced an invalid solid temperature.");
        }

        return envelopeTemperatureKelvin;
    }

    /// <summary>
    /// Limit and applied power are the same value here, and requested is the UA duty at that bound.
    /// </summary>
    private static ThermalClamp CreateGasEnergyClamp(
        ThermalClampReason reason,
        double requestedPowerKw,
        double appliedPowerKw) =>
        new(
            ThermalStageId.ConvectiveEnvelope,
            reason,
            ThermalQuantityUnit.Kilowatts,
            requestedPowerKw,
            appliedPowerKw,
            appliedPowerKw);

    /// <summary>
    /// Clamps the outlet enthalpy between the stream's minimum enthalpy flow and its value at 2500
    /// K, so requested powers outside that range are cut without a clamp record.
    /// </summary>
    private static HotGasStream CreateGasOut(
        HotGasStream gasIn,
        double netGasToEnvelopePowerKw)
    {
        if (!gasIn.IsActive)
        {
            return gasIn;
        }

        HotGasStream gasAtMaximumTemperature = gasIn.WithTemperatureKelvin(
            MaximumGasTemperatureKelvin);
        double minimumEnthalpyFlowKw = gasIn.MinimumEnthalpyFlowKw;
        double maximumEnthalpyFlowKw = gasAtMaximumTemperature.EnthalpyFlowKw;
        double requestedOutletEnthalpyFlowKw = gasIn.EnthalpyFlowKw -
            netGasToEnvelopePowerKw;
        double outletEnthalpyFlowKw = Math.Clamp(
            requestedOutletEnthalpyFlowKw,
            minimumEnthalpyFlowKw,
            maximumEnthalpyFlowKw);
        return gasIn.WithEnthalpyFlowKw(outletEnthalpyFlowKw);
    }

    private static void RequireNonNegativeFinite(double value, string parameterName)
    {
        if (!double.IsFinite(value) || value < 0)
        {
            throw new ArgumentOutOfRangeException(
                parameterName,
                value,
                "Value must be finite and non-negative.");
        }
    }

    private static void RequirePositiveFinite(double value, string parameterName)
    {
        RequireNonNegativeFinite(value, parameterName);
        // Negative and non-finite values already fail in RequireNonNegativeFinite with its
        // message; only exact zero reaches this check.
        if (value <= 0)
        {
            throw new ArgumentOutOfRangeException(
                parameterName,
                value,
                "Value must be greater than zero.");
        }
    }
}
