#nullable enable

namespace Sollania.Engine.Simulation.Zonal.Attemperation
{
    using global::Sollania.Contracts.Zonal;

    /// <summary>
    /// Pure hydraulic, mechanical and thermodynamic conditions required to solve
    /// the normalized condensate delivery relationship.
    /// </summary>
    internal sealed record CondensatePressurizationParameters(
        double PressureAtZeroFlowKpa,
        double PressureDroopKpaPerMassFlowSquared,
        double InletResistanceKpaPerMassFlowSquared,
        double HydraulicEfficiencyFraction,
        double MotorEfficiencyFraction,
        double MaximumModeledMassFlowKgPerSecond,
        double MinimumLiquidSubcoolingKelvin)
    {
        internal static CondensatePressurizationParameters FromConfiguration(
            ZonalCondensatePressurizationConfiguration configuration)
        {
            return new CondensatePressurizationParameters(
                configuration.PressureAtZeroFlowKpa,
                configuration.PressureDroopKpaPerMassFlowSquared,
                configuration.InletResistanceKpaPerMassFlowSquared,
                configuration.HydraulicEfficiencyFraction,
                configuration.MotorEfficiencyFraction,
                configuration.MaximumModeledMassFlowKgPerSecond,
                configuration.MinimumLiquidSubcoolingKelvin);
        }
    }
}
