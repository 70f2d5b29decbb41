/*
 * Carries a single Enabled flag for the attemperator inside an immutable EngineCommand record.
 */
namespace Sollania.Contracts.Commands;

public sealed record SetAttemperatorEnabledCommand(bool Enabled) : EngineCommand;
