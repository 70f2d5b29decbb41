/*
 * Converts the attemperator water supply enum to and from JSON strings. On read it accepts only
 * the two exact, case-sensitive names and throws JsonException for any other text or any
 * non-string token.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Sollania.Contracts.Zonal;

public sealed class AttemperatorWaterSupplySourceConverter : JsonConverter<AttemperatorWaterSupplySource>
{
    public override AttemperatorWaterSupplySource Read(ref Utf8JsonReader reader, Type type, JsonSerializerOptions options)
    {
        if (reader.TokenType != JsonTokenType.String)
            throw new JsonException("Attemperator water supply source must be a canonical string.");
        return reader.GetString() switch
        {
            "FeedwaterPumpDischarge" => AttemperatorWaterSupplySource.FeedwaterPumpDischarge,
            "DrumSteamCondenser" => AttemperatorWaterSupplySource.DrumSteamCondenser,
            _ => throw new JsonException("Unknown attemperator water supply source.")
        };
    }

    public override void Write(Utf8JsonWriter writer, AttemperatorWaterSupplySource value, JsonSerializerOptions options)
    {
        // Enum.IsDefined rejects casts such as (AttemperatorWaterSupplySource)99, whose ToString
        // would write "99", a value Read would then reject.
        if (!Enum.IsDefined(value))
            throw new JsonException("Unknown attemperator water supply source.");
        writer.WriteStringValue(value.ToString());
    }
}
