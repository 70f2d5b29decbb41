/*
 * Defines the Sankey theme as an immutable set of layout sizes, font sizes and colors, plus a
 * table that maps each semantic flow style to a visual style. A single built-in light theme is
 * created once and exposed through a static property. Callers look up visuals through StyleFor,
 * which falls back to the Unavailable style for any semantic style missing from the table. Every
 * style in the light theme is built from one RGB triple, and all of them share the same text
 * color.
 */
using System.Collections.Immutable;
using Sollania.Visualization.Sankey.Model;

namespace Sollania.Visualization.Sankey.Layout;

/// <summary>Complete stable visual vocabulary for the Sankey diagram.</summary>
public sealed record SankeyTheme {
    /// <summary>
    /// Built once when the type is first used and shared by every caller; because the record has
    /// only init-only members, a variant can be made with a with expression without changing this
    /// instance.
    /// </summary>
    public static SankeyTheme Light { get; } = CreateLight();
    public required string Name { get; init; }
    public required double ReferenceWidth { get; init; }
    public required double ReferenceHeight { get; init; }
    public required double MinimumLogicalViewportWidth { get; init; }
    public required double MinimumLogicalViewportHeight { get; init; }
    public required double Margin { get; init; }
    public required double TitleAreaHeight { get; init; }
    public required double FooterAreaHeight { get; init; }
    public required double NodeWidth { get; init; }
    public required double MinimumNodeHeight { get; init; }
    public required double PortPadding { get; init; }
    public required double NodeGap { get; init; }
    public required double MaximumBandThickness { get; init; }
    public required double CourtesyHairlinePixels { get; init; }
    public required double NodeTitleFontSize { get; init; }
    public required double NodeSubtitleFontSize { get; init; }
    public required double FlowLabelFontSize { get; init; }
    public required double LabelPadding { get; init; }
    public required double LabelClearance { get; init; }
    public required double FlowLabelMinimumBandThickness { get; init; }
    public required SankeyColor CanvasColor { get; init; }
    public required SankeyColor TextColor { get; init; }
    public required ImmutableDictionary<SankeySemanticStyle, SankeyVisualStyle> Styles { get; init; }

    /// <summary>
    /// Any Styles table must contain an Unavailable entry, because an unknown key falls through to
    /// that indexer, which throws if the entry is missing too.
    /// </summary>
    public SankeyVisualStyle StyleFor(SankeySemanticStyle style) =>
        Styles.TryGetValue(style, out SankeyVisualStyle? value) ? value : Styles[SankeySemanticStyle.Unavailable];

    private static SankeyTheme CreateLight() {
        SankeyColor text = SankeyColor.FromRgb(35, 42, 48);
        return new() {
            Name = "Sollania claro",
            ReferenceWidth = 1600,
            ReferenceHeight = 900,
            MinimumLogicalViewportWidth = 960,
            MinimumLogicalViewportHeight = 540,
            Margin = 36,
            TitleAreaHeight = 68,
            FooterAreaHeight = 42,
            NodeWidth = 112,
            MinimumNodeHeight = 46,
            PortPadding = 6,
            NodeGap = 10,
            MaximumBandThickness = 72,
            CourtesyHairlinePixels = 1.5,
            NodeTitleFontSize = 12,
            NodeSubtitleFontSize = 9.5,
            FlowLabelFontSize = 9.5,
            LabelPadding = 4,
            LabelClearance = 3,
            FlowLabelMinimumBandThickness = 18,
            CanvasColor = SankeyColor.FromRgb(247, 249, 251),
            TextColor = text,
            Styles = new Dictionary<SankeySemanticStyle, SankeyVisualStyle> {
                [SankeySemanticStyle.FuelChemical] = Style(233, 153, 35, text),
                [SankeySemanticStyle.HotGas] = Style(205, 72, 52, text),
                [SankeySemanticStyle.LiquidWater] = Style(50, 128, 191, text),
                [SankeySemanticStyle.WetSteam] = Style(84, 163, 201, text),
                [SankeySemanticStyle.SuperheatedSteam] = Style(121, 86, 176, text),
                [SankeySemanticStyle.DrumMetal] = Style(166, 112, 66, text),
                [SankeySemanticStyle.InternalRecovery] = Style(57, 155, 126, text),
                [SankeySemanticStyle.PhysicalLoss] = Style(127, 135, 143, text),
                [SankeySemanticStyle.Storage] = Style(55, 104, 160, text),
                [SankeySemanticStyle.Residual] = Style(183, 67, 118, text),
                [SankeySemanticStyle.Unavailable] = Style(190, 194, 198, text)
            }.ToImmutableDictionary()
        };
    }

    /// <summary>
    /// Builds a style from two colors made from the same channels: the first is constructed with an
    /// extra leading value of 178 and the second as a plain RGB color, followed by the shared text
    /// color. For HotGas this gives (178, 205, 72, 52) and (205, 72, 52).
    /// </summary>
    private static SankeyVisualStyle Style(byte red, byte green, byte blue, SankeyColor text) =>
        new(new SankeyColor(178, red, green, blue), SankeyColor.FromRgb(red, green, blue), text);
}
