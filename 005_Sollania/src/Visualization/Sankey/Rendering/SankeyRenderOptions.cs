using Sollania.Services;

namespace Sollania.Visualization.Sankey.Rendering;

/// <summary>
/// Caller-supplied render options for the Sankey CPU pipeline. Kept as a value object so the
/// asset-level cache can key off it without reflection, and so golden snapshots can pin it
/// alongside the simulation hash.
/// </summary>
/// <remarks>
/// <b>Thread-safety:</b> Immutable; safe to share.
/// </remarks>
public sealed record SankeyRenderOptions
{
    /// <summary>
    /// Gets a shared <see cref="SankeyRenderOptions"/> instance with all fields at defaults. The
    /// interactive WinForms host reuses this instance tick-by-tick to avoid allocating a fresh
    /// record on every paint; safe because the type is immutable and the singleton is never
    /// mutated.
    /// </summary>
    public static SankeyRenderOptions Screen { get; } = new();


    /// <summary>
    /// Gets whether the cleared backdrop is fully transparent. Callers that want an opaque screen
    /// wipe leave this false and pass their own background color to
    /// <see cref="SankeyCpuRenderer.Render"/>.
    /// </summary>
    public bool TransparentBackground { get; init; }

    /// <summary>Gets whether numeric value labels are stamped next to each node.</summary>
    public bool ShowValueLabels { get; init; } = true;

    /// <summary>
    /// Provenance footer stamped at the bottom of headless captures — sim name and export
    /// timestamp. Has no effect on the interactive render path, only on headless capture
    /// output.
    /// </summary>
    public SankeyCaptureFooter? CaptureFooter { get; init; }

    /// <summary>
    /// Globalization provider stamped onto every <c>ArrowDisplay</c> built by the renderer's
    /// compute pipeline. Defaults to <see cref="NumberFormatter.CurrentProvider"/> — the
    /// interactive host and the headless capture CLI both want the user's selected display
    /// context. Override with <see cref="System.Globalization.CultureInfo.InvariantCulture"/>
    /// for tests / parity tooling that need a stable, env-independent digest hash.
    /// </summary>
    public System.IFormatProvider FormatProvider { get; init; } = NumberFormatter.CurrentProvider;
}
