namespace Sollania.Visualization.Sankey.Layout;

/// <summary>Number helpers for Sankey display text.</summary>
internal static class SankeyDisplayFormatter
{
    /// <summary>
    /// A value that rounds to zero at the shown decimals becomes a positive zero, so -0.04 with one
    /// decimal prints "0.0" rather than "-0.0". Other values pass unchanged to the format.
    /// </summary>
    public static double NormalizeRoundedZero(double value, int decimals) =>
        Math.Round(value, decimals, MidpointRounding.AwayFromZero) == 0d ? 0d : value;
}
