/*
 * Immutable snapshot records for the steam path, with the integrated record nesting the separation
 * and safety records alongside other snapshot types. Every property is required and init-only, so
 * each value must be set in an object initializer and cannot change afterwards.
 */
namespace Sollania.Contracts.Zonal;

/// <summary>
/// A complete read-only view of the post-combustion steam, heat-exchanger,
/// safety, drum-level, process-header, and flue-gas path.  Every field is
/// explicit; no other observation API is needed to understand the objects.
/// </summary>
public sealed record IntegratedSteamPathSnapshot
{
    public required SteamSeparationSnapshot Separation { get; init; }
    public required SuperheaterTrainSnapshot SuperheaterTrain { get; init; }
    public required SteamSafetySnapshot Safety { get; init; }
    /// <summary>
    /// Uses the same record type as Safety, so the two are told apart only by property name.
    /// </summary>
    public required SteamSafetySnapshot SuperheaterSafety { get; init; }
    public required ProcessHeaderFactorySnapshot Process { get; init; }
    public required DrumLevelDynamicsSnapshot DrumLevel { get; init; }
    public required FlueGasMeasurementSnapshot FlueGasMeasurement { get; init; }
    public required double WithdrawalMassResidualKgPerSecond { get; init; }
}

public sealed record SteamSeparationSnapshot
{
    public required double InletMassFlowKgPerSecond { get; init; }
    public required double InletVaporQualityFraction { get; init; }
    public required double SoudersBrownCapacityKgPerSecond { get; init; }
    public required double VelocityRatio { get; init; }
    public required double CarryoverLiquidMassFlowKgPerSecond { get; init; }
    public required double SeparatedLiquidReturnMassFlowKgPerSecond { get; init; }
    public required double ProcessMassFlowKgPerSecond { get; init; }
    /// <summary>
    /// This is the only nullable member in these records, so a snapshot may leave this quality
    /// unset while every other value must be supplied.
    /// </summary>
    public required double? PostDemisterVaporQualityFraction { get; init; }
}

/// <summary>
/// Combines three state flags with an opening, mass flows in kilograms per second, and energy flow
/// in kilowatts.
/// </summary>
public sealed record SteamSafetySnapshot
{
    public required bool IsRuntimeConnected { get; init; }
    public required bool PressureLatchOpen { get; init; }
    public required bool ManualOverrideActive { get; init; }
    public required double EffectiveOpening { get; init; }
    public required double CapacityMassFlowKgPerSecond { get; init; }
    public required double DeliveredMassFlowKgPerSecond { get; init; }
    public required double EnergyFlowKw { get; init; }
}
