/*
 * Builds a catalog of plant configuration sections once, using reflection over the public
 * properties of ZonalPlantConfiguration that have a hand-written description entry. Each section's
 * type is flattened into dotted leaf paths, and each path's metadata comes from its
 * ZonalConfigurationFieldAttribute. The public methods project this cached table into a full
 * catalog, a lighter index or a single section descriptor, or read a section's current values from
 * a configuration instance. Lookups ignore case and trim the input, and they report the declared
 * property name as the canonical name. Static fields initialize in textual order, so
 * ExactPropertyDescriptions must stay above Sections, which in turn must stay above SectionNames.
 */
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Sollania.Contracts.Thermal;
using Sollania.Contracts.Zonal;

namespace Sollania.Mcp;

/// <summary>
/// Introspectable catalog of the finite zonal-plant configuration sections.
/// Paths are addressed against <see cref="ZonalPlantConfiguration"/>.
/// </summary>
public static class SimulationConfigurationRegistry
{
    /// <summary>
    /// The same string is copied into the index and into every section descriptor.
    /// </summary>
    public const string ReplacementAvailability = "AnyStateForHotMutable;StoppedOrReadyForResetRequired";

    /// <summary>
    /// Keys are full dotted leaf paths and are matched case-sensitively. A matching entry replaces
    /// the humanized property name as the description. This table is read while Sections is being
    /// built, so it must be declared before Sections.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, string> ExactPropertyDescriptions = new Dictionary<string, string>(StringComparer.Ordinal)
    {
        ["Evaporator2ConductanceKwPerKelvin"] = "Effective gas-to-metal conductance for the second evaporator tube bank.",
        ["Evaporator2MinimumApproachKelvin"] = "Minimum terminal temperature approach between outlet gas and second evaporator metal.",
        ["Evaporator2MetalHeatCapacityKjPerKelvin"] = "Effective thermal capacity of the second evaporator tube-metal node.",
        ["Evaporator2MetalToWaterConductanceKwPerKelvin"] = "Effective conductance from second evaporator tube metal to the shared steam-water inventory.",
        ["PrimarySuperheater.GasToMetalConductanceKwPerKelvin"] = "Assumed effective gas-to-metal conductance of the primary superheater bank.",
        ["PrimarySuperheater.MetalToSteamConductanceKwPerKelvin"] = "Assumed effective metal-to-steam conductance of the primary superheater bank.",
        ["PrimarySuperheater.MetalHeatCapacityKjPerKelvin"] = "Assumed effective thermal capacity of the primary superheater metal node.",
        ["FinalSuperheater.GasToMetalConductanceKwPerKelvin"] = "Assumed effective gas-to-metal conductance of the final superheater bank.",
        ["FinalSuperheater.MetalToSteamConductanceKwPerKelvin"] = "Assumed effective metal-to-steam conductance of the final superheater bank.",
        ["FinalSuperheater.MetalHeatCapacityKjPerKelvin"] = "Assumed effective thermal capacity of the final superheater metal node."
    };

