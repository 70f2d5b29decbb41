/*
 * Selects how much detail a snapshot carries: compact or full.
 */
namespace Sollania.Mcp;

public enum SnapshotDetail
{

    Compact,

    Full,
}
