namespace Sollania.RemotePlant.Contracts.Protocol;

/// <summary>
/// Marks a record that travels inside a <see cref="RemotePlantPipeEnvelope"/>.
/// </summary>
public interface IRemotePlantMessage
{
}
