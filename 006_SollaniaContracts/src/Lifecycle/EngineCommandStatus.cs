/*
 * Lists the states a command's status can take, the error codes a result can carry, and the places
 * a command can come from.
 */
namespace Sollania.Contracts.Lifecycle;

public enum EngineCommandStatus
{
    Pending,
    Applying,
    Applied,
    Rejected,
    Superseded,
    CancelledBeforeApply,
    Faulted,
    Disconnected
}

public enum EngineCommandErrorCode
{
    None,
    InvalidTransition,
    InvalidValue,
    DuplicateActuator,
    AuthorityConflict,
    StaleSnapshot,
    StaleConfiguration,
    StaleActuator,
    EngineFaulted,
    HostStopping,
    UnsupportedCommand,
    Superseded,
    Cancelled,
    InternalFault
}

/// <summary>
/// Ui is the zero member and so the value of any Source left unset.
/// </summary>
public enum EngineCommandSource
{
    Ui,
    Mcp,
    Scenario,
    Safety,
    /// <summary>Unit and integration tests.</summary>
    Test
}
