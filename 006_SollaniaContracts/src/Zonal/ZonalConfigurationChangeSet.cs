/*
 * Compares two plant configurations and lists every changed leaf path with the mutability declared
 * on that property. Compare starts a reflective walk at the root with an empty prefix, building
 * dotted paths such as "A.B.C". Walking stops at configuration-namespace branches, which it
 * descends into, and at leaves, whose attributes decide the reported mutability.
 */
using System.Collections.Immutable;
using System.Reflection;
using System.Text.Json;

namespace Sollania.Contracts.Zonal;

public static class ZonalConfigurationChangeSet
{
    /// <summary>
    /// Returns an empty array when nothing differs; the order of changes follows property
    /// declaration order, depth first.
    /// </summary>
    public static ImmutableArray<ZonalConfigurationChange> Compare(
        ZonalPlantConfiguration current,
        ZonalPlantConfiguration candidate)
    {
        ArgumentNullException.ThrowIfNull(current);
        ArgumentNullException.ThrowIfNull(candidate);
        var changes = ImmutableArray.CreateBuilder<ZonalConfigurationChange>();
        CompareObject(current, candidate, string.Empty, changes, 0);
        return changes.ToImmutable();
    }

    private static void CompareObject(
        object current,
        object candidate,
        string prefix,
        ImmutableArray<ZonalConfigurationChange>.Builder changes,
        int depth)
    {
        // The root is depth 0, so nesting up to depth 8 is walked and a ninth nested branch throws
        // instead of recursing.
        if (depth > 8) throw new InvalidOperationException("Configuration graph depth exceeds the supported contract.");
        var properties = current.GetType()
            .GetProperties(BindingFlags.Instance | BindingFlags.Public)
            .Where(item => item.CanRead && item.GetIndexParameters().Length == 0)
            .OrderBy(item => item.MetadataToken);
        foreach (var property in properties)
        {
            var currentValue = property.GetValue(current);
            var candidateValue = property.GetValue(candidate);
            var path = string.IsNullOrEmpty(prefix) ? property.Name : prefix + "." + property.Name;
            // A branch that appears or disappears is reported once at its own path as
            // reset-required, without descending into it; two null branches are equal and produce
            // nothing.
            if (IsBranch(property.PropertyType))
            {
                if (currentValue is null || candidateValue is null)
                {
                    if (!object.Equals(currentValue, candidateValue))
                    {
                        changes.Add(new ZonalConfigurationChange(
                            path,
                            ZonalConfigurationMutability.ResetRequired));
                    }

                    continue;
                }

                CompareObject(currentValue, candidateValue, path, changes, depth + 1);
                continue;
            }

            // Unchanged leaves never need the attribute; a missing attribute only throws when that
            // leaf actually differs.
            if (ValuesEqual(currentValue, candidateValue)) continue;
            var metadata = property.GetCustomAttribute<ZonalConfigurationFieldAttribute>()
                ?? throw new InvalidOperationException(
                    "Configuration leaf '" + path + "' has no mutability metadata.");
            changes.Add(new ZonalConfigurationChange(path, metadata.Mutability));
        }
    }

    /// <summary>
    /// Any type from the configuration's namespace that is not an enum or string is treated as a
    /// nested object to walk.
    /// </summary>
    private static bool IsBranch(Type type) =>
        type.Namespace == typeof(ZonalPlantConfiguration).Namespace
        && !type.IsEnum
        && type != typeof(string);

    /// <summary>
    /// Doubles are compared by bit pattern, so 0.0 against -0.0 counts as a change, while two NaNs
    /// with identical bits count as equal.
    /// </summary>
    private static bool ValuesEqual(object? left, object? right) =>
        left is double l && right is double r
            ? BitConverter.DoubleToInt64Bits(l) == BitConverter.DoubleToInt64Bits(r)
            : object.Equals(left, right);
}
