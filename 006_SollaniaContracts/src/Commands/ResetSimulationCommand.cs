/*
 * Holds no data: this sealed EngineCommand subtype conveys a simulation reset by its type alone.
 */
namespace Sollania.Contracts.Commands;

public sealed record ResetSimulationCommand : EngineCommand;
