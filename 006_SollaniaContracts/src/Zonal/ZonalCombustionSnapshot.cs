/*
 * Two immutable records carry results as plain data: one zone's combustion totals, air flows and
 * outlet gas, and one destination's net radiative exchange with the gas. Every property is
 * required and init-only, so callers must set each one in the object initializer, and no value can
 * change afterwards.
 */
using System.Collections.Immutable;
using Sollania.Contracts.Thermal;

namespace Sollania.Contracts.Zonal;

public sealed record ZonalCombustionSnapshot
{
    /// <summary>
    /// Record equality compares an ImmutableArray by its underlying array reference, so two
    /// snapshots holding equal fuel entries in separate arrays are not equal.
    /// </summary>
    public required ImmutableArray<FuelCombustionSnapshot> Fuels { get; init; }
    public required double TotalChemicalPowerKw { get; init; }
    public required double TotalReleasedPowerKw { get; init; }
    public required double TotalUnreleasedPowerKw { get; init; }

    /// <summary>
    /// Required only forces an explicit assignment, so these fractions may still be set to null and
    /// readers must handle that case.
    /// </summary>
    public required double? TotalNominalReleaseEfficiencyFraction { get; init; }
    public required double? TotalTargetReleaseEfficiencyFraction { get; init; }
    public required double? TotalDynamicReleaseEfficiencyFraction { get; init; }
    public required ReleaseEfficiencyLimitingFactor TotalDominantReleaseEfficiencyLimitingFactor { get; init; }
    public required double ConfirmedThermalReadinessTemperatureForReleaseEfficiencyKelvin { get; init; }

    public required double CombustionAirInletTemperatureKelvin { get; init; }
    public required double CombustionAirTemperatureKelvin { get; init; }
    public required double AirSensibleEnthalpyPowerKw { get; init; }
    public required double CombustionAirPreheatPowerKw { get; init; }
    public required double ActualAirMassFlowKgPerSecond { get; init; }
    public required double StoichiometricAirMassFlowKgPerSecond { get; init; }
    /// <summary>
    /// These nullable values can likewise be assigned null, unlike the plain doubles above, which
    /// always carry a number.
    /// </summary>
    public required double? ExcessAirRatio { get; init; }
    public required double? DryOxygenMoleFraction { get; init; }
    public required double? TheoreticalAdiabaticFlameTemperatureKelvin { get; init; }
    public required HotGasStreamSnapshot GasOut { get; init; }

    public required ThermalResidual SourceBalanceResidual { get; init; }
    public required ThermalResidual SensibleBalanceResidual { get; init; }
    public required ImmutableArray<ThermalClamp> Clamps { get; init; }
}

/// <summary>
/// Before and after surface temperatures, and requested and applied power, are stored side by side;
/// nothing here computes the difference between them.
/// </summary>
public sealed record NetRadiativeDestinationSnapshot
{
    public required ThermalStageId DestinationStageId { get; init; }
    public required ThermalNodeId DestinationNodeId { get; init; }
    public required double EffectiveExchangeAreaSquareMetres { get; init; }
    public required double SurfaceTemperatureBeforeKelvin { get; init; }
    public required double SurfaceTemperatureAfterKelvin { get; init; }
    public required double RequestedNetPowerFromGasKw { get; init; }
    public required double AppliedNetPowerFromGasKw { get; init; }
    public required double AbsorbedFromGasPowerKw { get; init; }
    public required double ReturnedToGasPowerKw { get; init; }
    public required ThermalResidual ConstitutiveResidual { get; init; }
    /// <summary>
    /// As with Fuels, equality on Clamps depends on array identity, not contents.
    /// </summary>
    public required ImmutableArray<ThermalClamp> Clamps { get; init; }
}
