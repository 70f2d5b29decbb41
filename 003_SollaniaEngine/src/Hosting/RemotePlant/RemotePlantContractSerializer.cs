/*
 * Forwards envelope serialization and deserialization to the contracts library's serializer of the
 * same name, so engine hosting code can call it from its own namespace.
 */
using Sollania.RemotePlant.Contracts.Protocol;

namespace Sollania.Engine.Hosting.RemotePlant;

internal static class RemotePlantContractSerializer
{
    public static byte[] Serialize(RemotePlantPipeEnvelope envelope) =>
        global::Sollania.RemotePlant.Contracts.Protocol.RemotePlantContractSerializer.Serialize(envelope);

    public static RemotePlantPipeEnvelope Deserialize(ReadOnlySpan<byte> payload) =>
        global::Sollania.RemotePlant.Contracts.Protocol.RemotePlantContractSerializer.Deserialize(payload);
}
