/*
 * Carries a boiler efficiency result for a time window as an immutable record whose members must
 * all be set when it is created.
 */
namespace Sollania.Contracts.Zonal;

public sealed record DirectBoilerEfficiencyWindowSnapshot
{
    /// <summary>
    /// Nullable, so the efficiency can be absent while the energies and the duration are still set.
    /// </summary>
    public required double? EfficiencyFraction { get; init; }

    public required double UsefulEnergyKj { get; init; }

    public required double ChemicalInputEnergyKj { get; init; }

    public required double EffectiveWindowDurationSeconds { get; init; }

    public required bool IsAvailable { get; init; }
}
