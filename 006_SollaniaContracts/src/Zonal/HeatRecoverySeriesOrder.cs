/*
 * Which of the economizer and the air preheater comes first in series; serialized by name.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Sollania.Contracts.Zonal;

[JsonConverter(typeof(JsonStringEnumConverter<HeatRecoverySeriesOrder>))]
public enum HeatRecoverySeriesOrder
{
    EconomizerThenAirPreheater,
    AirPreheaterThenEconomizer,
}
