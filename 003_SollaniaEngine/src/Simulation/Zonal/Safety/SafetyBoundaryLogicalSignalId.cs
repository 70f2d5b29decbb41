namespace Sollania.Engine.Simulation.Zonal.Safety;

/// <summary>
/// Retention-eligible aggregate safety observations. Detailed threshold and
/// command causes remain explicit result fields; they are not all composite
/// authorities.
/// </summary>
public enum SafetyBoundaryLogicalSignalId
{
    /// <summary>
    /// Ids are implicit integers, so new signals should be appended to keep existing values.
    /// </summary>
    ManualOverrideActive,
    PressureLatchOpen,
    EffectiveValveOpen,
}
