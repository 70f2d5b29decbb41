/*
 * Signs a license payload: the payload is turned into canonical JCS UTF-8 bytes, signed with the
 * key's decoded PKCS#8 private key, password and PBE settings, and wrapped with the key id.
 * Verification rebuilds the same canonical bytes, so the payload must not change after signing.
 */
using LicenseManager.Crypto;
using LicenseManager.Models;
using System.Text.Json;

namespace LicenseManager.Licensing;

public sealed class LicenseService
{
    public static LicenseFile CreateSignedLicense(LicensePayload payload, KeyEntry signingKey, string password)
    {
        // Canonicalize payload for signing
        var payloadBytes = CanonicalJson.ToJcsUtf8Bytes(payload);

        var privPkcs8 = Convert.FromBase64String(signingKey.PrivateKeyPkcs8B64);

        var signature = EcdsaKeyManager.SignPayloadBytes(payloadBytes, privPkcs8, password, signingKey.Pbe);

        return new LicenseFile
        {
            KeyId = signingKey.KeyId,
            Payload = payload,
            SignatureB64 = Convert.ToBase64String(signature)
        };
    }
}
