/*
 * Holds one condensate pressurization operating point as a value: flow, suction and discharge
 * state, nozzle inlet conditions, separate pressure losses, power terms and three residuals.
 */
namespace Sollania.Engine.Simulation.Zonal.Attemperation;

/// <summary>
/// As a readonly record struct it compares by value across all twenty-four fields and cannot be
/// mutated, so changed copies need a with-expression.
/// </summary>
readonly record struct CondensatePressurizationPoint(
    double FlowKgPerSecond,
    double SuctionPressureKpaAbsolute,
    double DischargePressureKpaAbsolute,
    double DifferentialPressureKpa,
    double CondensateSpecificVolumeCubicMetresPerKg,
    double SuctionTemperatureKelvin,
    double NozzleInletPressureKpaAbsolute,
    double NozzleInletTemperatureKelvin,
    double SpraySpecificEnthalpyKjPerKg,
    double EffectiveOpening,
    double InletLossKpa,
    double LineLossKpa,
    double RegulationLossKpa,
    double NozzleLossKpa,
    double CheckValveLossKpa,
    double ElevationPressureKpa,
    double HydraulicPowerKw,
    double WaterPowerKw,
    double ElectricalPowerKw,
    double MotorLossPowerKw,
    double ElevationPowerKw,
    double HydraulicResidualKpa,
    double WaterEnergyResidualKw,
    double ElectricalResidualKw);
