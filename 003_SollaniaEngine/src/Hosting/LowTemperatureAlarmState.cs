/*
 * Tracks three latching low-temperature alarms on the flue-gas path. Evaluate builds the next
 * state from the current one, so the caller must store the returned value and call Evaluate on it
 * next time for the hysteresis to take effect.
 */
using Sollania.Contracts.Zonal;

namespace Sollania.Engine.Hosting;

internal readonly record struct LowTemperatureAlarmState(bool EconomizerGasOutlet, bool AirPreheaterGasOutlet, bool StackGasOutlet)
{
    public bool IsActive => EconomizerGasOutlet || AirPreheaterGasOutlet || StackGasOutlet;

    /// <summary>
    /// The stack point is passed as enabled every time, unlike the economizer and air preheater
    /// points.
    /// </summary>
    public LowTemperatureAlarmState Evaluate(ZonalAlarmConfiguration alarms, bool economizerEnabled, double economizerGasOutletKelvin, bool airPreheaterEnabled, double airPreheaterGasOutletKelvin, double stackGasOutletKelvin) => new(EvaluatePoint(economizerEnabled, economizerGasOutletKelvin, EconomizerGasOutlet, alarms), EvaluatePoint(airPreheaterEnabled, airPreheaterGasOutletKelvin, AirPreheaterGasOutlet, alarms), EvaluatePoint(true, stackGasOutletKelvin, StackGasOutlet, alarms));
    private static bool EvaluatePoint(bool enabled, double temperatureKelvin, bool wasActive, ZonalAlarmConfiguration alarms) => SimulationEngine.EvaluateLowTemperatureMarginAlarm(enabled, temperatureKelvin, alarms.LowTemperatureAlarmKelvin, alarms.TemperatureAlarmHysteresisKelvin, wasActive);
}
