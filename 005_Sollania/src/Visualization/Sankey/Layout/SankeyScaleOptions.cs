namespace Sollania.Visualization.Sankey.Layout;

/// <summary>Immutable configuration for production reference-scale decisions.</summary>
public sealed record SankeyScaleOptions
{
    /// <summary>Production default options.</summary>
    public static SankeyScaleOptions Current { get; } = new();

    /// <summary>Minimum accepted hot or cold side reference power.</summary>
    public double MinimumReferencePowerKw { get; init; } = 1;

    /// <summary>Conservative fraction above the before/after downstream demand.</summary>
    public double HeadroomFraction { get; init; } = 0.10;

    /// <summary>Fraction needed before an upward scale change is accepted.</summary>
    public double IncreaseHysteresisFraction { get; init; } = 0.02;

    /// <summary>Fraction needed before a downward scale change is accepted.</summary>
    public double DecreaseHysteresisFraction { get; init; } = 0.15;

    /// <summary>Seconds a smaller stable candidate must retain the same bucket.</summary>
    public double StableWindowSeconds { get; init; } = 1;

    /// <summary>Validates all production scale-governor inputs.</summary>
    public void Validate()
    {
        // Zero is rejected as well as negative and non-finite values, so the reference power is
        // always positive.
        if (!double.IsFinite(MinimumReferencePowerKw) || MinimumReferencePowerKw <= 0)
            throw new ArgumentOutOfRangeException(nameof(MinimumReferencePowerKw));
        // Headroom may reach 1, meaning 100% above demand.
        ValidateFraction(HeadroomFraction, nameof(HeadroomFraction), allowOne: true);
        // Hysteresis fractions are capped at 0.99, below a full 100% change.
        ValidateFraction(IncreaseHysteresisFraction, nameof(IncreaseHysteresisFraction), allowOne: false);
        ValidateFraction(DecreaseHysteresisFraction, nameof(DecreaseHysteresisFraction), allowOne: false);
        // A zero window is allowed, which means a smaller candidate is accepted without waiting.
        if (!double.IsFinite(StableWindowSeconds) || StableWindowSeconds < 0)
            throw new ArgumentOutOfRangeException(nameof(StableWindowSeconds));
    }

    private static void ValidateFraction(double value, string name, bool allowOne = false)
    {
        // Both bounds are inclusive, so 0 and the upper value are both accepted.
        double upper = allowOne ? 1.0 : 0.99;
        if (!double.IsFinite(value) || value < 0 || value > upper) throw new ArgumentOutOfRangeException(name);
    }
}
