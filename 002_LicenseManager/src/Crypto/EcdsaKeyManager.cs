/*
 * Generates, signs with and verifies ES256 keys for license files. GenerateKeyPair returns the
 * public SPKI, the password-encrypted PKCS#8 private key and the PbeInfo whose names chose its
 * cipher and PRF. Those encrypted bytes and the same password go to SignPayloadBytes, and
 * VerifyPayloadBytes checks the resulting signature against the SPKI. One static SecureRandom
 * serves key generation, salts and signing nonces.
 */
using LicenseManager.Models;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Nist;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.Sec;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace LicenseManager.Crypto;

/// <summary>
/// ES256: ECDSA over P-256 with SHA-256, signatures as r||s (64 bytes). Public keys are DER SPKI;
/// private keys are PKCS#8 encrypted with PBES2 (PBKDF2 + cipher) as the key's PbeInfo names.
/// </summary>
public static class EcdsaKeyManager
{
    /// <summary>
    /// Signing and verifying both use this name, so a signature in the DER form other tools produce
    /// does not verify here.
    /// </summary>
    private const string SignatureAlgorithm = "SHA-256withPLAIN-ECDSA";

    private static readonly SecureRandom Random = new();

    public static (byte[] PublicSpki, byte[] EncryptedPkcs8, PbeInfo Pbe) GenerateKeyPair(string password)
    {
        var generator = new ECKeyPairGenerator();
        generator.Init(new ECKeyGenerationParameters(SecObjectIdentifiers.SecP256r1, Random));
        var pair = generator.GenerateKeyPair();

        // The PbeInfo defaults decide the scheme; Scheme throws NotSupportedException before any
        // key is encrypted if they name something other than aes256-cbc or sha256.
        var pbe = new PbeInfo();
        var (cipher, prf) = Scheme(pbe);
        // Each key gets a fresh 16-byte salt, and the iteration count is taken from the same
        // PbeInfo that is returned with the key.
        var encrypted = EncryptedPrivateKeyInfoFactory.CreateEncryptedPrivateKeyInfo(
            cipher, prf, password.ToCharArray(), SecureRandom.GetNextBytes(Random, 16), pbe.Iterations, Random, pair.Private);

        return (SubjectPublicKeyInfoFactory.CreateSubjectPublicKeyInfo(pair.Public).GetDerEncoded(), encrypted.GetEncoded(), pbe);
    }

    /// <summary>
    /// A wrong password throws (the PKCS#8 padding or structure fails to decode). The encrypted
    /// key carries its own PBES2 parameters, which pbe records.
    /// </summary>
    public static byte[] SignPayloadBytes(byte[] payload, byte[] encryptedPkcs8, string password, PbeInfo? pbe)
    {
        var info = EncryptedPrivateKeyInfo.GetInstance(encryptedPkcs8);
        var key = PrivateKeyFactory.CreateKey(PrivateKeyInfoFactory.CreatePrivateKeyInfo(password.ToCharArray(), info));
        var signer = SignerUtilities.GetSigner(SignatureAlgorithm);
        // The random source supplies the per-signature nonce, so signing the same payload twice
        // gives different signatures.
        signer.Init(true, new ParametersWithRandom(key, Random));
        signer.BlockUpdate(payload, 0, payload.Length);
        return signer.GenerateSignature();
    }

    public static bool VerifyPayloadBytes(byte[] payload, byte[] signature, byte[] spki)
    {
        // Unlike signing, verification never throws: a malformed SPKI or a signature of the wrong
        // length returns false.
        try
        {
            var signer = SignerUtilities.GetSigner(SignatureAlgorithm);
            signer.Init(false, PublicKeyFactory.CreateKey(spki));
            signer.BlockUpdate(payload, 0, payload.Length);
            return signer.VerifySignature(signature);
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Names are matched case-insensitively, and both switches run, so either unsupported value
    /// throws.
    /// </summary>
    private static (DerObjectIdentifier Cipher, DerObjectIdentifier Prf) Scheme(PbeInfo pbe) => (
        pbe.Encryption.ToLowerInvariant() switch
        {
            "aes256-cbc" => NistObjectIdentifiers.IdAes256Cbc,
            _ => throw new NotSupportedException($"Unsupported PBE encryption '{pbe.Encryption}'.")
        },
        pbe.Hash.ToLowerInvariant() switch
        {
            "sha256" => PkcsObjectIdentifiers.IdHmacWithSha256,
            _ => throw new NotSupportedException($"Unsupported PBKDF2 hash '{pbe.Hash}'.")
        });
}
