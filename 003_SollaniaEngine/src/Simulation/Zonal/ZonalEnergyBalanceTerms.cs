/*
 * Turns one step's zonal power terms into a read-only energy balance snapshot. The snapshot holds
 * the gross heat passed to steam and water, a residual that sets inflows against outflows, the
 * share of chemical input that each term takes, and the residual energy for the step. The optional
 * air, fan and boundary fields in the terms record default to zero and false. When they are left
 * at those defaults, the snapshot reports the fuel-chemical boundary with no air or fan
 * contributions. Every ratio goes through DivideOrNull, which uses the same minimum reference
 * power that is passed to the residual.
 */
using Sollania.Contracts.Thermal;
using Sollania.Contracts.Zonal;

namespace Sollania.Engine.Simulation.Zonal;

/// <summary>
/// Public-only zonal balance terms. Boundary signs map into <see cref="ThermalResidual.FromPowerTerms"/>.
/// </summary>
internal readonly record struct ZonalEnergyBalanceTerms(
    double ChemicalInputPowerKw,
    double ReleasedChemicalPowerKw,
    double UnreleasedChemicalPowerKw,
    double AppliedEvaporationPowerKw,
    double SuperheaterTrainMetalToSteamPowerKw,
    double AppliedFeedwaterPreheatPowerKw,
    double HotSideDirectEnvironmentLossPowerKw,
    double HotSideDirectEnvironmentHeatGainPowerKw,
    double StackExhaustSensiblePowerKw,
    double HotSideAndRecoveryStorageRateKw,
    double AirInletSensiblePowerKw = 0d,
    double FanElectricalPowerKw = 0d,
    double FanMotorLossPowerKw = 0d,
    bool AirGasBoundary = false);

