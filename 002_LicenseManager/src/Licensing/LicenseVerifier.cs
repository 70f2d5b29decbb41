/*
 * Checks the license.json beside the application against a public keystore and returns the first
 * failure as a coded result. The checks run in a fixed order: file present, keystore schema, JSON
 * parse, license schema and algorithm, required fields, product, payload rules, key lookup, Base64
 * decoding, and then the signature. Only a license that passes the signature check reaches the
 * time guard, which deletes the license, installation file and clock-state file on clock rollback
 * or expiry. The installation binding is checked next. Only a full success records the current
 * time as last seen, so later runs can detect a clock that has moved back.
 */
using LicenseManager.Binding;
using LicenseManager.Crypto;
using LicenseManager.Models;
using System.Text.Json;

namespace LicenseManager.Licensing;

public sealed class LicenseVerifier
{
    private const string ExpectedAlg = "ES256";
    private const string ExpectedSchema = "licensesigner/v1";
    private const string ExpectedPublicStoreSchema = "licensesigner-public-keystore/v1";

    /// <summary>
    /// Allows small backward clock drift, for example last seen at 12:00 passes at 11:56 but fails
    /// at 11:54.
    /// </summary>
    private static readonly TimeSpan ClockRollbackTolerance = TimeSpan.FromMinutes(5);

    public static LicenseValidationResult ValidateInstalledLicense(string company, string product, PublicKeyStore publicStore)
    {
        ArgumentNullException.ThrowIfNull(publicStore);

        var baseDir = AppContext.BaseDirectory;
        var licensePath = Path.Combine(baseDir, "license.json");

        // Both stores are created before any check, because the time guard needs their file paths
        // to delete their files.
        var registrationStore = BindingSettings.CreateStore(company, product);
        var clockStore = BindingSettings.CreateClockStateStore(company, product);

        if (!File.Exists(licensePath))
            return LicenseValidationResult.Fail("L001", "License file is missing.", $"Does not exist: {licensePath}");

        if (!string.Equals(publicStore.PublicKeyStoreSchema, ExpectedPublicStoreSchema, StringComparison.Ordinal))
            return LicenseValidationResult.Fail(
                "L013",
                "Public keystore with unexpected schema.",
                $"public_keystore_schema='{publicStore.PublicKeyStoreSchema}'.");

        LicenseFile? license;
        try
        {
            var json = File.ReadAllText(licensePath, System.Text.Encoding.UTF8);
            // A null result is turned into an exception so it is reported through the same L010
            // path as malformed JSON.
            license = JsonSerializer.Deserialize<LicenseFile>(json, CanonicalJson.Minified)
                      ?? throw new InvalidOperationException("Invalid license (null).");
        }
        catch (Exception ex)
        {
            return LicenseValidationResult.Fail("L010", "Invalid license file.", $"Error deserializing {licensePath}: {ex.Message}");
        }

        if (!string.Equals(license.LicenseSchema, ExpectedSchema, StringComparison.Ordinal))
            return LicenseValidationResult.Fail("L020", "Invalid license schema.", $"license_schema='{license.LicenseSchema}'.");

        // The algorithm name is compared case-insensitively, unlike the ordinal schema checks.
        if (!string.Equals(license.Alg, ExpectedAlg, StringComparison.OrdinalIgnoreCase))
            return LicenseValidationResult.Fail("L021", "Unsupported algorithm.", $"alg='{license.Alg}'.");

        if (string.IsNullOrWhiteSpace(license.KeyId))
            return LicenseValidationResult.Fail("L022", "Incomplete license (key_id).", "key_id empty.");

        if (string.IsNullOrWhiteSpace(license.SignatureB64))
            return LicenseValidationResult.Fail("L024", "Incomplete license (signature).", "signature empty.");

        if (!string.Equals(license.Payload.Product, product, StringComparison.Ordinal))
            return LicenseValidationResult.Fail(
                "L030",
                "Invalid product.",
                $"payload.product='{license.Payload.Product}'.");

        // Validate reports every rule that fails rather than only the first, and the messages are
        // joined with " | ".
        var payloadErrors = LicensePayload.Validate(license.Payload).ToArray();
        if (payloadErrors.Length > 0)
            return LicenseValidationResult.Fail("L040", "Invalid payload.", string.Join(" | ", payloadErrors));

        // Key ids match ordinally, and the first entry with that id is the one used.
        var pub = publicStore.Keys.FirstOrDefault(k => string.Equals(k.KeyId, license.KeyId, StringComparison.Ordinal));
        if (pub is null)
            return LicenseValidationResult.Fail(
                "L023",
                "Public key not found to verify the signature.",
                $"key_id='{license.KeyId}' does not exist in the public keystore.");

        byte[] pubSpki;
        try
        {
            pubSpki = Convert.FromBase64String(pub.PublicKeySpkiB64);
        }
        catch
        {
            return LicenseValidationResult.Fail("L026", "Invalid public key.", "public_key_spki_b64 is not valid Base64.");
        }

        byte[] signature;
        try
        {
            signature = Convert.FromBase64String(license.SignatureB64);
        }
        catch
        {
            return LicenseValidationResult.Fail("L025", "Invalid signature.", "signature is not valid Base64.");
        }

        // The canonical bytes are rebuilt from the parsed payload, so a change to any signed
        // field, or to its canonical form, makes the check below fail.
        var payloadBytes = CanonicalJson.ToJcsUtf8Bytes(license.Payload);

        var sigOk = EcdsaKeyManager.VerifyPayloadBytes(payloadBytes, signature, pubSpki);
        if (!sigOk)
            return LicenseValidationResult.Fail(
                "L027",
                "Invalid signature (license tampered or not issued by the issuer).",
                $"key_id={license.KeyId}");

        // ---- TIME GUARD (anti-clock-rollback + expiration) ----
        var now = DateTimeOffset.UtcNow;
        // When no last-seen time is stored, the rollback check is skipped.
        var lastSeenUtc = clockStore.TryLoadLastSeenUtc();

        if (lastSeenUtc is not null && now < (lastSeenUtc.Value - ClockRollbackTolerance))
        {
            DeleteRegistrationArtifacts(licensePath, registrationStore, clockStore);

            return LicenseValidationResult.Fail(
                "L061",
                "System clock moved backwards. License registration was removed.",
                $"now_utc={now:u} last_seen_utc={lastSeenUtc.Value:u}");
        }

        // ExpiresAt is compared in UTC; a license whose expiry equals the current instant has not
        // yet expired.
        if (license.Payload.ExpiresAt is not null && now > license.Payload.ExpiresAt.Value.ToUniversalTime())
        {
            DeleteRegistrationArtifacts(licensePath, registrationStore, clockStore);

            return LicenseValidationResult.Fail(
                "L060",
                "License expired. Registration was removed.",
                $"expires_at_utc={license.Payload.ExpiresAt.Value.ToUniversalTime():u} now_utc={now:u}");
        }
        // ------------------------------------------------------

        // Mandatory installation binding verification
        var bindingResult = BindingVerifier.VerifyLicenseBinding(license.Payload, registrationStore);
        if (!bindingResult.IsValid)
            return LicenseValidationResult.Fail(
                "L050",
                "Invalid binding.",
                $"binding_code={bindingResult.ErrorCode} | {bindingResult.UserMessage} | {bindingResult.SupportDetails}");

        // Persist last seen UTC only after successful verification
        clockStore.SaveLastSeenUtc(now);

        // On success the payload is returned as minified JSON in SupportDetails.
        var jsonOk = JsonSerializer.Serialize(license.Payload, CanonicalJson.Minified);
        return LicenseValidationResult.Ok(jsonOk);
    }

