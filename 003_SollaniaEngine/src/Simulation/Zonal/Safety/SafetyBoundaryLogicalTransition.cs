namespace Sollania.Engine.Simulation.Zonal.Safety;

/// <summary>
/// One independent logical safety-valve transition.
/// </summary>
/// <param name="Sequence">Monotonic transition sequence.</param>
/// <param name="StepIndex">Authoritative simulation cycle.</param>
/// <param name="SimulationTimeSeconds">Absolute simulation time.</param>
/// <param name="SignalId">Changed safety-valve logical signal.</param>
/// <param name="IsActive">New signal state.</param>
public readonly record struct SafetyBoundaryLogicalTransition(
   long Sequence,
   long StepIndex,
   double SimulationTimeSeconds,
   SafetyBoundaryLogicalSignalId SignalId,
   bool IsActive);
