/*
 * Carries a temperature setpoint, in kelvin, as one double inside an EngineCommand record.
 */
namespace Sollania.Contracts.Commands;

public sealed record SetAttemperatorTemperatureSetpointCommand(double TemperatureKelvin) : EngineCommand;
