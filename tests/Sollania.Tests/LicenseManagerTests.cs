/*
 * Signs payloads with one shared issuer key store and writes each as license.json beside the test
 * assembly. Each test then checks the code that validation returns for the installed file. By
 * default, Payload is valid for this device and for this test's installation; its arguments spoil
 * one field at a time. Sign, Install and Verify run in that order. Two tests instead save, load
 * and export key stores in a temporary folder. Dispose removes the license file, the temporary
 * folder and the application data folder named by company.
 */
using System.Text.Json;
using LicenseManager.Binding;
using LicenseManager.Crypto;
using LicenseManager.Licensing;
using LicenseManager.Models;

namespace Sollania.Tests;

// One class, so its tests run one at a time: they share license.json beside the test assembly.
// Each test has its own company folder under the user's application data and removes it.
public sealed class LicenseManagerTests : IDisposable
{
    private const string Password = "test-password";
    private const string Product = "LicenseTests";
    /// <summary>
    /// Lazy lets all tests share one issuer store, created on first use with Password; Sign always
    /// uses its first key.
    /// </summary>
    private static readonly Lazy<KeyStore> Issuer = new(() => KeyStoreService.CreateNew(Password));
    private static readonly string LicensePath = Path.Combine(AppContext.BaseDirectory, "license.json");

    /// <summary>
    /// xUnit creates a new instance for each test, so this GUID, and with it the company name,
    /// differs from test to test.
    /// </summary>
    private readonly string company = "SollaniaTests-" + Guid.NewGuid().ToString("N");
    private readonly string tempDir = Directory.CreateTempSubdirectory("license-tests-").FullName;

