/*
 * Holds one immutable set of attemperator control values, where every property must be given in an
 * object initializer and can't change afterwards.
 */
namespace Sollania.Contracts.Zonal;

/// <summary>
/// Two snapshots compare equal when all sixteen properties match, because records use value-based
/// equality.
/// </summary>
public sealed record AttemperatorControlSnapshot
{
    public required bool PidEnabledCommand { get; init; }

    public required double ManualOpeningCommandFraction { get; init; }

    public required double TemperatureSetpointKelvin { get; init; }

    public required double RequestedOpeningFraction { get; init; }

    public required double DynamicOpeningFraction { get; init; }

    public required bool MeasurementAvailable { get; init; }

    /// <summary>
    /// This property and the next two are required but nullable, so callers must assign them
    /// explicitly, and readers must handle null.
    /// </summary>
    public required double? MeasurementTemperatureKelvin { get; init; }

    public required double? FilteredTemperatureKelvin { get; init; }

    public required double? ErrorKelvin { get; init; }

    public required double IntegralContributionFraction { get; init; }

    public required bool IntegralActionEnabled { get; init; }

    public required bool TrackingActive { get; init; }

    public required AttemperatorOperatingState State { get; init; }

    public required AttemperatorControlLimit ActiveLimit { get; init; }

    public required AttemperatorSetpointStatus SetpointStatus { get; init; }

    public required bool PhysicalEvidenceRetained { get; init; }
}
