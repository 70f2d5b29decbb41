/*
 * Lists outcomes a Sankey presentation pass can report, from Rendered to Failed.
 */
#nullable disable


namespace Sollania.Visualization.Sankey.Presentation;

public enum SankeyPresentationStatus
{
    Rendered,
    Throttled,
    Suspended,
    Frozen,
    StaleSnapshot,
    ViewportTooSmall,
    Failed,
}
