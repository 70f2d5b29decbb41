/*
 * Converts remote-plant envelopes to UTF-8 JSON shaped as an object with MessageType and Message
 * properties, and back again. Serialize validates the envelope and then writes through a
 * per-thread reusable buffer and writer. Deserialize keeps the body as a raw element, picks the
 * concrete message type from the discriminator, and validates the rebuilt envelope. Both
 * directions share one strict options instance.
 */
using System.Buffers;
using System.Text.Json;
using System.Text.Json.Serialization;
using Sollania.RemotePlant.Contracts.Validation;

namespace Sollania.RemotePlant.Contracts.Protocol;

public static class RemotePlantContractSerializer
{
    private static readonly JsonSerializerOptions Options = CreateOptions();

    /// <summary>
    /// ThreadStatic gives each thread its own scratch, so concurrent Serialize calls never share a
    /// buffer; it starts null and is created on first use.
    /// </summary>
    [ThreadStatic]
    private static SerializationScratch? serializationScratch;

    public static byte[] Serialize(RemotePlantPipeEnvelope envelope)
    {
        RemotePlantContractValidator.Validate(envelope);
        SerializationScratch scratch = serializationScratch ??= new SerializationScratch();
        ArrayBufferWriter<byte> buffer = scratch.Buffer;
        Utf8JsonWriter writer = scratch.Writer;
        // Clearing the buffer and resetting the writer onto it drops bytes and writer state left
        // by the previous call on this thread.
        buffer.Clear();
        writer.Reset(buffer);
        writer.WriteStartObject();
        writer.WritePropertyName("MessageType");
        JsonSerializer.Serialize(writer, envelope.MessageType, Options);
        writer.WritePropertyName("Message");
        // Passing the runtime type writes the concrete message's properties rather than only those
        // of the declared interface type.
        JsonSerializer.Serialize(writer, envelope.Message, envelope.Message.GetType(), Options);
        writer.WriteEndObject();
        writer.Flush();
        // Copies the written bytes out because the next call on this thread reuses the buffer.
        return buffer.WrittenSpan.ToArray();
    }

    public static RemotePlantPipeEnvelope Deserialize(ReadOnlySpan<byte> payload)
    {
        if (payload.IsEmpty)
        {
            throw new RemotePlantContractException("The JSON payload is empty.");
        }

        try
        {
            // A JSON null literal deserializes to null and is reported as a contract error.
            WireEnvelope wire = JsonSerializer.Deserialize<WireEnvelope>(payload, Options)
                ?? throw new RemotePlantContractException("The JSON payload is null.");
            // The discriminator chooses the record type before the Message element is bound; any
            // enum value not listed falls to the default arm.
            IRemotePlantMessage message = wire.MessageType switch
            {
                RemotePlantMessageType.RemotePlantConnectRequest => DeserializeMessage<RemotePlantConnectRequest>(wire.Message),
                RemotePlantMessageType.SollaniaConnectAccepted => DeserializeMessage<SollaniaConnectAccepted>(wire.Message),
                RemotePlantMessageType.SollaniaConnectRejected => DeserializeMessage<SollaniaConnectRejected>(wire.Message),
                RemotePlantMessageType.PlantBoundaryReady => DeserializeMessage<PlantBoundaryReady>(wire.Message),
                RemotePlantMessageType.SollaniaStepCommitted => DeserializeMessage<SollaniaStepCommitted>(wire.Message),
                RemotePlantMessageType.RemotePlantCommitApplied => DeserializeMessage<RemotePlantCommitApplied>(wire.Message),
                RemotePlantMessageType.SollaniaStateChanged => DeserializeMessage<SollaniaStateChanged>(wire.Message),
                RemotePlantMessageType.RemotePlantDisconnectRequest => DeserializeMessage<RemotePlantDisconnectRequest>(wire.Message),
                RemotePlantMessageType.RemotePlantDetachApplied => DeserializeMessage<RemotePlantDetachApplied>(wire.Message),
                RemotePlantMessageType.SollaniaRemotePlantFault => DeserializeMessage<SollaniaRemotePlantFault>(wire.Message),
                _ => throw new RemotePlantContractException($"Unsupported message discriminator '{wire.MessageType}'."),
            };

            RemotePlantPipeEnvelope result = new()
            {
                MessageType = wire.MessageType,
                Message = message,
            };
            // The rebuilt envelope passes the same validator as Serialize, so both directions
            // enforce one set of rules.
            RemotePlantContractValidator.Validate(result);
            return result;
        }
        catch (RemotePlantContractException)
        {
            // Contract exceptions pass through unchanged; only JsonException is wrapped, and other
            // exception types propagate as they are.
            throw;
        }
        catch (JsonException exception)
        {
            throw new RemotePlantContractException(
                "The JSON payload does not satisfy the remote-plant contract.",
                exception);
        }
    }

    private sealed class SerializationScratch
    {
        internal readonly ArrayBufferWriter<byte> Buffer = new(2048);
        internal readonly Utf8JsonWriter Writer;

        internal SerializationScratch()
        {
            Writer = new Utf8JsonWriter(Buffer);
        }
    }

    /// <summary>
    /// Binds a deferred Message element to T with the shared options and turns a null body into an
    /// error naming T.
    /// </summary>
    private static T DeserializeMessage<T>(JsonElement element)
        where T : class, IRemotePlantMessage => JsonSerializer.Deserialize<T>(element, Options)
            ?? throw new RemotePlantContractException($"The {typeof(T).Name} payload is null.");

    private sealed record WireEnvelope
    {
        public required RemotePlantMessageType MessageType { get; init; }

        /// <summary>
        /// Kept as a raw JsonElement so the body can be parsed once MessageType is known.
        /// </summary>
        public required JsonElement Message { get; init; }
    }

    private static JsonSerializerOptions CreateOptions()
    {
        // Strict reading: no trailing commas or comments, numbers only as JSON numbers, exact-case
        // names, required constructor parameters enforced, unknown properties rejected, and
        // nesting capped at 32.
        JsonSerializerOptions options = new()
        {
            AllowTrailingCommas = false,
            NumberHandling = JsonNumberHandling.Strict,
            PropertyNameCaseInsensitive = false,
            ReadCommentHandling = JsonCommentHandling.Disallow,
            RespectRequiredConstructorParameters = true,
            UnmappedMemberHandling = JsonUnmappedMemberHandling.Disallow,
            MaxDepth = 32,
        };
        // Each listed enum is written as its member-name string instead of a number.
        options.Converters.Add(new JsonStringEnumConverter<RemotePlantMessageType>());
        options.Converters.Add(new JsonStringEnumConverter<SollaniaLifecycleState>());
        options.Converters.Add(new JsonStringEnumConverter<ConnectRejectionReasonCode>());
        options.Converters.Add(new JsonStringEnumConverter<RemotePlantFaultReasonCode>());
        options.Converters.Add(new JsonStringEnumConverter<CondensateQualityStatus>());
        options.Converters.Add(new JsonStringEnumConverter<ReturnBlockingReason>());
        options.Converters.Add(new JsonStringEnumConverter<ReturnDetachDisposition>());
        return options;
    }
}
