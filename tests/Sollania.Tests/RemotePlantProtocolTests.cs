/*
 * Checks two refusals in the remote plant contracts. A frame whose length prefix is one above the
 * default maximum payload throws a framing exception when read. Serializing a connect request with
 * an empty client instance ID throws a contract exception.
 */
using System.Buffers.Binary;
using Sollania.RemotePlant.Contracts.Protocol;
using Sollania.RemotePlant.Contracts.Validation;

namespace Sollania.Tests;

public class RemotePlantProtocolTests
{
    [Fact]
    public async Task FrameWithOversizedLengthIsRefused()
    {
        var frame = new byte[8];
        // Only the 4-byte little-endian length prefix is set; its value, one above the default
        // limit, must make the read throw.
        BinaryPrimitives.WriteUInt32LittleEndian(frame, RemotePlantPipeFraming.DefaultMaximumPayloadBytes + 1u);
        await Assert.ThrowsAsync<RemotePlantFramingException>(
            () => RemotePlantPipeFraming.ReadFrameAsync(new MemoryStream(frame)).AsTask());
    }

    [Fact]
    public void RequestWithEmptyClientIdIsRefused()
    {
        var request = new RemotePlantConnectRequest
        {
            ReturnContinuity = CondensateReturnContinuity.Empty,
            ClientInstanceId = Guid.Empty,
            PlantName = "Mill A",
            InitialBoundaryPressureKpaAbsolute = 350,
            ResumeSessionId = null,
            LastAppliedStepIndex = -1,
        };
        Assert.Throws<RemotePlantContractException>(
            () => RemotePlantContractSerializer.Serialize(RemotePlantPipeEnvelope.Create(request)));
    }
}
