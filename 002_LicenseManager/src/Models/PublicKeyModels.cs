/*
 * JSON models for the public keystore, which holds only key ids, primary flags, creation times and
 * SPKI public keys, and no private key or PBE data.
 */
using System.Text.Json.Serialization;

namespace LicenseManager.Models;

// Public store (safe to distribute with the application)
public sealed class PublicKeyStore
{
    /// <summary>
    /// This default equals the schema LicenseVerifier requires; any other value fails with L013.
    /// </summary>
    [JsonPropertyName("public_keystore_schema")]
    public string PublicKeyStoreSchema { get; init; } = "licensesigner-public-keystore/v1";

    [JsonPropertyName("created_at")]
    public DateTimeOffset CreatedAt { get; init; } = DateTimeOffset.UtcNow;

    [JsonPropertyName("keys")]
    public List<PublicKeyEntry> Keys { get; init; } = new();
}

/// <summary>
/// A trimmed copy of KeyEntry, filled in by KeyStoreService.ExportPublic.
/// </summary>
public sealed class PublicKeyEntry
{
    [JsonPropertyName("key_id")]
    public string KeyId { get; set; } = "";

    [JsonPropertyName("is_primary")]
    public bool IsPrimary { get; set; }

    [JsonPropertyName("created_at")]
    public DateTimeOffset CreatedAt { get; set; } = DateTimeOffset.UtcNow;

    [JsonPropertyName("public_key_spki_b64")]
    public string PublicKeySpkiB64 { get; set; } = "";
}
