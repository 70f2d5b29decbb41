/*
 * Advances a lumped metal node between a hot gas stream and a water side by one implicit time step
 * and reports the resulting exchange. The constructor checks and stores the lumped parameters, and
 * the instance holds no state that changes afterwards. CreateInitialState builds a node whose heat
 * capacity matches what Evaluate later requires. Evaluate validates the input and finds the metal
 * temperature at which stored, gas-supplied and water-absorbed power balance, using a bracketed
 * false-position search over CalculateMetalResidualPowerKw. It then recomputes the transfer terms
 * at that temperature with clamp recording, builds the outgoing gas and the result, and throws if
 * the result's residual or approach check fails.
 */
using Sollania.Contracts.Thermal;
using Sollania.Contracts.Zonal;
using Sollania.Engine.Simulation.Zonal.State;
using Sollania.Engine.Simulation.Zonal.Streams;
using System.Collections.Immutable;

namespace Sollania.Engine.Simulation.Zonal.Zones;

/// <summary>
/// Solves the evaporator 2 gas-to-metal and metal-to-water exchange on its dedicated metal node.
/// </summary>
internal sealed class ConvectiveEvaporatorMetalKernel
{
    /// <summary>
    /// Iteration cap for the bracketed search; when it is reached the last candidate is returned
    /// unconverged, and Evaluate's residual check is what rejects it.
    /// </summary>
    private const int MaximumTemperatureSolveIterations = 128;

    /// <summary>
    /// Multiplies the positive gas-minus-metal temperature difference; together with a zero water
    /// conductance it lets Evaluate skip the solve.
    /// </summary>
    private readonly double _gasToMetalConductanceKwPerKelvin;
    /// <summary>
    /// Margin the gas must keep above the metal; it drives the approach clamp and is passed to the
    /// result for its own approach check.
    /// </summary>
    private readonly double _minimumApproachKelvin;
    /// <summary>
    /// Used both for the initial node and to reject incoming nodes whose capacity differs from
    /// configuration.
    /// </summary>
    private readonly double _metalHeatCapacityKjPerKelvin;
    private readonly double _metalToWaterConductanceKwPerKelvin;
    /// <summary>
    /// Bound on the result's metal residual; the solver's own stopping tolerance is never looser
    /// than 1e-9 kW.
    /// </summary>
    private readonly double _unitBalanceAbsoluteToleranceKw;
    private readonly double _minimumBalanceReferencePowerKw;

    /// <summary>
    /// Initializes the isolated evaporator 2 kernel from its explicit lumped parameters.
    /// </summary>
    /// <param name="configuration">The evaporator 2 parameters stored in the zonal configuration.</param>
    /// <param name="unitBalanceAbsoluteToleranceKw">The admitted absolute implicit metal balance residual in kW.</param>
    /// <param name="minimumBalanceReferencePowerKw">The minimum ordered-sum reference power in kW.</param>
    /// <exception cref="ArgumentNullException"><paramref name="configuration"/> is null.</exception>
    /// <exception cref="ArgumentOutOfRangeException">A numeric parameter is non-finite or outside its required range.</exception>
    public ConvectiveEvaporatorMetalKernel(
        ZonalConvectivePassConfiguration configuration,
        double unitBalanceAbsoluteToleranceKw,
        double minimumBalanceReferencePowerKw)
    {
        ArgumentNullException.ThrowIfNull(configuration);
        RequireNonNegativeFinite(
            configuration.Evaporator2ConductanceKwPerKelvin,
            nameof(configuration.Evaporator2ConductanceKwPerKelvin));
        RequireNonNegativeFinite(
            configuration.Evaporator2MinimumApproachKelvin,
            nameof(configuration.Evaporator2MinimumApproachKelvin));
        // Heat capacity must be strictly positive because it makes the residual strictly
        // increasing in temperature, which the root bracket depends on; conductances and the
        // approach may be zero.
        RequirePositiveFinite(
            configuration.Evaporator2MetalHeatCapacityKjPerKelvin,
            nameof(configuration.Evaporator2MetalHeatCapacityKjPerKelvin));
        RequireNonNegativeFinite(
            configuration.Evaporator2MetalToWaterConductanceKwPerKelvin,
            nameof(configuration.Evaporator2MetalToWaterConductanceKwPerKelvin));
        RequirePositiveFinite(unitBalanceAbsoluteToleranceKw, nameof(unitBalanceAbsoluteToleranceKw));
        RequirePositiveFinite(minimumBalanceReferencePowerKw, nameof(minimumBalanceReferencePowerKw));

        _gasToMetalConductanceKwPerKelvin = configuration.Evaporator2ConductanceKwPerKelvin;
        _minimumApproachKelvin = configuration.Evaporator2MinimumApproachKelvin;
        _metalHeatCapacityKjPerKelvin = configuration.Evaporator2MetalHeatCapacityKjPerKelvin;
        _metalToWaterConductanceKwPerKelvin = configuration.Evaporator2MetalToWaterConductanceKwPerKelvin;
        _unitBalanceAbsoluteToleranceKw = unitBalanceAbsoluteToleranceKw;
        _minimumBalanceReferencePowerKw = minimumBalanceReferencePowerKw;
    }

