namespace Sollania.RemotePlant.Contracts.Protocol;

/// <summary>
/// Closed stable support-enum wire discriminants used by the existing versioned
/// records. New enum members must be appended and must never reuse or change
/// an existing integer value.
/// </summary>
public enum RemotePlantMessageType
{
    /// <summary>
    /// These integers are the wire discriminants; renumbering breaks peers built against the old
    /// values.
    /// </summary>
    RemotePlantConnectRequest = 0,
    SollaniaConnectAccepted = 1,
    SollaniaConnectRejected = 2,
    PlantBoundaryReady = 3,
    SollaniaStepCommitted = 4,
    RemotePlantCommitApplied = 5,
    SollaniaStateChanged = 6,
    RemotePlantDisconnectRequest = 7,
    SollaniaRemotePlantFault = 8,
    /// <summary>
    /// Latest appended value; the next new kind takes 10.
    /// </summary>
    RemotePlantDetachApplied = 9
}

public enum SollaniaLifecycleState
{
    Stopped = 0,
    Ready = 1,
    Running = 2,
    Paused = 3,
    Faulted = 4
}

public enum ReturnBlockingReason
{
    None = 0,
    Full = 1,
    Isolated = 2,
    InvalidTankState = 3,
    ResetPending = 4,
    QualityBlocked = 5
}

public enum ReturnDetachDisposition
{
    None = 0,
    DrainRequired = 1,
    Applied = 2,
    RetainedAtRemote = 3
}

/// <summary>
/// Only one value exists, so any other integer received is outside the known contract.
/// </summary>
public enum CondensateQualityStatus
{
    Accepted = 0
}

public enum RemotePlantFaultReasonCode
{
    /// <summary>
    /// Zero is a real fault reason here, so a defaulted field reads as FramingInvalid rather than
    /// as no fault.
    /// </summary>
    FramingInvalid = 0,
    ContractRejected = 1,
    SessionMismatch = 2,
    StepIndexMismatch = 3,
    PhysicalStateInvalid = 4,
    MassBalanceInvalid = 5,
    EnergyBalanceInvalid = 6,
    CommunicationTimeout = 7,
    UnexpectedDisconnect = 8,
    InternalFault = 9
}

public enum ConnectRejectionReasonCode
{
    /// <summary>
    /// Zero means ContractRejected, so an unset reason code is indistinguishable from that
    /// rejection.
    /// </summary>
    ContractRejected = 0,
    InvalidPhysicalState = 1,
    HostStopping = 2,
    RecoveryRequired = 3
}
