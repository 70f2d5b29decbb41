using System.Collections.Immutable;

namespace Sollania.Engine.Validation;

/// <summary>
/// Checks the operating settings installed in the plant model and returns one "Path: message" line
/// per finding; an empty result means the settings can be applied.
/// </summary>
public static class EngineConfigurationValidator
{
    public static ImmutableArray<string> Validate(Configuration? configuration)
    {
        if (configuration is null)
            return [$"{nameof(Configuration)}: the configuration is required."];

        var sections = new (string Name, object? Value)[]
        {
            (nameof(configuration.Atmosphere), configuration.Atmosphere), (nameof(configuration.Boiler), configuration.Boiler),
            (nameof(configuration.Burner), configuration.Burner), (nameof(configuration.PidControl), configuration.PidControl),
            (nameof(configuration.Fuel), configuration.Fuel), (nameof(configuration.FuelAssist), configuration.FuelAssist),
            (nameof(configuration.WaterFeed), configuration.WaterFeed), (nameof(configuration.Dome), configuration.Dome),
            (nameof(configuration.Tds), configuration.Tds), (nameof(configuration.ActivitySim), configuration.ActivitySim),
            (nameof(configuration.General), configuration.General), (nameof(configuration.Information), configuration.Information),
        };
        // The settings are projected from a zonal configuration that ZonalConfigurationValidator
        // checks value by value, so only a missing section is reported here.
        return [.. sections.Where(section => section.Value is null).Select(section => $"{section.Name}: the section is required.")];
    }
}
