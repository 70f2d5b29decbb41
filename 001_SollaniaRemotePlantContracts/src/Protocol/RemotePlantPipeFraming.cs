using System;
using System.Buffers;
using System.Buffers.Binary;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Sollania.RemotePlant.Contracts.Protocol;

/// <summary>
/// Thrown when a bounded frame cannot be read completely or violates [1, 65536]
/// length rules. A valid zero-data disconnect remains distinct from malformed framing.
/// </summary>
public sealed class RemotePlantFramingException : IOException
{
    public RemotePlantFramingException(string message) : base(message) { }
}

/// <summary>
/// Stateless VIP-27 length-prefix codec and exact byte-stream primitive. It is not
/// a session authority, mailbox, retry policy, or multi-stream request/response protocol.
/// </summary>
public static class RemotePlantPipeFraming
{
    /// <summary>
    /// Both ends must agree on this bound; a reader with a smaller limit rejects frames a
    /// larger-limit writer accepts.
    /// </summary>
    public const int DefaultMaximumPayloadBytes = 65536;
    private const int LengthPrefixBytes = 4;

    /// <summary>
    /// Reads one frame, allocating a buffer exactly equal to the validated declared
    /// payload length. Truncation, over-limit length, or zero length is framing failure.
    /// </summary>
    /// <param name="stream">Readable duplex or read-only stream positioned at a length prefix.</param>
    /// <param name="maximumPayloadBytes">Upper bound accepted by the caller and enforced before payload allocation. Must be positive.</param>
    /// <param name="cancellationToken">Token observed while reading each header and payload segment.</param>
    /// <returns>The copied payload bytes. The returned array contains no unused capacity.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="stream" /> is null.</exception>
    /// <exception cref="ArgumentOutOfRangeException"><paramref name="maximumPayloadBytes" /> is zero or negative.</exception>
    /// <exception cref="RemotePlantFramingException">The stream ends inside a segment, the declared length is zero, or that length exceeds the configured maximum.</exception>
    /// <exception cref="OperationCanceledException">The cancellation token becomes cancelled while a pipe read is outstanding.</exception>
    public static async ValueTask<byte[]> ReadFrameAsync(
        Stream stream,
        int maximumPayloadBytes = DefaultMaximumPayloadBytes,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(stream);
        ValidateMaximum(maximumPayloadBytes);

        var prefix = new byte[LengthPrefixBytes];
        await ReadExactlyAsync(stream, prefix, "length prefix", cancellationToken).ConfigureAwait(false);
        // The prefix is always little-endian regardless of host byte order, e.g. bytes 10 00 00 00
        // declare a 16-byte payload.
        uint declaredLength = BinaryPrimitives.ReadUInt32LittleEndian(prefix);
        // Zero length is rejected so an empty frame can never be mistaken for the zero-data
        // disconnect case.
        if (declaredLength == 0 || declaredLength > (uint)maximumPayloadBytes)
        {
            throw new RemotePlantFramingException($"Frame length {declaredLength} is outside [1, {maximumPayloadBytes}].");
        }

        // The bound check above guarantees the length fits in an int, so this checked cast cannot
        // overflow once validation passes.
        var payload = new byte[checked((int)declaredLength)];
        await ReadExactlyAsync(stream, payload, "payload", cancellationToken).ConfigureAwait(false);
        return payload;
    }

