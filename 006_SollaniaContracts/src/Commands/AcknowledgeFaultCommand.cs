/*
 * Holds no data: this sealed EngineCommand record conveys a fault acknowledgement by its type
 * alone.
 */
namespace Sollania.Contracts.Commands;

public sealed record AcknowledgeFaultCommand : EngineCommand;
