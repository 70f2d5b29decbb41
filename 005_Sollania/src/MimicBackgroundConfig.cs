/*
 * Describes the background of each mimic view as a MimicBackgroundCompositionSpec: a 1350 by 840
 * canvas with TransparentBase set, a WhiteSmoke BaseColor and one image layer. The six specs
 * differ only in the image's Id and ResourceKey; each image sits at the origin with full opacity,
 * Visible set and ZIndex 0. Each field name matches an Areas_ field in MimicAreasConfig, whose
 * coordinates all lie inside this canvas size.
 */
using System.Drawing;

namespace Sollania;

/// <summary>
/// The specs are public static, non-readonly fields set once when the class is first used; changing
/// one, or its Images array, affects every reader that holds it.
/// </summary>
public static class MimicBackgroundConfig
{
    // BOILER_ACUO1 - View: Diagonal
    public static MimicBackgroundCompositionSpec Back_BoilerAcuo1 = new MimicBackgroundCompositionSpec
    {
        CanvasSize = new Size(1350, 840),
        TransparentBase = true,
        BaseColor = Color.WhiteSmoke,
        Images =
        [
            new MimicBackgroundImageSpec
            {
                // Id uses the upper-case underscore form of the view name while ResourceKey uses
                // the Pascal-case form; they are separate strings, so renaming one leaves the
                // other unchanged.
                Id = "BOILER_ACUO1",
                ResourceKey = "BoilerAcuo1",
                Location = new Point(0, 0),
                Visible = true,
                Opacity = 1f,
                ZIndex = 0,
            },
        ],
    };

    // BOILER_ACUO2 - View: Diagonal + Rotary Washer
    public static MimicBackgroundCompositionSpec Back_BoilerAcuo2 = new MimicBackgroundCompositionSpec
    {
        CanvasSize = new Size(1350, 840),
        TransparentBase = true,
        BaseColor = Color.WhiteSmoke,
        Images =
        [
            new MimicBackgroundImageSpec
            {
                Id = "BOILER_ACUO2",
                ResourceKey = "BoilerAcuo2",
                Location = new Point(0, 0),
                Visible = true,
                Opacity = 1f,
                ZIndex = 0,
            },
        ],
    };

    // BOILER_ACUO3 - View: Economizer-less
    public static MimicBackgroundCompositionSpec Back_BoilerAcuo3 = new MimicBackgroundCompositionSpec
    {
        CanvasSize = new Size(1350, 840),
        TransparentBase = true,
        BaseColor = Color.WhiteSmoke,
        Images =
        [
            new MimicBackgroundImageSpec
            {
                Id = "BOILER_ACUO3",
                ResourceKey = "BoilerAcuo3",
                Location = new Point(0, 0),
                Visible = true,
                Opacity = 1f,
                ZIndex = 0,
            },
        ],
    };

    // BOILER_ACUO4 - View: Economizer-less + Rotary Washer
    public static MimicBackgroundCompositionSpec Back_BoilerAcuo4 = new MimicBackgroundCompositionSpec
    {
        CanvasSize = new Size(1350, 840),
        TransparentBase = true,
        BaseColor = Color.WhiteSmoke,
        Images =
        [
            new MimicBackgroundImageSpec
            {
                Id = "BOILER_ACUO4",
                ResourceKey = "BoilerAcuo4",
                Location = new Point(0, 0),
                Visible = true,
                Opacity = 1f,
                ZIndex = 0,
            },
        ],
    };

    // BOILER_ACUO5 - View: Economizer-less + Rotary Washer + Horizontal Superheater
    public static MimicBackgroundCompositionSpec Back_BoilerAcuo5 = new MimicBackgroundCompositionSpec
    {
        CanvasSize = new Size(1350, 840),
        TransparentBase = true,
        BaseColor = Color.WhiteSmoke,
        Images =
        [
            new MimicBackgroundImageSpec
            {
                // Apart from Id and ResourceKey this spec equals Back_BoilerAcuo4, and
                // Areas_BoilerAcuo5 has the same entries as Areas_BoilerAcuo4, so these two
                // strings are the only values in either config that set the two views apart.
                Id = "BOILER_ACUO5",
                ResourceKey = "BoilerAcuo5",
                Location = new Point(0, 0),
                Visible = true,
                Opacity = 1f,
                ZIndex = 0,
            },
        ],
    };

    // BOILER_HUMO1 - View: Smoke Flow
    public static MimicBackgroundCompositionSpec Back_BoilerHumo1 = new MimicBackgroundCompositionSpec
    {
        CanvasSize = new Size(1350, 840),
        TransparentBase = true,
        BaseColor = Color.WhiteSmoke,
        Images =
        [
            new MimicBackgroundImageSpec
            {
                // Unlike the Acuo views, the matching Areas_BoilerHumo1 is empty, so this view has
                // a background image but no named areas.
                Id = "BOILER_HUMO1",
                ResourceKey = "BoilerHumo1",
                Location = new Point(0, 0),
                Visible = true,
                Opacity = 1f,
                ZIndex = 0,
            },
        ],
    };
}
