/*
 * Immutable data records that carry one snapshot of a solved air and gas network: its revision
 * counters, convergence figures and residuals, plus per-node, per-port and per-component arrays.
 */
using System.Collections.Immutable;

namespace Sollania.Contracts.Zonal;

/// <summary>
/// Record equality compares each property, but ImmutableArray compares by underlying array
/// reference, so two snapshots holding equal elements in separate arrays are not equal.
/// </summary>
public sealed record AirGasNetworkSnapshot
{
    /// <summary>
    /// Required init-only members make every object initializer set each value, which cannot change
    /// afterwards.
    /// </summary>
    public required long SnapshotSequence { get; init; }
    public required long StepIndex { get; init; }
    public required long ConfigurationRevision { get; init; }
    public required long ActuatorRevision { get; init; }
    public required double SimulationTimeSeconds { get; init; }
    public required bool IsRetained { get; init; }
    public required bool IsInitialState { get; init; }
    public required string LastAttemptDiagnostic { get; init; }
    public required string Provenance { get; init; }
    public required string DataStatus { get; init; }
    public required bool Converged { get; init; }
    public required int NetworkIterations { get; init; }
    public required int CouplingIterations { get; init; }
    public required double MaximumPressureResidualPa { get; init; }
    public required double TemperatureResidualKelvin { get; init; }
    public required double RelativeFlowResidual { get; init; }
    public required double PreheaterEnergyResidualKw { get; init; }
    public required double ContinuityResidualKgPerSecond { get; init; }
    public required double FurnaceGasMassTransferKgPerSecond { get; init; }
    public required string MeasurementPortId { get; init; }
    public required HeatRecoverySeriesOrder RecoveryOrder { get; init; }
    /// <summary>
    /// A required ImmutableArray can still be assigned default, which differs from empty and
    /// reports IsDefault.
    /// </summary>
    public required ImmutableArray<AirGasNodeSnapshot> Nodes { get; init; }
    public required ImmutableArray<AirGasPortSnapshot> Ports { get; init; }
    public required ImmutableArray<AirGasComponentSnapshot> Components { get; init; }
}

/// <summary>
/// Positional record, so its properties are init-only and its equality compares all five values.
/// </summary>
public sealed record AirGasNodeSnapshot(string Id, double ElevationMetres, double StaticPressurePaAbsolute, double AtmosphericPressurePaAbsolute, double StaticPressurePaGauge);
