/*
 * Bridges a validated plant configuration and a list of text fields the user edits. Create
 * serializes the configuration to a JsonObject that is kept as a template. It then walks the
 * public properties by reflection and turns each attributed property into a field whose value,
 * unit and range are already converted for display (Kelvin to Celsius, two drum pressures to bar
 * gauge). BuildConfiguration reverses this path. It deep-clones the template, reads the edited
 * atmosphere first because bar-gauge parsing depends on it, and parses each field's text back to
 * its stored unit. It writes each parsed value into the clone by dotted path. Only when every
 * field parses does it reload the whole JSON through ZonalConfigurationLoader for validation.
 */
using System.Globalization;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using Sollania.Contracts.Thermal;
using Sollania.Contracts.Zonal;
using Sollania.Engine.Validation;

namespace Sollania;

/// <summary>
/// Converts a valid configuration into a list of typed WinForms-editable fields and rebuilds one complete,
/// revalidated snapshot after the user's pending edit has been committed.
/// </summary>
public sealed class ZonalConfigurationEditorDocument
{
    /// <summary>
    /// Must equal exactly one discovered field path: ReadAtmosphericPressure uses Single, which
    /// throws if the field is absent or appears twice.
    /// </summary>
    private const string AtmospherePath = "Environment.AtmosphericPressureKpaAbsolute";
    /// <summary>
    /// These two paths are the only ones presented in bar gauge; see PresentationKind.
    /// </summary>
    private const string InitialDrumPressurePath = "SteamWaterSystem.InitialPressureKpaAbsolute";
    private const string MaximumDrumPressurePath = "SteamWaterSystem.MaximumPressureKpaAbsolute";

    /// <summary>
    /// Holds the configuration as serialized at Create. BuildConfiguration clones it instead of
    /// mutating it, so each call starts from the original values, and JSON members that are not
    /// editable fields pass through unchanged.
    /// </summary>
    private readonly JsonObject _source;
    private readonly IReadOnlyList<ZonalConfigurationEditorField> _fields;

    private ZonalConfigurationEditorDocument(JsonObject source, IReadOnlyList<ZonalConfigurationEditorField> fields)
    {
        _source = source;
        _fields = fields;
    }

    /// <summary>Editable leaves including numeric scalars, enumerations, strings and Booleans.</summary>
    public IReadOnlyList<ZonalConfigurationEditorField> Fields => _fields;

    /// <summary>Creates an immutable editor document from a configuration that already passes the strict parser.</summary>
    public static ZonalConfigurationEditorDocument Create(ZonalPlantConfiguration configuration)
    {
        ArgumentNullException.ThrowIfNull(configuration);
        // Validation runs before serialization, so the template and the displayed values come from
        // a configuration the validator accepts. All errors are joined one per line into the
        // exception message.
        var errors = ZonalConfigurationValidator.Validate(configuration);
        if (!errors.IsEmpty)
            throw new ArgumentException(string.Join(Environment.NewLine, errors.Select(error => $"{error.Path}: {error.Message}")), nameof(configuration));

        var serialized = JsonSerializer.SerializeToNode(configuration)?.AsObject();
        if (serialized is null) throw new InvalidOperationException("The zonal configuration could not be represented as JSON.");
        var root = serialized;
        var fields = new List<ZonalConfigurationEditorField>();
        // The configuration's own atmosphere converts the drum pressures and their expected ranges
        // to bar gauge for display.
        DiscoverFields(configuration, string.Empty, configuration.Environment.AtmosphericPressureKpaAbsolute, fields);
        return new ZonalConfigurationEditorDocument(root, fields);
    }

