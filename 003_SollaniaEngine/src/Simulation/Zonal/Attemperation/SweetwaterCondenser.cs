/*
 * Sweetwater condenser data types: tuning parameters copied from the zonal configuration, the
 * operating inputs for one evaluation, and a per-phase thermal section result that holds the heat
 * duty and the required conductance.
 */
using System.Runtime.CompilerServices;
using Sollania.Contracts.Zonal;

namespace Sollania.Engine.Simulation.Zonal.Attemperation;

internal sealed record SweetwaterCondenserParameters(
    double OverallConductanceKwPerKelvin,
    double MaximumCondensateMassFlowKgPerSecond,
    double SteamExtractionResistanceKpaPerMassFlowSquared,
    double ColdSideResistanceKpaPerMassFlowSquared,
    double MinimumApproachKelvin,
    double MinimumCondensateSubcoolingKelvin,
    double MinimumFeedwaterOutletSubcoolingKelvin)
{
    /// <summary>
    /// Copies each configuration value unchanged, with no validation or unit conversion, so the
    /// argument order must match the record's positional parameters.
    /// </summary>
    internal static SweetwaterCondenserParameters FromConfiguration(ZonalSweetwaterCondenserConfiguration c)
        => new(
            c.OverallConductanceKwPerKelvin,
            c.MaximumCondensateMassFlowKgPerSecond,
            c.SteamExtractionResistanceKpaPerMassFlowSquared,
            c.ColdSideResistanceKpaPerMassFlowSquared,
            c.MinimumApproachKelvin,
            c.MinimumCondensateSubcoolingKelvin,
            c.MinimumFeedwaterOutletSubcoolingKelvin);
}

/// <summary>
/// Plain value carrier; nothing here clamps the requested condensate flow to the available drum
/// steam flow.
/// </summary>
internal readonly record struct SweetwaterCondenserInput(
    double DrumPressureKpaAbsolute,
    double PostEconomizerFeedwaterSpecificEnthalpyKjPerKg,
    double FeedwaterMassFlowKgPerSecond,
    double RequestedCondensateMassFlowKgPerSecond,
    double AvailableDrumSteamMassFlowKgPerSecond);

internal readonly record struct CondenserThermalSection(
    CondenserThermalPhase Phase,
    double HeatTransferKw,
    double RequiredConductanceKwPerKelvin,
    double MinimumApproachKelvin);
