/*
 * Defines snapshot error codes and the error record, and gives the validator helpers that build
 * dotted field paths and record ValueInconsistent errors under fixed feedwater and attemperator
 * prefixes.
 */
using System.Collections.Immutable;
using System.Reflection;

namespace Sollania.Engine.Validation;

public enum ZonalSnapshotErrorCode
{
    SnapshotRequired,
    /// <summary>
    /// The explicit 2 leaves value 1 unnamed; the codes after it run from 3 to 7.
    /// </summary>
    FieldRequired = 2,
    ValueNonFinite,
    ValueOutOfRange,
    IdentityInvalid,
    CollectionInvalid,
    ValueInconsistent,
}

public readonly record struct ZonalSnapshotValidationError(
    ZonalSnapshotErrorCode Code,
    string Path,
    string Message);

public static partial class ZonalSnapshotValidator
{
    /// <summary>
    /// A null or empty prefix returns the bare name; Join("Feedwater", "Flow") gives
    /// "Feedwater.Flow".
    /// </summary>
    private static string Join(string prefix, string name) =>
        string.IsNullOrEmpty(prefix) ? name : prefix + "." + name;

    private static readonly NullabilityInfoContext Nullability = new();

    /// <summary>
    /// Field "Flow" is recorded under the path "FeedwaterPumping.Flow".
    /// </summary>
    private static void FeedwaterPumpingInconsistent(string field, string message,
        ImmutableArray<ZonalSnapshotValidationError>.Builder errors) =>
        Add(errors, ZonalSnapshotErrorCode.ValueInconsistent,
            "FeedwaterPumping." + field, message);

    /// <summary>
    /// The path is always "Attemperator.WaterSupply"; only the message varies.
    /// </summary>
    private static void WaterSupplyInconsistent(string message,
        ImmutableArray<ZonalSnapshotValidationError>.Builder errors) =>
        Add(errors, ZonalSnapshotErrorCode.ValueInconsistent,
            "Attemperator.WaterSupply", message);
}
