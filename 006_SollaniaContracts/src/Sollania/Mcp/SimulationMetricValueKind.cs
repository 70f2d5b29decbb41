/*
 * Two kinds a simulation metric value can take: numeric or boolean.
 */
namespace Sollania.Mcp;

public enum SimulationMetricValueKind
{

    Number,

    Boolean,
}
