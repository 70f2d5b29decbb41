/*
 * Holds no data: this sealed EngineCommand record asks for a diagnostic snapshot by its type
 * alone.
 */
namespace Sollania.Contracts.Commands;

public sealed record RequestDiagnosticSnapshotCommand : EngineCommand;
