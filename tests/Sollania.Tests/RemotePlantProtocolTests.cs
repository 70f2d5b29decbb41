using System.Buffers.Binary;
using System.Text;
using Sollania.RemotePlant.Contracts.Protocol;
using Sollania.RemotePlant.Contracts.Validation;

namespace Sollania.Tests;

public class RemotePlantProtocolTests
{
    private static RemotePlantConnectRequest Request(Guid? clientId = null) => new()
    {
        ReturnContinuity = CondensateReturnContinuity.Empty,
        ClientInstanceId = clientId ?? Guid.NewGuid(),
        PlantName = "Mill A",
        InitialBoundaryPressureKpaAbsolute = 350,
        ResumeSessionId = null,
        LastAppliedStepIndex = -1,
    };

    [Fact]
    public async Task ConnectRequestRoundTripsThroughFramingAndSerializer()
    {
        var request = Request();
        using var stream = new MemoryStream();
        await using (var writer = new RemotePlantFrameWriter(stream))
        {
            await writer.WriteAsync(RemotePlantContractSerializer.Serialize(RemotePlantPipeEnvelope.Create(request)));
        }

        stream.Position = 0;
        var envelope = await new RemotePlantFrameReader(stream).ReadEnvelopeAsync();

        Assert.Equal(RemotePlantMessageType.RemotePlantConnectRequest, envelope.MessageType);
        Assert.Equal(request, Assert.IsType<RemotePlantConnectRequest>(envelope.Message));
    }

    [Fact]
    public async Task FrameWithOversizedLengthIsRefused()
    {
        var frame = new byte[8];
        BinaryPrimitives.WriteUInt32LittleEndian(frame, RemotePlantPipeFraming.DefaultMaximumPayloadBytes + 1u);
        await Assert.ThrowsAsync<RemotePlantFramingException>(
            () => RemotePlantPipeFraming.ReadFrameAsync(new MemoryStream(frame)).AsTask());
    }

    [Fact]
    public void PayloadWithUnknownMemberIsRefused()
    {
        var json = Encoding.UTF8.GetString(RemotePlantContractSerializer.Serialize(RemotePlantPipeEnvelope.Create(Request())));
        var tampered = json.Replace("\"PlantName\"", "\"Unexpected\":1,\"PlantName\"");

        Assert.Throws<RemotePlantContractException>(
            () => RemotePlantContractSerializer.Deserialize(Encoding.UTF8.GetBytes(tampered)));
    }

    [Fact]
    public void RequestWithEmptyClientIdIsRefused()
    {
        Assert.Throws<RemotePlantContractException>(
            () => RemotePlantContractSerializer.Serialize(RemotePlantPipeEnvelope.Create(Request(Guid.Empty))));
    }
}
