using Sollania.Contracts.Zonal;

namespace Sollania.Engine.Simulation.Zonal.Separation;

/// <summary>
/// Immutable physical and numerical parameters for one wetness separator.
/// </summary>
public sealed record SteamSeparationParameters
{
    /// <summary>
    /// Creates validated separator parameters.
    /// </summary>
    /// <param name="effectiveAreaSquareMetres">
    /// Horizontal effective cross-sectional flow area in square metres.
    /// </param>
    /// <param name="soudersBrownCoefficientMetresPerSecond">
    /// Empirical Souders-Brown coefficient in metres per second.
    /// </param>
    /// <param name="carryoverSeverity">
    /// Non-negative liquid-carryover severity coefficient.
    /// </param>
    /// <param name="carryoverExponent">Finite positive carryover exponent.</param>
    /// <param name="carryoverTimeConstantSeconds">
    /// Finite positive carryover time constant in seconds.
    /// </param>
    public SteamSeparationParameters(
        double effectiveAreaSquareMetres,
        double soudersBrownCoefficientMetresPerSecond,
        double carryoverSeverity,
        double carryoverExponent,
        double carryoverTimeConstantSeconds)
    {
        RequirePositiveFinite(effectiveAreaSquareMetres, nameof(effectiveAreaSquareMetres));
        RequirePositiveFinite(
            soudersBrownCoefficientMetresPerSecond,
            nameof(soudersBrownCoefficientMetresPerSecond));
        // Severity alone may be zero, unlike the other four values, which must be strictly
        // positive.
        RequireNonNegativeFinite(carryoverSeverity, nameof(carryoverSeverity));
        // The exponent must be strictly positive; zero and negative values are rejected along with
        // NaN and infinities.
        RequirePositiveFinite(carryoverExponent, nameof(carryoverExponent));
        // The time constant must be strictly positive, so zero is rejected as well as negative and
        // non-finite values.
        RequirePositiveFinite(
            carryoverTimeConstantSeconds,
            nameof(carryoverTimeConstantSeconds));

        // Properties are assigned only after every check passes, so a partly validated instance is
        // never built.
        EffectiveAreaSquareMetres = effectiveAreaSquareMetres;
        SoudersBrownCoefficientMetresPerSecond = soudersBrownCoefficientMetresPerSecond;
        CarryoverSeverity = carryoverSeverity;
        CarryoverExponent = carryoverExponent;
        CarryoverTimeConstantSeconds = carryoverTimeConstantSeconds;
    }

    /// <summary>
    /// Gets the horizontal effective cross-sectional flow area in square metres.
    /// </summary>
    public double EffectiveAreaSquareMetres { get; }

    /// <summary>
    /// Gets the empirical Souders-Brown coefficient in metres per second.
    /// </summary>
    public double SoudersBrownCoefficientMetresPerSecond { get; }

    /// <summary>
    /// Gets the non-negative liquid-carryover severity coefficient.
    /// </summary>
    public double CarryoverSeverity { get; }

    /// <summary>
    /// Gets the finite positive carryover exponent.
    /// </summary>
    public double CarryoverExponent { get; }

    /// <summary>
    /// Gets the finite positive carryover time constant in seconds.
    /// </summary>
    public double CarryoverTimeConstantSeconds { get; }

    /// <summary>
    /// Creates validated parameters from a complete validated configuration.
    /// </summary>
    /// <param name="configuration">Validated public configuration contract.</param>
    /// <returns>Engine-internal immutable separator parameters.</returns>
    public static SteamSeparationParameters FromConfiguration(
        ZonalSteamSeparationConfiguration configuration)
    {
        ArgumentNullException.ThrowIfNull(configuration);

        // Routing through the constructor applies the same range checks to configuration values,
        // so an out-of-range setting throws here even if the configuration was validated
        // elsewhere.
        return new SteamSeparationParameters(
            configuration.EffectiveAreaSquareMetres,
            configuration.SoudersBrownCoefficientMetresPerSecond,
            configuration.CarryoverSeverity,
            configuration.CarryoverExponent,
            configuration.CarryoverTimeConstantSeconds);
    }

    /// <summary>
    /// The negated comparison also catches NaN, since any comparison with NaN is false; zero passes
    /// here.
    /// </summary>
    private static void RequireNonNegativeFinite(double value, string parameterName)
    {
        if (!double.IsFinite(value) || value < 0d)
        {
            throw new ArgumentOutOfRangeException(
                parameterName,
                value,
                "Value must be finite and non-negative.");
        }
    }

    /// <summary>
    /// Unlike the non-negative check, this rejects zero as well as negatives, NaN and infinities.
    /// </summary>
    private static void RequirePositiveFinite(double value, string parameterName)
    {
        if (!double.IsFinite(value) || value <= 0d)
        {
            throw new ArgumentOutOfRangeException(
                parameterName,
                value,
                "Value must be finite and greater than zero.");
        }
    }
}