    /// <summary>
    /// Applies one complete set of editable values, validates the entire snapshot, and returns either the new snapshot or
    /// every observed validation error. Numeric pressure fields are converted from bar gauge using the atmosphere carried
    /// by the same submitted snapshot.
    /// </summary>
    public ZonalConfigurationEditResult BuildConfiguration(IReadOnlyDictionary<string, string> editedValues)
    {
        ArgumentNullException.ThrowIfNull(editedValues);
        // Errors accumulate across all fields, so one call reports every bad entry rather than
        // stopping at the first.
        var errors = new List<string>();
        var result = _source.DeepClone().AsObject();
        // The atmosphere comes from the submitted values, not the template. Changing it in the
        // same edit therefore changes how every bar-gauge entry converts to absolute pressure.
        double atmosphere = ReadAtmosphericPressure(editedValues, errors);

        foreach (ZonalConfigurationEditorField field in _fields)
        {
            // Every field needs a submitted value. Keys that match no field path are ignored.
            if (!editedValues.TryGetValue(field.Path, out var text)) { errors.Add($"{field.Path}: value is required."); continue; }
            if (!TryParseField(field, text, atmosphere, out var value, out var parseError))
                errors.Add($"{field.Path}: {parseError}");
            else SetValue(result, field.Path, value);
        }

        // The loader runs only when every field parsed, so it never sees a partly applied
        // snapshot.
        if (errors.Count > 0) return Failure(errors);
        // Serializing to text and loading through the strict parser rechecks the whole snapshot,
        // including rules that span several fields. Its errors use the same "path: message" form
        // as the parse errors.
        var validation = ZonalConfigurationLoader.Load(result.ToJsonString());
        return validation.IsSuccess
            ? new ZonalConfigurationEditResult { Configuration = validation.Configuration, Errors = Array.Empty<string>() }
            : Failure(validation.Errors.Select(error => $"{error.Path}: {error.Message}").ToArray());
    }

    private static void DiscoverFields(object instance, string parentPath, double atmosphere, List<ZonalConfigurationEditorField> fields)
    {
        // GetProperties returns properties in no guaranteed order, so sorting by MetadataToken
        // keeps the field order stable between runs.
        var properties = instance.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .OrderBy(property => property.MetadataToken)
            .ToArray();
        foreach (var property in properties)
        {
            var value = property.GetValue(instance);
            var path = string.IsNullOrEmpty(parentPath) ? property.Name : $"{parentPath}.{property.Name}";
            // Only the top-level Calibration branch is skipped, together with everything under it,
            // because recursion never enters it.
            if (path == "Calibration") continue;

            var metadata = property.GetCustomAttribute<ZonalConfigurationFieldAttribute>();
            // An attributed property is always treated as a leaf. An unattributed property is
            // descended into only when its value is non-null and its type is a configuration
            // branch.
            if (metadata is not null)
            {
                var presentation = PresentationKind(path, metadata.Unit);
                // Section drops the last segment, so attributed properties must sit below at least
                // one branch. Names ending in Ppm show "ppm" whatever unit the metadata gives.
                // Bools and enums are displayed as their names, which TryParseField accepts back.
                fields.Add(new ZonalConfigurationEditorField
                {
                    Path = path,
                    Section = path[..path.LastIndexOf('.')],
                    Name = property.Name,
                    ValueText = FormatValue(value, presentation, atmosphere),
                    UnitText = property.Name.EndsWith("Ppm", StringComparison.Ordinal) ? "ppm" : FormatUnit(metadata.Unit, presentation),
                    MutabilityText = metadata.Mutability == ZonalConfigurationMutability.HotMutable ? "Hot mutable" : "Reset required",
                    ExpectedRangeText = FormatExpectedRange(metadata, presentation, atmosphere),
                    Description = path == "Attemperator.WaterSupplySource"
                        ? "Feedwater pump discharge: direct branch from the main pump. Drum steam condenser: dry drum steam condensed by post-economizer feedwater, with finite automatic algebraic pressurization; no separate pump control. Stop and reset to change source."
                        : ZonalConfigurationDescriptionCatalog.Describe(path),
                    ValueType = property.PropertyType,
                    PresentationKind = presentation,
                });
            }
            else if (value is not null && IsConfigurationBranch(property.PropertyType))
                DiscoverFields(value, path, atmosphere, fields);
        }
    }

    private double ReadAtmosphericPressure(IReadOnlyDictionary<string, string> editedValues, List<string> errors)
    {
        // Parsed ahead of the loop with a fallback atmosphere argument. That argument only affects
        // bar-gauge fields, and this path is not one of the two bar-gauge paths, so it cannot
        // change the result.
        ZonalConfigurationEditorField atmosphericField = _fields.Single(item => item.Path == AtmospherePath);
        string? error = null;
        if (!editedValues.TryGetValue(AtmospherePath, out var text) ||
            !TryParseField(atmosphericField, text, 101.325, out var value, out error))
        {
            // On a missing or unparsable entry, the error is recorded and the fixed value 101.325
            // is returned, so the remaining fields still parse and report their own errors.
            errors.Add($"{AtmospherePath}: {error ?? "value is required."}");
            return 101.325;
        }

        // A double field parses to a boxed double, so this cast succeeds whenever the parse did.
        return (double)value!;
    }

