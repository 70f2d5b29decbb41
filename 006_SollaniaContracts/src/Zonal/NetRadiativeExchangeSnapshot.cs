using System.Text.Json.Serialization;

using Sollania.Contracts.Thermal;

namespace Sollania.Contracts.Zonal;

/// <summary>
/// Non-evolving net-exchange snapshot for one gas zone.
/// </summary>
/// <remarks>
/// <para>
/// This is the stable-contract type for net waterwall and envelope radiation
/// calculations. It carries only already estimated data.
/// </para>
/// </remarks>
public sealed record NetRadiativeExchangeSnapshot
{
    /// <summary>
    /// Stage whose gas zone supplies radiation.
    /// </summary>
    public required ThermalStageId StageId { get; init; }

    /// <summary>
    /// T_g used by the aggregate net-radiation callback.
    /// </summary>
    public required double EffectiveGasRadiativeTemperatureKelvin { get; init; }

    /// <summary>
    /// Net gas-radiation exchange with tube-metal surface.
    /// </summary>
    public required NetRadiativeDestinationSnapshot Waterwalls { get; init; }

    /// <summary>
    /// Net gas-radiation exchange with envelope surface.
    /// </summary>
    public required NetRadiativeDestinationSnapshot Envelope { get; init; }

    /// <summary>
    /// Total = Waterwalls.NetPowerFromGasKw + Envelope.NetPowerFromGasKw.
    /// </summary>
    public required double TotalNetPowerFromGasKw { get; init; }

    /// <summary>
    /// Total = Waterwalls.AbsorbedFromGasPowerKw + Envelope.AbsorbedFromGasPowerKw.
    /// </summary>
    public required double TotalAbsorbedFromGasPowerKw { get; init; }

    /// <summary>
    /// Total = Waterwalls.ReturnedToGasPowerKw + Envelope.ReturnedToGasPowerKw.
    /// </summary>
    public required double TotalReturnedToGasPowerKw { get; init; }

    /// <summary>
    /// Residual = TotalNetPowerFromGasKw - (TotalAbsorbedFromGasPowerKw - TotalReturnedToGasPowerKw).
    /// A non-zero value identifies signed bidirectional accounting errors and cannot be inferred from either magnitude.
    /// </summary>
    public required ThermalResidual DestinationSumResidual { get; init; }
}
