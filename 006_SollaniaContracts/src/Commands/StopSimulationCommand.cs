/*
 * Holds no data: this sealed EngineCommand record conveys the stop request by its type alone.
 */
namespace Sollania.Contracts.Commands;

public sealed record StopSimulationCommand : EngineCommand;
