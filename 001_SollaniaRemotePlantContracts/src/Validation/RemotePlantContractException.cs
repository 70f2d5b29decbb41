/*
 * Signals a wire-contract violation as an IOException, so any handler that catches IOException
 * also catches it; it adds no state of its own.
 */
namespace Sollania.RemotePlant.Contracts.Validation;

/// <summary>Represents a wire-contract violation.</summary>
public sealed class RemotePlantContractException : IOException
{
    public RemotePlantContractException(string message)
        : base(message)
    {
    }

    public RemotePlantContractException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}
