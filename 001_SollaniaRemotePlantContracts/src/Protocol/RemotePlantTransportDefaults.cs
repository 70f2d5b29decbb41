namespace Sollania.RemotePlant.Contracts.Protocol;

/// <summary>
/// Local duplex named-pipe endpoint defaults. Pipe visibility and process
/// placement remain transport/runtime configuration, not IAPWS physical state.
/// </summary>
public static class RemotePlantTransportDefaults
{
    /// <summary>
    /// Both processes must use the same name to meet on the local pipe; changing it on one side
    /// alone prevents connection.
    /// </summary>
    public const string PipeName = "Sollania.RemotePlant";
}
