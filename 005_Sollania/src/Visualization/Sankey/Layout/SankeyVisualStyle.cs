namespace Sollania.Visualization.Sankey.Layout;

/// <summary>
/// t-NFR-22: platform-independent ARGB colour value; the host's rendering
/// layer maps the struct to a toolkit colour at its own boundary (dependency
/// inversion: the Sankey layer must not depend on System.Drawing).
/// </summary>
public readonly record struct SankeyColor(byte A, byte R, byte G, byte B)
{
    /// <summary>
    /// Alpha is always 255, so colours built here are fully opaque.
    /// </summary>
    public static SankeyColor FromRgb(byte red, byte green, byte blue) =>
        new(255, red, green, blue);
}

/// <summary>
/// Platform-neutral fill, stroke and text colours of a Sankey element.
/// No toolkit type appears here — the renderer applies these values
/// through its own conversion layer.
/// </summary>
public sealed record SankeyVisualStyle(
    SankeyColor Fill,
    SankeyColor Stroke,
    SankeyColor Text);
