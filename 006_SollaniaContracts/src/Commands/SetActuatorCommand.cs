/*
 * Pairs an EngineActuatorId with a double target value in one immutable EngineCommand record.
 */
using Sollania.Contracts.Lifecycle;

namespace Sollania.Contracts.Commands;

public sealed record SetActuatorCommand(
    EngineActuatorId ActuatorId,
    double Value) : EngineCommand;
