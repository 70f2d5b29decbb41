/*
 * Holds one fixed set of named polygon areas per mimic view, as public static AreaCollection
 * fields built by initializers when the class is first used. Each Area's Points is a list of [x,
 * y] pairs; every shape has four corners listed upper-left, upper-right, lower-right, lower-left,
 * taking smaller y as upper. Most shapes are axis-aligned rectangles, e.g. SUPERHEATER1 spans x
 * 543 to 563 and y 150 to 330, a 20 by 180 box. Acuo1 and Acuo2 hold 19 areas each, with
 * ECONOMIZER and AIREPREHEATER placed differently; Acuo3 drops ECONOMIZER, leaving 18; Acuo4 and
 * Acuo5 also drop AIREPREHEATER, leaving 17.
 */
namespace Sollania;

/// <summary>
/// FLAME and WALLS are the only non-rectangular shapes: FLAME's lower edge runs from (495, 650) to
/// (315, 669), so at x = 405 it sits at y = 659.5, and WALLS' upper edge runs from (315, 200) to
/// (495, 155), reaching y = 177.5 at x = 405. The two share the edge y = 420 between x 315 and 495.
/// Areas_BoilerHumo1 holds an empty array, not null, so looping over it yields no areas. The fields
/// are neither readonly nor copied per use, so code that reassigns a field or edits an Area's
/// Points changes it for every later reader.
/// </summary>
public static class MimicAreasConfig
{
    // BOILER_ACUO1 - View: Diagonal
    public static AreaCollection Areas_BoilerAcuo1 = new AreaCollection
    {
        Areas = [
            new Area { Id = "FLAME", Points = [
                [315f, 420f], [495f, 420f], [495f, 650f], [315f, 669f],
            ]},
            new Area { Id = "WALLS", Points = [
                [315f, 200f], [495f, 155f], [495f, 420f], [315f, 420f],
            ]},
            new Area { Id = "SUPERHEATER1", Points = [
                [543f, 150f], [563f, 150f], [563f, 330f], [543f, 330f],
            ]},
            new Area { Id = "EVAPORATOR", Points = [
                [590f, 155f], [672f, 155f], [672f, 505f], [590f, 505f],
            ]},
            new Area { Id = "ECONOMIZER", Points = [
                [720f, 150f], [850f, 150f], [850f, 210f], [720f, 210f],
            ]},
            new Area { Id = "AIREPREHEATER", Points = [
                [760f, 215f], [880f, 215f], [880f, 530f], [760f, 530f],
            ]},
            new Area { Id = "STACK", Points = [
                [1040f, 75f], [1145f, 75f], [1145f, 540f], [1040f, 540f],
            ]},
            new Area { Id = "DEMISTER", Points = [
                [603f, 80f], [661f, 80f], [661f, 120f], [603f, 120f],
            ]},
            new Area { Id = "PLANT", Points = [
                [405f, 15f], [450f, 15f], [450f, 60f], [405f, 60f],
            ]},
            new Area { Id = "PURGE_VALVE", Points = [
                [753f, 600f], [815f, 600f], [815f, 710f], [753f, 710f],
            ]},
            new Area { Id = "FEEDWATER_VALVE", Points = [
                [865f, 15f], [925f, 15f], [925f, 130f], [865f, 130f],
            ]},
            new Area { Id = "BURNER", Points = [
                [80f, 320f], [280f, 320f], [280f, 605f], [80f, 605f],
            ]},
            new Area { Id = "FEEDWATER", Points = [
                [918f, 135f], [963f, 135f], [963f, 179f], [918f, 179f],
            ]},
            new Area { Id = "PURGE", Points = [
                [792f, 783f], [837f, 783f], [837f, 823f], [792f, 823f],
            ]},
            new Area { Id = "LOGO", Points = [
                [923f, 592f], [997f, 592f], [997f, 667f], [923f, 667f],
            ]},
            new Area { Id = "SAFETYVALVE1", Points = [
                [668f, 10f], [710f, 10f], [710f, 80f], [668f, 80f],
            ]},
            new Area { Id = "SAFETYVALVE2", Points = [
                [457f, 60f], [499f, 60f], [499f, 130f], [457f, 130f],
            ]},
            new Area { Id = "SUPERHEATER2", Points = [
                [565f, 150f], [585f, 150f], [585f, 330f], [565f, 330f],
            ]},
            new Area { Id = "ATTEMPERATOR", Points = [
                [541f, 72f], [587f, 72f], [587f, 110f], [541f, 110f],
            ]}
        ]
    };

