/*
 * Carries an evaluation count and two enthalpy-flow values, each with its residual in kW,
 * alongside the message, exposed as read-only properties set once in the constructor.
 */
namespace Sollania.Engine.Simulation.Zonal.Zones;

/// <summary>Raised when the coupled horizontal train cannot satisfy its residual tolerance within the evaluation limit.</summary>
public sealed class SuperheaterTrainConvergenceException : InvalidOperationException
{
    /// <summary>
    /// The constructor is internal, so only engine code can raise this exception; outside callers
    /// can only catch it and read its values.
    /// </summary>
    internal SuperheaterTrainConvergenceException(string message, int evaluations, double lowerEnthalpyFlowKw, double upperEnthalpyFlowKw, double lowerResidualKw, double upperResidualKw)
        : base(message)
    {
        Evaluations = evaluations;
        LowerEnthalpyFlowKw = lowerEnthalpyFlowKw;
        UpperEnthalpyFlowKw = upperEnthalpyFlowKw;
        LowerResidualKw = lowerResidualKw;
        UpperResidualKw = upperResidualKw;
    }

    public int Evaluations { get; }
    public double LowerEnthalpyFlowKw { get; }
    public double UpperEnthalpyFlowKw { get; }
    public double LowerResidualKw { get; }
    public double UpperResidualKw { get; }
}
