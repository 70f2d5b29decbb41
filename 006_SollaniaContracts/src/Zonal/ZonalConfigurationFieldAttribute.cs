/*
 * Declares per-property metadata for zonal configuration: the quantity unit, how a change may be
 * applied, and optionally an assumption source and an expected numeric range. Each longer
 * constructor chains to the two-argument one and then adds its own validated values, so
 * HasExpectedRange stays false unless the range overload was used.
 */
using Sollania.Contracts.Thermal;

namespace Sollania.Contracts.Zonal;

[AttributeUsage(AttributeTargets.Property)]
public sealed class ZonalConfigurationFieldAttribute : Attribute
{
    public ZonalConfigurationFieldAttribute(
        ThermalQuantityUnit unit,
        ZonalConfigurationMutability mutability)
    {
        Unit = unit;
        Mutability = mutability;
    }

    public ZonalConfigurationFieldAttribute(
        ThermalQuantityUnit unit,
        ZonalConfigurationMutability mutability,
        string assumptionSource)
        : this(unit, mutability)
    {
        // A source, when given, must contain non-whitespace text; the two-argument overload leaves
        // it null.
        ArgumentException.ThrowIfNullOrWhiteSpace(assumptionSource);
        AssumptionSource = assumptionSource;
    }

    public ZonalConfigurationFieldAttribute(
        ThermalQuantityUnit unit,
        ZonalConfigurationMutability mutability,
        double expectedMinimum,
        double expectedMaximum,
        string assumptionSource)
        : this(unit, mutability)
    {
        // Both bounds must be finite, and equal bounds are allowed, so a range of 5 to 5 is
        // accepted while 5 to 4 throws on the maximum.
        if (!double.IsFinite(expectedMinimum)) throw new ArgumentOutOfRangeException(nameof(expectedMinimum));
        if (!double.IsFinite(expectedMaximum) || expectedMaximum < expectedMinimum)
        {
            throw new ArgumentOutOfRangeException(nameof(expectedMaximum));
        }

        ArgumentException.ThrowIfNullOrWhiteSpace(assumptionSource);
        // The flag lets readers tell a real range from the default 0 to 0 left by the other
        // constructors.
        HasExpectedRange = true;
        ExpectedMinimum = expectedMinimum;
        ExpectedMaximum = expectedMaximum;
        AssumptionSource = assumptionSource;
    }

    public ThermalQuantityUnit Unit { get; }
    public ZonalConfigurationMutability Mutability { get; }
    public bool HasExpectedRange { get; }
    public double ExpectedMinimum { get; }
    public double ExpectedMaximum { get; }
    public string? AssumptionSource { get; }
}
