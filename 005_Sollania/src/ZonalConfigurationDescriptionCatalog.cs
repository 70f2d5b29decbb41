/*
 * Turns a dotted configuration path into a one-sentence English description for the editor.
 * Describe first looks the full path up in ExactDescriptions. Otherwise it takes the last path
 * segment, strips one unit suffix with RemoveUnitSuffix, splits it into words with Humanize, and
 * gets a phrase for the path's first section from Context. A chain of name tests then picks a
 * sentence template, and the first test that matches returns. A name that matches no test falls
 * through to a generic "Value of … used by …" sentence.
 */
namespace Sollania;

internal static class ZonalConfigurationDescriptionCatalog
{
    public static string Describe(string path)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(path);
        // Exact entries win over every pattern below, and the lookup needs the complete dotted
        // path with the same case.
        if (ExactDescriptions.TryGetValue(path, out var exact)) return exact;

        // LastIndexOf gives -1 for a path without a dot, so raw becomes the whole path. Context,
        // however, slices before the first dot, so a path needs at least one dot to be described.
        // Example: "SteamWaterSystem.InitialPressureKpaAbsolute" gives raw
        // "InitialPressureKpaAbsolute".
        string raw = path[(path.LastIndexOf('.') + 1)..];
        // subject keeps raw's capitalization: "WallConductanceKwPerKelvin" loses "KwPerKelvin" and
        // becomes "Wall Conductance".
        string subject = Humanize(RemoveUnitSuffix(raw));
        string context = Context(path);

