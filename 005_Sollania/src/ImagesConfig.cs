/*
 * Builds, once, the overlay image layouts for six mimic screens, five named Acuo and one Humo.
 * Each layout is a MimicImageCollection wrapping an array of MimicImageSpec. The static
 * constructor runs before any of the six fields is first read, so readers see them populated. All
 * six collections hold the same nine entries in the same order: a logo that starts visible and
 * eight overlays that start hidden. Every entry is a separate object, so changing Visible or
 * Opacity on one screen's spec leaves the other five untouched.
 */
using System.Drawing;

namespace Sollania;

/// <summary>
/// The six fields are public static and not read-only, so any code can replace a whole collection,
/// and the specs inside are mutable objects too.
/// </summary>
public static class MimicImagesConfig
{
    /// <summary>
    /// Layout for the first Acuo screen; like its five siblings it is assigned in the static
    /// constructor below.
    /// </summary>
    public static MimicImageCollection Images_BoilerAcuo1;
    /// <summary>
    /// Same nine-entry layout as Images_BoilerAcuo1, built from its own instances.
    /// </summary>
    public static MimicImageCollection Images_BoilerAcuo2;
    public static MimicImageCollection Images_BoilerAcuo3;
    public static MimicImageCollection Images_BoilerAcuo4;
    public static MimicImageCollection Images_BoilerAcuo5;
    /// <summary>
    /// The only Humo layout; despite the different name, its entries match the Acuo ones exactly.
    /// </summary>
    public static MimicImageCollection Images_BoilerHumo1;

