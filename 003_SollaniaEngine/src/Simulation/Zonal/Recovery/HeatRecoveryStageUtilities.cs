using Sollania.Contracts.Thermal;
using Sollania.Contracts.Zonal;
using Sollania.Engine.Simulation.Zonal.Streams;
using Sollania.Engine.Simulation.Zonal.State;

namespace Sollania.Engine.Simulation.Zonal.Recovery;

/// <summary>Supplies small checked helpers shared by economizer and air-preheater serial stages.</summary>
internal static class HeatRecoveryStageUtilities
{
    /// <summary>
    /// Applies an upper power limit using a relative tolerance that avoids iteration around equal values.
    /// </summary>
    /// <param name="stageId">The physical stage that owns the clamp.</param>
    /// <param name="requestedPowerKw">Finite power requested before the limit.</param>
    /// <param name="limitPowerKw">Non-negative limit in kilowatts.</param>
    /// <param name="reason">Named first-limiter cause.</param>
    /// <param name="clamps">Mutable diagnostic collection for the completed result.</param>
    /// <returns>The bounded power in kilowatts.</returns>
    public static double ApplyPowerLimit(
        ThermalStageId stageId,
        double requestedPowerKw,
        double limitPowerKw,
        ThermalClampReason reason,
        System.Collections.Immutable.ImmutableArray<ThermalClamp>.Builder clamps)
    {
        // A negative limit is treated as zero, so the returned power is never above zero when the
        // limit is negative.
        var boundedLimitPowerKw = Math.Max(0.0d, limitPowerKw);
        var limitedPowerKw = Math.Min(requestedPowerKw, boundedLimitPowerKw);
        // The tolerance is absolute at 1e-10 kW for small requests and relative at 1e-12 for large
        // ones. It keeps round-off near equality from recording a clamp.
        var clampTolerance = Math.Max(1.0e-10d, 1.0e-12d * Math.Abs(requestedPowerKw));

        // A clamp is only recorded for a real reduction. The limited value is still returned even
        // when it falls within the tolerance.
        if (limitedPowerKw < requestedPowerKw - clampTolerance)
        {
            clamps.Add(new ThermalClamp(
                stageId,
                reason,
                ThermalQuantityUnit.Kilowatts,
                requestedPowerKw,
                limitedPowerKw,
                boundedLimitPowerKw));
        }

        return limitedPowerKw;
    }

    /// <summary>Calculates nonnegative sensible heat removal to a minimum gas outlet temperature.</summary>
    /// <param name="gasIn">The validated nonnegative-pressure gas state.</param>
    /// <param name="minimumOutletTemperatureKelvin">The finite allowed coldest outlet temperature.</param>
    /// <returns>The maximum recoverable sensible power down to that temperature, in kilowatts.</returns>
    public static double CalculateGasCoolingCapacityKw(
        HotGasStream gasIn,
        double minimumOutletTemperatureKelvin)
    {
        ArgumentNullException.ThrowIfNull(gasIn);
        if (!double.IsFinite(minimumOutletTemperatureKelvin))
        {
            throw new ArgumentOutOfRangeException(
                nameof(minimumOutletTemperatureKelvin),
                minimumOutletTemperatureKelvin,
                "Minimum gas outlet temperature must remain finite.");
        }

        // An outlet target at or above the inlet temperature allows no cooling.
        if (minimumOutletTemperatureKelvin >= gasIn.TemperatureKelvin)
        {
            return 0.0d;
        }

        // A target at or below the material floor is capped at the stream's own maximum cooling
        // power, so no enthalpy is evaluated below that floor.
        if (minimumOutletTemperatureKelvin <= gasIn.MinimumMaterialTemperatureKelvin)
        {
            return gasIn.MaximumCoolingPowerKw;
        }

        var candidateOutletGas = gasIn.WithTemperatureKelvin(minimumOutletTemperatureKelvin);

        // The enthalpy difference is clamped at zero, so a non-monotonic enthalpy near the floor
        // never reports negative recovery.
        return Math.Max(
            0.0d,
            gasIn.EnthalpyFlowKw - candidateOutletGas.EnthalpyFlowKw);
    }

    /// <summary>Validates a persisted line state before an immutable stage calculation uses it.</summary>
    public static void ValidateLineNode(
        ThermalNodeState lineNode,
        ThermalNodeId expectedNodeId,
        double expectedHeatCapacityKjPerKelvin,
        string parameterName)
    {
        ArgumentNullException.ThrowIfNull(lineNode, parameterName);
        // A node from the wrong stage would otherwise be accepted because it has the same type.
        if (lineNode.NodeId != expectedNodeId)
        {
            throw new ArgumentException(
                $"The line node must use {expectedNodeId}.",
                parameterName);
        }

        // The tolerance is relative with an absolute floor of 1e-12 kJ/K, so capacities that
        // differ only by round-off still match.
        var allowedCapacityDifferenceKjPerKelvin = Math.Max(
            1.0e-12d,
            1.0e-12d * Math.Abs(expectedHeatCapacityKjPerKelvin));
        // The node object is immutable already; the relative check just rejects a corrupted configuration pairing.
        if (Math.Abs(
                lineNode.HeatCapacityKjPerKelvin - expectedHeatCapacityKjPerKelvin) > allowedCapacityDifferenceKjPerKelvin)
        {
            throw new ArgumentException(
                "The line-node capacity must match the stage configuration.",
                parameterName);
        }
    }
}
