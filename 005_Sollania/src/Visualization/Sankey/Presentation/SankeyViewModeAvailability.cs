using Sollania.Visualization.Sankey.Model;

namespace Sollania.Visualization.Sankey.Presentation;

/// <summary>
/// Describes whether a physical presentation mode can be produced from the observed snapshot.
/// </summary>
public sealed record SankeyViewModeAvailability
{
    /// <summary>Gets the presentation mode described by this availability result.</summary>
    public required SankeyViewMode ViewMode { get; init; }

    /// <summary>Gets a value indicating whether the selected mode can be rendered.</summary>
    public required bool IsAvailable { get; init; }

    /// <summary>Gets a user-facing availability or restriction message.</summary>
    public required string Message { get; init; }
}
