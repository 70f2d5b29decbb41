/*
 * Records for one condenser cell: the hot-side state and the outcome of the boundary inverse
 * solve, with energy and mass residuals computed on each read from the stored flows, enthalpies
 * and heat duty.
 */
using System;
using System.Collections.Immutable;

namespace Sollania.Engine.Simulation.Zonal.Attemperation;

/// <summary>
/// Immutable single-cell condenser state for the SWC branch.
/// </summary>
internal sealed record SweetwaterCondenserState(
    double CondenserPressureKpaAbsolute,
    double ExtractedSteamSpecificEnthalpyKjPerKg,
    double HotInletTemperatureKelvin,
    double? HotInletVaporQuality,
    double CondensateSpecificEnthalpyKjPerKg,
    double CondensateTemperatureKelvin,
    double FeedwaterInletTemperatureKelvin,
    double FeedwaterOutletTemperatureKelvin,
    double MinimumApproachKelvin,
    ImmutableArray<CondenserThermalSection> Sections);

/// <summary>
/// MT-layer-independent result of the boundary inverse solve.
/// Conservation residuals are returned separately from convergence so a
/// diagnostic result (e.g. hot-side saturation) cannot be mistaken for
/// a solved condenser.
/// </summary>
internal sealed record SweetwaterCondenserResult(
    SweetwaterCondenserInput Input,
    SweetwaterCondenserRestriction Restrictions,
    double CondensateMassFlowKgPerSecond,
    double PostCondenserFeedwaterSpecificEnthalpyKjPerKg,
    double HeatTransferKw,
    double AvailableConductanceKwPerKelvin,
    double EffectiveConductanceKwPerKelvin,
    double ColdSidePressureLossKpa,
    SweetwaterCondenserState? HotSide)
{
    public WaterSupplyWorkCounters Work { get; init; }

    /// <summary>
    /// Defined as the condensate flow, so steam in and condensate out can never differ.
    /// </summary>
    public double ExtractedSteamMassFlowKgPerSecond => CondensateMassFlowKgPerSecond;

    /// <summary>
    /// Always zero, since both flows are the same stored value.
    /// </summary>
    public double MassResidualKgPerSecond =>
        ExtractedSteamMassFlowKgPerSecond - CondensateMassFlowKgPerSecond;

    /// <summary>
    /// Heat duty minus the feedwater enthalpy gain; e.g. 1000 kW, 10 kg/s and a 100 kJ/kg rise give
    /// 0.
    /// </summary>
    public double ColdSideEnergyResidualKw =>
        HeatTransferKw - Input.FeedwaterMassFlowKgPerSecond *
            (PostCondenserFeedwaterSpecificEnthalpyKjPerKg -
             Input.PostEconomizerFeedwaterSpecificEnthalpyKjPerKg);

    /// <summary>
    /// With no hot-side state the whole duty counts as residual, so only a zero duty balances.
    /// </summary>
    public double HotSideEnergyResidualKw =>
        HotSide is { } state
            ? HeatTransferKw - ExtractedSteamMassFlowKgPerSecond *
              (state.ExtractedSteamSpecificEnthalpyKjPerKg - state.CondensateSpecificEnthalpyKjPerKg)
            : HeatTransferKw;

    /// <summary>
    /// Term for term the same value as the hot-side residual, since both flows match, but 0 rather
    /// than the full duty when the hot-side state is absent.
    /// </summary>
    public double ExtractionEnergyResidualKw =>
        HotSide is null
            ? 0.0
            : -ExtractedSteamMassFlowKgPerSecond * HotSide.ExtractedSteamSpecificEnthalpyKjPerKg +
              HeatTransferKw + CondensateMassFlowKgPerSecond * HotSide.CondensateSpecificEnthalpyKjPerKg;
}

/// <summary>
/// Derives from InvalidOperationException, so handlers catching that base type also catch it.
/// </summary>
internal sealed class SweetwaterCondenserConvergenceException(string message) : InvalidOperationException(message);
