/*
 * Records how applying an engine command turned out, and declares private flameout state for the
 * engine. `EngineCommandApplication` is an immutable result whose four factory methods each fix a
 * status and error code and fill either applied properties or errors. Its callers supply the
 * envelope and sequence, which are stored unchanged. `FlameoutState` is carried inside
 * `AirGasRecoveryPauseException`, so whoever catches the exception can read the state through
 * `State`.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Threading.Channels;
using Rca.Physical.If97;
using Sollania.Contracts.Commands;
using Sollania.Contracts.Lifecycle;
using Sollania.Contracts.Thermal;
using Sollania.Contracts.Zonal;
using Sollania.Engine.Validation;
using Sollania.Engine.Simulation.Zonal;
using Sollania.Engine.Simulation.Zonal.AirGasNetwork;
using Sollania.Engine.Simulation.Zonal.Combustion;

namespace Sollania.Engine.Hosting;

public sealed partial class SimulationEngine
{
    /// <summary>
    /// With no arguments this is the starting state: both fuel flags false, sequence zero and
    /// recovery not paused.
    /// </summary>
    private sealed record FlameoutState(
        bool BaseFuel = false,
        bool AssistFuel = false,
        long Sequence = 0,
        string Diagnostic = "",
        bool RecoveryPaused = false);

    /// <summary>
    /// Carries a flameout snapshot out of the code that throws; the state is fixed at construction
    /// and exposed read-only.
    /// </summary>
    private sealed class AirGasRecoveryPauseException(FlameoutState state) : Exception
    {
        internal FlameoutState State { get; } = state;
    }
}

/// <summary>
/// `required` members force every initializer, including the factories below, to set envelope,
/// sequence, status, code and message.
/// </summary>
internal sealed record EngineCommandApplication
{
    public required EngineCommandEnvelope Envelope { get; init; }
    public required long AcceptedSequence { get; init; }
    public required EngineCommandStatus Status { get; init; }
    public required EngineCommandErrorCode ErrorCode { get; init; }
    public required string Message { get; init; }
    /// <summary>
    /// The empty-array initializers keep these arrays non-default, so reading them is fine even
    /// when a factory sets neither.
    /// </summary>
    public ImmutableArray<string> AppliedProperties { get; init; } = [];
    public ImmutableArray<string> Errors { get; init; } = [];

    /// <summary>
    /// Copies `properties` into an immutable array and sets ErrorCode None; Errors stays empty.
    /// </summary>
    public static EngineCommandApplication Applied(
        EngineCommandEnvelope envelope,
        long sequence,
        string message,
        IEnumerable<string> properties) => new()
        {
            Envelope = envelope,
            AcceptedSequence = sequence,
            Status = EngineCommandStatus.Applied,
            ErrorCode = EngineCommandErrorCode.None,
            Message = message,
            AppliedProperties = [.. properties],
        };

    /// <summary>
    /// Copies `errors` into Errors and keeps the caller's code; AppliedProperties stays empty.
    /// </summary>
    public static EngineCommandApplication Rejected(
        EngineCommandEnvelope envelope,
        long sequence,
        EngineCommandErrorCode code,
        string message,
        IEnumerable<string> errors) => new()
        {
            Envelope = envelope,
            AcceptedSequence = sequence,
            Status = EngineCommandStatus.Rejected,
            ErrorCode = code,
            Message = message,
            Errors = [.. errors],
        };

    /// <summary>
    /// A cancelled command always reports HostStopping as its error code, and carries neither
    /// applied properties nor errors.
    /// </summary>
    public static EngineCommandApplication Cancelled(
        EngineCommandEnvelope envelope,
        long sequence,
        string message) => new()
        {
            Envelope = envelope,
            AcceptedSequence = sequence,
            Status = EngineCommandStatus.CancelledBeforeApply,
            ErrorCode = EngineCommandErrorCode.HostStopping,
            Message = message,
        };

    /// <summary>
    /// Faulted copies the message into Errors as well, so a consumer reading only Errors still sees
    /// the failure text; the error code is always InternalFault here.
    /// </summary>
    public static EngineCommandApplication Faulted(
        EngineCommandEnvelope envelope,
        long sequence,
        string message) => new()
        {
            Envelope = envelope,
            AcceptedSequence = sequence,
            Status = EngineCommandStatus.Faulted,
            ErrorCode = EngineCommandErrorCode.InternalFault,
            Message = message,
            Errors = [message],
        };
}
