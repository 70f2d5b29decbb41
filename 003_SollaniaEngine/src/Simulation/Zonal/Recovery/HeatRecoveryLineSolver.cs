using Sollania.Engine.Simulation.Zonal.State;

namespace Sollania.Engine.Simulation.Zonal.Recovery;

/// <summary>Provides the shared finite-capacity line-node calculation used by serial hot-gas recovery.</summary>
internal static class HeatRecoveryLineSolver
{
    /// <summary>Calculates one transfer pass for a charged sensible line node.</summary>
    /// <param name="stepSeconds">Positive finite engine timestep in seconds.</param>
    /// <param name="heatFromGasPowerKw">Non-negative finite gas-side heat entering the line node.</param>
    /// <param name="coldInletTemperatureKelvin">Positive finite cold-inlet temperature.</param>
    /// <param name="coldHeatCapacityRateKwPerKelvin">Non-negative finite cold-fluid heat capacity rate.</param>
    /// <param name="maximumUsefulHeatToColdPowerKw">Non-negative finite remaining exchanger and useful-pocket limit.</param>
    /// <param name="lineNodeIn">The validated start-of-step line state.</param>
    /// <returns>A validated transfer and outgoing line result.</returns>
    public static HeatRecoveryLineTransfer Solve(
        double stepSeconds,
        double heatFromGasPowerKw,
        double coldInletTemperatureKelvin,
        double coldHeatCapacityRateKwPerKelvin,
        double maximumUsefulHeatToColdPowerKw,
        ThermalNodeState lineNodeIn)
    {
        // Every argument is checked before any arithmetic, so a NaN or infinite value cannot reach
        // the node temperature update.
        RequirePositiveFinite(stepSeconds, nameof(stepSeconds));
        RequireNonNegativeFinite(heatFromGasPowerKw, nameof(heatFromGasPowerKw));
        RequirePositiveFinite(coldInletTemperatureKelvin, nameof(coldInletTemperatureKelvin));
        RequireNonNegativeFinite(coldHeatCapacityRateKwPerKelvin, nameof(coldHeatCapacityRateKwPerKelvin));
        RequireNonNegativeFinite(maximumUsefulHeatToColdPowerKw, nameof(maximumUsefulHeatToColdPowerKw));
        ArgumentNullException.ThrowIfNull(lineNodeIn);

        // A cold stream with zero capacity rate can take no heat, so the node keeps its
        // start-of-step state and every power term is zero.
        if (coldHeatCapacityRateKwPerKelvin == 0.0d)
        {
            // Gas heat with nowhere to go would otherwise be stored silently; rejecting it keeps
            // the zero-flow case an exact no-op.
            if (heatFromGasPowerKw != 0.0d)
            {
                throw new ArgumentException(
                    "A zero-flow cold boundary cannot receive gas heat.",
                    nameof(heatFromGasPowerKw));
            }

            return new HeatRecoveryLineTransfer(
                lineNodeIn,
                0.0d,
                0.0d,
                0.0d,
                Contracts.Thermal.ThermalResidual.FromPowerTerms(0.0d, 0.0d, 1.0d));
        }

        var lineHeatCapacityKjPerKelvin = lineNodeIn.HeatCapacityKjPerKelvin;
        // This is an estimate that deposits all gas heat before any cold-side removal. For
        // example, 10 s at 50 kW into 500 kJ/K raises 400 K to 401 K.
        var beforeTransferTemperatureKelvin = lineNodeIn.TemperatureKelvin +
            (stepSeconds * heatFromGasPowerKw / lineHeatCapacityKjPerKelvin);
        double unconstrainedTransferPowerKw;
        double reachedTemperatureKelvin;

        // If even the fully heated node is no hotter than the cold inlet, no heat can flow to the
        // cold side this step.
        if (beforeTransferTemperatureKelvin <= coldInletTemperatureKelvin)
        {
            reachedTemperatureKelvin = beforeTransferTemperatureKelvin;
            unconstrainedTransferPowerKw = 0.0d;
        }
        else
        {
            // The backward-Euler coupling is solved linearly and cannot oscillate across the zero-ΔT boundary.
            var lineStepCapacity = lineHeatCapacityKjPerKelvin / stepSeconds;
            // This is the implicit balance C/dt·(T − T0) = Qgas − m·(T − Tin), solved for T. For
            // example, C/dt = 50, T0 = 400, Qgas = 50, m = 2 and Tin = 300 give T = 20650 / 52 ≈
            // 397.1 K.
            reachedTemperatureKelvin = (((lineStepCapacity * lineNodeIn.TemperatureKelvin) +
                heatFromGasPowerKw +
                (coldHeatCapacityRateKwPerKelvin * coldInletTemperatureKelvin)) /
                (lineStepCapacity + coldHeatCapacityRateKwPerKelvin));
            // The transfer uses the end-of-step node temperature, so it never exceeds what would
            // cool the node below the cold inlet.
            unconstrainedTransferPowerKw =
                coldHeatCapacityRateKwPerKelvin * Math.Max(0.0d, reachedTemperatureKelvin - coldInletTemperatureKelvin);
        }

        // Nonnegative minimum avoids reversing heat and removes tiny non-physical subzero round-off.
        var limitedTransferPowerKw = Math.Min(unconstrainedTransferPowerKw, maximumUsefulHeatToColdPowerKw);
        // Heat the limit keeps from reaching the cold side stays in the node. The storage rate can
        // be negative when the node releases stored heat.
        var lineStorageRateKw = heatFromGasPowerKw - limitedTransferPowerKw;
        // The final temperature comes from the limited transfer and not from
        // reachedTemperatureKelvin, so stored heat matches what was actually delivered.
        var temperatureAfterLimitedTransferKelvin = lineNodeIn.TemperatureKelvin +
            (stepSeconds * lineStorageRateKw / lineHeatCapacityKjPerKelvin);
        var lineNodeOut = lineNodeIn.WithTemperatureKelvin(temperatureAfterLimitedTransferKelvin);
#pragma warning disable CS0618 // Calculated power is valid in this deterministic model; kJ is retained only as trace.
        // Output is transfer plus storage, which equals the gas input by construction. The
        // reference of 1 kW only sets the scale of the relative residual.
        var residual = Contracts.Thermal.ThermalResidual.FromPowerTerms(
            heatFromGasPowerKw,
            limitedTransferPowerKw + lineStorageRateKw,
            1.0d);
#pragma warning restore CS0618

        return new HeatRecoveryLineTransfer(
            lineNodeOut,
            limitedTransferPowerKw,
            unconstrainedTransferPowerKw,
            lineStorageRateKw,
            residual);
    }

