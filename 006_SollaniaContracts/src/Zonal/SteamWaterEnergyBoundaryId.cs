/*
 * The single energy boundary identifier for steam-water accounting, written to JSON by member
 * name.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Sollania.Contracts.Zonal;

[JsonConverter(typeof(JsonStringEnumConverter<SteamWaterEnergyBoundaryId>))]
public enum SteamWaterEnergyBoundaryId
{

    RawFeedwaterAndAppliedHeatToFactoryAndExternalSinks,
}
