/*
 * Holds the hydraulic settings of one feedwater spray branch and a record of one computed
 * operating point of such a branch. The settings come from a zonal spray branch configuration and
 * are checked as a whole by Validate. Validate passes each setting to
 * FeedwaterPumpingParameters.Range with a lower bound, an upper bound and the property name. The
 * point record splits the pressure drop into line, regulation, nozzle, check valve and static
 * elevation parts, next to flow, opening and margin.
 */
using Sollania.Contracts.Zonal;

namespace Sollania.Engine.Simulation.Zonal.Feedwater;

public sealed record FeedwaterSprayBranchParameters
{
    public required double LineResistanceKpaPerMassFlowSquared { get; init; }
    public required double RegulationResistanceKpaPerMassFlowSquared { get; init; }
    public required double NozzleResistanceKpaPerMassFlowSquared { get; init; }
    public required double ElevationMetres { get; init; }
    public required double CheckValveCrackingPressureKpa { get; init; }
    public required double MinimumLiquidSubcoolingKelvin { get; init; }
    public required double MinimumNozzleDifferentialPressureKpa { get; init; }

    /// <summary>
    /// Copies each configuration field across unchanged and does no checks, so callers must call
    /// Validate before using the values.
    /// </summary>
    public static FeedwaterSprayBranchParameters FromConfiguration(
        ZonalSprayBranchConfiguration value) =>
        new()
        {
            LineResistanceKpaPerMassFlowSquared = value.LineResistanceKpaPerMassFlowSquared,
            RegulationResistanceKpaPerMassFlowSquared = value.RegulationResistanceKpaPerMassFlowSquared,
            NozzleResistanceKpaPerMassFlowSquared = value.NozzleResistanceKpaPerMassFlowSquared,
            ElevationMetres = value.ElevationMetres,
            CheckValveCrackingPressureKpa = value.CheckValveCrackingPressureKpa,
            MinimumLiquidSubcoolingKelvin = value.MinimumLiquidSubcoolingKelvin,
            MinimumNozzleDifferentialPressureKpa = value.MinimumNozzleDifferentialPressureKpa
        };

    /// <summary>
    /// Bounds are inclusive or exclusive only as Range treats them; the upper bound for every value
    /// is a fixed finite number.
    /// </summary>
    public void Validate()
    {
        FeedwaterPumpingParameters.Range(
            LineResistanceKpaPerMassFlowSquared,
            0.0,
            1.0e6,
            nameof(LineResistanceKpaPerMassFlowSquared));
        // Regulation and nozzle resistance have a lower bound of 1.0e-9 rather than zero, while
        // line resistance may be zero.
        FeedwaterPumpingParameters.Range(
            RegulationResistanceKpaPerMassFlowSquared,
            1.0e-9,
            1.0e6,
            nameof(RegulationResistanceKpaPerMassFlowSquared));
        FeedwaterPumpingParameters.Range(
            NozzleResistanceKpaPerMassFlowSquared,
            1.0e-9,
            1.0e6,
            nameof(NozzleResistanceKpaPerMassFlowSquared));
        FeedwaterPumpingParameters.Range(
            ElevationMetres,
            0.0,
            1000.0,
            nameof(ElevationMetres));
        FeedwaterPumpingParameters.Range(
            CheckValveCrackingPressureKpa,
            0.0,
            10000.0,
            nameof(CheckValveCrackingPressureKpa));
        // A subcooling of zero fails the lower bound of 0.001 K.
        FeedwaterPumpingParameters.Range(
            MinimumLiquidSubcoolingKelvin,
            0.001,
            100.0,
            nameof(MinimumLiquidSubcoolingKelvin));
        FeedwaterPumpingParameters.Range(
            MinimumNozzleDifferentialPressureKpa,
            0.0,
            20000.0,
            nameof(MinimumNozzleDifferentialPressureKpa));
    }
}

/// <summary>
/// The residual and nozzle inlet pressure are nullable, so a point may carry no value for them.
/// </summary>
public sealed record FeedwaterBranchHydraulicPoint(
    double EffectiveOpening,
    double MassFlowKgPerSecond,
    double BackPressureKpaAbsolute,
    double LineLossKpa,
    double RegulationLossKpa,
    double NozzleLossKpa,
    double CheckValveLossKpa,
    double StaticElevationKpa,
    double PressureMarginKpa,
    double? HydraulicResidualKpa,
    double? NozzleInletPressureKpaAbsolute);
