/*
 * Carries a single Enabled flag for the attemperator PID inside an immutable EngineCommand record.
 */
namespace Sollania.Contracts.Commands;

public sealed record SetAttemperatorPidEnabledCommand(bool Enabled) : EngineCommand;
