using System.Text.Json.Serialization;

using Sollania.Contracts.Thermal;

namespace Sollania.Contracts.Zonal;

/// <summary>
/// Immutable estimation-time snapshot of one spatially distributed furnace zone.
/// </summary>
/// <remarks>
/// <para>
/// All energy powers use the project canonical sign convention: positive power means
/// heat enters the named component from gas or from another named component. Negative
/// radiative or convective net powers mean heat leaves gas, metal, or envelope.
/// </para>
/// <para>
/// Tube waterwalls are explicit metal nodes. Boiler water in the tube and in the
/// downcomer is not stored as a thermal capacitance; its state is produced by the
/// force-free drum-loop continuity model. Central tube water and annular downcomer
/// water therefore appear only through mass flows, enthalpies and convective surface
/// powers in that separate hydraulic model.
/// </para>
/// </remarks>
public sealed record FurnaceZoneSnapshot
{
    /// <summary>
    /// Shared zone metadata and convected gas state.
    /// </summary>
    public required ThermalZoneSnapshot Common { get; init; }

    /// <summary>
    /// Snapshot-local net radiative exchange to waterwalls and envelope.
    /// </summary>
    public required NetRadiativeExchangeSnapshot NetRadiation { get; init; }

    /// <summary>
    /// Net radiation from gas to waterwall metal.
    /// </summary>
    public required double WaterwallsRadiativeNetPowerFromGasKw { get; init; }

    /// <summary>
    /// Convection from gas to waterwall metal.
    /// </summary>
    public required double WaterwallsConvectiveNetPowerFromGasKw { get; init; }

    /// <summary>
    /// Net radiation from gas to envelope.
    /// </summary>
    public required double EnvelopeRadiativeNetPowerFromGasKw { get; init; }

    /// <summary>
    /// Convection from gas to envelope.
    /// </summary>
    public required double EnvelopeConvectiveNetPowerFromGasKw { get; init; }

    /// <summary>
    /// Boundary heat rate from waterwall metal to water, positive when water receives heat.
    /// </summary>
    public required double WaterwallsMetalToWaterPowerKw { get; init; }

    /// <summary>
    /// Waterwall metal heat storage rate.
    /// </summary>
    public required double WaterwallsMetalStorageRateKw { get; init; }

    /// <summary>
    /// Envelope heat storage rate.
    /// </summary>
    public required double EnvelopeStorageRateKw { get; init; }

    /// <summary>
    /// Envelope heat loss to the finite environment node.
    /// </summary>
    public required double EnvelopeEnvironmentLossPowerKw { get; init; }

    /// <summary>
    /// Positive environment-to-envelope returned power when backflux is modelled.
    /// </summary>
    public required double EnvelopeEnvironmentHeatGainPowerKw { get; init; }

    /// <summary>
    /// Net envelope-environment power: returned heat minus loss.
    /// </summary>
    public required double EnvelopeEnvironmentNetPowerKw { get; init; }

    /// <summary>
    /// Local waterwall-metal node.
    /// </summary>
    public required ThermalNodeSnapshot WaterwallsMetalNode { get; init; }

    /// <summary>
    /// Local envelope node.
    /// </summary>
    public required ThermalNodeSnapshot EnvelopeNode { get; init; }

    /// <summary>
    /// Gas zone residual: inlet enthalpy + gas-available heat - radiation - convection - outlet enthalpy.
    /// </summary>
    public required ThermalResidual GasBalanceResidual { get; init; }

    /// <summary>
    /// Waterwall metal residual: accumulation = gas convection + radiative absorption - water power -
    /// external loss.
    /// </summary>
    public required ThermalResidual WaterwallsMetalBalanceResidual { get; init; }

    /// <summary>
    /// Envelope residual: accumulation = gas convection + gas radiation - environment loss + backflux.
    /// </summary>
    public required ThermalResidual EnvelopeBalanceResidual { get; init; }

    /// <summary>
    /// Environment residual including explicit backflux exchange.
    /// </summary>
    public required ThermalResidual ExternalBalanceResidual { get; init; }
}
