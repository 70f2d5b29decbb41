namespace Sollania.Engine.Simulation.Zonal.Combustion;

/// <summary>
/// Presence-aware stoichiometric product species mass flows plus explicit entrained ash.
/// </summary>
public readonly record struct CombustionSpeciesMassFlows
{
    /// <summary>
    /// Initializes validated non-negative species flows and their finite total.
    /// </summary>
    /// <param name="carbonDioxideKgPerSecond">Non-negative CO2 flow in kilograms per second.</param>
    /// <param name="waterVaporKgPerSecond">Non-negative water-vapor flow in kilograms per second.</param>
    /// <param name="nitrogenKgPerSecond">Non-negative nitrogen flow in kilograms per second.</param>
    /// <param name="oxygenKgPerSecond">Non-negative oxygen flow in kilograms per second.</param>
    /// <param name="sulfurDioxideKgPerSecond">Non-negative SO2 flow in kilograms per second.</param>
    /// <param name="entrainedAshKgPerSecond">Non-negative unconsumed ash carryover in kilograms per second.</param>
    public CombustionSpeciesMassFlows(
        double carbonDioxideKgPerSecond,
        double waterVaporKgPerSecond,
        double nitrogenKgPerSecond,
        double oxygenKgPerSecond,
        double sulfurDioxideKgPerSecond,
        double entrainedAshKgPerSecond)
    {
        // Every species flow may be zero, which supports presence-aware output where a species is
        // absent. Negative values and non-finite values throw.
        RequireNonNegativeFinite(carbonDioxideKgPerSecond, nameof(carbonDioxideKgPerSecond));
        RequireNonNegativeFinite(waterVaporKgPerSecond, nameof(waterVaporKgPerSecond));
        RequireNonNegativeFinite(nitrogenKgPerSecond, nameof(nitrogenKgPerSecond));
        RequireNonNegativeFinite(oxygenKgPerSecond, nameof(oxygenKgPerSecond));
        RequireNonNegativeFinite(sulfurDioxideKgPerSecond, nameof(sulfurDioxideKgPerSecond));
        RequireNonNegativeFinite(entrainedAshKgPerSecond, nameof(entrainedAshKgPerSecond));

        // Each term is finite, but their sum can still overflow to infinity. For example, two
        // flows near double.MaxValue add up to positive infinity.
        var totalKgPerSecond = carbonDioxideKgPerSecond +
            waterVaporKgPerSecond +
            nitrogenKgPerSecond +
            oxygenKgPerSecond +
            sulfurDioxideKgPerSecond +
            entrainedAshKgPerSecond;
        // This check guarantees that TotalKgPerSecond is always finite, so consumers can divide by
        // it or sum it without special cases.
        if (!double.IsFinite(totalKgPerSecond))
        {
            throw new ArgumentOutOfRangeException(
                nameof(carbonDioxideKgPerSecond),
                "The total product mass flow must remain finite.");
        }

        // Values are assigned only after every check has passed. The stored total is computed
        // once, so it always matches the six stored components.
        CarbonDioxideKgPerSecond = carbonDioxideKgPerSecond;
        WaterVaporKgPerSecond = waterVaporKgPerSecond;
        NitrogenKgPerSecond = nitrogenKgPerSecond;
        OxygenKgPerSecond = oxygenKgPerSecond;
        SulfurDioxideKgPerSecond = sulfurDioxideKgPerSecond;
        EntrainedAshKgPerSecond = entrainedAshKgPerSecond;
        TotalKgPerSecond = totalKgPerSecond;
    }

    /// <summary>Gets the carbon-dioxide product flow in kilograms per second.</summary>
    public double CarbonDioxideKgPerSecond { get; }

    /// <summary>Gets the water-vapor product flow in kilograms per second.</summary>
    public double WaterVaporKgPerSecond { get; }

    /// <summary>Gets the nitrogen product flow in kilograms per second.</summary>
    public double NitrogenKgPerSecond { get; }

    /// <summary>Gets the residual oxygen product flow in kilograms per second.</summary>
    public double OxygenKgPerSecond { get; }

    /// <summary>Gets the sulfur-dioxide product flow in kilograms per second.</summary>
    public double SulfurDioxideKgPerSecond { get; }

    /// <summary>Gets the entrained-ash flow in kilograms per second.</summary>
    public double EntrainedAshKgPerSecond { get; }

    /// <summary>Gets the finite sum of all stored species flows.</summary>
    public double TotalKgPerSecond { get; }

    /// <summary>
    /// Adds two validated source contributions while preserving the finite stored total.
    /// </summary>
    public static CombustionSpeciesMassFlows operator +(
        CombustionSpeciesMassFlows left,
        CombustionSpeciesMassFlows right)
    {
        // The sum is built through the validating constructor, so the result keeps the same
        // invariants. If a component sum or the new total overflows, the operator throws instead
        // of returning an infinite flow.
        return new CombustionSpeciesMassFlows(
            left.CarbonDioxideKgPerSecond + right.CarbonDioxideKgPerSecond,
            left.WaterVaporKgPerSecond + right.WaterVaporKgPerSecond,
            left.NitrogenKgPerSecond + right.NitrogenKgPerSecond,
            left.OxygenKgPerSecond + right.OxygenKgPerSecond,
            left.SulfurDioxideKgPerSecond + right.SulfurDioxideKgPerSecond,
            left.EntrainedAshKgPerSecond + right.EntrainedAshKgPerSecond);
    }

    /// <summary>
    /// Zero is accepted and NaN is rejected. A NaN value fails the finite test, which is evaluated
    /// before the sign comparison.
    /// </summary>
    private static void RequireNonNegativeFinite(double value, string parameterName)
    {
        if (double.IsFinite(value) && value >= 0.0D)
        {
            return;
        }

        throw new ArgumentOutOfRangeException(
            parameterName,
            value,
            "Species mass flow must be finite and non-negative.");
    }
}