    // BOILER_ACUO2 - View: Diagonal + Rotary Washer
    public static AreaCollection Areas_BoilerAcuo2 = new AreaCollection
    {
        Areas = [
            new Area { Id = "FLAME", Points = [
                [315f, 420f], [495f, 420f], [495f, 650f], [315f, 669f],
            ]},
            new Area { Id = "WALLS", Points = [
                [315f, 200f], [495f, 155f], [495f, 420f], [315f, 420f],
            ]},
            new Area { Id = "SUPERHEATER1", Points = [
                [543f, 150f], [563f, 150f], [563f, 330f], [543f, 330f],
            ]},
            new Area { Id = "EVAPORATOR", Points = [
                [590f, 155f], [672f, 155f], [672f, 505f], [590f, 505f],
            ]},
            new Area { Id = "ECONOMIZER", Points = [
                [755f, 518f], [885f, 518f], [885f, 578f], [755f, 578f],
            ]},
            new Area { Id = "AIREPREHEATER", Points = [
                [760f, 175f], [880f, 175f], [880f, 490f], [760f, 490f],
            ]},
            new Area { Id = "STACK", Points = [
                [1040f, 75f], [1145f, 75f], [1145f, 540f], [1040f, 540f],
            ]},
            new Area { Id = "DEMISTER", Points = [
                [603f, 80f], [661f, 80f], [661f, 120f], [603f, 120f],
            ]},
            new Area { Id = "PLANT", Points = [
                [405f, 15f], [450f, 15f], [450f, 60f], [405f, 60f],
            ]},
            new Area { Id = "PURGE_VALVE", Points = [
                [753f, 600f], [815f, 600f], [815f, 710f], [753f, 710f],
            ]},
            new Area { Id = "FEEDWATER_VALVE", Points = [
                [865f, 15f], [925f, 15f], [925f, 130f], [865f, 130f],
            ]},
            new Area { Id = "BURNER", Points = [
                [80f, 320f], [280f, 320f], [280f, 605f], [80f, 605f],
            ]},
            new Area { Id = "FEEDWATER", Points = [
                [918f, 135f], [963f, 135f], [963f, 179f], [918f, 179f],
            ]},
            new Area { Id = "PURGE", Points = [
                [792f, 783f], [837f, 783f], [837f, 823f], [792f, 823f],
            ]},
            new Area { Id = "LOGO", Points = [
                [923f, 592f], [997f, 592f], [997f, 667f], [923f, 667f],
            ]},
            new Area { Id = "SAFETYVALVE1", Points = [
                [668f, 10f], [710f, 10f], [710f, 80f], [668f, 80f],
            ]},
            new Area { Id = "SAFETYVALVE2", Points = [
                [457f, 60f], [499f, 60f], [499f, 130f], [457f, 130f],
            ]},
            new Area { Id = "SUPERHEATER2", Points = [
                [565f, 150f], [585f, 150f], [585f, 330f], [565f, 330f],
            ]},
            new Area { Id = "ATTEMPERATOR", Points = [
                [541f, 72f], [587f, 72f], [587f, 110f], [541f, 110f],
            ]}
        ]
    };

