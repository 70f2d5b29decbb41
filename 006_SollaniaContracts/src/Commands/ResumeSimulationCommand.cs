/*
 * Holds no data, so record equality makes any two instances of this EngineCommand compare equal.
 */
namespace Sollania.Contracts.Commands;

public sealed record ResumeSimulationCommand : EngineCommand;