    /// <summary>
    /// Writes a single VIP-27 frame and flushes the stream. Concurrent writers on one
    /// remote-plant endpoint must prefer <see cref="RemotePlantFrameWriter" />.
    /// </summary>
    /// <param name="stream">Writable stream.</param>
    /// <param name="payload">One non-empty payload no larger than <paramref name="maximumPayloadBytes" />.</param>
    /// <param name="maximumPayloadBytes">Upper frame bound. Must be positive.</param>
    /// <param name="cancellationToken">Token for the write and flush.</param>
    /// <exception cref="ArgumentNullException"><paramref name="stream" /> is null.</exception>
    /// <exception cref="ArgumentOutOfRangeException"><paramref name="maximumPayloadBytes" /> is zero or negative.</exception>
    /// <exception cref="RemotePlantFramingException"><paramref name="payload" /> is empty or larger than the configured maximum.</exception>
    /// <exception cref="IOException">The underlying stream rejects the write or flush.</exception>
    public static async ValueTask WriteFrameAsync(
        Stream stream,
        ReadOnlyMemory<byte> payload,
        int maximumPayloadBytes = DefaultMaximumPayloadBytes,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(stream);
        ValidatePayload(payload.Length, maximumPayloadBytes);

        var prefix = new byte[LengthPrefixBytes];
        BinaryPrimitives.WriteUInt32LittleEndian(prefix, checked((uint)payload.Length));
        // Prefix and payload go out as two writes, so concurrent callers on one stream can
        // interleave; the frame writer avoids this with one buffered write.
        await stream.WriteAsync(prefix, cancellationToken).ConfigureAwait(false);
        await stream.WriteAsync(payload, cancellationToken).ConfigureAwait(false);
        await stream.FlushAsync(cancellationToken).ConfigureAwait(false);
    }

    internal static void ValidatePayload(int payloadLength, int maximumPayloadBytes)
    {
        ValidateMaximum(maximumPayloadBytes);
        if (payloadLength <= 0 || payloadLength > maximumPayloadBytes)
        {
            throw new RemotePlantFramingException($"Payload length {payloadLength} is outside [1, {maximumPayloadBytes}].");
        }
    }

    private static void ValidateMaximum(int maximumPayloadBytes)
    {
        if (maximumPayloadBytes <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(maximumPayloadBytes));
        }
    }

    internal static async ValueTask ReadExactlyAsync(
        Stream stream,
        Memory<byte> buffer,
        string segment,
        CancellationToken cancellationToken)
    {
        int offset = 0;
        // A pipe read may return fewer bytes than requested, so reading loops until the segment is
        // full.
        while (offset < buffer.Length)
        {
            int read = await stream.ReadAsync(buffer[offset..], cancellationToken).ConfigureAwait(false);
            // A zero-byte read means end of stream; any end before the segment is complete is a
            // framing failure.
            if (read == 0)
            {
                // A truncated payload is framing failure, never a successful zero-length Disconnect.
                throw new RemotePlantFramingException($"The stream ended inside the frame {segment}.");
            }

            offset += read;
        }
    }
}

/// <summary>
/// Serialises complete VIP-27 frames to a duplex stream so a queued write cannot interleave
/// with another caller on the same endpoint. The stream remains owned by the caller.
/// </summary>
public sealed class RemotePlantFrameWriter : IAsyncDisposable
{
    private const int LengthPrefixBytes = 4;
    private readonly Stream _stream;
    private readonly SemaphoreSlim _writeGate = new(1, 1);
    private readonly int _maximumPayloadBytes;
    private int _disposed;
    /// <summary>
    /// Creates a bounded writer and validates the configured bound.
    /// </summary>
    /// <param name="stream">Writable, non-null stream positioned by normal pipe operations.</param>
    /// <param name="maximumPayloadBytes">Maximum one-frame payload size. Must be positive.</param>
    /// <exception cref="ArgumentNullException"><paramref name="stream" /> is null.</exception>
    /// <exception cref="ArgumentOutOfRangeException"><paramref name="maximumPayloadBytes" /> is zero or negative.</exception>
    public RemotePlantFrameWriter(Stream stream, int maximumPayloadBytes = RemotePlantPipeFraming.DefaultMaximumPayloadBytes)
    {
        _stream = stream ?? throw new ArgumentNullException(nameof(stream));
        // Checking a one-byte payload reuses the payload rule to reject a non-positive maximum.
        RemotePlantPipeFraming.ValidatePayload(1, maximumPayloadBytes);
        _maximumPayloadBytes = maximumPayloadBytes;
    }

