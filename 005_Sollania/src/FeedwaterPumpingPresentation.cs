/*
 * Builds the read-only feedwater pump view from one engine snapshot: the command and pressure
 * flags, a gauge discharge pressure text, and a status line with a blocked flag. FromSnapshot
 * reads the snapshot's FeedwaterPumping data and hands the status choice to DescribeStatus, which
 * tests conditions in a fixed order where the first match wins. DescribeState and DescribeLimits
 * separately map engine codes to display labels.
 */
using System.Globalization;
using Sollania.Contracts.Lifecycle;
using Sollania.Contracts.Snapshots;

namespace Sollania;

/// <summary>
/// Immutable projection used by the feedwater pumping overview.
/// All values come from one accepted engine snapshot.
/// </summary>
public sealed record FeedwaterPumpingPresentation(
    bool EnabledCommand,
    bool CanChangeCommand,
    bool PressureSufficient,
    string DischargePressure,
    string StatusText,
    string StatusDescription,
    bool IsBlocked)
{
    /// <summary>
    /// Every field falls back to off, false or "N/A" when FeedwaterPumping is null. Gauge pressure
    /// is absolute kPa / 100 minus atmospheric bar: 500 kPa abs with 1.013 bar gives 3.99 bar(g).
    /// </summary>
    public static FeedwaterPumpingPresentation FromSnapshot(EngineSnapshot snapshot)
    {
        /* Prefer the zonal feedwater pumping contract when available. */
        var zonalPump = snapshot.FeedwaterPumping;

        /* HMI shows gauge pressure. Convert the accepted absolute pressure to operator gauge pressure. */
        double? dischargeBarG = snapshot.StepIndex == 0
            ? 0d
            : (zonalPump?.Hydraulics.DischargePressureKpaAbsolute / 100.0) - snapshot.OperatingLimits.AtmospherePressureBar;
        (string status, string description, bool blocked) = DescribeStatus(snapshot);
        // A missing pump reads as false rather than null.
        bool pumpCommictedOrMoving = zonalPump?.EnabledCommand ?? false;
        // Commands can change only while pump data exists and the lifecycle is Initializing,
        // Running or Paused; Faulted and every other state lock the control.
        bool canChange = zonalPump is not null
            && snapshot.Lifecycle is
                (EngineLifecycleState.Initializing or EngineLifecycleState.Running or EngineLifecycleState.Paused);
        bool hasSufficientPressure = zonalPump?.PressureSufficient ?? false;
        // A null pump on a nonzero step lifts the arithmetic to null and shows "N/A bar", as NaN
        // or infinity do; step 0 always shows "0.00 bar", even with no pump data.
        string dischargeText = dischargeBarG is double value && double.IsFinite(value)
            ? value.ToString("F2", CultureInfo.CurrentCulture) + " bar"
            : "N/A bar";

        return new(
            pumpCommictedOrMoving,
            canChange,
            hasSufficientPressure,
            dischargeText,
            status,
            description,
            blocked);
    }

    /// <summary>Convert the snapshot's pump state to operator-facing text and whether action is needed.</summary>
    private static (string Status, string Description, bool Blocked) DescribeStatus(EngineSnapshot snapshot)
    {
        /* Zonal feedwater plant is the sole source of feedwater status. */
        var zonalPump = snapshot.FeedwaterPumping;
        // Missing data is reported first and is not flagged as blocked, so a fault without pump
        // data still shows "N/A".
        if (zonalPump is null)
        {
            return ("N/A", "No accepted pump state is available.", false);
        }

        /* Emergency/faulted condition overrides intermediate pump state to prompt operator. */
        if (snapshot.Lifecycle == EngineLifecycleState.Faulted)
        {
            // A fault outranks every pump-specific state below.
            return ("Simulation fault", "The simulation is faulted; the pump command is off.", true);
        }

        /* Not operational: report whether the command is already set. */
        if (!zonalPump.IsOperational)
        {
            // A non-operational pump never reaches the limit or valve checks.
            return zonalPump.EnabledCommand
                ? ("Ready to start", "Pump command accepted; start the simulation to advance the pump.", false)
                : ("Pump off", "Pump command is off. The tank static head may still maintain discharge pressure.", false);
        }

        // An operational pump at zero speed whose command is on falls through to the checks below.
        if (zonalPump.NormalizedSpeedFraction <= 0d && !zonalPump.EnabledCommand)
        {
            return ("Pump off", "Pump stopped. The tank static head may still maintain discharge pressure.", false);
        }

        // Concatenating with + turns a null list into an empty entry, which matches no code.
        string[] limits = (zonalPump.Hydraulics.CommonLimits + "," + zonalPump.Hydraulics.FeedwaterLimits)
            .Split(',', StringSplitOptions.TrimEntries);
        // Supply-side codes are tested before "InvalidLiquid", so a snapshot carrying both reports
        // "Supply blocked".
        if (limits.Any(limit => limit == "InvalidSource" || limit == "InvalidSuction" || limit == "InvalidCommonLiquid"))
        {
            return ("Supply blocked", "Feedwater cannot remain subcooled liquid at the pump supply conditions.", true);
        }

        // Contains on the array compares whole trimmed entries, so no code matches as part of a
        // longer one.
        if (limits.Contains("InvalidLiquid"))
        {
            return (
                "Delivery blocked",
                "Feedwater cannot remain subcooled liquid along the discharge path at the current drum pressure.",
                true);
        }

        /* Operating envelope limits: check each hydraulic limit code rather than substring matching. */
        if (limits.Contains("OutsidePumpEnvelope"))
        {
            return ("Pump limit", "The attempted flow is outside the modeled pump operating range.", true);
        }

        /* Rundown/ramp states. */
        if (zonalPump.OperatingState == "Stopping")
        {
            // The ramp states are tested after the limit codes, so an active limit masks a rundown
            // or start.
            return ("Stopping", "Pump speed is decreasing; hydraulic pressure may remain sufficient during rundown.", false);
        }

        if (zonalPump.OperatingState == "Starting")
        {
            return ("Starting", "Pump speed is increasing. The pressure LED indicates hydraulic margin only.", false);
        }

        /* Valve state. */
        if (zonalPump.ValveOpeningUsedFraction == 0d)
        {
            // The test is exact equality, so even a tiny opening counts as open.
            return ("Feed valve closed", "No water is being delivered. Liquid delivery conditions are checked when the valve opens.",
                false);
        }

        // Measured flow wins over the pressure flag, so a feeding pump is never shown as short of
        // pressure.
        if (zonalPump.Hydraulics.HasMaterialFlow)
        {
            return ("Feeding water", "The accepted circuit delivers water to the drum.", false);
        }

        // The valve is open here, yet no flow is present.
        if (!zonalPump.PressureSufficient)
        {
            return ("Insufficient pressure", "The hydraulic pressure margin is insufficient for feedwater supply.", true);
        }

        /* Valve open, no pump flow, hydraulics sufficient. */
        return ("Supply blocked", "No water is being delivered. See feedwater telemetry for the active restriction.", true);
    }

    /// <summary>Convert engine status codes to operator-facing labels.</summary>
    public static string DescribeState(string? value) => value switch
    {
        "Off" => "Off",
        "Starting" => "Starting",
        "Running" => "Running",
        "Stopping" => "Stopping",
        "Flowing" => "Water flowing",
        "PumpIsolated" => "Pump isolated",
        "ValveClosed" => "Feed valve closed",
        "CheckValveClosed" => "Check valve closed",
        "SupplyInterlockClosed" => "Supply blocked",
        _ when value is null => "N/A",
        _ => "Unknown state",
    };

    /// <summary>Convert hydraulic limit codes to operator-facing descriptions.</summary>
    public static string DescribeLimits(string? limits)
    {
        /* No data: return clear placeholder. */
        if (limits is null)
        {
            // An empty string is not null: it splits into one empty entry and yields "Unknown
            // supply limit".
            return "N/A";
        }

        /* Translate each limit code to readable text; join multiple limits with '; '. */
        string[] descriptions = limits.Split(',', StringSplitOptions.TrimEntries)
            .Select(value => value switch
            {
                "None" => "No active limit",
                "PumpOff" => "Pump off",
                "ValveClosed" => "Feed valve closed",
                "CheckValveClosed" => "Insufficient pressure difference",
                "InvalidSource" => "Source outside liquid domain",
                "InvalidSuction" => "Suction outside liquid domain",
                "InvalidCommonLiquid" => "Common discharge outside liquid domain",
                "CommonSupplyBlocked" => "Common supply blocked",
                "Disabled" => "Disabled",
                "InvalidLiquid" => "Delivery outside liquid domain",
                "InventoryLimited" => "Tank inventory limits total withdrawal",
                "NpshLimited" => "Required NPSH margin limits total flow",
                "CapacityLimited" => "Common pump capacity limits total flow",
                "OutsidePumpEnvelope" => "Outside pump operating range",
                _ => "Unknown supply limit",
            })
            .ToArray();

        // Input order and duplicates are kept: "PumpOff, ValveClosed" gives "Pump off; Feed valve
        // closed".
        return string.Join("; ", descriptions);
    }
}