    // BOILER_ACUO3 - View: Economizer-less
    public static AreaCollection Areas_BoilerAcuo3 = new AreaCollection
    {
        Areas = [
            new Area { Id = "FLAME", Points = [
                [315f, 420f], [495f, 420f], [495f, 650f], [315f, 669f],
            ]},
            new Area { Id = "WALLS", Points = [
                [315f, 200f], [495f, 155f], [495f, 420f], [315f, 420f],
            ]},
            new Area { Id = "SUPERHEATER1", Points = [
                [543f, 150f], [563f, 150f], [563f, 330f], [543f, 330f],
            ]},
            new Area { Id = "EVAPORATOR", Points = [
                [590f, 155f], [672f, 155f], [672f, 505f], [590f, 505f],
            ]},
            new Area { Id = "AIREPREHEATER", Points = [
                [760f, 215f], [880f, 215f], [880f, 530f], [760f, 530f],
            ]},
            new Area { Id = "STACK", Points = [
                [1040f, 75f], [1145f, 75f], [1145f, 540f], [1040f, 540f],
            ]},
            new Area { Id = "DEMISTER", Points = [
                [603f, 80f], [661f, 80f], [661f, 120f], [603f, 120f],
            ]},
            new Area { Id = "PLANT", Points = [
                [405f, 15f], [450f, 15f], [450f, 60f], [405f, 60f],
            ]},
            new Area { Id = "PURGE_VALVE", Points = [
                [753f, 600f], [815f, 600f], [815f, 710f], [753f, 710f],
            ]},
            new Area { Id = "FEEDWATER_VALVE", Points = [
                [865f, 15f], [925f, 15f], [925f, 130f], [865f, 130f],
            ]},
            new Area { Id = "BURNER", Points = [
                [80f, 320f], [280f, 320f], [280f, 605f], [80f, 605f],
            ]},
            new Area { Id = "FEEDWATER", Points = [
                [918f, 135f], [963f, 135f], [963f, 179f], [918f, 179f],
            ]},
            new Area { Id = "PURGE", Points = [
                [792f, 783f], [837f, 783f], [837f, 823f], [792f, 823f],
            ]},
            new Area { Id = "LOGO", Points = [
                [923f, 592f], [997f, 592f], [997f, 667f], [923f, 667f],
            ]},
            new Area { Id = "SAFETYVALVE1", Points = [
                [668f, 10f], [710f, 10f], [710f, 80f], [668f, 80f],
            ]},
            new Area { Id = "SAFETYVALVE2", Points = [
                [457f, 60f], [499f, 60f], [499f, 130f], [457f, 130f],
            ]},
            new Area { Id = "SUPERHEATER2", Points = [
                [565f, 150f], [585f, 150f], [585f, 330f], [565f, 330f],
            ]},
            new Area { Id = "ATTEMPERATOR", Points = [
                [541f, 72f], [587f, 72f], [587f, 110f], [541f, 110f],
            ]}
        ]
    };

    // BOILER_ACUO4 - View: Economizer-less + Rotary Washer
    public static AreaCollection Areas_BoilerAcuo4 = new AreaCollection
    {
        Areas = [
            new Area { Id = "FLAME", Points = [
                [315f, 420f], [495f, 420f], [495f, 650f], [315f, 669f],
            ]},
            new Area { Id = "WALLS", Points = [
                [315f, 200f], [495f, 155f], [495f, 420f], [315f, 420f],
            ]},
            new Area { Id = "SUPERHEATER1", Points = [
                [543f, 150f], [563f, 150f], [563f, 330f], [543f, 330f],
            ]},
            new Area { Id = "EVAPORATOR", Points = [
                [590f, 155f], [672f, 155f], [672f, 505f], [590f, 505f],
            ]},
            new Area { Id = "STACK", Points = [
                [1040f, 75f], [1145f, 75f], [1145f, 540f], [1040f, 540f],
            ]},
            new Area { Id = "DEMISTER", Points = [
                [603f, 80f], [661f, 80f], [661f, 120f], [603f, 120f],
            ]},
            new Area { Id = "PLANT", Points = [
                [405f, 15f], [450f, 15f], [450f, 60f], [405f, 60f],
            ]},
            new Area { Id = "PURGE_VALVE", Points = [
                [753f, 600f], [815f, 600f], [815f, 710f], [753f, 710f],
            ]},
            new Area { Id = "FEEDWATER_VALVE", Points = [
                [865f, 15f], [925f, 15f], [925f, 130f], [865f, 130f],
            ]},
            new Area { Id = "BURNER", Points = [
                [80f, 320f], [280f, 320f], [280f, 605f], [80f, 605f],
            ]},
            new Area { Id = "FEEDWATER", Points = [
                [918f, 135f], [963f, 135f], [963f, 179f], [918f, 179f],
            ]},
            new Area { Id = "PURGE", Points = [
                [792f, 783f], [837f, 783f], [837f, 823f], [792f, 823f],
            ]},
            new Area { Id = "LOGO", Points = [
                [923f, 592f], [997f, 592f], [997f, 667f], [923f, 667f],
            ]},
            new Area { Id = "SAFETYVALVE1", Points = [
                [668f, 10f], [710f, 10f], [710f, 80f], [668f, 80f],
            ]},
            new Area { Id = "SAFETYVALVE2", Points = [
                [457f, 60f], [499f, 60f], [499f, 130f], [457f, 130f],
            ]},
            new Area { Id = "SUPERHEATER2", Points = [
                [565f, 150f], [585f, 150f], [585f, 330f], [565f, 330f],
            ]},
            new Area { Id = "ATTEMPERATOR", Points = [
                [541f, 72f], [587f, 72f], [587f, 110f], [541f, 110f],
            ]}
        ]
    };

