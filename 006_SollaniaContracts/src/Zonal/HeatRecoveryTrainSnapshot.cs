/*
 * Immutable record for a whole heat-recovery train. It holds the gas entering and leaving, the
 * per-stage snapshots, their total recovered power, feedback, a power balance and any clamps
 * applied.
 */
using System.Collections.Immutable;
using Sollania.Contracts.Thermal;

namespace Sollania.Contracts.Zonal;

public sealed record HeatRecoveryTrainSnapshot
{
    public required HeatRecoverySeriesOrder SeriesOrder { get; init; }

    public required HotGasStreamSnapshot GasIn { get; init; }

    public required HotGasStreamSnapshot GasOut { get; init; }

    /// <summary>
    /// ImmutableArray keeps the stage list fixed once the record is built.
    /// </summary>
    public required ImmutableArray<HeatRecoveryStageSnapshot> OrderedStages { get; init; }

    /// <summary>
    /// This is a stored value, not one computed from OrderedStages, so nothing here keeps it equal
    /// to their sum.
    /// </summary>
    public required double TotalRecoveredToColdSidePowerKw { get; init; }

    public required RecoveryFeedbackSnapshot Feedback { get; init; }

    public required ThermalStagePowerBalanceSnapshot Balance { get; init; }

    public required ImmutableArray<ThermalClamp> Clamps { get; init; }
}
