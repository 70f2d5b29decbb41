/*
 * Reflects over an OperationalPlantState and builds ordinal-sorted maps from member names to
 * invariant-culture strings. Capture takes the plant's own scalar fields and properties, walks the
 * configuration object as a nested tree, and flattens each named component's scalars. IsScalar
 * decides what is recorded and Format turns each value into text. No state is kept between calls.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Sollania;

/// <summary>Normalized scalar state of an operational plant and its components.</summary>
public sealed record OperationalDiagnosticSnapshot(
    IReadOnlyDictionary<string, string> State,
    IReadOnlyDictionary<string, IReadOnlyDictionary<string, string>> Components)
{
    /// <summary>Captures the plant's scalar fields and properties, its configuration tree, and its components' scalars.</summary>
    public static OperationalDiagnosticSnapshot Capture(OperationalPlantState state)
    {
        ArgumentNullException.ThrowIfNull(state);
        // Passing the declared type means only its members and those of its base types are read,
        // even if the runtime instance is a subclass.
        var root = CaptureScalars(state, typeof(OperationalPlantState));
        // The ordinal comparer gives the same key order on every culture.
        var components = new SortedDictionary<string, IReadOnlyDictionary<string, string>>(StringComparer.Ordinal)
        {
            ["confForSim"] = CaptureTree(state.confForSim),
            ["domeModel"] = CaptureScalars(state.domeModel),
            ["pressurePid"] = CaptureScalars(state.pressurePid),
            ["tds"] = CaptureScalars(state.tds),
            ["waterPid"] = CaptureScalars(state.waterPid),
            ["wFeedModel"] = CaptureScalars(state.wFeedModel),
        };
        return new OperationalDiagnosticSnapshot(root, components);
    }

    private static SortedDictionary<string, string> CaptureTree(object instance)
    {
        var result = new SortedDictionary<string, string>(StringComparer.Ordinal);
        CaptureTree(instance, string.Empty, result, 0);
        return result;
    }

    private static void CaptureTree(object instance, string prefix, SortedDictionary<string, string> result, int depth)
    {
        // The root is depth 0, so objects nested five or more levels down are dropped, which also
        // ends recursion on reference cycles.
        if (depth > 4) return;
        foreach (var property in instance.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public).OrderBy(property => property.Name, StringComparer.Ordinal))
        {
            if (!property.CanRead || property.GetIndexParameters().Length != 0) continue;
            object? value;
            // A throwing getter is skipped entirely here, whereas CaptureScalars records a marker
            // instead.
            try { value = property.GetValue(instance); } catch { continue; }
            var name = string.IsNullOrEmpty(prefix) ? property.Name : prefix + "." + property.Name;
            // Other types are recursed into only when non-null and declared in Configuration's
            // namespace, so a property Solar holding Area becomes the key "Solar.Area".
            if (IsScalar(property.PropertyType)) result[name] = Format(value);
            else if (value is not null && property.PropertyType.Namespace == typeof(Configuration).Namespace)
                CaptureTree(value, name, result, depth + 1);
        }
    }

    private static SortedDictionary<string, string> CaptureScalars(object instance, Type? declaringType = null)
    {
        var result = new SortedDictionary<string, string>(StringComparer.Ordinal);
        var type = declaringType ?? instance.GetType();
        foreach (var field in EnumerateInstanceFields(type).Where(field => IsScalar(field.FieldType)).OrderBy(field => field.Name, StringComparer.Ordinal).ThenBy(field => field.DeclaringType?.FullName, StringComparer.Ordinal))
        {
            // When two classes in the hierarchy declare the same field name, the one whose
            // declaring type sorts first keeps the plain name and the next is prefixed with its
            // class name, e.g. "Derived.Count".
            var name = result.ContainsKey(field.Name) ? field.DeclaringType?.Name + "." + field.Name : field.Name;
            result[name] = Format(field.GetValue(instance));
        }
        foreach (var property in type.GetProperties(BindingFlags.Instance | BindingFlags.Public).Where(property => property.CanRead && property.GetIndexParameters().Length == 0 && IsScalar(property.PropertyType)).OrderBy(property => property.Name, StringComparer.Ordinal))
        {
            // Properties are written after fields, so a property with the same name as a field
            // replaces that field's entry.
            try { result[property.Name] = Format(property.GetValue(instance)); }
            catch { result[property.Name] = "<getter-fault>"; }
        }
        return result;
    }

    private static IEnumerable<FieldInfo> EnumerateInstanceFields(Type type)
    {
        // DeclaredOnly on each level up the BaseType chain reports each field once and includes
        // private base-class fields, which a single lookup on the derived type would miss.
        for (var current = type; current is not null; current = current.BaseType)
            foreach (var field in current.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                yield return field;
    }

    private static bool IsScalar(Type type)
    {
        var actual = Nullable.GetUnderlyingType(type) ?? type;
        // Nullable wrappers are unwrapped first, so int? counts as scalar just like int.
        return actual.IsPrimitive || actual.IsEnum || actual == typeof(decimal) || actual == typeof(string) || actual == typeof(DateTime) || actual == typeof(TimeSpan);
    }

    /// <summary>
    /// Doubles and floats use the round-trip "R" format, other formattable values such as integers,
    /// enums and DateTime use the invariant culture, and null is stored as a null entry.
    /// </summary>
    private static string Format(object? value) => value switch
    {
        double number => number.ToString("R", CultureInfo.InvariantCulture),
        float number => number.ToString("R", CultureInfo.InvariantCulture),
        IFormattable number => number.ToString(null, CultureInfo.InvariantCulture),
        null => null!,
        _ => value.ToString()!,
    };
}
