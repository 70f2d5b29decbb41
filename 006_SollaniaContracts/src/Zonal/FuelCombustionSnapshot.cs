/*
 * Immutable record holding one fuel's combustion figures: flows, heating value, power split,
 * release efficiencies, air flows and a thermal balance residual. Every property is required and
 * init-only, so an object initializer must set all of them. Record equality then compares them
 * member by member.
 */
using Sollania.Contracts.Thermal;

namespace Sollania.Contracts.Zonal;

public sealed record FuelCombustionSnapshot
{
    public required CombustionFuelId FuelId { get; init; }

    public required double MassFlowKgPerSecond { get; init; }

    public required double LowerHeatingValueAsReceivedKjPerKg { get; init; }

    public required double ChemicalPowerKw { get; init; }

    public required double ReleasedPowerKw { get; init; }

    public required double UnreleasedPowerKw { get; init; }

    public required double NominalReleaseEfficiencyFraction { get; init; }

    public required double TargetReleaseEfficiencyFraction { get; init; }

    public required double DynamicReleaseEfficiencyFraction { get; init; }

    public required ReleaseEfficiencyLimitingFactor DominantReleaseEfficiencyLimitingFactor { get; init; }

    public required double StoichiometricAirMassFlowKgPerSecond { get; init; }

    public required double ActualAirMassFlowKgPerSecond { get; init; }

    /// <summary>
    /// Unlike the other numeric members, this one is nullable, so a snapshot can carry no ratio at
    /// all, and readers must handle null.
    /// </summary>
    public required double? ExcessAirRatio { get; init; }

    public required bool CompositionIsValid { get; init; }

    public required ThermalResidual BalanceResidual { get; init; }
}
