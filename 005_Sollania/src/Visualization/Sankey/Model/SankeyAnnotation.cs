namespace Sollania.Visualization.Sankey.Model;

/// <summary>
/// Represents a real value used for diagnostic display when a zero-valued link has no flow width.
/// </summary>
public sealed record SankeyAnnotation
{
    /// <summary>Gets the stable annotation identifier.</summary>
    public required string Id { get; init; }

    /// <summary>Gets the user-facing title.</summary>
    public required string Title { get; init; }

    /// <summary>Gets the related flow identifier.</summary>
    public required string FlowId { get; init; }

    /// <summary>Gets the real annotation value.</summary>
    public required double? Value { get; init; }

    /// <summary>Gets the value unit.</summary>
    public required string Unit { get; init; }

    /// <summary>Gets the annotation kind.</summary>
    public required SankeyAnnotationKind Kind { get; init; }

    /// <summary>Gets the returned water-steam, combustion, or electrical circuit.</summary>
    public required SankeyCircuit Circuit { get; init; }

    /// <summary>Gets the data-quality classification.</summary>
    public required SankeyDataQuality DataQuality { get; init; }

    /// <summary>Gets a value indicating whether the annotation belongs to an auxiliary subsystem.</summary>
    public required bool IsAuxiliary { get; init; }
}
