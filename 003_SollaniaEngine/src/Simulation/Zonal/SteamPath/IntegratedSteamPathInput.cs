/*
 * Gathers into one immutable value the steam-water, dual safety, combustion and heat recovery
 * stage results, together with operator switches, feedwater conditions, excess air ratios,
 * pressures, and the simulation step index and time.
 */
using Sollania.Engine.Simulation.Zonal.Combustion;
using Sollania.Engine.Simulation.Zonal.Coupling;
using Sollania.Engine.Simulation.Zonal.Exhaust;
using Sollania.Engine.Simulation.Zonal.Safety;

namespace Sollania.Engine.Simulation.Zonal.SteamPath;

/// <summary>
/// As a positional record, equality compares each member through its own Equals, and a
/// with-expression yields a copy with chosen members changed.
/// </summary>
public sealed record IntegratedSteamPathInput(
    SteamWaterCoupledSystemResult SteamWater,
    DualSafetyBoundaryResult DualSafety,
    CombustionResult Combustion,
    HeatRecoveryStackSystemResult RecoveryAndStack,
    double ProcessValveOpening,
    double FactoryBoundaryPressureKpaAbsolute,
    bool SafetyValveManualOverride,
    bool SuperheaterSafetyValveManualOverride,
    bool AirGasAutomaticEnabled,
    bool OxygenTrimEnabled,
    double FeedwaterMassFlowKgPerSecond,
    double FeedwaterTemperatureKelvin,
    double BaseFuelExcessAirRatio,
    double AssistFuelExcessAirRatio,
    long StepIndex,
    double SimulationTimeSeconds,
    double FlueGasMeasurementPressureKpaAbsolute
);
