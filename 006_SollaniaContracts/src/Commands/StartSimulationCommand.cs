/*
 * Holds no data: this sealed EngineCommand record conveys the start request by its type alone.
 */
namespace Sollania.Contracts.Commands;

public sealed record StartSimulationCommand : EngineCommand;
