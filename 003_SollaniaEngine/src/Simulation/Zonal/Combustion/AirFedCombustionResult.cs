/*
 * Holds the immutable outcome of burning a base and assist fuel pair in supplied air: per-fuel
 * results, excess-air ratios, power figures, product species flows, mass and energy residuals, and
 * the outgoing gas stream.
 */
using System.Collections.Immutable;
using Sollania.Engine.Simulation.Zonal.Streams;

namespace Sollania.Engine.Simulation.Zonal.Combustion;

/// <summary>
/// The excess-air ratios and the dry oxygen mole fraction are nullable, so any consumer must handle
/// a missing value for them.
/// </summary>
internal sealed record AirFedCombustionResult(
    ImmutableArray<FuelCombustionResult> Fuels,
    double? BaseExcessAirRatio,
    double? AssistExcessAirRatio,
    double? TotalExcessAirRatio,
    double ActualAirMassFlowKgPerSecond,
    double AirSensibleEnthalpyPowerKw,
    double ChemicalPowerKw,
    double ReleasedPowerKw,
    double UnreleasedPowerKw,
    double? DryOxygenMoleFraction,
    CombustionSpeciesMassFlows Products,
    double NetFuelToGasMassFlowKgPerSecond,
    double MassResidualKgPerSecond,
    double SensibleEnergyResidualKw,
    AirGasMaterialStream GasOut);
