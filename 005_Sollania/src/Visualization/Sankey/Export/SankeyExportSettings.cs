/*
 * Holds the options for exporting a Sankey image and checks them together in Validate, which
 * throws on the first rule that is broken; nothing in the record enforces these ranges until
 * Validate is called.
 */
namespace Sollania.Visualization.Sankey.Export;

/// <summary>Explicit persistent export image options.</summary>
public sealed record SankeyExportSettings {
    public const int MinimumWidthPixels = 960; public const int MinimumHeightPixels = 540; public const int MaximumDimensionPixels = 8192;
    public const long MaximumPixelCount = 24_000_000;
    public required SankeyExportImageFormat Format { get; init; }
    public required int WidthPixels { get; init; }
    public required int HeightPixels { get; init; }
    public int JpegQuality { get; init; } = 90;
    public bool TransparentBackground { get; init; }
    public bool ShowValueLabels { get; init; } = true;
    public string SimulatorName { get; init; } = "Sollania Boiler Simulator";

    public void Validate() {
        if (WidthPixels is < MinimumWidthPixels or > MaximumDimensionPixels) throw new ArgumentOutOfRangeException(nameof(WidthPixels), $"Width must be between {MinimumWidthPixels} and {MaximumDimensionPixels} pixels.");
        if (HeightPixels is < MinimumHeightPixels or > MaximumDimensionPixels) throw new ArgumentOutOfRangeException(nameof(HeightPixels), $"Height must be between {MinimumHeightPixels} and {MaximumDimensionPixels} pixels.");
        // Each side can pass its own range and the area still fail: 8192 × 8192 is 67,108,864
        // pixels, over the cap, while 6000 × 4000 is exactly 24,000,000 and passes.
        long pixels = checked((long)WidthPixels * HeightPixels);
        // The pixel-count error is reported against WidthPixels, even when the height is what
        // pushes the area over the cap.
        if (pixels > MaximumPixelCount) throw new ArgumentOutOfRangeException(nameof(WidthPixels), $"The image cannot exceed {MaximumPixelCount:N0} pixels.");
        if (JpegQuality is < 1 or > 100) throw new ArgumentOutOfRangeException(nameof(JpegQuality));
        // Transparency is rejected only for JPEG; every other format accepts either setting.
        if (Format == SankeyExportImageFormat.Jpeg && TransparentBackground) throw new ArgumentException("JPEG requires a solid background.", nameof(TransparentBackground));
        ArgumentException.ThrowIfNullOrWhiteSpace(SimulatorName);
    }
}
