/*
 * Holds the init-only settings for the remote plant pipe host, and checks them before the server
 * creates any pipe.
 */
namespace Sollania.Engine.Hosting.RemotePlant;

public sealed record RemotePlantHostOptions
{
    public bool Enabled { get; init; }

    public string PipeName { get; init; } = "Sollania.RemotePlant";
    public int MaximumPayloadBytes { get; init; } = 64 * 1024;
    public double PositivePressureThresholdKpa { get; init; } = 1e-6;

    internal void Validate()
    {
        // The rules are a non-blank pipe name with no backslash, so it is a bare local name and
        // not a path, a payload cap from 1 to 65,536 where the default 64 * 1024 sits exactly on
        // the upper bound, and a finite, non-negative pressure threshold that NaN and infinity
        // both fail.
        if (string.IsNullOrWhiteSpace(PipeName) || PipeName.Contains('\\'))
            throw new ArgumentException("PipeName must be a non-blank local pipe name.", nameof(PipeName));
        if (MaximumPayloadBytes is <= 0 or > 65_536) throw new ArgumentOutOfRangeException(nameof(MaximumPayloadBytes));
        if (!double.IsFinite(PositivePressureThresholdKpa) || PositivePressureThresholdKpa < 0) throw new ArgumentOutOfRangeException(nameof(PositivePressureThresholdKpa));
    }
}
