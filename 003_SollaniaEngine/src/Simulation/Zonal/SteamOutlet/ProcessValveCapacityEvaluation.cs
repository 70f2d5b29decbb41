/*
 * Immutable record carrying one valve capacity result: opening, area, mass-flow capacity, regime
 * and pressure ratios.
 */
namespace Sollania.Engine.Simulation.Zonal.SteamOutlet;

public sealed record ProcessValveCapacityEvaluation(
    double EffectiveOpening,
    double EffectiveAreaSquareMetres,
    double CapacityMassFlowKgPerSecond,
    ProcessSteamFlowRegime Regime,
    double PressureRatio,
    double CriticalPressureRatio);
