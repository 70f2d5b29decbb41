using System.Collections.Immutable;
using System.Globalization;
using Sollania.Contracts.Snapshots;
using Sollania.Contracts.Zonal;

namespace Sollania;

/// <summary>
/// Builds immutable displayed port labels from one balanced air/gas snapshot.
/// Every value comes from the accepted snapshot; no UI field provides an
/// independent static pressure, mass flow, or volume flow.
/// </summary>
public sealed record ZonalMimicAirGasPresentation(
    long SnapshotSequence,
    ImmutableArray<KeyValuePair<string, string>> Labels)
{
    /// <summary>
    /// Every label is built from this one snapshot and stamped with its sequence so a view can tell
    /// which state it shows.
    /// </summary>
    public static ZonalMimicAirGasPresentation Create(EngineSnapshot snapshot, IFormatProvider? formatProvider = null)
    {
        ArgumentNullException.ThrowIfNull(snapshot);

        /* Single provider for all formatted values in this presentation. */
        IFormatProvider provider = formatProvider ?? CultureInfo.CurrentCulture;

        /* Pull the balanced air/gas network (may be absent). */
        AirGasNetworkSnapshot? network = snapshot.ZonalPlant?.AirGasNetwork;

        /* Index ports by identifier for lookups in the local helpers. */
        Dictionary<string, AirGasPortSnapshot>? ports = network?.Ports.ToDictionary(p => p.Id, StringComparer.Ordinal);

        /* Burner plenum air temperature is shown only while air flows: convert K to °C. */
        double? airTemperatureCelsius = Port("AB-01") is { MassFlowKgPerSecond: > 0d } burnerPlenum
            ? burnerPlenum.TemperatureKelvin - 273.15d
            : null;

        // Label identifiers key the display, so each one must stay unique and unchanged.
        return new ZonalMimicAirGasPresentation(snapshot.SnapshotSequence,
        [
            // Fan speed indicators are blank when the shared air/gas network is absent.
            Label("VTF_SPD", "VTF", network is null ? null : snapshot.Actuators.ForcedDraftSpeedEffective * 100d, "0.0", "%"),

            // Forced-draft (air) path: inlet and outlet ducts.
            Pressure("VTF_IN_P", "AC-01"),
            Mass("VTF_IN_M", "AC-01"),
            Volume("VTF_IN_Q", "AC-01"),
            Pressure("VTF_OUT_P", "AC-02"),
            Mass("VTF_OUT_M", "AC-02"),
            Volume("VTF_OUT_Q", "AC-02"),

            // Air heater and air collector pressures and the air temperature reading.
            Pressure("APH_AIR_IN_P", "APH-A-IN"),
            Pressure("APH_AIR_OUT_P", "APH-A-OUT"),
            Pressure("AIR_COLLECTOR_P", "AC-03"),
            Label("AIR_TEMP", "Temp", airTemperatureCelsius, "0.0", "°C"),

            // Burner plenum and gas-side airbox.
            Pressure("BAG_PLENUM_P", "AB-01"),
            Volume("BAG_PLENUM_Q", "AB-01"),
            Pressure("GAS_AIRBOX_P", "AG-01"),
            Volume("GAS_AIRBOX_Q", "AG-01"),

            // Furnace and Zone 2 (evaporator) boundaries.
            Pressure("FURNACE_P", "H-REF"),
            Pressure("EVAP2_IN_P", "EV2-IN"),
            Pressure("ZONE2_OUT_P", "EV2-OUT"),

            // Induced-draft fan and its suction duct + chimney base.
            Pressure("VTI_SUC_DUCT_P", "InducedDraftDuct:IN"),
            Label("VTI_SPD", "VTI", network is null ? null : snapshot.Actuators.InducedDraftSpeedEffective * 100d, "0.0", "%"),
            Pressure("VTI_IN_P", "ID-IN"),
            Mass("VTI_IN_M", "ID-IN"),
            Volume("VTI_IN_Q", "ID-IN"),
            Pressure("VTI_OUT_P", "ID-OUT"),
            Mass("VTI_OUT_M", "ID-OUT"),
            Volume("VTI_OUT_Q", "ID-OUT"),
            Pressure("STACK_BASE_P", "ST-BASE"),
        ]);

        // A missing network or an unknown port id yields null, which shows as "N/A" rather than
        // throwing.
        AirGasPortSnapshot? Port(string id) =>
            ports is not null && ports.TryGetValue(id, out AirGasPortSnapshot? port) ? port : null;

        // Null, NaN and infinite values all collapse to the prefix plus "N/A", keeping the unit
        // off unknown values.
        KeyValuePair<string, string> Label(string id, string prefix, double? value, string format, string unit) =>
            new(id, value is double shown && double.IsFinite(shown)
                ? $"{prefix} {shown.ToString(format, provider)} {unit}"
                : prefix + " N/A");

        KeyValuePair<string, string> Pressure(string id, string portId)
        {
            AirGasPortSnapshot? port = Port(portId);
            // A port that reports pressure unavailable shows "N/A" rather than its stored value.
            double? pressure = port is null || !port.PressureAvailable ? null : port.StaticPressurePaGauge;

            /* Values that round to zero are shown without a sign. */
            if (pressure is double value && Math.Round(value, 1) == 0d)
            {
                // Otherwise -0.04 Pa would print as "-0.0"; the three-part format then shows "0.0"
                // with no sign.
                pressure = 0d;
            }

            // Positive values carry an explicit plus, so 12.34 Pa reads "Ps +12.3 Pa(g)".
            return Label(id, "Ps", pressure, "+0.0;-0.0;0.0", "Pa(g)");
        }

        // Mass flow is shown even at zero, unlike the air temperature, which is hidden without
        // flow.
        KeyValuePair<string, string> Mass(string id, string portId) =>
            Label(id, "ṁ", Port(portId)?.MassFlowKgPerSecond, "0.00", "kg/s");

        KeyValuePair<string, string> Volume(string id, string portId) =>
            Label(id, "Q", Port(portId)?.VolumeFlowCubicMetresPerSecond, "0.00", "m³/s");
    }
}