    /// <summary>
    /// Acquires the endpoint write gate, writes one complete frame, then releases the gate.
    /// Concurrent callers therefore retain source-order serialisation on that endpoint.
    /// </summary>
    /// <param name="payload">One non-empty payload no larger than the configured frame bound.</param>
    /// <param name="cancellationToken">Token covering both the wait for the write gate and the stream write.</param>
    /// <exception cref="ObjectDisposedException">The writer has already been disposed.</exception>
    /// <exception cref="RemotePlantFramingException"><paramref name="payload" /> is empty or larger than the bound.</exception>
    /// <exception cref="OperationCanceledException">The cancellation token is signalled while acquiring the queued write gate.</exception>
    /// <exception cref="IOException">The underlying stream rejects the write.</exception>
    public async ValueTask WriteAsync(
        ReadOnlyMemory<byte> payload,
        CancellationToken cancellationToken = default)
    {
        // The disposed flag is checked before and after the wait, so a dispose racing with this call
        // surfaces as an ObjectDisposedException once the gate is acquired.
        ObjectDisposedException.ThrowIf(Volatile.Read(ref _disposed) != 0, this);
        await _writeGate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            ObjectDisposedException.ThrowIf(Volatile.Read(ref _disposed) != 0, this);
            await WriteSingleFrameAsync(payload, cancellationToken).ConfigureAwait(false);
        }
        finally
        {
            _writeGate.Release();
        }
    }

    /// <summary>
    /// Writes two frames as one buffer under one gate hold, so no other frame can land between them
    /// on this endpoint.
    /// </summary>
    public async ValueTask WritePairAsync(
        ReadOnlyMemory<byte> first,
        ReadOnlyMemory<byte> second,
        CancellationToken cancellationToken = default)
    {
        ObjectDisposedException.ThrowIf(Volatile.Read(ref _disposed) != 0, this);
        // Both payloads are validated before taking the gate, so a bad second payload never leaves
        // the first frame written alone.
        RemotePlantPipeFraming.ValidatePayload(first.Length, _maximumPayloadBytes);
        RemotePlantPipeFraming.ValidatePayload(second.Length, _maximumPayloadBytes);

        await _writeGate.WaitAsync(cancellationToken).ConfigureAwait(false);
        byte[]? buffer = null;
        try
        {
            ObjectDisposedException.ThrowIf(Volatile.Read(ref _disposed) != 0, this);
            int firstLength = LengthPrefixBytes + first.Length;
            // Example: payloads of 10 and 20 bytes give 4+10+4+20 = 38 bytes in total.
            int totalLength = checked(firstLength + LengthPrefixBytes + second.Length);
            // Rented arrays may be larger than requested, so only the first totalLength bytes are
            // written.
            buffer = ArrayPool<byte>.Shared.Rent(totalLength);
            BinaryPrimitives.WriteUInt32LittleEndian(buffer.AsSpan(0, LengthPrefixBytes), checked((uint)first.Length));
            first.Span.CopyTo(buffer.AsSpan(LengthPrefixBytes, first.Length));
            BinaryPrimitives.WriteUInt32LittleEndian(buffer.AsSpan(firstLength, LengthPrefixBytes), checked((uint)second.Length));
            second.Span.CopyTo(buffer.AsSpan(firstLength + LengthPrefixBytes, second.Length));
            await _stream.WriteAsync(buffer.AsMemory(0, totalLength), cancellationToken).ConfigureAwait(false);
        }
        finally
        {
            if (buffer is not null)
            {
                ArrayPool<byte>.Shared.Return(buffer);
            }

            // The gate is released even when the write fails, so one failed caller does not block
            // later writers.
            _writeGate.Release();
        }
    }

    private async ValueTask WriteSingleFrameAsync(
        ReadOnlyMemory<byte> payload,
        CancellationToken cancellationToken)
    {
        RemotePlantPipeFraming.ValidatePayload(payload.Length, _maximumPayloadBytes);
        int frameLength = checked(LengthPrefixBytes + payload.Length);
        // Prefix and payload are copied into one buffer so the frame reaches the stream in a
        // single write call.
        byte[] buffer = ArrayPool<byte>.Shared.Rent(frameLength);
        try
        {
            BinaryPrimitives.WriteUInt32LittleEndian(buffer.AsSpan(0, LengthPrefixBytes), checked((uint)payload.Length));
            payload.Span.CopyTo(buffer.AsSpan(LengthPrefixBytes, payload.Length));
            await _stream.WriteAsync(buffer.AsMemory(0, frameLength), cancellationToken).ConfigureAwait(false);
        }
        finally
        {
            ArrayPool<byte>.Shared.Return(buffer);
        }
    }

    public ValueTask DisposeAsync()
    {
        // Exchange makes disposal idempotent. The gate is left undisposed so an in-flight writer can
        // still release it and queued writers observe the flag once they acquire it.
        Interlocked.Exchange(ref _disposed, 1);

        // No owned process or unmanaged handle is held. The borrowed stream lifetime remains caller-owned.
        return ValueTask.CompletedTask;
    }
}

