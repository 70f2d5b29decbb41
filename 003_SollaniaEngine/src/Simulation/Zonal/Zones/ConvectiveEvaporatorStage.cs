/*
 * Computes how much heat one convective evaporator stage takes from a hot-gas stream at a given
 * water-side temperature, without changing any state. Evaluate starts from a conductance times the
 * gas-to-water temperature difference. It then lowers that power in a fixed order: by the gas
 * stream's own cooling limit, by the enthalpy available above an approach-limited floor
 * temperature, and by the water-side absorption power the caller offers. Each limit that cuts the
 * power by more than a small tolerance is recorded as a clamp, and the outlet gas is the inlet
 * with the final power removed from its enthalpy flow.
 */
using System.Collections.Immutable;
using Sollania.Contracts.Thermal;
using Sollania.Contracts.Zonal;
using Sollania.Engine.Simulation.Zonal.Streams;

namespace Sollania.Engine.Simulation.Zonal.Zones;

/// <summary>
/// Convective evaporator 2 stage. Transfers gas-side heat to the water side,
/// limited by the gas-side minimum, the minimum approach, and the available
/// water-side absorption power.
/// </summary>
public sealed class ConvectiveEvaporatorStage
{
    /// <summary>
    /// Conductance that multiplies the gas-minus-water temperature difference; zero makes every
    /// active evaluation return zero power.
    /// </summary>
    private readonly double _conductanceKwPerKelvin;
    /// <summary>
    /// Kelvin margin the gas must keep above the water side; added to the water temperature to form
    /// one candidate floor for the gas outlet.
    /// </summary>
    private readonly double _minimumApproachKelvin;
    private readonly double _minimumBalanceReferencePowerKw;

    public ConvectiveEvaporatorStage(
        ZonalConvectivePassConfiguration configuration,
        double minimumBalanceReferencePowerKw)
    {
        ArgumentNullException.ThrowIfNull(configuration);
        RequireNonNegativeFinite(
            configuration.Evaporator2ConductanceKwPerKelvin,
            nameof(configuration.Evaporator2ConductanceKwPerKelvin));
        RequireNonNegativeFinite(
            configuration.Evaporator2MinimumApproachKelvin,
            nameof(configuration.Evaporator2MinimumApproachKelvin));
        // The reference power must be strictly positive, while conductance and approach may be
        // zero.
        RequirePositiveFinite(minimumBalanceReferencePowerKw, nameof(minimumBalanceReferencePowerKw));

        _conductanceKwPerKelvin = configuration.Evaporator2ConductanceKwPerKelvin;
        _minimumApproachKelvin = configuration.Evaporator2MinimumApproachKelvin;
        _minimumBalanceReferencePowerKw = minimumBalanceReferencePowerKw;
    }

    /// <summary>
    /// Evaluates an explicit water-side temperature. Matter flow, pressure, and
    /// actual water/steam absorption remain at the outer zonal solver boundary.
    /// </summary>
    /// <param name="gasIn">Inlet hot-gas stream.</param>
    /// <param name="waterSideTemperatureKelvin">Explicit water-side temperature.</param>
    /// <param name="availableWaterAbsorptionPowerKw">Water-side absorption power available to this stage.</param>
    public ConvectiveEvaporatorResult Evaluate(
        HotGasStream gasIn,
        double waterSideTemperatureKelvin,
        double availableWaterAbsorptionPowerKw)
    {
        ArgumentNullException.ThrowIfNull(gasIn);
        RequireWaterSideTemperature(waterSideTemperatureKelvin);
        RequireNonNegativeFinite(availableWaterAbsorptionPowerKw, nameof(availableWaterAbsorptionPowerKw));

        // An inactive stream passes through untouched: outlet equals inlet, both powers are zero
        // and no clamps are recorded, though the water-side inputs were still validated above.
        if (!gasIn.IsActive)
        {
            return new ConvectiveEvaporatorResult(
                gasIn,
                gasIn,
                waterSideTemperatureKelvin,
                availableWaterAbsorptionPowerKw,
                0,
                0,
                ImmutableArray<ThermalClamp>.Empty,
                _minimumBalanceReferencePowerKw);
        }

        // Max(0, …) turns gas colder than the water side into zero power rather than reverse flow.
        // Example: UA 2 kW/K, gas 700 K, water 550 K gives 2 × 150 = 300 kW.
        double unconstrainedPowerKw = _conductanceKwPerKelvin *
            Math.Max(0, gasIn.TemperatureKelvin - waterSideTemperatureKelvin);
        if (!double.IsFinite(unconstrainedPowerKw))
        {
            throw new InvalidOperationException(
                "The unconstrained evaporator 2 absorption power must remain finite.");
        }

        var clamps = ImmutableArray.CreateBuilder<ThermalClamp>();
        double constrainedPowerKw = unconstrainedPowerKw;
        // Power only ever falls through these steps, so a later limit is recorded only if it is
        // tighter than every earlier one: with 300 kW requested, a gas cooling limit of 200 kW and
        // 250 kW of water power, only the first clamp appears.
        constrainedPowerKw = ApplyPowerLimit(
            constrainedPowerKw,
            gasIn.MaximumCoolingPowerKw,
            ThermalClampReason.MinimumTemperature,
            clamps);
        constrainedPowerKw = ApplyPowerLimit(
            constrainedPowerKw,
            CalculateMinimumApproachCapacityKw(gasIn, waterSideTemperatureKelvin),
            ThermalClampReason.MinimumApproachTemperature,
            clamps);
        constrainedPowerKw = ApplyPowerLimit(
            constrainedPowerKw,
            availableWaterAbsorptionPowerKw,
            ThermalClampReason.WaterInventoryAvailability,
            clamps);

        // The constrained power, not the unconstrained one, is removed from the gas enthalpy flow;
        // both values go into the result.
        HotGasStream gasOut = gasIn.WithEnthalpyFlowKw(gasIn.EnthalpyFlowKw - constrainedPowerKw);
        return new ConvectiveEvaporatorResult(
            gasIn,
            gasOut,
            waterSideTemperatureKelvin,
            availableWaterAbsorptionPowerKw,
            unconstrainedPowerKw,
            constrainedPowerKw,
            clamps.ToImmutable(),
            _minimumBalanceReferencePowerKw);
    }