    /// <summary>
    /// Calculates the highest sensible burner power this line could remove during one engine step before outlet cooling.
    /// </summary>
    /// <param name="stepSeconds">Positive finite engine timestep in seconds.</param>
    /// <param name="maximumLineTemperatureKelvin">Finite line temperature that must not be exceeded by the record.</param>
    /// <param name="maximumUsefulHeatToColdPowerKw">Non-negative finite exchanger and structural-utility limit.</param>
    /// <param name="lineNodeIn">The validated start-of-step line state.</param>
    /// <returns>A finite non-negative power ceiling in kilowatts.</returns>
    public static double CalculateInputPowerCapacityForMaximumLineTemperature(
        double stepSeconds,
        double maximumLineTemperatureKelvin,
        double maximumUsefulHeatToColdPowerKw,
        ThermalNodeState lineNodeIn)
    {
        RequirePositiveFinite(stepSeconds, nameof(stepSeconds));
        RequirePositiveFinite(maximumLineTemperatureKelvin, nameof(maximumLineTemperatureKelvin));
        RequireNonNegativeFinite(maximumUsefulHeatToColdPowerKw, nameof(maximumUsefulHeatToColdPowerKw));
        ArgumentNullException.ThrowIfNull(lineNodeIn);

        // Backward Euler storage plus the allowed cold-side removal gives the exact input-power boundary.
        var lineStepCapacity = lineNodeIn.HeatCapacityKjPerKelvin / stepSeconds;
        // This is the largest input that keeps the node at or below the limit: storage to raise
        // the node to the maximum temperature plus the full allowed removal. For example, C/dt =
        // 50, a 10 K margin and a 20 kW limit give 520 kW.
        var candidateCapacityKw =
            (lineStepCapacity * (maximumLineTemperatureKelvin - lineNodeIn.TemperatureKelvin)) +
            maximumUsefulHeatToColdPowerKw;

        // A node already above the maximum gives a negative candidate, so the ceiling is held at
        // zero.
        return Math.Max(0.0d, candidateCapacityKw);
    }

    private static void RequireNonNegativeFinite(double value, string parameterName)
    {
        if (!double.IsFinite(value) || value < 0.0d)
        {
            throw new ArgumentOutOfRangeException(parameterName, value, "Value must be finite and non-negative.");
        }
    }

    private static void RequirePositiveFinite(double value, string parameterName)
    {
        if (!double.IsFinite(value) || value <= 0.0d)
        {
            throw new ArgumentOutOfRangeException(parameterName, value, "Value must be finite and greater than zero.");
        }
    }
}
