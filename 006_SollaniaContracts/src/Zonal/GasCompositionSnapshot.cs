/*
 * Holds the mass fractions of six flue-gas components, including entrained ash, as an immutable
 * record. Every fraction must be set when it is created.
 */
namespace Sollania.Contracts.Zonal;

public sealed record GasCompositionSnapshot
{
    public required double CarbonDioxideMassFraction { get; init; }

    public required double WaterVaporMassFraction { get; init; }

    public required double NitrogenMassFraction { get; init; }

    public required double OxygenMassFraction { get; init; }

    public required double SulfurDioxideMassFraction { get; init; }

    public required double EntrainedAshMassFraction { get; init; }
}