    private static bool TryParseField(ZonalConfigurationEditorField field, string text, double atmosphere, out object? value, out string? error)
    {
        value = null; error = null;
        // Dispatch is on the property's CLR type. Anything that is not bool, string, enum or int
        // must be double, or it fails with the numeric message.
        if (field.ValueType == typeof(bool))
        {
            if (!bool.TryParse(text, out var parsed)) { error = "enter True or False."; return false; }
            value = parsed;
            return true;
        }
        if (field.ValueType == typeof(string))
        {
            if (string.IsNullOrWhiteSpace(text)) { error = "enter a non-empty value."; return false; }
            // Whitespace-only text is refused, and surrounding whitespace is trimmed before the
            // value is stored.
            value = text.Trim();
            return true;
        }
        if (field.ValueType.IsEnum)
        {
            // Enum.TryParse also accepts numeric strings such as "99" that name no member.
            // IsDefined turns those into the error below.
            object? parsed = Enum.TryParse(field.ValueType, text, ignoreCase: false, out var candidate) && candidate is not null && Enum.IsDefined(field.ValueType, candidate)
                ? candidate
                : null;
            // AttemperatorWaterSupplySource also requires the text to be exactly a member name, so
            // numeric or padded input is refused. That enum is written into the JSON as its name,
            // and every other enum as its integer value.
            if (parsed is null || (field.ValueType == typeof(AttemperatorWaterSupplySource) && text != parsed.ToString()))
            {
                error = $"enter one of: {string.Join(", ", Enum.GetNames(field.ValueType))}.";
                return false;
            }

            value = field.ValueType == typeof(AttemperatorWaterSupplySource)
                ? parsed.ToString()
                : Convert.ToInt32(parsed, CultureInfo.InvariantCulture);
            return true;
        }
        if (field.ValueType == typeof(int))
        {
            // The integer style allows surrounding whitespace and a leading sign, but no group
            // separators.
            if (!int.TryParse(text, NumberStyles.Integer, CultureInfo.CurrentCulture, out var parsed)) { error = "enter a whole number."; return false; }
            value = parsed;
            return true;
        }

        if (field.ValueType != typeof(double) || !TryParseDouble(text, out var numeric) || !double.IsFinite(numeric)) { error = "enter a finite numeric value."; return false; }
        try
        {
            // Values are stored back in canonical units, undoing the display conversion
            // FormatValue applied. A conversion that throws ArgumentOutOfRangeException reports
            // its message as the field error.
            value = field.PresentationKind switch
            {
                ZonalConfigurationPresentationKind.Celsius => ThermalUnitConversions.CelsiusToKelvin(numeric),
                ZonalConfigurationPresentationKind.BarGauge => ThermalUnitConversions.BarGaugeToKilopascalsAbsolute(numeric, atmosphere),
                _ => numeric,
            };
            return true;
        }
        catch (ArgumentOutOfRangeException exception) { error = exception.Message; return false; }
    }

