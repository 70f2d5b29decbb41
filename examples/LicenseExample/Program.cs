/*
 * Runs both sides of the licensing flow in one process. It creates and saves a key store, exports
 * its public half, and signs a one-year licence bound to this installation and device with the
 * primary key. The licence is written as indented canonical JSON and checked against the public
 * store alone. The file is then edited and checked again.
 */
using LicenseManager.Binding;
using LicenseManager.Crypto;
using LicenseManager.Licensing;
using LicenseManager.Models;
using System.Text.Json;

// Issuer and installed program in one run: the example's own key store signs a licence for this
// machine, which is then verified as installed, and refused once tampered with.
const string Company = "SollaniaExamples", Product = "LicenseExample", Password = "example-password";
// Every file the example writes goes beside the executable.
var dir = AppContext.BaseDirectory;

var store = KeyStoreService.CreateNew(Password);
KeyStoreService.AddSecondaryKey(store, Password);
// Passes the id of the store's second key, the one added by the line above.
KeyStoreService.SetPrimaryKey(store, store.Keys[1].KeyId);
KeyStoreService.Save(Path.Combine(dir, "keystore.json"), store);
Console.WriteLine($"Key store: {string.Join(", ", store.Keys)}");

var publicStore = KeyStoreService.ExportPublic(store);
KeyStoreService.SavePublicJson(Path.Combine(dir, "public-keystore.json"), publicStore);
KeyStoreService.SavePublicTxt(Path.Combine(dir, "public-keystore.txt"), publicStore);
Console.WriteLine($"Public store exported: {Path.Combine(dir, "public-keystore.json")} and .txt");

// Signing uses the store reread from disk rather than the one in memory.
var saved = KeyStoreService.Load(Path.Combine(dir, "keystore.json"));
var payload = new LicensePayload
{
    LicenseId = "EX-0001",
    Product = Product,
    Customer = "Example Customer",
    IssuedAt = DateTimeOffset.UtcNow,
    ExpiresAt = DateTimeOffset.UtcNow.AddYears(1),
    InstallationId = BindingSettings.CreateStore(Company, Product).GetOrCreateInstallationId().ToString("D"),
    DeviceHashBase64 = BindingVerifier.ComputeDeviceHashBase64()
};
// Single throws unless exactly one key in the reloaded store is marked primary.
var license = LicenseService.CreateSignedLicense(payload, saved.Keys.Single(k => k.IsPrimary), Password);
var licensePath = Path.Combine(dir, "license.json");
File.WriteAllText(licensePath, JsonSerializer.Serialize(license, CanonicalJson.Indented));
Console.WriteLine($"Signed {payload.LicenseId} with {license.KeyId} for installation {payload.InstallationId}");

// Verification gets only the exported public store, not the one holding private keys.
var verifyingStore = KeyStoreService.LoadPublic(Path.Combine(dir, "public-keystore.json"));
// The verifier receives Company, Product and the public store but not licensePath.
Print("Installed licence", LicenseVerifier.ValidateInstalledLicense(Company, Product, verifyingStore));

// Changes the customer text in the stored file without signing it again.
File.WriteAllText(licensePath, File.ReadAllText(licensePath).Replace("Example Customer", "Other Customer"));
Print("Tampered copy", LicenseVerifier.ValidateInstalledLicense(Company, Product, verifyingStore));

static void Print(string what, LicenseValidationResult r)
    => Console.WriteLine($"{what}: {(r.IsValid ? "valid" : "refused")} [{r.Code}] {r.UserMessage} {r.SupportDetails}");
