/*
 * Immutable record for one local residual entry; every member must be set when built, and only the
 * mass residual may be null.
 */
namespace Sollania.Visualization.Sankey.Model;

public sealed record SankeyLocalResidual
{
    public required string Id { get; init; }

    public required double PowerKw { get; init; }

    public required double Relative { get; init; }

    public required double ReferencePowerKw { get; init; }

    public required double? MassResidualKgPerSecond { get; init; }
}
