using System.Runtime.CompilerServices;
using Sollania.Engine.Simulation.Zonal.Combustion;

namespace Sollania.Engine.Simulation.Zonal.AirGasNetwork;

/// <summary>
/// One committed, non-observable tri-coupled air-gas solution.
/// </summary>
internal sealed record ZonalAirGasResult(
    ZonalPlantStepResult Plant,
    AirFedCombustionResult AirFedCombustion,
    AirGasNetworkResult Network,
    AirGasThermalBoundary ThermalBoundary,
    AirGasFanPower ForcedFan,
    AirGasFanPower InducedFan,
    int OuterIterations,
    double TemperatureResidualKelvin,
    double RelativeFlowResidual,
    double PreheaterEnergyResidualKw);
