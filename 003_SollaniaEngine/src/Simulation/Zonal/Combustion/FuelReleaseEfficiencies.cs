namespace Sollania.Engine.Simulation.Zonal.Combustion;

/// <summary>
/// Dimensionless completeness of base- and assist-fuel release before solving chemical species conservation.
/// </summary>
public readonly record struct FuelReleaseEfficiencies
{
    /// <summary>
    /// Initializes release efficiencies for two independently mixed fuel streams.
    /// </summary>
    public FuelReleaseEfficiencies(double baseFuel, double assistFuel)
    {
        // Each fraction is checked before either property is set, so an out-of-range value throws
        // without producing an instance.
        RequireClosedFraction(baseFuel, nameof(baseFuel));
        RequireClosedFraction(assistFuel, nameof(assistFuel));
        BaseFuel = baseFuel;
        AssistFuel = assistFuel;
    }

    /// <summary>Gets the dimensionless base-fuel release fraction.</summary>
    public double BaseFuel { get; }

    /// <summary>Gets the dimensionless assist-fuel release fraction.</summary>
    public double AssistFuel { get; }

    /// <summary>
    /// Both ends are inclusive: 0 means no release and 1 means complete release. NaN and infinities
    /// are rejected by the finite test.
    /// </summary>
    private static void RequireClosedFraction(double value, string parameterName)
    {
        // The finite test comes first, so NaN and infinities are rejected before the range
        // comparison is reached.
        if (double.IsFinite(value)
            && value >= 0.0D && value <= 1.0D)
        {
            return;
        }

        throw new ArgumentOutOfRangeException(
            parameterName,
            value,
            "Release efficiency must be finite and between zero and one inclusive.");
    }
}