        // Tests run top to bottom and the first hit returns, so specific names must come before
        // loose ones such as Area, Fraction and Gain. Here the last eight characters of subject
        // are the space plus "Enabled": "TdsPidEnabled" humanizes to "Tds Pid Enabled", and the
        // sentence names "Tds Pid".
        if (raw.EndsWith("Enabled", StringComparison.Ordinal)) return $"Enables or disables {subject[..^8].Trim()} in {context}.";
        // "Initial", "Maximum" and "Minimum" are seven characters each, so raw[7..] drops the
        // prefix before the rest is cleaned. Under SteamWaterSystem, "InitialPressureKpaAbsolute"
        // reads "Initial value of Pressure when resetting the steam-water inventory."
        if (raw.StartsWith("Initial", StringComparison.Ordinal)) return $"Initial value of {Humanize(RemoveUnitSuffix(raw[7..]))} when resetting {context}.";
        if (raw.StartsWith("Maximum", StringComparison.Ordinal)) return $"Maximum {Humanize(RemoveUnitSuffix(raw[7..]))} limit applied in {context}.";
        if (raw.StartsWith("Minimum", StringComparison.Ordinal)) return $"Minimum {Humanize(RemoveUnitSuffix(raw[7..]))} limit applied in {context}.";
        if (raw.Contains("TimeConstant", StringComparison.Ordinal)) return $"Time constant that determines the response speed of {context}.";
        if (raw.Contains("HeatCapacity", StringComparison.Ordinal)) return $"Effective heat capacity that sets the inertia of {context}.";
        // For example, FurnaceZone.WallConductanceKwPerKelvin ends here as "Effective thermal
        // conductance used for heat transfer in the radiant furnace zone."
        if (raw.Contains("Conductance", StringComparison.Ordinal)) return $"Effective thermal conductance used for heat transfer in {context}.";
        if (raw.Contains("RadiativeExchangeArea", StringComparison.Ordinal)) return $"Effective area used for radiative exchange in {context}.";
        // The named controller gains are tested ahead of the generic Gain test near the end, which
        // would otherwise catch them with a different sentence.
        if (raw.Contains("ProportionalGain", StringComparison.Ordinal)) return $"Proportional gain of the {context} controller.";
        if (raw.Contains("IntegralGain", StringComparison.Ordinal)) return $"Integral gain of the {context} controller.";
        if (raw.Contains("DerivativeGain", StringComparison.Ordinal)) return $"Derivative gain of the {context} controller.";
        if (raw.Contains("AntiWindupGain", StringComparison.Ordinal)) return $"Anti-windup gain that limits integral accumulation in the {context} controller.";
        if (raw.Contains("Slew", StringComparison.Ordinal)) return $"Maximum rate of change of the {context} actuator.";
        // Only the spaced word " Setpoint" is removed from subject. "DrumLevelSetpointMillimetres"
        // loses "Millimetres", humanizes to "Drum Level Setpoint" and yields "Drum Level setpoint
        // used by …".
        if (raw.Contains("Setpoint", StringComparison.Ordinal)) return $"{subject.Replace(" Setpoint", string.Empty, StringComparison.Ordinal)} setpoint used by {context}.";
        if (raw.Contains("Deadband", StringComparison.Ordinal)) return $"Deadband of {context}, within which no correction is required.";
        if (raw.Contains("Tolerance", StringComparison.Ordinal)) return $"Convergence or acceptance tolerance for {context}: {subject}.";
        if (raw.Contains("Iterations", StringComparison.Ordinal)) return $"Maximum number of iterations allowed for {context}.";
        if (raw.Contains("MaximumInternalSubsteps", StringComparison.Ordinal)) return "Maximum number of internal subdivisions allowed to complete a stable step.";
        // Area is tested after RadiativeExchangeArea, so that name keeps its own sentence. Any
        // other name containing Area appends the humanized subject.
        if (raw.Contains("Area", StringComparison.Ordinal)) return $"Effective area used by the {context} model: {subject}.";
        if (raw.Contains("Pressure", StringComparison.Ordinal)) return $"Pressure configured for {context}: {subject}.";
        if (raw.Contains("Temperature", StringComparison.Ordinal)) return $"Temperature configured for {context}: {subject}.";
        if (raw.Contains("MassFlow", StringComparison.Ordinal)) return $"Mass flow configured for {context}: {subject}.";
        // The test reads raw, so it still matches after the Fraction unit suffix has been stripped
        // from subject. For "CarbonMassFractionAsReceived" no suffix matches, subject is "Carbon
        // Mass Fraction As Received", and the replacement leaves "Carbon".
        if (raw.Contains("MassFraction", StringComparison.Ordinal)) return $"As-received mass fraction of {subject.Replace(" Mass Fraction As Received", string.Empty, StringComparison.Ordinal)} in {context}.";
        if (raw.Contains("Volume", StringComparison.Ordinal)) return $"Physical volume represented by the {context} model.";
        if (raw.Contains("DischargeCoefficient", StringComparison.Ordinal)) return $"Discharge coefficient used to calculate flow through {context}.";
        if (raw.Contains("HeatCapacityRatio", StringComparison.Ordinal)) return $"Specific-heat ratio used for compressible flow in {context}.";
        if (raw.Contains("ExcessAirRatio", StringComparison.Ordinal)) return $"Actual-to-stoichiometric air ratio used by {context}.";
        if (raw.Contains("Oxygen", StringComparison.Ordinal)) return $"Oxygen content configured for {context}: {subject}.";
        if (raw.Contains("Nitrogen", StringComparison.Ordinal)) return $"Nitrogen content configured for {context}: {subject}.";
        if (raw.Contains("Quality", StringComparison.Ordinal)) return $"Vapor fraction used by {context}: {subject}.";
        // The catch-alls for Fraction, Gain and Range sit last, so the named quantities above take
        // precedence over them.
        if (raw.Contains("Fraction", StringComparison.Ordinal)) return $"Dimensionless fraction used by {context}: {subject}.";
        if (raw.Contains("Gain", StringComparison.Ordinal)) return $"Gain applied by the {context} model: {subject}.";
        if (raw.Contains("Range", StringComparison.Ordinal)) return $"Operating range configured for {context}: {subject}.";
        // This is the fallback when no keyword matches. For example, "Stack.HeightMetres" strips
        // "Metres" and gives "Value of Height used by the stack."
        return $"Value of {subject} used by {context}.";
    }

    /// <summary>
    /// The section is the text before the first dot. Combustion paths are split further by whether
    /// BaseFuel or AssistFuel appears anywhere in the path, with base fuel checked first. A section
    /// without an entry is humanized, so "LocalFeedwater" becomes "Local Feedwater".
    /// </summary>
    private static string Context(string path)
    {
        string section = path[..path.IndexOf('.')];
        return section switch
        {
            "Operational" => "the operational logic",
            "Combustion" => path.Contains("BaseFuel", StringComparison.Ordinal) ? "the base fuel" : path.Contains("AssistFuel", StringComparison.Ordinal) ? "the assist fuel" : "combustion",
            "FurnaceZone" => "the radiant furnace zone",
            "ConvectivePass" => "the convective pass",
            "Superheater" => "the superheater",
            "SteamWaterSystem" => "the steam-water inventory",
            "SteamSeparation" => "the steam separator and carryover model",
            "DrumLevelDynamics" => "the drum-level dynamics",
            "SteamOutletSystem" => "the steam outlet system",
            "AuxiliaryEquipment" => "the auxiliary equipment",
            "ControlDynamics" => "the control dynamics",
            "Instrumentation" => "the instrumentation and presentation",
            "FlueGasMeasurement" => "the flue-gas measurement and trim",
            "HeatRecovery" => "the heat-recovery train",
            "Stack" => "the stack",
            "Environment" => "the ambient condition",
            "Numerics" => "the numerical solver",
            _ => Humanize(section),
        };
    }

    private static string RemoveUnitSuffix(string value)
    {
        // Only the first matching suffix in array order is removed, and only once, so compound
        // suffixes have to precede their shorter tails. "MassFlowKgPerSecond" matches
        // "KgPerSecond" before "PerSecond" and becomes "MassFlow". Matching is ordinal, so
        // "Millimetres" is not treated as ending in "Metres".
        string[] suffixes = ["KpaPerKgPerSecondSquared", "KgPerCubicMetre", "KgPerSecond", "KjPerKilogram", "KjPerKelvin", "KwPerKelvin", "KpaAbsolute", "BarGauge", "CubicMetres", "SquareMetres", "MetresPerSecond", "Millimetres", "PerSecond", "Seconds", "Kelvin", "Kilograms", "Fraction", "Ppm", "Metres", "Kw", "Kj"];
        string? suffix = suffixes.FirstOrDefault(item => value.EndsWith(item, StringComparison.Ordinal));
        return suffix is null ? value : value[..^suffix.Length];
    }

    /// <summary>
    /// A space goes before each uppercase letter whose preceding character is not uppercase. Digits
    /// and lowercase letters therefore break words, but runs of capitals stay together:
    /// "Evaporator2Conductance" becomes "Evaporator2 Conductance", while "PSVMode" stays "PSVMode".
    /// Letter case is never changed.
    /// </summary>
    private static string Humanize(string value) => string.Concat(value.Select((character, index) => index > 0 && char.IsUpper(character) && !char.IsUpper(value[index - 1]) ? $" {character}" : character.ToString()));

    /// <summary>
    /// Full-path overrides, consulted before any pattern rule. Entries use indexer assignment, so a
    /// repeated key would overwrite the earlier sentence instead of throwing.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, string> ExactDescriptions = new Dictionary<string, string>(StringComparer.Ordinal)
    {
        ["Operational.Information.CustomerName"] = "Customer name displayed in the plant identification.",
        ["Operational.Information.BoilerId"] = "Boiler identifier displayed and persisted with the configuration.",
        ["Operational.Information.CreationDate"] = "Documentation date associated with the plant configuration.",
        ["Operational.BaseFuel.Kind"] = "Base-fuel type used by the operational logic and its presentation.",
        ["Operational.AssistFuel.Kind"] = "Assist-fuel type used by the operational logic and its presentation.",
        ["Operational.BaseFuel.DisplayFlowUnit"] = "Volumetric or mass unit used to display the base-fuel flow.",
        ["Operational.AssistFuel.DisplayFlowUnit"] = "Volumetric or mass unit used to display the assist-fuel flow.",
        ["Operational.BaseFuel.DisplayDensityKgPerCubicMetre"] = "Density used to convert and display the base-fuel flow.",
        ["Operational.AssistFuel.DisplayDensityKgPerCubicMetre"] = "Density used to convert and display the assist-fuel flow.",
        ["Operational.StartupControls.CoFiringEnabled"] = "Enables simultaneous operation with base and assist fuels.",
        ["Operational.StartupControls.TdsPidEnabled"] = "Enables PID control of dissolved solids and blowdown.",
        ["LocalFeedwater.ReturnTemperatureKelvin"] = "Hot return water temperature before mixing. The economizer inlet temperature is a calculated result.",
        ["LocalFeedwater.MakeupTemperatureKelvin"] = "New cold water temperature before mixing, independent of combustion-air ambient temperature.",
        ["LocalFeedwater.ReturnMassFraction"] = "Return fraction of total pump supply; new water fraction is 1 minus this value.",
        ["LocalFeedwater.SupplyPressureKpaAbsolute"] = "Static supply pressure at pump elevation; suction pressure additionally includes suction losses. Active streams must remain liquid.",
        ["LocalFeedwater.MakeupSolidsPpm"] = "Dissolved solids in new local water, before dilution by return water.",
        ["LocalFeedwater.ReturnSolidsPpm"] = "Dissolved solids in local process return; zero represents clean condensate.",
        ["Operational.Tds.InitialDrumSolidsPpm"] = "Initial drum liquid concentration, independent of the tank and feed.",
        ["Operational.Tds.IntermittentBlowdownEnabled"] = "Enables intermittent blowdown mode to control dissolved solids.",
        ["Combustion.BaseFuel.MinimumStableFlowFraction"] = "Minimum stable fraction of the maximum base-fuel flow; below it, the fuel is considered off.",
        ["Combustion.AssistFuel.MinimumStableFlowFraction"] = "Minimum stable fraction of the maximum assist-fuel flow; below it, the fuel is considered off.",
        ["Numerics.InactiveHotGasMassFlowKgPerSecond"] = "Mass-flow threshold below which the hot-gas train is considered inactive.",
        ["ConvectivePass.Evaporator2ConductanceKwPerKelvin"] = "Effective thermal conductance from the gas stream to the Evaporator 2 tube metal.",
        ["ConvectivePass.Evaporator2MinimumApproachKelvin"] = "Minimum difference between the gas outlet temperature and the Evaporator 2 tube metal temperature.",
        ["ConvectivePass.Evaporator2MetalHeatCapacityKjPerKelvin"] = "Effective heat capacity that sets the inertia of the Evaporator 2 tube metal.",
        ["ConvectivePass.Evaporator2MetalToWaterConductanceKwPerKelvin"] = "Effective thermal conductance from the Evaporator 2 metal to the shared steam-water inventory.",
        ["SteamWaterSystem.DrumMetalHeatCapacityKjPerKelvin"] = "Effective heat capacity of the lumped drum-metal node.",
        ["SteamWaterSystem.InventoryToDrumMetalConductanceKwPerKelvin"] = "Signed conductance between the steam-water inventory and the drum-metal node.",
        ["SteamWaterSystem.DrumMetalEnvironmentLossConductanceKwPerKelvin"] = "Signed conductance between the drum-metal node and the environment.",
        ["SteamOutletSystem.ProcessValve.Characteristic"] = "Opening curve that relates travel to the process valve's effective area.",
        ["SteamOutletSystem.DrumSafetyValve.Characteristic"] = "Opening curve of the independent PSV connected directly to the drum.",
        ["SteamOutletSystem.DrumSafetyValve.Mode"] = "Actuation law of the independent PSV connected directly to the drum.",
        ["SteamOutletSystem.SuperheaterSafetyValve.Characteristic"] = "Opening curve of the second PSV located at the superheater outlet.",
        ["SteamOutletSystem.SuperheaterSafetyValve.Mode"] = "Actuation law of the second PSV located at the superheater outlet.",
        ["HeatRecovery.SeriesOrder"] = "Physical order in which the economizer and air preheater receive the gas stream.",
        ["HeatRecovery.EconomizerEnabled"] = "Includes or excludes the economizer from the heat-recovery train.",
        ["HeatRecovery.AirPreheaterEnabled"] = "Includes or excludes the air preheater from the heat-recovery train.",
        ["Operational.Alarms.LowTemperatureAlarmKelvin"] = "Low-temperature warning threshold for economizer, air-preheater, and stack gas outlets. Active from cold-and-dark; clears automatically using TemperatureAlarmHysteresisKelvin.",
        ["DrumLevelDynamics.ColdAndDarkLevelOffsetMillimetres"] = "True cold-and-dark level offset from the normal operating level; it preserves the configured mass and allows thermal expansion to raise the level.",
    };
}
