/*
 * Describes one named telemetry field and reads it from an attemperator snapshot and an optional
 * feedwater snapshot, through either a numeric or a text reader delegate. Format uses the numeric
 * reader whenever one is set, falls back to the text reader otherwise, and shows a missing value
 * as N/A.
 */
using Sollania.Contracts.Zonal;

namespace Sollania.Mcp;

public sealed record AttemperatorTelemetryField(
    string Name,
    string MetricName,
    string Unit,
    bool IsBoolean,
    Func<AttemperatorSnapshot, FeedwaterPumpingSnapshot?, double?>? Number,
    Func<AttemperatorSnapshot, FeedwaterPumpingSnapshot?, string?>? Text)
{
    public double? ReadNumber(AttemperatorSnapshot attemperator, FeedwaterPumpingSnapshot? feedwater)
    {
        var value = Number?.Invoke(attemperator, feedwater);
        // NaN and infinities count as absent, so Format shows them as N/A.
        return value is { } present && double.IsFinite(present) ? present : null;
    }

    public string? ReadText(AttemperatorSnapshot attemperator, FeedwaterPumpingSnapshot? feedwater)
        => Text?.Invoke(attemperator, feedwater);

    public string Format(
        AttemperatorSnapshot attemperator,
        FeedwaterPumpingSnapshot? feedwater,
        IFormatProvider culture)
    {
        if (Number is not null)
        {
            return ReadNumber(attemperator, feedwater)?.ToString("G17", culture) ?? "N/A";
        }

        return ReadText(attemperator, feedwater) ?? "N/A";
    }
}
