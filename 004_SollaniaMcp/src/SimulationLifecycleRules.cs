/*
 * Maps a lifecycle state and a requested action to a refusal message, returning null when the
 * transition is allowed.
 */
namespace Sollania.Mcp;

/// <summary>Single source of truth for MCP lifecycle transition permissions and messages.</summary>
public static class SimulationLifecycleRules
{
    public static string? GetTransitionError(
        SimulationLifecycleState current,
        SimulationLifecycleAction action)
    {
        // A faulted simulation accepts only Reset and Stop; for example, Resume from Faulted gets
        // the faulted message, not the paused-only one.
        if (current == SimulationLifecycleState.Faulted
            && action is not SimulationLifecycleAction.Reset and not SimulationLifecycleAction.Stop)
        {
            return "The simulation is faulted and must be reset.";
        }

        // Any combination not listed is allowed. Stop is never refused, Reset succeeds from
        // Paused, and Start is refused only from Running, Paused or Faulted.
        return action switch
        {
            SimulationLifecycleAction.Start when current == SimulationLifecycleState.Running =>
                "The simulation is already running.",
            SimulationLifecycleAction.Start when current == SimulationLifecycleState.Paused =>
                "Use Resume to continue a paused simulation.",
            SimulationLifecycleAction.Pause when current != SimulationLifecycleState.Running =>
                "Only a running simulation can be paused.",
            SimulationLifecycleAction.Resume when current != SimulationLifecycleState.Paused =>
                "Only a paused simulation can be resumed.",
            SimulationLifecycleAction.Reset when current == SimulationLifecycleState.Running =>
                "Pause or stop the simulation before resetting it.",
            _ => null,
        };
    }
}