/// <summary>
/// Reader that reuses one bounded payload buffer and deserialises each frame into an
/// envelope. A stream that ends inside a frame is framing failure.
/// </summary>
public sealed class RemotePlantFrameReader
{
    private const int LengthPrefixBytes = 4;
    private readonly Stream _stream;
    private readonly byte[] _prefix = new byte[LengthPrefixBytes];
    private readonly int _maximumPayloadBytes;
    /// <summary>
    /// The buffer is reused across frames, so a deserialised envelope must not keep references into
    /// it.
    /// </summary>
    private byte[] _payload = new byte[1024];
    public RemotePlantFrameReader(Stream stream, int maximumPayloadBytes = RemotePlantPipeFraming.DefaultMaximumPayloadBytes)
    {
        _stream = stream ?? throw new ArgumentNullException(nameof(stream));
        RemotePlantPipeFraming.ValidatePayload(1, maximumPayloadBytes);
        _maximumPayloadBytes = maximumPayloadBytes;
    }
    public async ValueTask<RemotePlantPipeEnvelope> ReadEnvelopeAsync(CancellationToken cancellationToken = default)
    {
        await RemotePlantPipeFraming.ReadExactlyAsync(_stream, _prefix, "length prefix", cancellationToken).ConfigureAwait(false);
        uint rawDeclaredLength = BinaryPrimitives.ReadUInt32LittleEndian(_prefix);
        // The bound is checked before any buffer growth, so a hostile prefix cannot force an
        // oversized allocation.
        if (rawDeclaredLength == 0 || rawDeclaredLength > (uint)_maximumPayloadBytes)
        {
            throw new RemotePlantFramingException($"Frame length {rawDeclaredLength} is outside [1, {_maximumPayloadBytes}].");
        }

        // Safe after the bound check, since the length is at most a positive int maximum.
        int declaredLength = (int)rawDeclaredLength;
        if (_payload.Length < declaredLength)
        {
            // Growth doubles but never passes the maximum; e.g. a 5000-byte frame grows 1024 to
            // 5000, then a 6000-byte frame grows it to 10000.
            _payload = new byte[Math.Min(_maximumPayloadBytes, Math.Max(declaredLength, _payload.Length * 2))];
        }

        // Only the declared length is read, so trailing bytes from an earlier larger frame are
        // never parsed.
        await RemotePlantPipeFraming.ReadExactlyAsync(_stream, _payload.AsMemory(0, declaredLength), "payload", cancellationToken).ConfigureAwait(false);
        return RemotePlantContractSerializer.Deserialize(_payload.AsSpan(0, declaredLength));
    }
}