/// <summary>
/// Projects internal zonal energy terms into the read-only <see cref="ZonalEnergyBalanceSnapshot"/>.
/// </summary>
internal static class ZonalEnergyBalanceProjector
{
    /// <summary>
    /// The accumulated residual is copied into the snapshot as given and is not updated here. Only
    /// the step residual is derived, as residual power times stepSeconds: 2 kW over 0.02 s gives
    /// 0.04 kJ.
    /// </summary>
    public static ZonalEnergyBalanceSnapshot Create(
        ZonalEnergyBalanceTerms terms,
        double accumulatedResidualEnergyKj,
        double minimumBalanceReferencePowerKw,
        double stepSeconds)
    {
        // The three working-fluid heat paths are summed once, for example 500 + 120 + 80 = 700 kW.
        // That total is reused as the snapshot total, as an outgoing residual term and as the
        // numerator of the utilization fraction.
        var appliedSteamWaterHeatPowerKw = terms.AppliedEvaporationPowerKw
            + terms.SuperheaterTrainMetalToSteamPowerKw
            + terms.AppliedFeedwaterPreheatPowerKw;

        var steamWaterHeatTransfer = new SteamWaterHeatTransferSnapshot
        {
            AppliedEvaporationPowerKw = terms.AppliedEvaporationPowerKw,
            SuperheaterTrainMetalToSteamPowerKw = terms.SuperheaterTrainMetalToSteamPowerKw,
            AppliedFeedwaterPreheatPowerKw = terms.AppliedFeedwaterPreheatPowerKw,
            TotalGrossHeatTransferPowerKw = appliedSteamWaterHeatPowerKw
        };

        // The first argument gathers the inflows: chemical input, sensible air heat at the inlet
        // and fan electrical power. The second gathers the outflows. Environment heat gain is
        // subtracted there, so a gain offsets losses on the outgoing side. Released chemical power
        // does not appear directly.
        var instantaneousResidual = ThermalResidual.FromPowerTerms(
            terms.ChemicalInputPowerKw + terms.AirInletSensiblePowerKw + terms.FanElectricalPowerKw,
            terms.UnreleasedChemicalPowerKw
                + appliedSteamWaterHeatPowerKw
                + terms.FanMotorLossPowerKw
                + terms.HotSideDirectEnvironmentLossPowerKw
                - terms.HotSideDirectEnvironmentHeatGainPowerKw
                + terms.StackExhaustSensiblePowerKw
                + terms.HotSideAndRecoveryStorageRateKw,
            minimumBalanceReferencePowerKw);

        // Every fraction divides by chemical input except utilization, which divides by released
        // chemical power. Any fraction whose denominator is too small comes out null rather than
        // huge.
        var efficiency = new ZonalEfficiencySnapshot
        {
            CombustionReleaseEfficiencyFraction = DivideOrNull(
                terms.ReleasedChemicalPowerKw,
                terms.ChemicalInputPowerKw,
                minimumBalanceReferencePowerKw),
            ReleasedHeatToSteamWaterUtilizationFraction = DivideOrNull(
                appliedSteamWaterHeatPowerKw,
                terms.ReleasedChemicalPowerKw,
                minimumBalanceReferencePowerKw),
            UnreleasedChemicalFraction = DivideOrNull(
                terms.UnreleasedChemicalPowerKw,
                terms.ChemicalInputPowerKw,
                minimumBalanceReferencePowerKw),
            HotSideDirectEnvironmentLossFraction = DivideOrNull(
                terms.HotSideDirectEnvironmentLossPowerKw,
                terms.ChemicalInputPowerKw,
                minimumBalanceReferencePowerKw),
            HotSideDirectEnvironmentHeatGainFraction = DivideOrNull(
                terms.HotSideDirectEnvironmentHeatGainPowerKw,
                terms.ChemicalInputPowerKw,
                minimumBalanceReferencePowerKw),
            HotSideDirectEnvironmentNetFraction = DivideOrNull(
                terms.HotSideDirectEnvironmentLossPowerKw - terms.HotSideDirectEnvironmentHeatGainPowerKw,
                terms.ChemicalInputPowerKw,
                minimumBalanceReferencePowerKw),
            StackExhaustSensibleFraction = DivideOrNull(
                terms.StackExhaustSensiblePowerKw,
                terms.ChemicalInputPowerKw,
                minimumBalanceReferencePowerKw),
            HotSideAndRecoveryStorageFraction = DivideOrNull(
                terms.HotSideAndRecoveryStorageRateKw,
                terms.ChemicalInputPowerKw,
                minimumBalanceReferencePowerKw),
            BalanceResidualFraction = DivideOrNull(
                instantaneousResidual.PowerKw,
                terms.ChemicalInputPowerKw,
                minimumBalanceReferencePowerKw)
        };

        // AirGasBoundary picks the boundary id. The residual, fractions and heat-transfer block
        // all come from the same terms, so they stay consistent within one snapshot.
        return new ZonalEnergyBalanceSnapshot
        {
            BoundaryId = terms.AirGasBoundary ? ZonalEnergyBoundaryId.FuelAirAndFanToWorkingFluidHeatTransfer : ZonalEnergyBoundaryId.FuelChemicalToWorkingFluidHeatTransfer,
            AirInletSensiblePowerKw = terms.AirInletSensiblePowerKw,
            FanElectricalPowerKw = terms.FanElectricalPowerKw,
            FanMotorLossPowerKw = terms.FanMotorLossPowerKw,
            ChemicalInputPowerKw = terms.ChemicalInputPowerKw,
            ReleasedChemicalPowerKw = terms.ReleasedChemicalPowerKw,
            UnreleasedChemicalPowerKw = terms.UnreleasedChemicalPowerKw,
            SteamWaterHeatTransfer = steamWaterHeatTransfer,
            HotSideDirectEnvironmentLossPowerKw = terms.HotSideDirectEnvironmentLossPowerKw,
            HotSideDirectEnvironmentHeatGainPowerKw = terms.HotSideDirectEnvironmentHeatGainPowerKw,
            HotSideDirectEnvironmentNetPowerKw = terms.HotSideDirectEnvironmentLossPowerKw
                - terms.HotSideDirectEnvironmentHeatGainPowerKw,
            StackExhaustSensiblePowerKw = terms.StackExhaustSensiblePowerKw,
            HotSideAndRecoveryStorageRateKw = terms.HotSideAndRecoveryStorageRateKw,
            Efficiencies = efficiency,
            InstantaneousResidual = instantaneousResidual,
            StepResidualEnergyKj = instantaneousResidual.PowerKw * stepSeconds,
            AccumulatedResidualEnergyKj = accumulatedResidualEnergyKj
        };
    }

    /// <summary>
    /// Returns null when the denominator's magnitude is below the minimum. With a 1 kW minimum, a
    /// denominator of 0.5 gives null and a denominator of 800 gives numerator / 800.
    /// </summary>
    private static double? DivideOrNull(double numerator, double denominator, double minimumReferencePowerKw)
    {
        // The negated comparison is false for a NaN denominator, so that case divides and yields
        // NaN instead of null. With a minimum of zero or below, the test never passes, and a zero
        // denominator yields infinity or NaN.
        return !(Math.Abs(denominator) < minimumReferencePowerKw) ? numerator / denominator : null;
    }
}
