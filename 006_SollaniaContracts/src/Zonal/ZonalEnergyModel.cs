/*
 * Marks zonal configuration as hot-mutable or reset-required and records its calibration status;
 * both enums serialize to JSON by member name.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Sollania.Contracts.Zonal;

[JsonConverter(typeof(JsonStringEnumConverter<ZonalConfigurationMutability>))]
public enum ZonalConfigurationMutability
{

    HotMutable,

    ResetRequired,
}

[JsonConverter(typeof(JsonStringEnumConverter<ZonalCalibrationStatus>))]
public enum ZonalCalibrationStatus
{

    Assumed,

    Calibrated,

    IndependentlyValidated,
}
