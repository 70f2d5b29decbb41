/*
 * Holds no data: this sealed EngineCommand record is the entire pause request, with nothing to
 * validate.
 */
namespace Sollania.Contracts.Commands;

public sealed record PauseSimulationCommand : EngineCommand;
