/*
 * Bundles one step's steam-path results, from separation and superheating through safety valves,
 * outlet, drum level and flue-gas measurement. It derives mass and energy balance residuals from
 * those parts; each residual is zero when the flows agree.
 */
using Sollania.Engine.Simulation.Zonal.DrumLevel;
using Sollania.Engine.Simulation.Zonal.FlueGasMeasurement;
using Sollania.Engine.Simulation.Zonal.Safety;
using Sollania.Engine.Simulation.Zonal.Separation;
using Sollania.Engine.Simulation.Zonal.SteamOutlet;
using Sollania.Engine.Simulation.Zonal.Zones;

namespace Sollania.Engine.Simulation.Zonal.SteamPath;

public sealed record IntegratedSteamPathResult(
    SteamSeparationResult Separation,
    SuperheaterTrainResult SuperheaterTrain,
    DualSafetyBoundaryResult DualSafety,
    SteamOutletResult SteamOutlet,
    DrumLevelDynamicsResult DrumLevel,
    FlueGasMeasurementResult FlueGasMeasurement,
    double AvailableDrumWithdrawalMassFlowKgPerSecond)
{
    /// <summary>
    /// The drum's safety boundary is taken from the dual result.
    /// </summary>
    public SafetyBoundaryResult Safety => DualSafety.DrumSafety;

    /// <summary>
    /// The superheater's safety boundary is taken from the dual result.
    /// </summary>
    public SafetyBoundaryResult SuperheaterSafety => DualSafety.SuperheaterSafety;

    /// <summary>
    /// Flows leaving the drum: delivered safety-valve flow, separated process steam, and steam
    /// extracted for water supply.
    /// </summary>
    public double AccountedWithdrawalMassFlowKgPerSecond =>
        Safety.DeliveredSafetyMassFlowKgPerSecond +
        Separation.ProcessMassFlowKgPerSecond +
        SuperheaterTrain.WaterSupply.ExtractedSteamMassFlowKgPerSecond;

    /// <summary>
    /// A positive value means withdrawal exceeds the accounted flows. Example: 10 available against
    /// 0.5 + 9.2 + 0.2 = 9.9 leaves 0.1 kg/s.
    /// </summary>
    public double WithdrawalMassResidualKgPerSecond =>
        AvailableDrumWithdrawalMassFlowKgPerSecond - AccountedWithdrawalMassFlowKgPerSecond;

    /// <summary>
    /// Residual after the drum safety branch leaves the process pipe. The complete
    /// drum balance is <see cref="WithdrawalMassResidualKgPerSecond"/>.
    /// </summary>
    public double ProcessPathMassResidualKgPerSecond =>
        Separation.ProcessMassFlowKgPerSecond +
        SuperheaterTrain.Attemperator.AdmittedWaterMassFlowKgPerSecond -
        SuperheaterSafety.DeliveredSafetyMassFlowKgPerSecond -
        SteamOutlet.HeaderInletMassFlowKgPerSecond;

    /// <summary>
    /// Residual of the coupled final-stage superheater outlet and safety-valve split.
    /// </summary>
    public double PostSuperheaterSplitEnergyResidualKw =>
        SuperheaterTrain.Final.SteamOut.EnthalpyFlowKw -
        SuperheaterSafety.SafetyEnergyFlowKw -
        SteamOutlet.HeaderInletMassFlowKgPerSecond *
        SuperheaterTrain.Final.SteamOut.SpecificEnthalpyKjPerKg;
}
