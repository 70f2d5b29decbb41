/*
 * Immutable snapshot of a convective zone that combines the shared thermal-zone snapshot, a
 * superheater-train snapshot and the second evaporator's stage, metal node, residual and envelope
 * with its scalar power terms. The required modifiers force every member to be set when an
 * instance is created.
 */
using Sollania.Contracts.Thermal;

namespace Sollania.Contracts.Zonal;

public sealed record ConvectiveZoneSnapshot
{
    public required ThermalZoneSnapshot Common { get; init; }

    public required SuperheaterTrainSnapshot SuperheaterTrain { get; init; }

    public required ThermalStageSnapshot Evaporator2 { get; init; }

    /// <summary>
    /// These are plain doubles, so no unit, sign or range is enforced here.
    /// </summary>
    public required double Evaporator2ConvectivePowerKw { get; init; }

    public required double Evaporator2GasToMetalPowerKw { get; init; }

    public required double Evaporator2MetalToWaterPowerKw { get; init; }

    public required double Evaporator2MetalStorageRateKw { get; init; }

    public required ThermalNodeSnapshot Evaporator2MetalNode { get; init; }

    public required ThermalResidual Evaporator2MetalBalanceResidual { get; init; }

    public required ThermalEnvelopeSnapshot Envelope { get; init; }
}
