namespace Sollania.Visualization.Sankey.Layout;

/// <summary>
/// Represents <c>SankeyLayoutIssue</c> in the exchange, visualization, and automation layer.
/// </summary>
public sealed record SankeyLayoutIssue
{
    /// <summary>
    /// Gets or initializes the code value associated with this layout-issue operation.
    /// </summary>
    public required string Code { get; init; }

    /// <summary>
    /// Gets or initializes the severity value associated with this layout-issue operation.
    /// </summary>
    public required SankeyLayoutIssueSeverity Severity { get; init; }

    /// <summary>
    /// Gets or initializes the message value associated with this layout-issue operation.
    /// </summary>
    public required string Message { get; init; }

    /// <summary>
    /// Gets or initializes the element id value associated with this layout-issue operation.
    /// </summary>
    public required string? ElementId { get; init; }
}
