/*
 * Immutable record of one steam-water balance along a zone, pairing mass terms in kg/s with energy
 * terms in kW; `required` with `init` makes every value set once at creation.
 */
using Sollania.Contracts.Thermal;

namespace Sollania.Contracts.Zonal;

public sealed record SteamWaterLongitudinalBalanceSnapshot
{
    public required double InputMassFlowKgPerSecond { get; init; }

    public required double OutputMassFlowKgPerSecond { get; init; }

    public required double MassAccumulationRateKgPerSecond { get; init; }

    public required double MassResidualKgPerSecond { get; init; }

    public required double InputPowerKw { get; init; }

    public required double OutputPowerKw { get; init; }

    public required double EnergyAccumulationRateKw { get; init; }

    /// <summary>
    /// The energy residual is a ThermalResidual rather than a plain double like the mass residual.
    /// </summary>
    public required ThermalResidual EnergyResidual { get; init; }
}
