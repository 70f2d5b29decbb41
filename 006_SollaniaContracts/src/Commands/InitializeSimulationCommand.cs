/*
 * Holds no data: this sealed EngineCommand record conveys simulation initialization by its type
 * alone.
 */
namespace Sollania.Contracts.Commands;

public sealed record InitializeSimulationCommand : EngineCommand;