    /// <summary>
    /// Removes the license file, installation file and clock-state file, so the installation has to
    /// be registered again.
    /// </summary>
    private static void DeleteRegistrationArtifacts(
        string licensePath,
        InstallationIdStore registrationStore,
        LicenseClockStateStore clockStore)
    {
        DeleteFileIfExists(licensePath);
        DeleteFileIfExists(registrationStore.InstallationFilePath);
        DeleteFileIfExists(clockStore.StateFilePath);
    }

    /// <summary>
    /// Every error, including a missing directory or denied access, is swallowed, so the caller's
    /// result code does not depend on whether deletion worked.
    /// </summary>
    private static void DeleteFileIfExists(string path)
    {
        try
        {
            if (File.Exists(path))
                File.Delete(path);
        }
        catch
        {
            // Best-effort deletion. Verification result must remain deterministic.
        }
    }
}

/// <summary>
/// Immutable outcome: Code is "OK" on success, otherwise one of the L-codes above, with a user
/// message and support details.
/// </summary>
public sealed class LicenseValidationResult
{
    public bool IsValid { get; }
    public string Code { get; }
    public string UserMessage { get; }
    public string SupportDetails { get; }

    public LicenseValidationResult(bool isValid, string code, string userMessage, string supportDetails)
    {
        IsValid = isValid;
        Code = code;
        UserMessage = userMessage;
        SupportDetails = supportDetails;
    }

    public static LicenseValidationResult Ok(string supportDetails)
        => new(true, "OK", "Valid license.", supportDetails);

    public static LicenseValidationResult Fail(string code, string userMessage, string supportDetails)
        => new(false, code, userMessage, supportDetails);
}
