/*
 * Pairs the drum and superheater SafetyBoundaryState values so that the carried state for both
 * valves moves between steps as one value.
 */
namespace Sollania.Engine.Simulation.Zonal.Safety;

public sealed record DualSafetyBoundaryState
{
    /// <summary>
    /// Both halves reuse the single SafetyBoundaryState.Empty instance.
    /// </summary>
    public static DualSafetyBoundaryState Empty { get; } = new(
        SafetyBoundaryState.Empty,
        SafetyBoundaryState.Empty);

    public DualSafetyBoundaryState(
        SafetyBoundaryState drumSafety,
        SafetyBoundaryState superheaterSafety)
    {
        // Null halves are rejected; pass SafetyBoundaryState.Empty for a blank side.
        DrumSafety = drumSafety ?? throw new ArgumentNullException(nameof(drumSafety));
        SuperheaterSafety =
            superheaterSafety ?? throw new ArgumentNullException(nameof(superheaterSafety));
    }

    public SafetyBoundaryState DrumSafety { get; }

    public SafetyBoundaryState SuperheaterSafety { get; }
}