    // BOILER_ACUO5 - View: Economizer-less + Rotary Washer + Horizontal Superheater
    public static AreaCollection Areas_BoilerAcuo5 = new AreaCollection
    {
        Areas = [
            new Area { Id = "FLAME", Points = [
                [315f, 420f], [495f, 420f], [495f, 650f], [315f, 669f],
            ]},
            new Area { Id = "WALLS", Points = [
                [315f, 200f], [495f, 155f], [495f, 420f], [315f, 420f],
            ]},
            new Area { Id = "SUPERHEATER1", Points = [
                [543f, 150f], [563f, 150f], [563f, 330f], [543f, 330f],
            ]},
            new Area { Id = "EVAPORATOR", Points = [
                [590f, 155f], [672f, 155f], [672f, 505f], [590f, 505f],
            ]},
            new Area { Id = "STACK", Points = [
                [1040f, 75f], [1145f, 75f], [1145f, 540f], [1040f, 540f],
            ]},
            new Area { Id = "DEMISTER", Points = [
                [603f, 80f], [661f, 80f], [661f, 120f], [603f, 120f],
            ]},
            new Area { Id = "PLANT", Points = [
                [405f, 15f], [450f, 15f], [450f, 60f], [405f, 60f],
            ]},
            new Area { Id = "PURGE_VALVE", Points = [
                [753f, 600f], [815f, 600f], [815f, 710f], [753f, 710f],
            ]},
            new Area { Id = "FEEDWATER_VALVE", Points = [
                [865f, 15f], [925f, 15f], [925f, 130f], [865f, 130f],
            ]},
            new Area { Id = "BURNER", Points = [
                [80f, 320f], [280f, 320f], [280f, 605f], [80f, 605f],
            ]},
            new Area { Id = "FEEDWATER", Points = [
                [918f, 135f], [963f, 135f], [963f, 179f], [918f, 179f],
            ]},
            new Area { Id = "PURGE", Points = [
                [792f, 783f], [837f, 783f], [837f, 823f], [792f, 823f],
            ]},
            new Area { Id = "LOGO", Points = [
                [923f, 592f], [997f, 592f], [997f, 667f], [923f, 667f],
            ]},
            new Area { Id = "SAFETYVALVE1", Points = [
                [668f, 10f], [710f, 10f], [710f, 80f], [668f, 80f],
            ]},
            new Area { Id = "SAFETYVALVE2", Points = [
                [457f, 60f], [499f, 60f], [499f, 130f], [457f, 130f],
            ]},
            new Area { Id = "SUPERHEATER2", Points = [
                [565f, 150f], [585f, 150f], [585f, 330f], [565f, 330f],
            ]},
            new Area { Id = "ATTEMPERATOR", Points = [
                [541f, 72f], [587f, 72f], [587f, 110f], [541f, 110f],
            ]}
        ]
    };

    // BOILER_HUMO1 - View: Smoke Flow
    public static AreaCollection Areas_BoilerHumo1 = new AreaCollection
    {
        Areas = []
    };
}
