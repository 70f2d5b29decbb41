/*
 * Holds a flat set of engine diagnostic readings as a record whose members are all doubles
 * settable only in an object initializer. A snapshot cannot change once built, and two snapshots
 * compare equal when every value matches.
 */
namespace Sollania.Contracts.Snapshots;

/// <summary>
/// Sealed, so no type can derive from it; a changed copy is made with a with-expression.
/// </summary>
public sealed record EngineDiagnosticSnapshot
{
    /// <summary>
    /// A property left out of the initializer reads as 0, so a zero cannot be told apart from a
    /// value never supplied.
    /// </summary>
    public double WaterLevelFalseDeltaMm { get; init; }
    public double SteamAccumulationRateKgPerSecond { get; init; }
    public double SteamRecondensedKgPerSecond { get; init; }
    public double SteamDeliverableKgPerSecond { get; init; }
    public double FinalSuperheaterOutletQuality { get; init; }
    public double HeaderLinePressureDropBar { get; init; }
    public double FlameHeatInjectionKw { get; init; }
    public double GasStorageKw { get; init; }
    public double WallStorageKw { get; init; }
    public double ShellStorageKw { get; init; }
    public double LatentStorageKw { get; init; }
    public double StackStorageKw { get; init; }
    public double TotalUtilityKw { get; init; }
    /// <summary>
    /// The residual and sink totals are kept apart, and the record enforces no balance between
    /// them.
    /// </summary>
    public double GasResidualTotalKw { get; init; }
    public double GasSinksTotalKw { get; init; }
    public double GasResidualCoreKw { get; init; }
    public double HeatRecoveryResidualKw { get; init; }
    public double GasSinksCoreKw { get; init; }
    public double GasSinksBranchKw { get; init; }
    public double InitialStackAvailableKw { get; init; }
    public double SteamOnlyEfficiency { get; init; }
    public double RecoveryEfficiency { get; init; }
    public double WaterFeedTemperatureC { get; init; }
    public double EvaporatorGasInC { get; init; }
    public double EvaporatorGasOutC { get; init; }
    public double DomeShellTemperatureC { get; init; }
    public double SteamToShellHeatKw { get; init; }
    public double StackToFeedHeatKw { get; init; }
    public double EconomizerStackFraction { get; init; }
    public double EconomizerEfficiencyGain { get; init; }
    public double EconomizerLineStorageKw { get; init; }
    public double ExternalAirMassFlowKgPerSecond { get; init; }
    public double EffectiveGasHeatCapacityKwPerC { get; init; }
    /// <summary>
    /// This member, like the rest, is not validated, so NaN, infinity or negative values are stored
    /// as given.
    /// </summary>
    public double FlameTemperatureCapC { get; init; }
}
