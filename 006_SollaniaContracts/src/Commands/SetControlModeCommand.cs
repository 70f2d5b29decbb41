/*
 * Pairs an EngineControlModeId with an Enabled flag, so one record type covers every control mode
 * ID.
 */
using Sollania.Contracts.Lifecycle;

namespace Sollania.Contracts.Commands;

public sealed record SetControlModeCommand(
    EngineControlModeId ControlModeId,
    bool Enabled) : EngineCommand;
