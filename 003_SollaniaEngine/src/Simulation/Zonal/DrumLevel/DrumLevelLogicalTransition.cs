using Sollania.Contracts.Zonal;

namespace Sollania.Engine.Simulation.Zonal.DrumLevel;

/// <summary>
/// A committed logical transition record without air-state or game-visual detail.
/// </summary>
public readonly record struct DrumLevelLogicalTransition(
    long Sequence,
    long StepIndex,
    double SimulationTimeSeconds,
    DrumLevelLogicalSignalId SignalId,
    bool IsActive);