    /// <summary>
    /// Creates the dedicated evaporator 2 metal state at the given ambient reference temperature.
    /// </summary>
    /// <param name="ambientTemperatureKelvin">The finite positive host reference temperature in kelvin.</param>
    /// <returns>The zero-inventory initial metal node state.</returns>
    /// <exception cref="ArgumentOutOfRangeException"><paramref name="ambientTemperatureKelvin"/> is non-finite or not positive.</exception>
    public ThermalNodeState CreateInitialState(double ambientTemperatureKelvin)
    {
        RequirePositiveFinite(ambientTemperatureKelvin, nameof(ambientTemperatureKelvin));

        // Inventory starts at zero, and the ambient temperature is the only temperature supplied
        // to the node.
        return new ThermalNodeState(
            ThermalNodeId.Evaporator2Metal,
            _metalHeatCapacityKjPerKelvin,
            0.0d,
            ambientTemperatureKelvin);
    }

    /// <summary>
    /// Solves the implicit evaporator 2 metal balance and returns an informational terminal result.
    /// </summary>
    /// <param name="input">The metal-only incoming gas, state, step, and water reference.</param>
    /// <returns>The evaporator 2 metal result with exact implicit balance and approach.</returns>
    public ConvectiveEvaporatorMetalResult Evaluate(ConvectiveEvaporatorMetalInput input)
    {
        Validate(input);

        // With both conductances zero the residual is storage alone, C(T − Tin)/dt, whose root is
        // the incoming temperature, so no search is needed.
        double solvedMetalTemperatureKelvin = _gasToMetalConductanceKwPerKelvin == 0.0d
            && _metalToWaterConductanceKwPerKelvin == 0.0d
            ? input.MetalNodeIn.TemperatureKelvin
            : SolveMetalTemperatureKelvin(input);

        // Clamps are recorded only in this final pass, so the reported list reflects the solved
        // temperature and not the trial temperatures.
        TransferTerms transferTerms = CalculateTransferTerms(input, solvedMetalTemperatureKelvin, true);
        ThermalNodeState metalNodeOut = input.MetalNodeIn.WithTemperatureKelvin(solvedMetalTemperatureKelvin);
        // The gas loses exactly the applied gas-to-metal power; when that is zero the incoming
        // stream is reused unchanged.
        HotGasStream gasOut = transferTerms.GasToMetalPowerKw == 0.0d
            ? input.GasIn
            : input.GasIn.WithEnthalpyFlowKw(input.GasIn.EnthalpyFlowKw - transferTerms.GasToMetalPowerKw);

        ConvectiveEvaporatorMetalResult result = new(
            input,
            gasOut,
            metalNodeOut,
            transferTerms.RequestedGasToMetalPowerKw,
            transferTerms.GasToMetalPowerKw,
            transferTerms.RequestedMetalToWaterPowerKw,
            transferTerms.MetalToWaterPowerKw,
            transferTerms.Clamps,
            _minimumApproachKelvin,
            _minimumBalanceReferencePowerKw);

        // Catches solves that stopped at the iteration cap or returned a bracket endpoint without
        // meeting the tolerance.
        if (Math.Abs(result.MetalBalanceResidual.PowerKw) > _unitBalanceAbsoluteToleranceKw)
        {
            throw new InvalidOperationException(
                "The evaporator 2 metal closure exceeded its configured balance tolerance.");
        }

        if (!result.MinimumApproachSatisfied)
        {
            throw new InvalidOperationException(
                "The evaporator 2 gas-metal terminal approach was not satisfied.");
        }

        return result;
    }