    /// <summary>
    /// As a static constructor, the runtime runs it exactly once, on first use of the class; if any
    /// initializer here threw, every later access to MimicImagesConfig would fail with
    /// TypeInitializationException.
    /// </summary>
    static MimicImagesConfig()
    {
        // Nine specs, logo first. Ids are unique inside the array, while ResourceKey values
        // repeat: SteamRelease twice, Led1 twice, Led2 three times, so one resource image can
        // appear at several Locations.
        Images_BoilerAcuo1 = new MimicImageCollection()
        {
            Images = new MimicImageSpec[]
            {
                new()
                {
                    // The only spec that starts with Visible true, and its ZIndex of 10 is the
                    // highest in the array; the other eight use 0.
                    Id = "BELROVAN_LOGO",
                    ResourceKey = "BelrovanLogo",
                    Location = new Point(910, 580),
                    Visible = true,
                    Opacity = 1f,
                    ZIndex = 10
                },
                new() { Id = "STEAM_RELEASE1", ResourceKey = "SteamRelease", Location = new Point(626, 015), Visible = false, Opacity = 0.7f, ZIndex = 0 },
                new() { Id = "STEAM_RELEASE2", ResourceKey = "SteamRelease", Location = new Point(415, 064), Visible = false, Opacity = 0.7f, ZIndex = 0 },
                new() { Id = "OUTLET_CONN", ResourceKey = "Led1", Location = new Point(413, 026), Visible = false, Opacity = 1f, ZIndex = 0 },
                new() { Id = "PUMP_CONN", ResourceKey = "Led1", Location = new Point(926, 145), Visible = false, Opacity = 1f, ZIndex = 0 },
                new() { Id = "ATTEMP_CONN", ResourceKey = "Led2", Location = new Point(579, 078), Visible = false, Opacity = 1f, ZIndex = 0 },
                new() { Id = "ATTEMP_SPRAY", ResourceKey = "AttempSpray", Location = new Point(551, 087), Visible = false, Opacity = 1f, ZIndex = 0 },
                new() { Id = "VTI_REGIME_LED", ResourceKey = "Led2", Location = new Point(1069, 601), Visible = false, Opacity = 1f, ZIndex = 0 },
                new() { Id = "VTF_REGIME_LED", ResourceKey = "Led2", Location = new Point(1285, 601), Visible = false, Opacity = 1f, ZIndex = 0 },
            }
        };
        // In the one-line specs, leading zeros such as Point(626, 015) do not change the value: C#
        // has no octal literals, so this is (626, 15).
        Images_BoilerAcuo2 = new MimicImageCollection()
        {
            Images = new MimicImageSpec[]
            {
                new()
                {
                    // STEAM_RELEASE1 and STEAM_RELEASE2 use Opacity 0.7f, that is 70 percent;
                    // every other spec uses 1f, fully opaque.
                    Id = "BELROVAN_LOGO",
                    ResourceKey = "BelrovanLogo",
                    Location = new Point(910, 580),
                    Visible = true,
                    Opacity = 1f,
                    ZIndex = 10
                },
                new() { Id = "STEAM_RELEASE1", ResourceKey = "SteamRelease", Location = new Point(626, 015), Visible = false, Opacity = 0.7f, ZIndex = 0 },
                new() { Id = "STEAM_RELEASE2", ResourceKey = "SteamRelease", Location = new Point(415, 064), Visible = false, Opacity = 0.7f, ZIndex = 0 },
                new() { Id = "OUTLET_CONN", ResourceKey = "Led1", Location = new Point(413, 026), Visible = false, Opacity = 1f, ZIndex = 0 },
                new() { Id = "PUMP_CONN", ResourceKey = "Led1", Location = new Point(926, 145), Visible = false, Opacity = 1f, ZIndex = 0 },
                new() { Id = "ATTEMP_CONN", ResourceKey = "Led2", Location = new Point(579, 078), Visible = false, Opacity = 1f, ZIndex = 0 },
                new() { Id = "ATTEMP_SPRAY", ResourceKey = "AttempSpray", Location = new Point(551, 087), Visible = false, Opacity = 1f, ZIndex = 0 },
                new() { Id = "VTI_REGIME_LED", ResourceKey = "Led2", Location = new Point(1069, 601), Visible = false, Opacity = 1f, ZIndex = 0 },
                new() { Id = "VTF_REGIME_LED", ResourceKey = "Led2", Location = new Point(1285, 601), Visible = false, Opacity = 1f, ZIndex = 0 },
            }
        };
        // Image is never set in these specs, so it keeps its null default and only ResourceKey
        // names the picture.
        Images_BoilerAcuo3 = new MimicImageCollection()
        {
            Images = new MimicImageSpec[]
            {
                new()
                {
                    // Location values are fixed coordinates, identical on every screen: the logo
                    // sits at (910, 580) in each of the six layouts.
                    Id = "BELROVAN_LOGO",
                    ResourceKey = "BelrovanLogo",
                    Location = new Point(910, 580),
                    Visible = true,
                    Opacity = 1f,
                    ZIndex = 10
                },
                new() { Id = "STEAM_RELEASE1", ResourceKey = "SteamRelease", Location = new Point(626, 015), Visible = false, Opacity = 0.7f, ZIndex = 0 },
                new() { Id = "STEAM_RELEASE2", ResourceKey = "SteamRelease", Location = new Point(415, 064), Visible = false, Opacity = 0.7f, ZIndex = 0 },
                new() { Id = "OUTLET_CONN", ResourceKey = "Led1", Location = new Point(413, 026), Visible = false, Opacity = 1f, ZIndex = 0 },
                new() { Id = "PUMP_CONN", ResourceKey = "Led1", Location = new Point(926, 145), Visible = false, Opacity = 1f, ZIndex = 0 },
                new() { Id = "ATTEMP_CONN", ResourceKey = "Led2", Location = new Point(579, 078), Visible = false, Opacity = 1f, ZIndex = 0 },
                new() { Id = "ATTEMP_SPRAY", ResourceKey = "AttempSpray", Location = new Point(551, 087), Visible = false, Opacity = 1f, ZIndex = 0 },
                new() { Id = "VTI_REGIME_LED", ResourceKey = "Led2", Location = new Point(1069, 601), Visible = false, Opacity = 1f, ZIndex = 0 },
                new() { Id = "VTF_REGIME_LED", ResourceKey = "Led2", Location = new Point(1285, 601), Visible = false, Opacity = 1f, ZIndex = 0 },
            }
        };
        // Each block is written out in full, so editing one block changes only that field's
        // collection, and a layout-wide change must be repeated in all six.
        Images_BoilerAcuo4 = new MimicImageCollection()
        {
            Images = new MimicImageSpec[]
            {
                new()
                {
                    // VTI_REGIME_LED and VTF_REGIME_LED share y = 601 and differ only in x, 1069
                    // versus 1285, a gap of 216.
                    Id = "BELROVAN_LOGO",
                    ResourceKey = "BelrovanLogo",
                    Location = new Point(910, 580),
                    Visible = true,
                    Opacity = 1f,
                    ZIndex = 10
                },
                new() { Id = "STEAM_RELEASE1", ResourceKey = "SteamRelease", Location = new Point(626, 015), Visible = false, Opacity = 0.7f, ZIndex = 0 },
                new() { Id = "STEAM_RELEASE2", ResourceKey = "SteamRelease", Location = new Point(415, 064), Visible = false, Opacity = 0.7f, ZIndex = 0 },
                new() { Id = "OUTLET_CONN", ResourceKey = "Led1", Location = new Point(413, 026), Visible = false, Opacity = 1f, ZIndex = 0 },
                new() { Id = "PUMP_CONN", ResourceKey = "Led1", Location = new Point(926, 145), Visible = false, Opacity = 1f, ZIndex = 0 },
                new() { Id = "ATTEMP_CONN", ResourceKey = "Led2", Location = new Point(579, 078), Visible = false, Opacity = 1f, ZIndex = 0 },
                new() { Id = "ATTEMP_SPRAY", ResourceKey = "AttempSpray", Location = new Point(551, 087), Visible = false, Opacity = 1f, ZIndex = 0 },
                new() { Id = "VTI_REGIME_LED", ResourceKey = "Led2", Location = new Point(1069, 601), Visible = false, Opacity = 1f, ZIndex = 0 },
                new() { Id = "VTF_REGIME_LED", ResourceKey = "Led2", Location = new Point(1285, 601), Visible = false, Opacity = 1f, ZIndex = 0 },
            }
        };
        // OUTLET_CONN and PUMP_CONN both use Led1 but at different places, (413, 26) and (926,
        // 145).
        Images_BoilerAcuo5 = new MimicImageCollection()
        {
            Images = new MimicImageSpec[]
            {
                new()
                {
                    // ATTEMP_SPRAY at (551, 87) sits 28 left of and 9 below ATTEMP_CONN at (579,
                    // 78); they are separate entries, each with its own Visible flag.
                    Id = "BELROVAN_LOGO",
                    ResourceKey = "BelrovanLogo",
                    Location = new Point(910, 580),
                    Visible = true,
                    Opacity = 1f,
                    ZIndex = 10
                },
                new() { Id = "STEAM_RELEASE1", ResourceKey = "SteamRelease", Location = new Point(626, 015), Visible = false, Opacity = 0.7f, ZIndex = 0 },
                new() { Id = "STEAM_RELEASE2", ResourceKey = "SteamRelease", Location = new Point(415, 064), Visible = false, Opacity = 0.7f, ZIndex = 0 },
                new() { Id = "OUTLET_CONN", ResourceKey = "Led1", Location = new Point(413, 026), Visible = false, Opacity = 1f, ZIndex = 0 },
                new() { Id = "PUMP_CONN", ResourceKey = "Led1", Location = new Point(926, 145), Visible = false, Opacity = 1f, ZIndex = 0 },
                new() { Id = "ATTEMP_CONN", ResourceKey = "Led2", Location = new Point(579, 078), Visible = false, Opacity = 1f, ZIndex = 0 },
                new() { Id = "ATTEMP_SPRAY", ResourceKey = "AttempSpray", Location = new Point(551, 087), Visible = false, Opacity = 1f, ZIndex = 0 },
                new() { Id = "VTI_REGIME_LED", ResourceKey = "Led2", Location = new Point(1069, 601), Visible = false, Opacity = 1f, ZIndex = 0 },
                new() { Id = "VTF_REGIME_LED", ResourceKey = "Led2", Location = new Point(1285, 601), Visible = false, Opacity = 1f, ZIndex = 0 },
            }
        };
        // Built the same way as the five Acuo layouts; nothing in its entries is specific to Humo.
        Images_BoilerHumo1 = new MimicImageCollection()
        {
            Images = new MimicImageSpec[]
            {
                new()
                {
                    Id = "BELROVAN_LOGO",
                    ResourceKey = "BelrovanLogo",
                    Location = new Point(910, 580),
                    Visible = true,
                    Opacity = 1f,
                    ZIndex = 10
                },
                new() { Id = "STEAM_RELEASE1", ResourceKey = "SteamRelease", Location = new Point(626, 015), Visible = false, Opacity = 0.7f, ZIndex = 0 },
                new() { Id = "STEAM_RELEASE2", ResourceKey = "SteamRelease", Location = new Point(415, 064), Visible = false, Opacity = 0.7f, ZIndex = 0 },
                new() { Id = "OUTLET_CONN", ResourceKey = "Led1", Location = new Point(413, 026), Visible = false, Opacity = 1f, ZIndex = 0 },
                new() { Id = "PUMP_CONN", ResourceKey = "Led1", Location = new Point(926, 145), Visible = false, Opacity = 1f, ZIndex = 0 },
                new() { Id = "ATTEMP_CONN", ResourceKey = "Led2", Location = new Point(579, 078), Visible = false, Opacity = 1f, ZIndex = 0 },
                new() { Id = "ATTEMP_SPRAY", ResourceKey = "AttempSpray", Location = new Point(551, 087), Visible = false, Opacity = 1f, ZIndex = 0 },
                new() { Id = "VTI_REGIME_LED", ResourceKey = "Led2", Location = new Point(1069, 601), Visible = false, Opacity = 1f, ZIndex = 0 },
                new() { Id = "VTF_REGIME_LED", ResourceKey = "Led2", Location = new Point(1285, 601), Visible = false, Opacity = 1f, ZIndex = 0 },
            }
        };
    }
}

/// <summary>
/// Wraps one screen's spec array so a whole layout can be passed around as a single object.
/// </summary>
public class MimicImageCollection
{
    /// <summary>
    /// The required modifier forces every object initializer to set Images, as each block above
    /// does; omitting it is a compile error.
    /// </summary>
    public required MimicImageSpec[] Images { get; set; }
}
