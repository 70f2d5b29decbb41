/*
 * Immutable record that carries one Sankey diagnostic result: a state, a set of residual and
 * boundary power values, tolerance settings, storage and transient flags, a list of local
 * residuals and text messages. Every property is required and init-only, so an instance must be
 * fully set when built and cannot change afterwards.
 */
using System.Collections.Immutable;

namespace Sollania.Visualization.Sankey.Model;

public sealed record SankeyDiagnostic
{
    /// <summary>
    /// Nullable, so a diagnostic can be built without a snapshot sequence number.
    /// </summary>
    public required long? SnapshotSequence { get; init; }

    public required SankeyDiagnosticState State { get; init; }

    /// <summary>
    /// Each nullable double from here to the boundary powers may be left null when that value is
    /// not available.
    /// </summary>
    public required double? AuthoritativeResidualPowerKw { get; init; }

    public required double? AbsoluteResidualPowerKw { get; init; }

    public required double? AuthoritativeResidualRelative { get; init; }

    public required double? AuthoritativeMassResidualKgPerSecond { get; init; }

    public required double? MappedMassResidualKgPerSecond { get; init; }

    public required double? MappedResidualPowerKw { get; init; }

    public required double? BoundaryInputPowerKw { get; init; }

    public required double? BoundaryOutputPowerKw { get; init; }

    /// <summary>
    /// From here on the numeric values are non-nullable, so they always hold a number.
    /// </summary>
    public required double AbsoluteTolerancePowerKw { get; init; }

    public required double RelativeTolerance { get; init; }

    public required double MinimumReferencePowerKw { get; init; }

    public required double NetStorageRateKw { get; init; }

    public required bool HasSignificantStorage { get; init; }

    public required bool IsTransient { get; init; }

    public required ImmutableArray<SankeyLocalResidual> LocalResiduals { get; init; }

    public required ImmutableArray<string> Messages { get; init; }
}
