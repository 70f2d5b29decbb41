/*
 * Global flow-arrow array; it starts empty rather than null and can be reassigned.
 */
namespace Sollania;

public static class MimicFlowArrowsConfig
{
    public static FlowArrowSpec[] FlowArrows = Array.Empty<FlowArrowSpec>();
}
