using Sollania.Contracts.Zonal;

namespace Sollania.Engine.Simulation.Zonal.AirGasNetwork;

/// <summary>Builds the fixed network and the power coupling from the zonal air/gas configuration.</summary>
internal static class AirGasConfigurationAdapter
{
    private const string Provenance = "Assumed aerodynamic/control data; not plant calibration.";

    /// <summary>
    /// Resistances in component order, the intake drawing from the ambient reservoir. All nodes sit
    /// at the intake datum except the stack top, raised by the stack height. The recovery edges
    /// follow the thermal series order.
    /// </summary>
    internal static AirGasNetworkParameters Parameters(ZonalPlantConfiguration configuration)
    {
        var c = configuration.AirGas;
        ZonalAirGasResistanceConfiguration[] path = [c.Intake, c.ForcedDraftFan, c.CommonDuct, c.AirPreheaterAir, c.BagasseDamper, c.GrateAndBed, c.GasDamper, c.GasBurnerHead, c.FinalSuperheater, c.PrimarySuperheater, c.Evaporator, c.Economizer, c.AirPreheaterGas, c.InducedDraftDuct, c.InducedDraftFan, c.DischargeDuct, c.Stack];
        var resistances = path.Select((r, i) => new AirGasResistance(r.InletAreaSquareMetres, r.OutletAreaSquareMetres, r.LinearPaPerKgPerSecond, r.LossCoefficient, i == (int)AirGasComponent.Intake)).ToArray();
        var elevations = new double[AirGasNetworkTopology.NodeCount];
        elevations[(int)AirGasNode.StackTop] = c.StackHeightMetres;
        return new(new AirGasNetworkTopology(configuration.HeatRecovery.SeriesOrder == HeatRecoverySeriesOrder.EconomizerThenAirPreheater), resistances, elevations, Fan(c.ForcedDraft), Fan(c.InducedDraft), Provenance);
    }

    internal static AirGasCouplingOptions Coupling(ZonalAirGasConfiguration c) => new(c.ForcedDraft.FanEfficiency, c.ForcedDraft.MotorEfficiency, c.InducedDraft.FanEfficiency, c.InducedDraft.MotorEfficiency, Provenance);

    /// <summary>The configuration characterizes each curve from shutoff, so the minimum reference flow is zero.</summary>
    private static AirGasFanCurve Fan(ZonalAirGasFanConfiguration f) => new(f.ShutoffTotalPressurePa, f.QuadraticPaPerVolumeFlowSquared, f.ReferenceDensityKgPerCubicMetre, 0, f.MaximumReferenceVolumeFlow, f.MinimumRunningSpeedRatio, f.MaximumSpeedRatio, f.StoppedLossCoefficient);
}