    private double SolveMetalTemperatureKelvin(ConvectiveEvaporatorMetalInput input)
    {
        // Example: a configured tolerance of 1e-3 kW still stops the search at 1e-9 kW, leaving
        // margin for the check in Evaluate.
        double balanceTerminationToleranceKw = Math.Min(_unitBalanceAbsoluteToleranceKw, 1e-9d);
        // Storage power rises strictly with temperature, the gas term's subtraction never falls
        // and water power never falls, so the residual increases and has at most one root in this
        // bracket.
        double lowerTemperatureKelvin = input.MetalNodeIn.EnergyReferenceTemperatureKelvin;
        // At or above both the incoming metal and gas temperatures storage is non-negative, gas
        // transfer is zero and water power is non-negative, so the upper residual is never
        // negative.
        double upperTemperatureKelvin = Math.Max(
            input.MetalNodeIn.TemperatureKelvin,
            input.GasIn.TemperatureKelvin);

        double lowerResidualKw = CalculateMetalResidualPowerKw(input, lowerTemperatureKelvin);
        if (Math.Abs(lowerResidualKw) <= balanceTerminationToleranceKw)
        {
            return lowerTemperatureKelvin;
        }

        double upperResidualKw = CalculateMetalResidualPowerKw(input, upperTemperatureKelvin);
        if (Math.Abs(upperResidualKw) <= balanceTerminationToleranceKw)
        {
            return upperTemperatureKelvin;
        }

        // Requires a non-positive residual at the lower end and a non-negative one at the upper
        // end; a reference temperature above the root breaks this.
        if (lowerResidualKw > 0.0d || upperResidualKw < 0.0d)
        {
            throw new InvalidOperationException(
                "The evaporator 2 metal-temperature root is not bracketed.");
        }

        double candidateTemperatureKelvin = 0.5d * (lowerTemperatureKelvin + upperTemperatureKelvin);
        double scaledLowerResidualKw = lowerResidualKw;
        double scaledUpperResidualKw = upperResidualKw;
        // Remembers which side moved last: 1 for lower, -1 for upper, 0 before any move.
        int updatedBracketBoundary = 0;

        for (int iteration = 0; iteration < MaximumTemperatureSolveIterations; iteration++)
        {
            // False-position step on the scaled residuals, which may differ from the true endpoint
            // residuals after halving.
            candidateTemperatureKelvin = lowerTemperatureKelvin
                - (scaledLowerResidualKw * (upperTemperatureKelvin - lowerTemperatureKelvin))
                / (scaledUpperResidualKw - scaledLowerResidualKw);
            // Falls back to bisection when the step is non-finite, for example when equal scaled
            // residuals divide by zero, or lands outside the open bracket.
            if (!double.IsFinite(candidateTemperatureKelvin)
                || candidateTemperatureKelvin <= lowerTemperatureKelvin
                || candidateTemperatureKelvin >= upperTemperatureKelvin)
            {
                candidateTemperatureKelvin = 0.5d * (lowerTemperatureKelvin + upperTemperatureKelvin);
            }

            // The midpoint can only equal an endpoint when the bracket spans adjacent doubles; the
            // endpoint with the smaller true residual is then returned.
            if (candidateTemperatureKelvin == lowerTemperatureKelvin
                || candidateTemperatureKelvin == upperTemperatureKelvin)
            {
                return Math.Abs(lowerResidualKw) <= Math.Abs(upperResidualKw)
                    ? lowerTemperatureKelvin
                    : upperTemperatureKelvin;
            }

            double candidateResidualKw = CalculateMetalResidualPowerKw(input, candidateTemperatureKelvin);
            if (Math.Abs(candidateResidualKw) <= balanceTerminationToleranceKw)
            {
                return candidateTemperatureKelvin;
            }

            // A negative residual places the root above the candidate, since the residual
            // increases with temperature.
            if (candidateResidualKw < 0.0d)
            {
                lowerTemperatureKelvin = candidateTemperatureKelvin;
                lowerResidualKw = candidateResidualKw;
                scaledLowerResidualKw = candidateResidualKw;
                // Illinois halving: when the lower end moves twice in a row, the stale upper
                // scaled residual drops, say from 8 to 4 kW, pulling the next step toward it;
                // upperResidualKw keeps the true value.
                if (updatedBracketBoundary == 1)
                {
                    scaledUpperResidualKw *= 0.5d;
                }

                updatedBracketBoundary = 1;
            }
            else
            {
                upperTemperatureKelvin = candidateTemperatureKelvin;
                upperResidualKw = candidateResidualKw;
                scaledUpperResidualKw = candidateResidualKw;
                if (updatedBracketBoundary == -1)
                {
                    scaledLowerResidualKw *= 0.5d;
                }

                updatedBracketBoundary = -1;
            }
        }

        // Reached only when the cap runs out; Evaluate's residual check decides whether this value
        // is accepted.
        return candidateTemperatureKelvin;
    }

