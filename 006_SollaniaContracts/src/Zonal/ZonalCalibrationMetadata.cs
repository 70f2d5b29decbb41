/*
 * Holds calibration provenance for a zonal profile: an identifier, a status, an evidence source
 * and stated limitations, all required at initialization and immutable after it.
 */
namespace Sollania.Contracts.Zonal;

public sealed record ZonalCalibrationMetadata
{
    /// <summary>
    /// Every field carries the same attribute, marking it unitless and hot-mutable, so a changed
    /// value is classed as hot-mutable rather than reset-required by anything reading the
    /// attribute.
    /// </summary>
    [ZonalConfigurationField(
        Thermal.ThermalQuantityUnit.None,
        ZonalConfigurationMutability.HotMutable,
        "Uncalibrated engineering seed; requires external plant data and sensitivity analysis.")]
    public required string ProfileId { get; init; }

    [ZonalConfigurationField(
        Thermal.ThermalQuantityUnit.None,
        ZonalConfigurationMutability.HotMutable,
        "Uncalibrated engineering seed; requires external plant data and sensitivity analysis.")]
    public required ZonalCalibrationStatus Status { get; init; }

    [ZonalConfigurationField(
        Thermal.ThermalQuantityUnit.None,
        ZonalConfigurationMutability.HotMutable,
        "Uncalibrated engineering seed; requires external plant data and sensitivity analysis.")]
    public required string EvidenceSource { get; init; }

    [ZonalConfigurationField(
        Thermal.ThermalQuantityUnit.None,
        ZonalConfigurationMutability.HotMutable,
        "Uncalibrated engineering seed; requires external plant data and sensitivity analysis.")]
    public required string Limitations { get; init; }
}