    /// <summary>
    /// Returns the enthalpy the gas can give up before reaching its floor, which is the higher of
    /// the stream's material minimum and water temperature plus approach. Example: water 550 K,
    /// approach 10 K, material minimum 400 K give a 560 K floor, so gas at 700 K may lose H(700 K)
    /// − H(560 K).
    /// </summary>
    private double CalculateMinimumApproachCapacityKw(
        HotGasStream gasIn,
        double waterSideTemperatureKelvin)
    {
        double approachLimitedGasTemperatureKelvin =
            waterSideTemperatureKelvin + _minimumApproachKelvin;
        if (!double.IsFinite(approachLimitedGasTemperatureKelvin))
        {
            throw new ArgumentOutOfRangeException(
                nameof(waterSideTemperatureKelvin),
                waterSideTemperatureKelvin,
                "Water-side temperature plus minimum approach must remain finite.");
        }

        double minimumGasTemperatureKelvin = Math.Max(
            gasIn.MinimumMaterialTemperatureKelvin,
            approachLimitedGasTemperatureKelvin);
        // A floor at or above the gas temperature leaves no capacity, which clamps any positive
        // unconstrained power to zero.
        if (minimumGasTemperatureKelvin >= gasIn.TemperatureKelvin)
        {
            return 0;
        }

        HotGasStream minimumExpansionGas = gasIn.WithTemperatureKelvin(minimumGasTemperatureKelvin);
        return Math.Max(0, gasIn.EnthalpyFlowKw - minimumExpansionGas.EnthalpyFlowKw);

    }
    /// <summary>
    /// Takes the smaller of requested and limit, and records a clamp only when the cut exceeds
    /// max(1e-10, 1e-12 × |requested|) kW; smaller cuts are still applied but go unrecorded. For
    /// 300 kW requested the tolerance is 3e-10 kW.
    /// </summary>
    private static double ApplyPowerLimit(
        double requestedPowerKw,
        double limitPowerKw,
        ThermalClampReason reason,
        ImmutableArray<ThermalClamp>.Builder clamps)
    {
        double appliedPowerKw = Math.Min(requestedPowerKw, limitPowerKw);
        double absoluteTolerance = Math.Max(
            1e-10,
            1e-12 * Math.Abs(requestedPowerKw));
        if (appliedPowerKw < requestedPowerKw - absoluteTolerance)
        {
            clamps.Add(new ThermalClamp(
                ThermalStageId.ConvectiveEvaporator2,
                reason,
                ThermalQuantityUnit.Kilowatts,
                requestedPowerKw,
                appliedPowerKw,
                limitPowerKw));
        }

        return appliedPowerKw;
    }

    private static void RequireWaterSideTemperature(double value)
    {
        // Zero kelvin is rejected along with negatives, NaN and infinities.
        if (!double.IsFinite(value) || value <= 0)
        {
            throw new ArgumentOutOfRangeException(
                "waterSideTemperatureKelvin",
                value,
                "Water-side temperature must be finite and greater than zero kelvin.");
        }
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
        if (!double.IsFinite(value) || value <= 0)
        {
            throw new ArgumentOutOfRangeException(
                parameterName,
                value,
                "Value must be finite and greater than zero.");
        }
    }
}