    private double CalculateMetalResidualPowerKw(
        ConvectiveEvaporatorMetalInput input,
        double metalTemperatureKelvin)
    {
        TransferTerms transferTerms = CalculateTransferTerms(input, metalTemperatureKelvin, includeClamps: false);
        // Backward-Euler storage power; example: 50 kJ/K rising 2 K over a 10 s step gives 10 kW,
        // and the residual is that minus gas input plus water output.
        double storagePowerKw = input.MetalNodeIn.HeatCapacityKjPerKelvin
            * (metalTemperatureKelvin - input.MetalNodeIn.TemperatureKelvin) / input.StepSeconds;

        return storagePowerKw
            - transferTerms.GasToMetalPowerKw
            + transferTerms.MetalToWaterPowerKw;
    }

    private TransferTerms CalculateTransferTerms(
        ConvectiveEvaporatorMetalInput input,
        double metalTemperatureKelvin,
        bool includeClamps)
    {
        // The solver passes false, so its trial evaluations neither allocate a builder nor collect
        // clamps.
        ImmutableArray<ThermalClamp>.Builder? clampBuilder = includeClamps
            ? ImmutableArray.CreateBuilder<ThermalClamp>()
            : null;

        // Only a positive gas-over-metal difference transfers heat; the metal never heats the gas,
        // and an inactive stream gives nothing.
        double requestedGasToMetalPowerKw = input.GasIn.IsActive
            ? _gasToMetalConductanceKwPerKelvin
                * Math.Max(0.0d, input.GasIn.TemperatureKelvin - metalTemperatureKelvin)
            : 0.0d;
        RequireCalculatedNonNegativeFinite(requestedGasToMetalPowerKw, "requested gas-to-metal power");

        double gasToMetalPowerKw = ApplyPowerLimit(
            requestedGasToMetalPowerKw,
            input.GasIn.MaximumCoolingPowerKw,
            ThermalClampReason.AvailableEnergy,
            clampBuilder);
        // The approach limit is applied to the result of the energy limit, so each clamp records
        // the request it actually reduced.
        gasToMetalPowerKw = ApplyPowerLimit(
            gasToMetalPowerKw,
            CalculateMinimumApproachCapacityKw(input.GasIn, metalTemperatureKelvin),
            ThermalClampReason.MinimumApproachTemperature,
            clampBuilder);

        // Not gated on gas activity; heat only flows from metal to water, and the amount is then
        // capped by the water's available absorption power.
        double requestedMetalToWaterPowerKw = _metalToWaterConductanceKwPerKelvin
            * Math.Max(0.0d, metalTemperatureKelvin - input.WaterSideTemperatureKelvin);
        RequireCalculatedNonNegativeFinite(requestedMetalToWaterPowerKw, "requested metal-to-water power");

        double metalToWaterPowerKw = ApplyPowerLimit(
            requestedMetalToWaterPowerKw,
            input.AvailableWaterAbsorptionPowerKw,
            ThermalClampReason.WaterInventoryAvailability,
            clampBuilder);

        return new TransferTerms(
            requestedGasToMetalPowerKw,
            gasToMetalPowerKw,
            requestedMetalToWaterPowerKw,
            metalToWaterPowerKw,
            clampBuilder?.ToImmutable() ?? ImmutableArray<ThermalClamp>.Empty);
    }

    /// <summary>
    /// Returns the enthalpy the gas can give before cooling to the higher of its material floor and
    /// metal plus approach; example: 700 K gas, 500 K metal, 20 K approach gives the enthalpy drop
    /// from 700 to 520 K.
    /// </summary>
    private double CalculateMinimumApproachCapacityKw(HotGasStream gasIn, double metalTemperatureKelvin)
    {
        if (!gasIn.IsActive)
        {
            return 0.0d;
        }

        double minimumGasTemperatureKelvin = metalTemperatureKelvin + _minimumApproachKelvin;
        if (!double.IsFinite(minimumGasTemperatureKelvin))
        {
            throw new InvalidOperationException(
                "The evaporator 2 gas-metal approach temperature must remain finite.");
        }

        double limitedGasTemperatureKelvin = Math.Max(
            gasIn.MinimumMaterialTemperatureKelvin,
            minimumGasTemperatureKelvin);
        // A floor at or above the gas temperature leaves no capacity at all.
        if (limitedGasTemperatureKelvin >= gasIn.TemperatureKelvin)
        {
            return 0.0d;
        }

        HotGasStream limitedGasOut = gasIn.WithTemperatureKelvin(limitedGasTemperatureKelvin);
        return Math.Max(0.0d, gasIn.EnthalpyFlowKw - limitedGasOut.EnthalpyFlowKw);
    }

