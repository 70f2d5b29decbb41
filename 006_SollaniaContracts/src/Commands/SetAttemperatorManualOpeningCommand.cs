/*
 * Wraps one double OpeningFraction; the record itself applies no bounds check to that value.
 */
namespace Sollania.Contracts.Commands;

public sealed record SetAttemperatorManualOpeningCommand(double OpeningFraction) : EngineCommand;
