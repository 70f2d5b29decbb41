using System;

namespace Sollania.Visualization.Sankey.Projection;

/// <summary>
/// Controls how vendor-independent time-step evidence is folded into a steady-state Sankey
/// projection. By default, transfer terms below 1 kW are irrelevant for a commercial-kitchen
/// Sankey, while storage above half a percent of the evaluated interval is drawn.
/// </summary>
public sealed record SankeyProjectionOptions
{
    /// <summary>Default projection policy.</summary>
    public static SankeyProjectionOptions Current { get; } = new(
        minimumReferencePowerKw: 1.0,
        absoluteResidualTolerancePowerKw: 0.05,
        relativeResidualTolerance: 0.000001,
        significantStorageFraction: 0.005);

    /// <summary>
    /// Creates explicit projection options.
    /// </summary>
    /// <param name="minimumReferencePowerKw">Smallest maximum-power magnitude retained as a diagram link endpoint or transfer term.</param>
    /// <param name="absoluteResidualTolerancePowerKw">Absolute residual accepted without diagnostics.</param>
    /// <param name="relativeResidualTolerance">Residual accepted relative to the largest retained conservation support or term.</param>
    /// <param name="significantStorageFraction">Fraction of the evaluated interval above which storage is a drawn residual endpoint.</param>
    public SankeyProjectionOptions(
        double minimumReferencePowerKw,
        double absoluteResidualTolerancePowerKw,
        double relativeResidualTolerance,
        double significantStorageFraction)
    {
        // Only the minimum reference power must be strictly positive; a zero threshold would
        // retain every nonzero term as a drawn link or transfer.
        RequirePositiveFinite(minimumReferencePowerKw, nameof(minimumReferencePowerKw));
        // Zero tolerances are allowed, so any nonzero residual is then reported; infinity is
        // rejected so a tolerance can never silently accept every residual.
        RequireNonNegativeFinite(absoluteResidualTolerancePowerKw, nameof(absoluteResidualTolerancePowerKw));
        RequireNonNegativeFinite(relativeResidualTolerance, nameof(relativeResidualTolerance));
        // The fraction has no upper bound; with the default 0.005, storage above half a percent of
        // the evaluated interval is drawn.
        RequireNonNegativeFinite(significantStorageFraction, nameof(significantStorageFraction));

        // Assignment follows all checks, so a failed argument throws before any property is set
        // and no partly valid instance exists.
        MinimumReferencePowerKw = minimumReferencePowerKw;
        AbsoluteResidualTolerancePowerKw = absoluteResidualTolerancePowerKw;
        RelativeResidualTolerance = relativeResidualTolerance;
        SignificantStorageFraction = significantStorageFraction;
    }

    /// <summary>Smallest maximum-power value retained as a visible link or component transfer.</summary>
    public double MinimumReferencePowerKw { get; }

    /// <summary>Absolute residual accepted without diagnostics.</summary>
    public double AbsoluteResidualTolerancePowerKw { get; }

    /// <summary>Relative residual accepted without diagnostics.</summary>
    public double RelativeResidualTolerance { get; }

    /// <summary>Minimum fraction that makes storage a drawn residual endpoint.</summary>
    public double SignificantStorageFraction { get; }

    static void RequirePositiveFinite(double value, string parameterName)
    {
        // The negated IsFinite test also rejects NaN, which would otherwise pass a plain range
        // comparison because every comparison with NaN is false.
        if (!double.IsFinite(value) || value <= 0.0)
            throw new ArgumentOutOfRangeException(parameterName, value, "Value must be finite and greater than zero.");
    }

    static void RequireNonNegativeFinite(double value, string parameterName)
    {
        // Negative zero compares equal to zero and is accepted.
        if (!double.IsFinite(value) || value < 0.0)
            throw new ArgumentOutOfRangeException(parameterName, value, "Value must be finite and non-negative.");
    }
}
