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
        var errors = ImmutableArray.CreateBuilder<string>();
        if (configuration is null)
        {
            errors.Add($"{nameof(Configuration)}: the configuration is required.");
            return errors.ToImmutable();
        }

        var sections = new (string Name, object? Value)[]
        {
            (nameof(configuration.Atmosphere), configuration.Atmosphere), (nameof(configuration.Boiler), configuration.Boiler),
            (nameof(configuration.Burner), configuration.Burner), (nameof(configuration.PidControl), configuration.PidControl),
            (nameof(configuration.Fuel), configuration.Fuel), (nameof(configuration.FuelAssist), configuration.FuelAssist),
            (nameof(configuration.WaterFeed), configuration.WaterFeed), (nameof(configuration.Dome), configuration.Dome),
            (nameof(configuration.Tds), configuration.Tds), (nameof(configuration.ActivitySim), configuration.ActivitySim),
            (nameof(configuration.General), configuration.General), (nameof(configuration.Information), configuration.Information),
        };
        // Every numeric setting must be finite; a missing section stops the relational checks.
        foreach (var (name, value) in sections)
        {
            if (value is null) { errors.Add($"{name}: the section is required."); continue; }
            foreach (var property in value.GetType().GetProperties())
                if (property.PropertyType == typeof(double) && !double.IsFinite((double)property.GetValue(value)!))
                    errors.Add($"{name}.{property.Name}: the value must be finite.");
        }
        if (errors.Count > 0)
            return errors.ToImmutable();

        void Require(bool condition, string path, string message)
        {
            if (!condition) errors.Add($"{path}: {message}");
        }
        Require(configuration.Atmosphere.Pressure > 0, "Atmosphere.Pressure", "must be greater than zero.");
        var boiler = configuration.Boiler;
        Require(boiler.ReservoirVolume > 0, "Boiler.ReservoirVolume", "must be greater than zero.");
        Require(boiler.WaterMass > 0, "Boiler.WaterMass", "must be greater than zero.");
        Require(boiler.MaxPressure > 0, "Boiler.MaxPressure", "must be greater than zero.");
        Require(boiler.MaxSteamFlow >= 0 && boiler.MaxWaterFeed >= 0 && boiler.MaxWaterPurge >= 0, "Boiler", "flow limits must not be negative.");
        foreach (var (name, fuel) in new[] { (nameof(configuration.Fuel), configuration.Fuel), (nameof(configuration.FuelAssist), configuration.FuelAssist) })
        {
            Require(Enum.IsDefined(fuel.Kind) && Enum.IsDefined(fuel.FuelFlowUnit), name, "fuel kind and flow unit must be defined.");
            Require(fuel.Density > 0, name + ".Density", "must be greater than zero.");
            Require(fuel.Moisture_wb is >= 0 and < 1, name + ".Moisture_wb", "must be in [0, 1).");
        }
        // The dome level divides by its area and relaxes with its time constant.
        Require(configuration.Dome.Volume > 0 && configuration.Dome.Area > 0, "Dome", "volume and area must be greater than zero.");
        Require(configuration.Dome.TauFalse > 0, "Dome.TauFalse", "must be greater than zero.");
        Require(configuration.Tds.ValveTau > 0, "Tds.ValveTau", "must be greater than zero.");
        Require(configuration.Tds.Band >= 0 && configuration.Tds.IntermBdownTime >= 0, "Tds", "band and blowdown time must not be negative.");
        // The scenarios clamp their target into [minimum, maximum], which throws when the range is
        // reversed, and draw segment lengths between the two durations.
        var activity = configuration.ActivitySim;
        Require(activity.ConsumptionMinVal <= activity.ConsumptionMaxVal, "ActivitySim.ConsumptionMinVal", "must not exceed ConsumptionMaxVal.");
        Require(activity.MoistureMinVal <= activity.MoistureMaxVal, "ActivitySim.MoistureMinVal", "must not exceed MoistureMaxVal.");
        Require(activity.ConsumptionMinSeg > 0 && activity.ConsumptionMinSeg <= activity.ConsumptionMaxSeg, "ActivitySim.ConsumptionMinSeg", "must be positive and not exceed ConsumptionMaxSeg.");
        Require(activity.MoistureMinSeg > 0 && activity.MoistureMinSeg <= activity.MoistureMaxSeg, "ActivitySim.MoistureMinSeg", "must be positive and not exceed MoistureMaxSeg.");
        var general = configuration.General;
        Require(general.PressureAlarmMin <= general.PressureAlarmMax, "General.PressureAlarmMin", "must not exceed PressureAlarmMax.");
        Require(general.WaterLevelAlarmMin <= general.WaterLevelAlarmMax, "General.WaterLevelAlarmMin", "must not exceed WaterLevelAlarmMax.");
        Require(general.PressGauDisplayMin < general.PressGauDisplayMax, "General.PressGauDisplayMin", "must be below PressGauDisplayMax.");
        Require(general.PressGauMajorTicks > 0 && general.PressGauMinorTicks >= 0, "General.PressGauMajorTicks", "tick counts must be positive.");
        return errors.ToImmutable();
    }
}
