/*
 * Holds one set of energy-flow figures as an immutable value: all twenty members are init-only
 * doubles, set in an object initializer or copied with a with-expression, and two snapshots are
 * equal only when every value matches.
 */
namespace Sollania.Contracts.Snapshots;

public sealed record EngineEnergySnapshot
{
    public double ChemicalPowerKw { get; init; }
    public double CombustionPowerKw { get; init; }
    public double ToWaterKw { get; init; }
    public double ToSuperheaterKw { get; init; }
    public double ToWallKw { get; init; }
    public double ToStackKw { get; init; }
    public double WallLossKw { get; init; }
    public double StackLossKw { get; init; }
    public double ShellLossKw { get; init; }
    public double BlowdownLossKw { get; init; }
    public double RecoveryKw { get; init; }
    public double SteamUtilityKw { get; init; }
    public double EnvironmentalLossKw { get; init; }
    public double StoredGasKw { get; init; }
    public double StoredWallKw { get; init; }
    public double StoredShellKw { get; init; }
    public double StoredLatentKw { get; init; }
    public double StoredStackKw { get; init; }
    /// <summary>
    /// Nothing here derives this from the members above; it keeps whatever the producer assigns,
    /// and an unset member reads as 0.
    /// </summary>
    public double BoilerEfficiencyLhvPercent { get; init; }
    public double BoilerEfficiencyWithBlowdownLhvPercent { get; init; }
}
