/*
 * Holds one read-only set of steam-water system values as a sealed record whose every property is
 * required and init-only. A producer must therefore set all of them in one object initializer, and
 * no consumer can change them afterward. Equality compares every property by value, and a
 * with-expression is the way to derive a changed copy.
 */
using Sollania.Contracts.Thermal;

namespace Sollania.Contracts.Zonal;

/// <summary>
/// Because the record is sealed, no derived type can add members, so record equality and printing
/// cover exactly the properties declared here.
/// </summary>
public sealed record SteamWaterSystemSnapshot
{
    /// <summary>
    /// No double member is range-checked or sign-checked here, so negative values, NaN and
    /// infinities are all accepted as given.
    /// </summary>
    public required double Evaporator1PowerKw { get; init; }
    public required double Evaporator2PowerKw { get; init; }
    public required double TotalEvaporationPowerKw { get; init; }
    public required double RequestedEvaporationPowerKw { get; init; }
    public required double AppliedEvaporationPowerKw { get; init; }
    public required double RejectedEvaporationPowerKw { get; init; }
    /// <summary>
    /// Record equality compares this member through its own type's equality, so two snapshots match
    /// only as far as ThermalResidual considers its values equal.
    /// </summary>
    public required ThermalResidual EvaporationApplicationResidual { get; init; }
    public required double InternalEvaporationMassFlowKgPerSecond { get; init; }
    public required double InternalRecondensationMassFlowKgPerSecond { get; init; }
    public required double NetPhaseChangeMassFlowKgPerSecond { get; init; }
    public required double AvailableDrumWithdrawalMassFlowKgPerSecond { get; init; }
    public required double AppliedBlowdownMassFlowKgPerSecond { get; init; }
    public required double BlowdownNetHeatLossPowerKw { get; init; }
    public required double TotalInventoryMassKg { get; init; }
    public required double LiquidInventoryMassKg { get; init; }
    public required double PressureKpaAbsolute { get; init; }
    public required double TemperatureKelvin { get; init; }
    public required double VaporQualityFraction { get; init; }
    public required double StoredEnergyKj { get; init; }
    public required double EnergyAccumulationRateKw { get; init; }
    public required ThermalNodeSnapshot DrumMetalNode { get; init; }
    public required double InventoryToDrumMetalPowerKw { get; init; }
    public required double DrumMetalToEnvironmentPowerKw { get; init; }
    public required double DrumMetalEnvironmentLossPowerKw { get; init; }
    public required double DrumMetalEnvironmentHeatGainPowerKw { get; init; }
    public required double DrumMetalEnvironmentNetPowerKw { get; init; }
    public required double DrumMetalStorageRateKw { get; init; }
    public required double DrumWallCoolingPowerKw { get; init; }
    public required double DrumMetalReturnPowerKw { get; init; }
    /// <summary>
    /// This is the only nullable member: the initializer must still name it, but null is allowed,
    /// so readers must handle the no-value case.
    /// </summary>
    public required double? DrumWallCondensationEquivalentMassFlowKgPerSecond { get; init; }
    public required ThermalResidual DrumMetalBalanceResidual { get; init; }
    public required double MassResidualKgPerSecond { get; init; }

    /// <summary>
    /// Legacy aggregate resultant of inventory energy accumulation and net phase-change return.
    /// Explicit drum-metal energy residual is reported separately.
    /// </summary>
    public required ThermalResidual EnergyResidual { get; init; }

    /// <summary>
    /// Legacy/no-metal-pool energy residual. For this configured-metal slice,
    /// use EnergyResidual plus DrumMetalBalanceResidual for the detailed split.
    /// </summary>
    public required ThermalResidual CombinedEnergyResidual { get; init; }
}
