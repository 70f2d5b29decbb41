/*
 * Immutable snapshot of a feedwater manifold: a revision number, a normalized speed, a
 * pressure-sufficiency flag, and masses and energies in kilograms and kilojoules.
 */
namespace Sollania.Engine.Simulation.Zonal.Feedwater;

public sealed record FeedwaterManifoldState(
    long Revision,
    double NormalizedSpeed,
    bool FeedwaterPressureSufficient,
    double PumpedMassKg,
    double FeedwaterMassKg,
    double SprayMassKg,
    double HydraulicEnergyKj,
    double WaterEnergyKj,
    double ShaftEnergyKj,
    double ElectricalEnergyKj,
    double MotorLossEnergyKj,
    double PumpDissipationEnergyKj);
