/*
 * JSON models for the private keystore: a schema tag, a creation time and a list of key entries.
 * Each entry holds both halves of a key pair as Base64 along with the PBE settings needed to
 * unlock the private half.
 */
using System.Text.Json.Serialization;

namespace LicenseManager.Models;

public sealed class KeyStore
{
    [JsonPropertyName("keystore_schema")]
    public string KeyStoreSchema { get; init; } = "licensesigner-keystore/v1";

    [JsonPropertyName("created_at")]
    public DateTimeOffset CreatedAt { get; init; } = DateTimeOffset.UtcNow;

    [JsonPropertyName("keys")]
    public List<KeyEntry> Keys { get; init; } = new();
}

public sealed class KeyEntry
{
    [JsonPropertyName("key_id")]
    public string KeyId { get; set; } = "";

    [JsonPropertyName("is_primary")]
    public bool IsPrimary { get; set; }

    [JsonPropertyName("created_at")]
    public DateTimeOffset CreatedAt { get; set; } = DateTimeOffset.UtcNow;

    [JsonPropertyName("public_key_spki_b64")]
    public string PublicKeySpkiB64 { get; set; } = "";

    [JsonPropertyName("private_key_pkcs8_b64")]
    public string PrivateKeyPkcs8B64 { get; set; } = "";

    // PBE / KDF parameters stored per key (plaintext)
    [JsonPropertyName("pbe")]
    public PbeInfo? Pbe { get; set; }

    /// <summary>
    /// Marks the primary key when an entry is shown as text.
    /// </summary>
    public override string ToString() => IsPrimary ? $"{KeyId} (primary)" : KeyId;
}

/// <summary>
/// Default values apply when a key entry's "pbe" object omits a field; the encryption name is
/// "aes256-cbc", the PBKDF2 hash is "sha256" and there are 100,000 iterations.
/// </summary>
public sealed class PbeInfo
{
    [JsonPropertyName("encryption")]
    public string Encryption { get; set; } = "aes256-cbc";

    [JsonPropertyName("hash")]
    public string Hash { get; set; } = "sha256"; // PBKDF2 hash

    [JsonPropertyName("iterations")]
    public int Iterations { get; set; } = 100_000;
}