    public void Dispose()
    {
        // File.Delete does nothing when the file is absent, so tests that removed it still clean
        // up without error.
        File.Delete(LicensePath);
        Directory.Delete(tempDir, true);
        var appData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), company);
        if (Directory.Exists(appData)) Directory.Delete(appData, true);
    }

    /// <summary>
    /// Defaults: issued a minute ago, expiring in 30 days, bound to the installation ID from this
    /// company's store and to this device's hash.
    /// </summary>
    private LicensePayload Payload(string product = Product, string? installationId = null,
        DateTimeOffset? issuedAt = null, DateTimeOffset? expiresAt = null) => new()
    {
        LicenseId = "T-1",
        Product = product,
        Customer = "Test Customer",
        IssuedAt = issuedAt ?? DateTimeOffset.UtcNow.AddMinutes(-1),
        ExpiresAt = expiresAt ?? DateTimeOffset.UtcNow.AddDays(30),
        InstallationId = installationId ?? BindingSettings.CreateStore(company, Product).GetOrCreateInstallationId().ToString(),
        DeviceHashBase64 = BindingVerifier.ComputeDeviceHashBase64(),
    };

    private static LicenseFile Sign(LicensePayload payload) => LicenseService.CreateSignedLicense(payload, Issuer.Value.Keys[0], Password);

    private static void Install(LicenseFile license) => File.WriteAllText(LicensePath, JsonSerializer.Serialize(license, CanonicalJson.Indented));

    private LicenseValidationResult Verify() => LicenseVerifier.ValidateInstalledLicense(company, Product, KeyStoreService.ExportPublic(Issuer.Value));

    [Fact]
    public void KeyStoreSavesSwitchesPrimaryAndKeepsUsablePrivateKeys()
    {
        var store = KeyStoreService.CreateNew(Password);
        KeyStoreService.AddSecondaryKey(store, "other-password");
        KeyStoreService.SetPrimaryKey(store, store.Keys[1].KeyId);
        var path = Path.Combine(tempDir, "keystore.json");
        KeyStoreService.Save(path, store);

        var loaded = KeyStoreService.Load(path);
        // After the switch, only the second key is primary, and the flags survive a save and load.
        Assert.Equal(new[] { false, true }, loaded.Keys.Select(k => k.IsPrimary));
        var payload = Payload();
        // The second key signs with the password it was added with and throws with the first key's
        // password.
        LicenseService.CreateSignedLicense(payload, loaded.Keys[1], "other-password");
        Assert.ThrowsAny<Exception>(() => LicenseService.CreateSignedLicense(payload, loaded.Keys[1], Password));
    }

    [Fact]
    public void PublicExportListsPrimaryFirstWithoutPrivateKeys()
    {
        var store = KeyStoreService.CreateNew(Password);
        KeyStoreService.AddSecondaryKey(store, Password);
        KeyStoreService.SetPrimaryKey(store, store.Keys[1].KeyId);
        var exported = KeyStoreService.ExportPublic(store);
        string json = Path.Combine(tempDir, "public.json"), txt = Path.Combine(tempDir, "public.txt");
        KeyStoreService.SavePublicJson(json, exported);
        KeyStoreService.SavePublicTxt(txt, exported);

        // The public export lists the new primary first, even though it was added second.
        Assert.Equal(store.Keys[1].KeyId, KeyStoreService.LoadPublic(json).Keys[0].KeyId);
        Assert.DoesNotContain("private", File.ReadAllText(json));
        // The byte-order mark is trimmed, so the check holds whether or not the text file is
        // written with one.
        Assert.Equal($"# Key ID: {store.Keys[1].KeyId}", File.ReadLines(txt).First().TrimStart('\uFEFF'));
    }

    [Fact]
    public void InstalledLicenseForThisInstallationIsValid()
    {
        Install(Sign(Payload()));

        var result = Verify();

        Assert.True(result.IsValid, result.SupportDetails);
        // A successful check also records a last-seen time in the clock state store.
        Assert.NotNull(BindingSettings.CreateClockStateStore(company, Product).TryLoadLastSeenUtc());
    }

    [Fact]
    public void MissingLicenseFileIsL001()
    {
        File.Delete(LicensePath);
        Assert.Equal("L001", Verify().Code);
    }

    [Fact]
    public void ForgedLicensesAreRefusedAndKeptOnDisk()
    {
        var license = Sign(Payload());
        Install(license);
        // Editing the customer after signing breaks the signature: the code is L027, and the
        // edited file is left on disk.
        File.WriteAllText(LicensePath, File.ReadAllText(LicensePath).Replace("Test Customer", "Other Customer"));
        Assert.Equal("L027", Verify().Code);
        Assert.True(File.Exists(LicensePath));

        // A correctly signed license for another product gives L030.
        Install(Sign(Payload(product: "OtherProduct")));
        Assert.Equal("L030", Verify().Code);

        // A genuine payload and signature under an unknown key ID give L023.
        Install(new LicenseFile { KeyId = "k-unknown", Payload = license.Payload, SignatureB64 = license.SignatureB64 });
        Assert.Equal("L023", Verify().Code);
    }

    [Fact]
    public void ExpiredLicenseIsL060AndRegistrationIsRemoved()
    {
        var clock = BindingSettings.CreateClockStateStore(company, Product);
        // The last-seen time of two days ago is earlier than now, so the clock check passes and
        // the expiry one day ago decides the result.
        clock.SaveLastSeenUtc(DateTimeOffset.UtcNow.AddDays(-2));
        Install(Sign(Payload(issuedAt: DateTimeOffset.UtcNow.AddDays(-10), expiresAt: DateTimeOffset.UtcNow.AddDays(-1))));

        Assert.Equal("L060", Verify().Code);
        // On expiry, validation deletes the license file, the installation file and the clock
        // state file.
        Assert.False(File.Exists(LicensePath));
        Assert.False(File.Exists(BindingSettings.CreateStore(company, Product).InstallationFilePath));
        Assert.False(File.Exists(clock.StateFilePath));
    }

    [Fact]
    public void ClockMovedBackIsL061()
    {
        var clock = BindingSettings.CreateClockStateStore(company, Product);
        // A last-seen time one hour ahead of now looks like a clock moved back, giving L061 even
        // for a valid license.
        clock.SaveLastSeenUtc(DateTimeOffset.UtcNow.AddHours(1));
        Install(Sign(Payload()));

        Assert.Equal("L061", Verify().Code);
    }

    [Fact]
    public void LicenseForAnotherInstallationIsL050()
    {
        // A random installation ID differs from the stored one, so the binding check gives L050.
        Install(Sign(Payload(installationId: Guid.NewGuid().ToString())));
        Assert.Equal("L050", Verify().Code);
    }
}
