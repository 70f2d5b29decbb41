/*
 * Defines simulation lifecycle states and the actions that request transitions between them.
 */
namespace Sollania.Mcp;

public enum SimulationLifecycleState
{

    Stopped,

    Ready,

    Running,

    Paused,

    Faulted,
}

public enum SimulationLifecycleAction
{

    Initialize,

    Start,

    Pause,

    Resume,

    Stop,

    Reset,
}
