/*
 * Immutable per-bank superheater record pairing a thermal stage with inlet and outlet steam
 * streams, requested versus applied gas-to-metal and metal-to-steam powers, two solver flags and
 * four balance residuals. As a record, two instances compare equal when all of their members
 * compare equal.
 */
using Sollania.Contracts.Thermal;

namespace Sollania.Contracts.Zonal;

public sealed record SuperheaterBankSnapshot
{
    public required ThermalStageSnapshot Thermal { get; init; }

    public required SteamStreamSnapshot SteamIn { get; init; }

    public required SteamStreamSnapshot SteamOut { get; init; }

    public required double ConductanceFraction { get; init; }

    public required double EffectiveMetalToSteamConductanceKwPerKelvin { get; init; }

    /// <summary>
    /// Requested and applied powers are separate members, so a consumer can compare them. Nothing
    /// in this record ties one to the other.
    /// </summary>
    public required double RequestedGasToMetalPowerKw { get; init; }

    public required double GasToMetalPowerKw { get; init; }

    public required double RequestedMetalToSteamPowerKw { get; init; }

    public required double MetalToSteamPowerKw { get; init; }

    public required double MetalStorageRateKw { get; init; }

    public required double LatentHeatingPowerKw { get; init; }

    public required double SensibleSuperheatingPowerKw { get; init; }

    public required double SteamEnthalpyRisePowerKw { get; init; }

    /// <summary>
    /// Both flags are stored as given, with no check against the power fields.
    /// </summary>
    public required bool UsedAnalyticSolution { get; init; }

    public required bool MetalMaximumTemperatureLimited { get; init; }

    public required ThermalResidual GasBalanceResidual { get; init; }

    public required ThermalResidual SteamBalanceResidual { get; init; }

    public required ThermalResidual MetalBalanceResidual { get; init; }

    public required ThermalResidual OverallBalanceResidual { get; init; }
}
