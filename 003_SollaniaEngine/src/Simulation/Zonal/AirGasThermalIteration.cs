/*
 * Holds one air/gas thermal iteration's outputs together: combustion and efficiency results, the
 * air stream at the preheater inlet, power terms, and stack pressure.
 */
using Sollania.Engine.Simulation.Zonal.Combustion;
using Sollania.Engine.Simulation.Zonal.Recovery;

namespace Sollania.Engine.Simulation.Zonal;

/// <summary>
/// As a positional record, two iterations are equal only when all nine components match.
/// </summary>
internal sealed record AirGasThermalIteration(
    CombustionResult Combustion,
    DynamicReleaseEfficiencyResult DynamicEfficiency,
    CombustionAirRecoveryStream AirAtPreheaterInlet,
    double AppliedPreheatPowerKw,
    double AmbientAirPowerKw,
    double ElectricalPowerKw,
    double MotorLossPowerKw,
    double InducedFanHeatPowerKw,
    double StackPressureKpaAbsolute);
