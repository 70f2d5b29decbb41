/*
 * Manages a keystore of signing key pairs and its public-only counterpart. Each new key comes from
 * CreateKeyEntry, which asks EcdsaKeyManager.GenerateKeyPair for a password-protected pair and
 * stores both halves as Base64 with their PBE settings. CreateNew marks its first key primary,
 * AddSecondaryKey adds non-primary keys, and SetPrimaryKey moves the flag. Keystores are read with
 * CanonicalJson.Minified options and written indented as UTF-8 with a BOM. ExportPublic copies
 * only id, primary flag, creation time and public key, and the result can be saved as JSON or as a
 * commented text listing.
 */
using LicenseManager.Crypto;
using LicenseManager.Models;
using System.Text;
using System.Text.Json;

namespace LicenseManager.Licensing;

public sealed class KeyStoreService
{
    public static KeyStore CreateNew(string password)
    {
        var ks = new KeyStore { CreatedAt = DateTimeOffset.UtcNow };
        var k = CreateKeyEntry(password, isPrimary: true);
        ks.Keys.Add(k);
        return ks;
    }

    public static void AddSecondaryKey(KeyStore store, string password)
    {
        store.Keys.Add(CreateKeyEntry(password, isPrimary: false));
    }

    /// <summary>
    /// Rewrites the flag on every key with an ordinal id match, so a keyId that matches nothing
    /// leaves no primary key, and duplicate ids would all become primary.
    /// </summary>
    public static void SetPrimaryKey(KeyStore store, string keyId)
    {
        foreach (var k in store.Keys)
            k.IsPrimary = string.Equals(k.KeyId, keyId, StringComparison.Ordinal);
    }

    public static KeyStore Load(string path)
    {
        var json = File.ReadAllText(path, Encoding.UTF8);
        var ks = JsonSerializer.Deserialize<KeyStore>(json, CanonicalJson.Minified);
        // A JSON "null" document deserializes to null and is turned into an exception here;
        // malformed JSON already throws from the deserializer.
        return ks ?? throw new InvalidOperationException("Failed to deserialize the keystore.");
    }

    public static void Save(string path, KeyStore store)
    {
        var json = JsonSerializer.Serialize(store, CanonicalJson.Indented);
        File.WriteAllText(path, json, new UTF8Encoding(encoderShouldEmitUTF8Identifier: true));
    }

    // ---- public keystore load/save ----

    public static PublicKeyStore LoadPublic(string path)
    {
        var json = File.ReadAllText(path, Encoding.UTF8);
        var ps = JsonSerializer.Deserialize<PublicKeyStore>(json, CanonicalJson.Minified);
        return ps ?? throw new InvalidOperationException("Failed to deserialize the public keystore.");
    }

    public static PublicKeyStore ExportPublic(KeyStore store)
    {
        var pub = new PublicKeyStore { CreatedAt = DateTimeOffset.UtcNow };
        // OrderByDescending on a bool puts true before false, so the primary key comes first and
        // the rest follow newest first.
        pub.Keys.AddRange(
            store.Keys
                .OrderByDescending(k => k.IsPrimary)
                .ThenByDescending(k => k.CreatedAt)
                .Select(k => new PublicKeyEntry
                {
                    KeyId = k.KeyId,
                    IsPrimary = k.IsPrimary,
                    CreatedAt = k.CreatedAt,
                    PublicKeySpkiB64 = k.PublicKeySpkiB64
                })
        );
        return pub;
    }

    public static void SavePublicJson(string path, PublicKeyStore publicStore)
    {
        var json = JsonSerializer.Serialize(publicStore, CanonicalJson.Indented);
        File.WriteAllText(path, json, new UTF8Encoding(encoderShouldEmitUTF8Identifier: true));
    }

    public static void SavePublicTxt(string path, PublicKeyStore publicStore)
    {
        // The same primary-then-newest ordering as ExportPublic; the query is evaluated lazily by
        // the loop below.
        var entries = publicStore.Keys
            .OrderByDescending(k => k.IsPrimary)
            .ThenByDescending(k => k.CreatedAt)
            
            ;

        var sb = new StringBuilder();

        foreach (var k in entries)
        {
            sb.AppendLine($"# Key ID: {k.KeyId}");
            // The "u" format converts to UTC and prints the universal sortable pattern ending in
            // "Z".
            sb.AppendLine($"# Created At: {k.CreatedAt:u}");
            sb.AppendLine($"# Is Primary: {k.IsPrimary}");
            sb.AppendLine(k.PublicKeySpkiB64);
            // A blank line separates one key block from the next.
            sb.AppendLine(); // linha em branco entre chaves
        }

        File.WriteAllText(path, sb.ToString(), new UTF8Encoding(encoderShouldEmitUTF8Identifier: true));
    }

    private static KeyEntry CreateKeyEntry(string password, bool isPrimary)
    {
        // Combines a UTC timestamp, accurate to the second, with a random GUID, so keys created
        // within the same second still get distinct ids such as "k-yyyyMMdd-HHmmss-<guid>".
        var keyId = $"k-{DateTimeOffset.UtcNow:yyyyMMdd-HHmmss}-{Guid.NewGuid():D}";

        var (publicSpki, privatePkcs8, pbe) = EcdsaKeyManager.GenerateKeyPair(password);

        return new KeyEntry
        {
            KeyId = keyId,
            IsPrimary = isPrimary,
            CreatedAt = DateTimeOffset.UtcNow,
            PublicKeySpkiB64 = Convert.ToBase64String(publicSpki),
            PrivateKeyPkcs8B64 = Convert.ToBase64String(privatePkcs8),
            Pbe = pbe
        };
    }

    // ---- lookup helpers ----
    public static KeyEntry? FindKey(KeyStore store, string keyId)
        => store.Keys.FirstOrDefault(k => string.Equals(k.KeyId, keyId, StringComparison.Ordinal));

    /// <summary>
    /// Both overloads return the first ordinal id match, or null when none exists.
    /// </summary>
    public static PublicKeyEntry? FindKey(PublicKeyStore store, string keyId)
        => store.Keys.FirstOrDefault(k => string.Equals(k.KeyId, keyId, StringComparison.Ordinal));
}
