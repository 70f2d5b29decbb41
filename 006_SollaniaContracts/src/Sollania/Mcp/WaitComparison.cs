/*
 * Seven comparison kinds for waits: six relational or equality tests plus Between.
 */
namespace Sollania.Mcp;

public enum WaitComparison
{

    LessThan,

    LessThanOrEqual,

    GreaterThan,

    GreaterThanOrEqual,

    Equal,

    NotEqual,

    Between,
}
