#nullable enable

namespace Sollania.Engine.Simulation.Zonal.Attemperation
{
    internal readonly record struct CondensateWaterSupplyInput(
        SweetwaterCondenserInput Condenser,
        bool Enabled,
        double RequestedOpening,
        double SteamPressureKpaAbsolute,
        double MainSteamMassFlowKgPerSecond);
}
