/*
 * Attemperator operating states and setpoint statuses. With no converter attribute,
 * System.Text.Json writes them as numbers unless its options add one.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Sollania.Contracts.Zonal;

public enum AttemperatorOperatingState
{

    Disabled,
    Ready,
    Paused,
    Manual,
    Automatic,
    Limited,
    Blocked,
    Stopped,
    Faulted,
}

public enum AttemperatorSetpointStatus
{

    Unavailable,
    Tracking,
    WithinTolerance,
    Controlling,
    CoolingLimited,
    HeatingUnavailable,
}
