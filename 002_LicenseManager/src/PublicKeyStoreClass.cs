/*
 * A public keystore built into the program, holding one primary and four secondary entries, that
 * can be passed to LicenseVerifier.ValidateInstalledLicense. Verification finds a key only by
 * exact ordinal key id, so the entry order, the primary flag and CreatedAt have no effect on
 * whether a license verifies.
 */
using LicenseManager.Models;

namespace LicenseManager
{
    public static class PublicKeyStoreClass
    {
        /// <summary>
        /// The schema string must stay equal to the verifier's expected public keystore schema, or
        /// every validation fails with L013.
        /// </summary>
        public static readonly PublicKeyStore publicKeyStore = new PublicKeyStore 
        { 
            PublicKeyStoreSchema = "licensesigner-public-keystore/v1",
            CreatedAt = new DateTimeOffset(2026, 2, 11, 0, 0, 0, TimeSpan.Zero),
            
            Keys = new List<PublicKeyEntry> 
            {
                new PublicKeyEntry
                {
                    // Each KeyId must equal, character for character, the key_id written into
                    // licenses signed with the matching private key; otherwise validation fails
                    // with L023.
                    KeyId = "k-20260211-231111-e119d2c8-a68d-4221-9e24-093f2a032639",
                    IsPrimary = true,
                    CreatedAt = new DateTimeOffset(2026, 2, 11, 0, 0, 0, TimeSpan.Zero),
                    PublicKeySpkiB64 = "MFkwEwYHKoZIzj0CAQYIKoZIzj0DAQcDQgAEey4ANGJW8/xzLiLL1P5ePQ14+4L3Oe2Cvo9xfw79h7PMgXovrUAAjeWefcNoo7ldvrwDUtG46sfv8Cggp/mQnA=="
                },

                new PublicKeyEntry
                {
                    KeyId = "k-20260212-221555-bbc9c3c5-ef75-440c-814c-3f9294836eaf",
                    IsPrimary = false,
                    CreatedAt = new DateTimeOffset(2026, 2, 11, 0, 0, 0, TimeSpan.Zero),
                    PublicKeySpkiB64 = "MFkwEwYHKoZIzj0CAQYIKoZIzj0DAQcDQgAEPiksdNBj6CcmD3HyjDgmW3mAKuJxFNl5OknOIF7VwHp0sNu15qDODAFLrUTMHvxmMtgv6smRPJq3fcaVxOCbhQ=="
                },

                new PublicKeyEntry
                {
                    KeyId = "k-20260212-221555-4dac1961-b6d0-4f3c-8668-8357acf8b759",
                    IsPrimary = false,
                    CreatedAt = new DateTimeOffset(2026, 2, 11, 0, 0, 0, TimeSpan.Zero),
                    PublicKeySpkiB64 = "MFkwEwYHKoZIzj0CAQYIKoZIzj0DAQcDQgAEVu1n4jlnRFGJtcMgFtBI+69grKx4691G5hW8uAj8aWXYJZDMLYEXWYyZs/ShBQcDTa9AGJJpD2qr3ywGnlO/dA=="
                },
                
                new PublicKeyEntry
                {
                    KeyId = "k-20260212-221554-314329c8-c1b0-4d39-a347-7aac79307bd0",
                    IsPrimary = false,
                    CreatedAt = new DateTimeOffset(2026, 2, 11, 0, 0, 0, TimeSpan.Zero),
                    PublicKeySpkiB64 = "MFkwEwYHKoZIzj0CAQYIKoZIzj0DAQcDQgAErHS6IuV6MsHd7K4kMxDoeb1q9A34NC5CzsdI0kcUIEqGbq4UvrNC92L64Xa2vsgIVYTf3QENdYq3NXGg+d0WzA=="
                },

                new PublicKeyEntry
                {
                    KeyId = "k-20260212-221550-d8d5f261-ccc0-4daa-a30d-d1c77988c50c",
                    IsPrimary = false,
                    CreatedAt = new DateTimeOffset(2026, 2, 11, 0, 0, 0, TimeSpan.Zero),
                    PublicKeySpkiB64 = "MFkwEwYHKoZIzj0CAQYIKoZIzj0DAQcDQgAEecHZmPWMXzSxnYkcLtO3BPBy7UzRv748rzG9OZ4aUR8g+wCOZbYWgCi98JuKag5OXeWOdTFrML5/5yqtHv5KIA=="
                }
            }
        };

    }
}
