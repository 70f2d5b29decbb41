/*
 * Declares two value records: a prepared sample of duration, useful and chemical input energy and
 * credited steam mass, and a window result with optional efficiency.
 */
namespace Sollania.Engine.Simulation.Zonal.Efficiency;

internal readonly record struct PreparedDirectBoilerEfficiencySample(
    double DurationSeconds,
    double UsefulEnergyKj,
    double ChemicalInputEnergyKj,
    double CreditedProcessSteamMassKg);

internal readonly record struct DirectBoilerEfficiencyWindowResult(
    double? EfficiencyFraction,
    double UsefulEnergyKj,
    double ChemicalInputEnergyKj,
    double EffectiveWindowDurationSeconds,
    bool IsAvailable);
