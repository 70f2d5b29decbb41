namespace Sollania.Engine.Simulation.Zonal.Combustion;

/// <summary>
/// One-state evaluation of an air supply against the full combustible material feed.
/// </summary>
internal sealed record AirFedCombustionEvaluation(
    AirFedCombustionStatus Status,
    string Diagnostic,
    double BaseOxygenDeficitKgPerSecond,
    double AssistOxygenDeficitKgPerSecond,
    AirFedCombustionResult? Result)
{
    /// <summary>
    /// Valid only when the status is Success and a result is present; the status alone does not
    /// guarantee a result object, so callers should check this before reading Result.
    /// </summary>
    internal bool IsValid => Status == AirFedCombustionStatus.Valid && Result is not null;
}
