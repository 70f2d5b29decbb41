/*
 * Describes one telemetry field whose value is computed by caller-supplied delegates from an
 * attemperator snapshot and an optional condenser snapshot, then read as a number or text and
 * formatted for display.
 */
using System;
using Sollania.Contracts.Zonal;

namespace Sollania.Mcp;

public sealed record WaterSupplyTelemetryField(
    string Name,
    string MetricName,
    string Unit,
    bool IsBoolean,
    Func<AttemperatorSnapshot, SweetwaterCondenserSnapshot?, double?>? Number,
    Func<AttemperatorSnapshot, SweetwaterCondenserSnapshot?, string?>? Text)
{
    public double? ReadNumber(AttemperatorSnapshot attemperator, SweetwaterCondenserSnapshot? condenser)
    {
        var value = Number?.Invoke(attemperator, condenser);
        // A missing delegate, a null result, NaN or an infinity all come back as null.
        return value is { } result && double.IsFinite(result) ? result : null;
    }

    public string? ReadText(AttemperatorSnapshot attemperator, SweetwaterCondenserSnapshot? condenser) =>
        Text?.Invoke(attemperator, condenser);

    public string Format(AttemperatorSnapshot attemperator, SweetwaterCondenserSnapshot? condenser, IFormatProvider culture)
    {
        // When Number is set, Text is never consulted. G17 keeps enough digits for the value to
        // round-trip, and null falls back to "N/A".
        return Number is not null
            ? ReadNumber(attemperator, condenser)?.ToString("G17", culture) ?? "N/A"
            : ReadText(attemperator, condenser) ?? "N/A";
    }
}