    /// <summary>
    /// The current culture is tried first and the invariant culture second. NumberStyles.Float
    /// allows no thousands separator, so under de-DE both "12,5" and "12.5" give 12.5, the second
    /// through the invariant fallback. Under en-US, "12,5" fails both attempts.
    /// </summary>
    private static bool TryParseDouble(string text, out double value) =>
        double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out value) ||
        double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);

    private static void SetValue(JsonObject root, string path, object? value)
    {
        // Walks the dotted path through nested objects and replaces only the leaf. A missing
        // intermediate object throws rather than being created.
        var parts = path.Split('.');
        JsonObject current = root;
        for (var index = 0; index < parts.Length - 1; index++)
            current = current[parts[index]]?.AsObject() ?? throw new InvalidOperationException($"Missing configuration branch '{parts[index]}'.");
        current[parts[^1]] = JsonValue.Create(value);
    }

    /// <summary>
    /// Branch types are recognized by sharing ZonalPlantConfiguration's namespace, with enums and
    /// string excluded even there.
    /// </summary>
    private static bool IsConfigurationBranch(Type type) => type.Namespace == typeof(ZonalPlantConfiguration).Namespace && !type.IsEnum && type != typeof(string);

    private static ZonalConfigurationPresentationKind PresentationKind(string path, ThermalQuantityUnit unit)
    {
        // Every Kelvin quantity is shown in Celsius; deltas use KelvinDifference and keep K.
        if (unit == ThermalQuantityUnit.Kelvin) return ZonalConfigurationPresentationKind.Celsius;
        if (path is InitialDrumPressurePath or MaximumDrumPressurePath) return ZonalConfigurationPresentationKind.BarGauge;
        return ZonalConfigurationPresentationKind.Canonical;
    }

    private static string FormatValue(object? value, ZonalConfigurationPresentationKind presentation, double atmosphere)
    {
        if (value is double canonical)
        {
            double displayed = presentation switch
            {
                ZonalConfigurationPresentationKind.Celsius => ThermalUnitConversions.KelvinToCelsius(canonical),
                ZonalConfigurationPresentationKind.BarGauge => ThermalUnitConversions.KilopascalsAbsoluteToBarGauge(canonical, atmosphere),
                _ => canonical,
            };
            // "G" without a precision gives the shortest text that parses back to the same double.
            // It is shown in the current culture so that TryParseDouble's first attempt reads it.
            return displayed.ToString("G", CultureInfo.CurrentCulture);
        }
        // Non-double values (ints, bools, enums, strings) use their default text in the current
        // culture.
        return Convert.ToString(value, CultureInfo.CurrentCulture) ?? string.Empty;
    }

    private static string FormatExpectedRange(ZonalConfigurationFieldAttribute metadata, ZonalConfigurationPresentationKind presentation, double atmosphere)
    {
        // The limits go through the same presentation as the value, so range and value share
        // units. "G6" keeps six significant digits, so 1234567 shows as 1.23457E+06.
        if (!metadata.HasExpectedRange) return "—";
        var minimum = metadata.ExpectedMinimum;
        var maximum = metadata.ExpectedMaximum;
        if (presentation == ZonalConfigurationPresentationKind.Celsius) { minimum = ThermalUnitConversions.KelvinToCelsius(minimum); maximum = ThermalUnitConversions.KelvinToCelsius(maximum); }
        else if (presentation == ZonalConfigurationPresentationKind.BarGauge) { minimum = ThermalUnitConversions.KilopascalsAbsoluteToBarGauge(minimum, atmosphere); maximum = ThermalUnitConversions.KilopascalsAbsoluteToBarGauge(maximum, atmosphere); }
        return minimum.ToString("G6", CultureInfo.CurrentCulture) + " … " + maximum.ToString("G6", CultureInfo.CurrentCulture);
    }

    private static string FormatUnit(ThermalQuantityUnit unit, ZonalConfigurationPresentationKind presentation)
    {
        if (presentation == ZonalConfigurationPresentationKind.Celsius) return "°C";
        if (presentation == ZonalConfigurationPresentationKind.BarGauge) return "bar(g)";
        // A unit with no label here falls back to its enum member name.
        return unit switch
        {
            ThermalQuantityUnit.None => "—",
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
            ThermalQuantityUnit.KelvinDifference => "K Δ",
            ThermalQuantityUnit.Millimetres => "mm",
            ThermalQuantityUnit.Metres => "m",
            ThermalQuantityUnit.KilogramsPerCubicMetre => "kg/m³",
            ThermalQuantityUnit.KilopascalsDifference => "kPa",
            ThermalQuantityUnit.PascalsDifference => "Pa",
            ThermalQuantityUnit.CubicMetresPerSecond => "m³/s",
            ThermalQuantityUnit.KilopascalsPerMassFlowSquared => "kPa/(kg/s)²",
            _ => unit.ToString(),
        };
    }

    /// <summary>
    /// A failure result never carries a configuration.
    /// </summary>
    private static ZonalConfigurationEditResult Failure(IReadOnlyList<string> errors) => new() { Configuration = null, Errors = errors };
}
