/*
 * JSON models for a signed license, its payload, and a request carrying binding data.
 * LicensePayload.Validate checks the payload's required fields and binding formats.
 */
using System.Text.Json.Serialization;

namespace LicenseManager.Models;

/// <summary>
/// The schema and algorithm defaults are the values LicenseVerifier requires.
/// </summary>
public sealed class LicenseFile
{
    [JsonPropertyName("license_schema")]
    public string LicenseSchema { get; init; } = "licensesigner/v1";

    [JsonPropertyName("alg")]
    public string Alg { get; init; } = "ES256";

    [JsonPropertyName("key_id")]
    public string KeyId { get; init; } = "";

    [JsonPropertyName("payload")]
    public LicensePayload Payload { get; init; } = new();

    [JsonPropertyName("signature")]
    public string SignatureB64 { get; init; } = "";
}

/// <summary>
/// Every property here is part of the signed canonical bytes, so adding or renaming one changes
/// what is signed and verified.
/// </summary>
public sealed class LicensePayload
{
    [JsonPropertyName("license_id")]
    public string LicenseId { get; init; } = "";

    [JsonPropertyName("product")]
    public string Product { get; init; } = "";

    [JsonPropertyName("customer")]
    public string Customer { get; init; } = "";

    [JsonPropertyName("issued_at")]
    public DateTimeOffset IssuedAt { get; init; }

    [JsonPropertyName("expires_at")]
    public DateTimeOffset? ExpiresAt { get; init; }

    // ---- Binding (mandatory) ----
    [JsonPropertyName("installation_id")]
    public string InstallationId { get; init; } = "";     // GUID

    [JsonPropertyName("device_hash")]
    public string DeviceHashBase64 { get; init; } = "";   // SHA-256, 32 bytes, Base64

    /// <summary>
    /// A lazy iterator that yields a message for each failed rule without stopping at the first, so
    /// an empty sequence means the payload is valid.
    /// </summary>
    public static IEnumerable<string> Validate(LicensePayload p)
    {
        if (string.IsNullOrWhiteSpace(p.LicenseId)) yield return "license_id is required.";
        if (string.IsNullOrWhiteSpace(p.Product)) yield return "product is required.";

        // A default DateTimeOffset means issued_at was missing.
        if (p.IssuedAt == default) yield return "issued_at is required.";
        // An expiry equal to the issue time is rejected; a null expiry means no expiry.
        if (p.ExpiresAt is not null && p.ExpiresAt <= p.IssuedAt)
            yield return "expires_at must be greater than issued_at.";

        if (string.IsNullOrWhiteSpace(p.Customer)) yield return "customer is required.";

        if (string.IsNullOrWhiteSpace(p.InstallationId))
            yield return "installation_id is required (binding).";
        else if (!Guid.TryParse(p.InstallationId, out _))
            yield return "installation_id must be a valid GUID.";

        if (string.IsNullOrWhiteSpace(p.DeviceHashBase64))
            yield return "device_hash is required (binding).";
        else if (!IsValidSha256Base64(p.DeviceHashBase64))
            yield return "device_hash must be valid 32-byte Base64 (SHA-256).";
    }

    /// <summary>
    /// A 32-byte value encodes to 44 Base64 characters; input that is not valid Base64 returns
    /// false instead of throwing.
    /// </summary>
    private static bool IsValidSha256Base64(string b64)
    {
        try
        {
            var bytes = Convert.FromBase64String(b64);
            return bytes.Length == 32;
        }
        catch
        {
            return false;
        }
    }
}

/// <summary>
/// Carries the same product and binding fields that a payload requires.
/// </summary>
public sealed class LicenseRequest
{
    [JsonPropertyName("product")]
    public string Product { get; init; } = "";

    [JsonPropertyName("installation_id")]
    public string InstallationId { get; init; } = "";     // GUID (stable)

    [JsonPropertyName("device_hash")]
    public string DeviceHashBase64 { get; init; } = "";   // SHA-256, 32 bytes, Base64
}
