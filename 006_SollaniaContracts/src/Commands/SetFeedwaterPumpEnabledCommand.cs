/*
 * Carries a single Enabled flag for the feedwater pump inside an immutable EngineCommand record.
 */
namespace Sollania.Contracts.Commands;

public sealed record SetFeedwaterPumpEnabledCommand(bool Enabled) : EngineCommand;