    private static double ApplyPowerLimit(
        double requestedPowerKw,
        double limitPowerKw,
        ThermalClampReason reason,
        ImmutableArray<ThermalClamp>.Builder? clampBuilder)
    {
        double appliedPowerKw = Math.Min(requestedPowerKw, limitPowerKw);
        // Tolerance is 1e-10 kW or 1e-12 of the request, whichever is larger, so a 1000 kW request
        // tolerates 1e-9 kW; smaller reductions are still applied but record no clamp.
        double clampToleranceKw = Math.Max(1e-10d, 1e-12d * Math.Abs(requestedPowerKw));
        if (clampBuilder is not null && appliedPowerKw < requestedPowerKw - clampToleranceKw)
        {
            clampBuilder.Add(new ThermalClamp(
                ThermalStageId.ConvectiveEvaporator2,
                reason,
                ThermalQuantityUnit.Kilowatts,
                requestedPowerKw,
                appliedPowerKw,
                limitPowerKw));
        }

        return appliedPowerKw;
    }

    private void Validate(ConvectiveEvaporatorMetalInput input)
    {
        ArgumentNullException.ThrowIfNull(input);
        ArgumentNullException.ThrowIfNull(input.GasIn);
        ArgumentNullException.ThrowIfNull(input.MetalNodeIn);
        RequirePositiveFinite(input.StepSeconds, nameof(input.StepSeconds));
        RequirePositiveFinite(input.WaterSideTemperatureKelvin, nameof(input.WaterSideTemperatureKelvin));
        RequireNonNegativeFinite(input.AvailableWaterAbsorptionPowerKw, nameof(input.AvailableWaterAbsorptionPowerKw));

        if (input.MetalNodeIn.NodeId != ThermalNodeId.Evaporator2Metal)
        {
            throw new ArgumentException(
                "The isolated evaporator 2 kernel requires its dedicated metal node.",
                nameof(input));
        }

        // Relative 1e-12 match with a 1e-12 absolute floor, so nodes created by CreateInitialState
        // always pass.
        double capacityToleranceKjPerKelvin = Math.Max(
            1e-12d,
            1e-12d * _metalHeatCapacityKjPerKelvin);
        if (Math.Abs(input.MetalNodeIn.HeatCapacityKjPerKelvin - _metalHeatCapacityKjPerKelvin)
            > capacityToleranceKjPerKelvin)
        {
            throw new ArgumentException(
                "The evaporator 2 metal node heat capacity does not match configuration.",
                nameof(input));
        }
    }

    /// <summary>
    /// Separate from the argument checks because it guards computed values and throws
    /// InvalidOperationException rather than an argument exception.
    /// </summary>
    private static void RequireCalculatedNonNegativeFinite(double value, string quantity)
    {
        if (!double.IsFinite(value) || value < 0.0d)
        {
            throw new InvalidOperationException(
                $"The {quantity} must remain finite and non-negative.");
        }
    }

    private static void RequireNonNegativeFinite(double value, string parameterName)
    {
        if (!double.IsFinite(value) || value < 0.0d)
        {
            throw new ArgumentOutOfRangeException(
                parameterName,
                value,
                "Value must be finite and non-negative.");
        }
    }

    private static void RequirePositiveFinite(double value, string parameterName)
    {
        if (!double.IsFinite(value) || value <= 0.0d)
        {
            throw new ArgumentOutOfRangeException(
                parameterName,
                value,
                "Value must be finite and greater than zero.");
        }
    }

    /// <summary>
    /// Carries both requested and applied powers so the result can report how much each clamp
    /// removed.
    /// </summary>
    private readonly record struct TransferTerms(
        double RequestedGasToMetalPowerKw,
        double GasToMetalPowerKw,
        double RequestedMetalToWaterPowerKw,
        double MetalToWaterPowerKw,
        ImmutableArray<ThermalClamp> Clamps);
}
