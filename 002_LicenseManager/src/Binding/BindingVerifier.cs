using LicenseManager.Models;
using System.Security.Cryptography;
using System.Text;

namespace LicenseManager.Binding;

public static class BindingVerifier
{
    /// <summary>
    /// The license must name this installation's id (GUID, any format) and this device's hash.
    /// Reading the id creates it on first use, so an unregistered installation fails with B010.
    /// </summary>
    public static BindingVerificationResult VerifyLicenseBinding(LicensePayload payload, InstallationIdStore store)
    {
        var installationId = store.GetOrCreateInstallationId();
        if (!Guid.TryParse(payload.InstallationId, out var licensed) || licensed != installationId)
            return BindingVerificationResult.Fail(
                "B010",
                "License issued for another installation.",
                $"installation_id='{payload.InstallationId}' local='{installationId:D}'.");

        var deviceHash = ComputeDeviceHashBase64();
        if (!string.Equals(payload.DeviceHashBase64, deviceHash, StringComparison.Ordinal))
            return BindingVerificationResult.Fail(
                "B020",
                "License issued for another device.",
                $"device_hash='{payload.DeviceHashBase64}' local='{deviceHash}'.");

        return new BindingVerificationResult(true, "", "", "");
    }

    /// <summary>
    /// SHA-256 of the machine name (UTF-8), Base64: the device_hash a license for this machine
    /// carries.
    /// </summary>
    public static string ComputeDeviceHashBase64()
    {
        using var sha = SHA256.Create();
        return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName)));
    }
}

public sealed class BindingVerificationResult(bool isValid, string errorCode, string userMessage, string supportDetails)
{
    public bool IsValid { get; } = isValid;
    public string ErrorCode { get; } = errorCode;
    public string UserMessage { get; } = userMessage;
    public string SupportDetails { get; } = supportDetails;

    public static BindingVerificationResult Fail(string errorCode, string userMessage, string supportDetails)
        => new(false, errorCode, userMessage, supportDetails);
}
