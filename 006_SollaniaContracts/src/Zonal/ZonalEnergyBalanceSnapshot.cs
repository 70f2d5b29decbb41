/*
 * Gathers one zone's energy balance as immutable required values: rates in kilowatts, energies in
 * kilojoules, a boundary identifier, and nested steam-water transfer, efficiency and residual
 * snapshots.
 */
using Sollania.Contracts.Thermal;

namespace Sollania.Contracts.Zonal;

public sealed record ZonalEnergyBalanceSnapshot
{
    public required double AirInletSensiblePowerKw { get; init; }

    public required double FanElectricalPowerKw { get; init; }

    public required double FanMotorLossPowerKw { get; init; }

    public required ZonalEnergyBoundaryId BoundaryId { get; init; }

    public required double ChemicalInputPowerKw { get; init; }

    public required double ReleasedChemicalPowerKw { get; init; }

    public required double UnreleasedChemicalPowerKw { get; init; }

    public required SteamWaterHeatTransferSnapshot SteamWaterHeatTransfer { get; init; }

    public required double HotSideDirectEnvironmentLossPowerKw { get; init; }

    public required double HotSideDirectEnvironmentHeatGainPowerKw { get; init; }

    /// <summary>
    /// Stored as given; nothing here computes it from the loss and gain values above.
    /// </summary>
    public required double HotSideDirectEnvironmentNetPowerKw { get; init; }

    public required double StackExhaustSensiblePowerKw { get; init; }

    public required double HotSideAndRecoveryStorageRateKw { get; init; }

    public required ZonalEfficiencySnapshot Efficiencies { get; init; }

    public required ThermalResidual InstantaneousResidual { get; init; }

    public required double StepResidualEnergyKj { get; init; }

    /// <summary>
    /// Set separately from the step residual; this record does not add steps into it.
    /// </summary>
    public required double AccumulatedResidualEnergyKj { get; init; }
}
