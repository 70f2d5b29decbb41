/*
 * Converts one fan's solved operating point into fluid work, shaft power after fan efficiency and
 * electrical input after motor efficiency; motor/drive loss is the gap between electrical and
 * shaft power.
 */
using System.Runtime.CompilerServices;
using Sollania.Engine.Simulation.Zonal.Combustion;

namespace Sollania.Engine.Simulation.Zonal.AirGasNetwork;

/// <summary>
/// Physical fan work and sourced motor/drive electricity for one committed network state.
/// </summary>
internal readonly record struct AirGasFanPower(double FluidPowerKw, double ShaftPowerKw, double ElectricalPowerKw)
{
    internal double MotorLossPowerKw => ElectricalPowerKw - ShaftPowerKw;

    internal static AirGasFanPower From(
        AirGasComponentResult fan,
        double fanEfficiency,
        double motorEfficiency)
    {
        var volumeFlow = fan.InletVolumeFlowCubicMetresPerSecond;
        // Pa times m³/s gives watts, so dividing by 1000 yields kW; for example, 50 m³/s at 2000
        // Pa gives 100 kW.
        var fluidKw = volumeFlow * fan.FanTotalRisePa / 1000d;
        // Work that is NaN, infinite or negative, such as from reverse flow or a negative rise,
        // throws instead of being propagated.
        if (!double.IsFinite(fluidKw) || fluidKw < 0d)
        {
            throw new InvalidOperationException(
                "Fan work is outside the characterized forward domain.");
        }

        // With fan efficiency 0.8 and motor efficiency 0.95, 100 kW fluid work becomes 125 kW
        // shaft and about 131.6 kW electrical.
        var mechanicalKw = fluidKw / fanEfficiency;
        var electricalKw = mechanicalKw / motorEfficiency;
        return new AirGasFanPower(fluidKw, mechanicalKw, electricalKw);
    }
}
