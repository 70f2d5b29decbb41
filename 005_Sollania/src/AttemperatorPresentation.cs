/*
 * Turns one engine snapshot into a fixed set of display values and edit permissions for the
 * attemperator panel, with a fallback label or "N/A" wherever data is missing or non-finite.
 * FromSnapshot derives two gates: one decides whether commands may be edited, and the other
 * decides whether physical readings such as spray visibility and nozzle pressure are shown. Spray
 * visibility has hysteresis, so the caller must pass back the previous SprayVisible value on each
 * refresh. The static helpers format Kelvin values as Celsius and parse a user's Celsius set-point
 * back into Kelvin.
 */
using Sollania.Contracts.Lifecycle;
using Sollania.Contracts.Snapshots;
using Sollania.Contracts.Zonal;
using System.Globalization;

namespace Sollania;

/// <summary>Immutable UI model derived only from one committed engine snapshot.</summary>
public sealed record AttemperatorPresentation(
    bool EnabledCommand,
    bool PidEnabled,
    bool CanChangeCommand,
    bool CanChangeManualOpening,
    double OpeningFraction,
    double? SetpointKelvin,
    string SprayFlow,
    string OutletTemperature,
    bool ConnectionVisible,
    bool SprayVisible,
    string StatusText)
{
    // Separate on and off thresholds keep the spray indicator from flickering
    // around a single value. Non-finite flow is excluded by the comparison.
    private const double SprayVisibleOnKgPerSecond = 0.01;
    private const double SprayVisibleOffKgPerSecond = 0.005;

    /// <summary>
    /// These are init-only properties outside the positional list, so FromSnapshot sets them in an
    /// object initializer; record equality and with-expressions still include them.
    /// </summary>
    public AttemperatorWaterSupplySource? WaterSupplySource { get; init; }
    /// <summary>
    /// When no attemperator snapshot exists, this is None rather than left unset.
    /// </summary>
    public AttemperatorWaterSupplyRestriction SupplyRestrictions { get; init; }
    public bool SelectedSupplyPressureSufficient { get; init; }

    /// <summary>
    /// A null source or any unlisted enum value falls through to the unavailable label.
    /// </summary>
    public string SourceLabel => WaterSupplySource switch
    {
        AttemperatorWaterSupplySource.FeedwaterPumpDischarge => "Feedwater pump discharge",
        AttemperatorWaterSupplySource.DrumSteamCondenser => "Drum steam condenser",
        _ => "Water source unavailable"
    };

    /// <summary>Maps operating and command commitments into non-editable terms.</summary>
    public static AttemperatorPresentation FromSnapshot(
        EngineSnapshot snapshot,
        bool sprayWasVisible = false)
    {
        // A missing attemperator makes control null as well; every field below then falls back to
        // false, 0, null or a fixed text.
        AttemperatorSnapshot? attemperator = snapshot.Attemperator;
        AttemperatorControlSnapshot? control = attemperator?.Control;

        // Paused differs from Running only by the frozen-clock flag, so include it without
        // introducing a fifth lifecycle word. Physical HOLD continues to reject edits below.
        bool operationalLifecycle = snapshot.Lifecycle is
            EngineLifecycleState.Running or EngineLifecycleState.Paused;
        // This gate feeds CanChangeCommand and, together with PID being off,
        // CanChangeManualOpening. A paused air-gas recovery blocks edits even while Running or
        // Paused.
        bool operational = control is not null
            && operationalLifecycle && !snapshot.AlarmsAndInterlocks.AirGasRecoveryPaused;
        // Unlike the edit gate, this needs Running exactly, so Paused hides spray and pressure
        // status. It also needs the attemperator to report operational and the control's
        // PhysicalEvidenceRetained flag to be false.
        bool physicalRetained = control is not null
            && !control.PhysicalEvidenceRetained
            && attemperator?.IsOperational == true
            && snapshot.Lifecycle == EngineLifecycleState.Running;

        double? flow = attemperator?.AdmittedWaterMassFlowKgPerSecond;
        // Example: at 0.007 kg/s, a spray already shown stays shown (0.007 > 0.005), while a
        // hidden spray stays hidden (0.007 < 0.01). It turns on at 0.01 and off at 0.005 or below.
        bool spray = physicalRetained
            && attemperator?.EnabledCommand == true
            && flow is { } flowKgPerSecond
            && double.IsFinite(flowKgPerSecond)
            && (sprayWasVisible
                ? flowKgPerSecond > SprayVisibleOffKgPerSecond
                : flowKgPerSecond >= SprayVisibleOnKgPerSecond);

        // The control! access is reached only when operational is true, and that requires a
        // non-null control. The opening shown is the PID-requested fraction while PID is on and
        // the manual command otherwise.
        AttemperatorPresentation presentation = new(
            attemperator?.EnabledCommand ?? false,
            control?.PidEnabledCommand ?? false,
            operational,
            operational && !control!.PidEnabledCommand,
            control is null ? 0
                : control.PidEnabledCommand ? control.RequestedOpeningFraction
                : control.ManualOpeningCommandFraction,
            control?.TemperatureSetpointKelvin,
            flow is { } water && double.IsFinite(water)
                ? $"{water:F2} [kg/s]" : "N/A",
            Temperature(attemperator?.SteamOut.ObservableTemperatureKelvin),
            attemperator?.EnabledCommand ?? false,
            spray,
            control is null ? "State unavailable" : Describe(control))
        {
            // Pressure sufficiency is reported only under the physical gate, so the attemperator!
            // access runs only when that gate already confirmed attemperator is non-null.
            WaterSupplySource = attemperator?.WaterSupply.Source,
            SupplyRestrictions = attemperator?.WaterSupply.Restrictions ?? AttemperatorWaterSupplyRestriction.None,
            SelectedSupplyPressureSufficient = physicalRetained
                && attemperator!.WaterSupply.NozzlePressureSufficient
        };
        return presentation;
    }

    /// <summary>
    /// Example: 373.15 K gives "100.0 [°C]"; null, NaN or infinity gives "N/A". Formatting uses the
    /// current culture, so the decimal separator can vary.
    /// </summary>
    public static string Temperature(double? kelvin) =>
        kelvin is { } value && double.IsFinite(value)
            ? $"{value - 273.15:F1} [°C]" : "N/A";

    /// <summary>Formats a Kelvin set-point as Celsius for display.</summary>
    public static string TemperatureSetpoint(double kelvin) =>
        double.IsFinite(kelvin) ? $"{kelvin - 273.15:F1} ºC" : "N/A";

    /// <summary>Converts the user-entered Celsius value to Kelvin with explicit range checks.</summary>
    public static bool TryParseSetpoint(string? text, IFormatProvider culture, out double kelvin)
    {
        // The NaN result on failure means callers must check the return value before using kelvin.
        kelvin = double.NaN;
        // NumberStyles.Float accepts signs, decimals and exponents but not thousands separators.
        // The inclusive 0 to 800 °C range rejects "-5" and "800.1" but accepts "800".
        if (!double.TryParse(text, NumberStyles.Float, culture, out double celsius)
            || !double.IsFinite(celsius) || celsius is < 0 or > 800)
            return false;

        // Example: "25" gives 298.15 K, and "800" gives 1073.15 K.
        kelvin = celsius + 273.15;
        return true;
    }

    /// <summary>
    /// The order of the checks sets the priority. Retained evidence beats Ready, which beats
    /// an active limit, which beats set-point status, and the mode text comes last.
    /// </summary>
    private static string Describe(AttemperatorControlSnapshot c) =>
        c.PhysicalEvidenceRetained ? "Physical readings retained; injection inactive" :
        c.State == AttemperatorOperatingState.Ready ? "Ready to start" :
        c.ActiveLimit != AttemperatorControlLimit.None ? c.ActiveLimit switch
        {
            AttemperatorControlLimit.SimulationInactive => "Simulation inactive",
            AttemperatorControlLimit.Disabled => "Disabled",
            AttemperatorControlLimit.MeasurementUnavailable => "Steam temperature unavailable",
            AttemperatorControlLimit.SupplyUnavailable => "Selected water supply unavailable",
            AttemperatorControlLimit.InvalidCoolingWater => "Cooling water outside liquid domain",
            AttemperatorControlLimit.InsufficientSteam => "Insufficient steam flow",
            AttemperatorControlLimit.NozzlePressure => "Insufficient nozzle pressure difference",
            AttemperatorControlLimit.ThermalMargin => "Minimum superheat limit",
            AttemperatorControlLimit.MaximumSprayFlow => "Maximum spray flow",
            AttemperatorControlLimit.WaterSteamRatio => "Maximum water-to-steam ratio",
            AttemperatorControlLimit.LowerOpeningLimit => "Valve at minimum opening",
            AttemperatorControlLimit.UpperOpeningLimit => "Valve at maximum opening",
            AttemperatorControlLimit.CoolingFlowUnavailable => "Condenser cooling flow unavailable",
            AttemperatorControlLimit.DrumSteamUnavailable => "Drum steam unavailable after reserved withdrawals",
            AttemperatorControlLimit.CondenserCapacity => "Condenser heat transfer capacity",
            AttemperatorControlLimit.PressurizationUnavailable => "Condensate pressurization unavailable",
            AttemperatorControlLimit.CondensateFlowLimit => "Maximum condensate supply flow",
            AttemperatorControlLimit.DrumSteamCapacity => "Available drum steam limit",
            AttemperatorControlLimit.PressurizationCapacity => "Condensate pressure capacity",
            AttemperatorControlLimit.NozzleOpeningBelowMinimum => "Valve below minimum atomization opening",
            _ => "Operating restriction"
        } :
        c.SetpointStatus == AttemperatorSetpointStatus.HeatingUnavailable ? "Setpoint requires heating; spray can only cool" :
        c.SetpointStatus == AttemperatorSetpointStatus.CoolingLimited ? "Cooling capacity limited" :
        c.PidEnabledCommand ? "Temperature PID active" : "Manual spray control";
}
