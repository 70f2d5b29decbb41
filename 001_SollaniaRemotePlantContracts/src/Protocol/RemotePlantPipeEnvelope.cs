using System;
using System.Diagnostics.CodeAnalysis;
using Sollania.RemotePlant.Contracts.Validation;

namespace Sollania.RemotePlant.Contracts.Protocol;

/// <summary>
/// Explicitly tagged envelope placed as one payload inside one VIP-27 frame.
/// The closed discriminant is required and is never inferred from CLR names or
/// member order.
/// </summary>
public sealed record RemotePlantPipeEnvelope
{
    /// <summary>
    /// Creates an envelope from a typed payload and derives its fixed discriminant.
    /// </summary>
    /// <param name="message">Typed payload carried inside the frame. It is not validated here.</param>
    /// <exception cref="ArgumentNullException"><paramref name="message" /> is null.</exception>
    public static RemotePlantPipeEnvelope Create(IRemotePlantMessage message)
    {
        ArgumentNullException.ThrowIfNull(message);

        // Message is stored as given; validation belongs to the serializer or receiver, not to
        // envelope creation.
        return new RemotePlantPipeEnvelope
        {
            MessageType = RemotePlantMessageTypes.For(message.GetType()),
            Message = message
        };
    }

    public required RemotePlantMessageType MessageType { get; init; }
    public required IRemotePlantMessage Message { get; init; }
}

internal static class RemotePlantMessageTypes
{
    /// <summary>
    /// Matches the exact runtime type only, so a subclass or proxy of a listed record is rejected
    /// rather than mapped.
    /// </summary>
    public static RemotePlantMessageType For(Type type)
    {
        if (type == typeof(RemotePlantDetachApplied)) return RemotePlantMessageType.RemotePlantDetachApplied;
        if (type == typeof(RemotePlantConnectRequest)) return RemotePlantMessageType.RemotePlantConnectRequest;
        if (type == typeof(SollaniaConnectAccepted)) return RemotePlantMessageType.SollaniaConnectAccepted;
        if (type == typeof(SollaniaConnectRejected)) return RemotePlantMessageType.SollaniaConnectRejected;
        if (type == typeof(PlantBoundaryReady)) return RemotePlantMessageType.PlantBoundaryReady;
        if (type == typeof(SollaniaStepCommitted)) return RemotePlantMessageType.SollaniaStepCommitted;
        if (type == typeof(RemotePlantCommitApplied)) return RemotePlantMessageType.RemotePlantCommitApplied;
        if (type == typeof(SollaniaStateChanged)) return RemotePlantMessageType.SollaniaStateChanged;
        if (type == typeof(RemotePlantDisconnectRequest)) return RemotePlantMessageType.RemotePlantDisconnectRequest;
        if (type == typeof(SollaniaRemotePlantFault)) return RemotePlantMessageType.SollaniaRemotePlantFault;

        // An unlisted type fails here instead of producing a guessed discriminant, keeping the tag
        // set closed.
        throw new RemotePlantContractException($"Unsupported remote-plant message type '{type.FullName}'.");
    }
}