    /// <summary>
    /// Built once when the type initializes. ToDictionary would throw if two section names differed
    /// only in case, and that would make every member of this class unusable.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, SectionDefinition> Sections = CreateSections()
        .ToDictionary(static section => section.Name, StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Relies on Sections already being initialized, which is why it is declared after Sections.
    /// </summary>
    public static IReadOnlyList<string> SectionNames { get; } = Sections.Values
        .Select(static section => section.Name)
        .ToArray();

    /// <summary>
    /// Creates a new descriptor for each section on every call. PropertyCount is the total number
    /// of flattened leaf properties across all sections.
    /// </summary>
    public static ConfigurationSectionCatalog GetCatalog() => new()
    {
        SectionCount = Sections.Count,
        PropertyCount = Sections.Values.Sum(static section => section.Properties.Count),
        Sections = Sections.Values.Select(CreateDescriptor).ToArray()
    };

    /// <summary>
    /// Unlike GetCatalog, this returns only per-section names, descriptions and counts, and leaves
    /// out the property lists.
    /// </summary>
    public static ConfigurationSectionIndex GetIndex() => new()
    {
        SectionCount = Sections.Count,
        PropertyCount = Sections.Values.Sum(static section => section.Properties.Count),
        ReplacementAllowedWhen = ReplacementAvailability,
        Sections = Sections.Values
            .Select(static section => new ConfigurationSectionSummary
            {
                Name = section.Name,
                Description = section.Description,
                PropertyCount = section.Properties.Count
            })
            .ToArray()
    };

    /// <summary>
    /// If the section is unknown, the result carries an error message and the list of valid section
    /// names instead of a descriptor.
    /// </summary>
    public static ConfigurationSectionMetadataResult GetSectionMetadata(string section)
    {
        var descriptor = GetSectionDescriptor(section);
        return descriptor is null
            ? new ConfigurationSectionMetadataResult
            {
                Error = $"Unknown zonal configuration section '{section}'.",
                AvailableSections = SectionNames
            }
            : new ConfigurationSectionMetadataResult { Section = descriptor };
    }

    public static ConfigurationSectionDescriptor? GetSectionDescriptor(string section)
    {
        // A null or blank name returns null. Other names are trimmed and matched without regard to
        // case, so " airgas " resolves to AirGas.
        return !string.IsNullOrWhiteSpace(section) && Sections.TryGetValue(section.Trim(), out var definition) ? CreateDescriptor(definition) : null;
    }

    /// <summary>
    /// Unlike GetSectionDescriptor, a blank name or "All" succeeds and returns the whole
    /// configuration object. For a known section, values is whatever that section property's getter
    /// returns on the given instance.
    /// </summary>
    public static bool TryGetSection(ZonalPlantConfiguration configuration, string section,
        out object values, out string canonicalSection)
    {
        ArgumentNullException.ThrowIfNull(configuration);
        if (string.IsNullOrWhiteSpace(section) || section.Equals("All", StringComparison.OrdinalIgnoreCase))
        {
            values = configuration;
            canonicalSection = "All";
            return true;
        }

        if (!Sections.TryGetValue(section.Trim(), out var definition))
        {
            // The null-forgiving operator satisfies the non-nullable out parameter, so callers
            // must check the return value before using values.
            values = null!;
            canonicalSection = string.Empty;
            return false;
        }

        values = definition.RootProperty.GetValue(configuration)!;
        canonicalSection = definition.Name;
        return true;
    }

    /// <summary>
    /// The descriptions map decides which configuration properties become sections. A property with
    /// no entry is excluded, and an entry that matches no property is dropped, because the filter
    /// runs over the properties.
    /// </summary>
    private static IReadOnlyList<SectionDefinition> CreateSections()
    {
        // Keys are written with nameof, so renaming a configuration property without updating this
        // map fails at compile time.
        var descriptions = new Dictionary<string, (string Description, string Purpose)>(StringComparer.Ordinal)
        {
            [nameof(ZonalPlantConfiguration.AirGas)] = (
                "Air/gas network and four actuator loops.",
                "Explicit assumed aerodynamic curves, losses, pressure targets, rates and fuel/air cross limits. Reset required."),
            [nameof(ZonalPlantConfiguration.Operational)] = (
                "Operational controls, PID, TDS, alarms, scenarios and plant identification.",
                "Defines operator-facing behavior and all live-mutable operational parameters."),
            [nameof(ZonalPlantConfiguration.Combustion)] = (
                "Combustion sources, fuel compositions and air.",
                "Defines chemical power and complete-oxidation air demand."),
            [nameof(ZonalPlantConfiguration.FurnaceZone)] = (
                "Radiant furnace zone and first evaporator section.",
                "Defines waterwall absorption, metal buffering and furnace-envelope losses."),
            [nameof(ZonalPlantConfiguration.ConvectivePass)] = (
                "Convective gas zone, second evaporator tube metal and envelope.",
                "Defines gas-to-metal transfer, metal-to-water transfer, tube-metal storage and convective-envelope storage."),
            [nameof(ZonalPlantConfiguration.SuperheaterTrain)] = (
                "Productive primary and final superheater-bank configuration.",
                "Defines the productive countercurrent train with separate gas-to-metal, metal-to-steam, metal-storage and protection limits."),
            [nameof(ZonalPlantConfiguration.SteamWaterSystem)] = (
                "Shared drum inventory and evaporation sink.",
                "Defines the single pressure, inventory and steam-delivery authority."),
            [nameof(ZonalPlantConfiguration.SteamSeparation)] = (
                "Souders-Brown demister and dynamic liquid carryover.",
                "Defines Area, K, Alpha, exponent, carryover time constant and inlet wetness."),
            [nameof(ZonalPlantConfiguration.DrumLevelDynamics)] = (
                "True and indicated drum-level dynamics.",
                "Defines shrink/swell forcing, false level and FSH thresholds."),
            [nameof(ZonalPlantConfiguration.SteamOutletSystem)] = (
                "Process valve, rigid header, factory line and two independently configured safety valves.",
                "Defines the steam outlet contracts, the drum PSV and the planned superheater-outlet PSV."),
            [nameof(ZonalPlantConfiguration.Attemperator)] = (
                "Interstage spray attemperator.",
                "AssumedEngineeringDesign: equilibrium complete evaporation, outlet superheat margin and admitted-water limits. Reset required."),
            [nameof(ZonalPlantConfiguration.LocalFeedwater)] = (
                "Local process water mixture.",
                "External supply temperatures, return mass fraction, static pressure and solids. Ignored during remote operation. Reset required."),
            [nameof(ZonalPlantConfiguration.FeedwaterTank)] = (
                "Finite atmospheric feedwater tank and treated makeup.",
                "Conservative mass, enthalpy and solids inventory, return quality, level control and pump NPSH. Reset required."),
            [nameof(ZonalPlantConfiguration.FeedwaterPumping)] = (
                "Feedwater pump and hydraulic circuit.",
                "AssumedEngineeringDesign: fixed-speed quadratic curve, liquid supply, circuit losses and electrical energy. Reset required; not manufacturer-qualified."),
            [nameof(ZonalPlantConfiguration.AuxiliaryEquipment)] = (
                "Blowdown capacity.",
                "Defines configurable equipment capacities without imposing hidden functional limits."),
            [nameof(ZonalPlantConfiguration.ControlDynamics)] = (
                "Operational setpoint tracking dynamics.",
                "Defines live controller target smoothing."),
            [nameof(ZonalPlantConfiguration.Instrumentation)] = (
                "Instrument ranges for pressure, flow, temperature and quality.",
                "Defines presentation ranges independently of physical equipment limits."),
            [nameof(ZonalPlantConfiguration.FlueGasMeasurement)] = (
                "Dry O2/CO2 analyzer, flow normalization and oxygen trim.",
                "Defines analyzer dynamics, setpoints and coupled-air trim authority."),
            [nameof(ZonalPlantConfiguration.HeatRecovery)] = (
                "Serial economizer and air-preheater train.",
                "Defines enabled stages, execution order, cold-side transfer and line storage."),
            [nameof(ZonalPlantConfiguration.Stack)] = (
                "Stack shell, environmental loss and exhaust floor.",
                "Defines the final gas-side storage, loss and exhaust boundary."),
            [nameof(ZonalPlantConfiguration.Environment)] = (
                "Ambient thermal and absolute-pressure reference.",
                "Defines common external boundary conditions in solver units."),
            [nameof(ZonalPlantConfiguration.Numerics)] = (
                "Fixed-step, convergence and balance tolerances.",
                "Defines numerical gates without altering the physical topology.")
        };
        return typeof(ZonalPlantConfiguration)
            .GetProperties(BindingFlags.Instance | BindingFlags.Public)
            .Where(property => descriptions.ContainsKey(property.Name))
            .Select(property =>
            {
                var (Description, Purpose) = descriptions[property.Name];
                // Flattening happens here, once per section, and its result is cached in the
                // SectionDefinition.
                var properties = DescribeLeafProperties(property.PropertyType);
                return new SectionDefinition(
                    property.Name,
                    Description,
                    Purpose,
                    property,
                    properties);
            })
            .ToArray();
    }

    /// <summary>
    /// Treats a property as a leaf when it carries ZonalConfigurationFieldAttribute. An unmarked
    /// property whose type counts as nested configuration is recursed into with its path as the
    /// prefix, and any other property is skipped. For example, an unmarked PrimarySuperheater
    /// property containing an attributed GasToMetalConductanceKwPerKelvin yields the path
    /// "PrimarySuperheater.GasToMetalConductanceKwPerKelvin", which matches a key in
    /// ExactPropertyDescriptions.
    /// </summary>
    private static IReadOnlyList<ConfigurationPropertyDescriptor> DescribeLeafProperties(Type type, string prefix = "")
    {
        var properties = new List<ConfigurationPropertyDescriptor>();
        foreach (var property in type.GetProperties(BindingFlags.Instance | BindingFlags.Public))
        {
            var path = string.IsNullOrEmpty(prefix) ? property.Name : $"{prefix}.{property.Name}";
            var field = property.GetCustomAttribute<ZonalConfigurationFieldAttribute>();
            // The attribute check comes first, so an attributed property is listed as a leaf even
            // when its type is a nested configuration class.
            if (field is null && IsNestedConfiguration(property.PropertyType))
            {
                properties.AddRange(DescribeLeafProperties(property.PropertyType, path));
                continue;
            }

            // Unmarked properties that are not nested configuration, such as strings or
            // primitives, produce no entry.
            if (field is null) continue;
            // ExpectedMinimum and ExpectedMaximum are set only when the attribute declares a range
            // and are null otherwise. AllowedValues lists the enum member names only for
            // enum-typed properties.
            properties.Add(new ConfigurationPropertyDescriptor
            {
                Name = path,
                Description = ExactPropertyDescriptions.TryGetValue(path, out var exact) ? exact : Humanize(property.Name),
                Type = DescribeType(property.PropertyType),
                Mutability = field.Mutability.ToString(),
                Unit = UnitSymbol(field.Unit),
                ExpectedMinimum = field.HasExpectedRange ? field.ExpectedMinimum : null,
                ExpectedMaximum = field.HasExpectedRange ? field.ExpectedMaximum : null,
                AllowedValues = property.PropertyType.IsEnum ? Enum.GetNames(property.PropertyType) : null,
                Constraint = field.HasExpectedRange
                    ? "Expected engineering seed range; authoritative coupled validation is performed by the engine."
                    : "Authoritative coupled validation is performed by the engine.",
                AssumptionSource = field.AssumptionSource
            });
        }

        return properties;
    }

    /// <summary>
    /// The descriptor reuses the cached Properties list rather than copying it.
    /// </summary>
    private static ConfigurationSectionDescriptor CreateDescriptor(SectionDefinition section) => new()
    {
        Name = section.Name,
        Description = section.Description,
        EngineeringPurpose = section.EngineeringPurpose,
        ReplacementAllowedWhen = ReplacementAvailability,
        PropertyCount = section.Properties.Count,
        Properties = section.Properties
    };

    /// <summary>
    /// A class counts as nested configuration when it is declared in the same namespace as
    /// ZonalPlantConfiguration. String is excluded explicitly.
    /// </summary>
    private static bool IsNestedConfiguration(Type type) =>
        type.IsClass && type != typeof(string) && type.Namespace == typeof(ZonalPlantConfiguration).Namespace;

    /// <summary>
    /// The enum check runs first. Types not listed here fall back to their CLR name, so a long
    /// property is reported as "Int64".
    /// </summary>
    private static string DescribeType(Type type)
    {
        if (type.IsEnum) return "enum";
        if (type == typeof(double)) return "number";
        if (type == typeof(int)) return "integer";
        if (type == typeof(bool)) return "boolean";
        return type.Name;
    }

    /// <summary>
    /// Inserts a space before each uppercase letter whose preceding character is not uppercase, so
    /// runs of capitals stay together. For example, "Evaporator2ConductanceKwPerKelvin" becomes
    /// "Evaporator2 Conductance Kw Per Kelvin".
    /// </summary>
    private static string Humanize(string name) =>
        string.Concat(name.Select((character, index) =>
            index > 0 && char.IsUpper(character) && !char.IsUpper(name[index - 1])
                ? $" {character}"
                : character.ToString()));

    /// <summary>
    /// None maps to null, so a unitless field has no unit. Kelvin and KelvinDifference both map to
    /// "K", and any unit not listed falls back to its enum member name.
    /// </summary>
    private static string? UnitSymbol(ThermalQuantityUnit unit) => unit switch
    {
        ThermalQuantityUnit.None => null,
        ThermalQuantityUnit.Kilograms => "kg",
        ThermalQuantityUnit.KilogramsPerSecond => "kg/s",
        ThermalQuantityUnit.Kilojoules => "kJ",
        ThermalQuantityUnit.Kilowatts => "kW",
        ThermalQuantityUnit.Kelvin => "K",
        ThermalQuantityUnit.KilopascalsAbsolute => "kPa(a)",
        ThermalQuantityUnit.BarAbsolute => "bar(a)",
        ThermalQuantityUnit.BarGauge => "bar(g)",
        ThermalQuantityUnit.KilojoulesPerKilogram => "kJ/kg",
        ThermalQuantityUnit.KilojoulesPerKelvin => "kJ/K",
        ThermalQuantityUnit.KilowattsPerKelvin => "kW/K",
        ThermalQuantityUnit.Fraction => "fraction",
        ThermalQuantityUnit.Count => "count",
        ThermalQuantityUnit.Seconds => "s",
        ThermalQuantityUnit.CubicMetres => "m³",
        ThermalQuantityUnit.Ratio => "ratio",
        ThermalQuantityUnit.KelvinDifference => "K",
        ThermalQuantityUnit.SquareMetres => "m²",
        ThermalQuantityUnit.Millimetres => "mm",
        ThermalQuantityUnit.Metres => "m",
        ThermalQuantityUnit.KilogramsPerCubicMetre => "kg/m³",
        ThermalQuantityUnit.KilopascalsDifference => "kPa",
        ThermalQuantityUnit.PascalsDifference => "Pa",
        ThermalQuantityUnit.CubicMetresPerSecond => "m³/s",
        ThermalQuantityUnit.KilopascalsPerMassFlowSquared => "kPa/(kg/s)²",
        ThermalQuantityUnit.PerSecond => "1/s",
        ThermalQuantityUnit.PerKelvin => "1/K",
        ThermalQuantityUnit.PerKelvinSecond => "1/(K·s)",
        ThermalQuantityUnit.SecondsPerKelvin => "s/K",
        _ => unit.ToString()
    };

    /// <summary>
    /// RootProperty lets TryGetSection read a section's values from any configuration instance.
    /// Properties holds the flattened leaves computed once by DescribeLeafProperties.
    /// </summary>
    private sealed record SectionDefinition(
        string Name,
        string Description,
        string EngineeringPurpose,
        System.Reflection.PropertyInfo RootProperty,
        IReadOnlyList<ConfigurationPropertyDescriptor> Properties);
}
