/*
 * Records one hydraulic operating point of a pump manifold: pressures, losses, a residual, and the
 * total flow split into feedwater and spray branches.
 */
namespace Sollania.Engine.Simulation.Zonal.Feedwater;

public sealed record FeedwaterManifoldHydraulicPoint(
    double CollectorPressureKpaAbsolute,
    double TotalMassFlowKgPerSecond,
    double SuctionPressureKpaAbsolute,
    double PumpDifferentialPressureKpa,
    double PumpDischargePressureKpaAbsolute,
    double SuctionLossKpa,
    double CommonDischargeLossKpa,
    double CommonHydraulicResidualKpa,
    FeedwaterBranchHydraulicPoint Feedwater,
    FeedwaterBranchHydraulicPoint Spray)
{
    /// <summary>
    /// Total flow minus both branch flows, so a total of 10 with branches of 6 and 3 gives 1.
    /// </summary>
    public double MassResidualKgPerSecond =>
        TotalMassFlowKgPerSecond - Feedwater.MassFlowKgPerSecond - Spray.MassFlowKgPerSecond;
}
