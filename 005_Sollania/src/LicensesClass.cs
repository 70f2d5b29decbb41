namespace Sollania;

/// <summary>Licence texts written beside the program at start-up and opened from About.</summary>
internal static class LicensesClass
{
    public const string xDemo = "";
    public const string xUsageLicense = "";
    public const string xThirdLicense = "";

    public const string UsageLicenseFileName = "UsageLicense.txt";
    public const string OrderLicenseFileName = "OrderLicense.txt";
    public const string ThirdLicenseFileName = "ThirdPartyLicenses.txt";

    /// <summary>Writes the decoded licence text into the application folder.</summary>
    public static void WriteLicenseFile(string fileName, string encodedText)
        => SupportClass.WriteUtf8BomCrLfText(Path.Combine(AppContext.BaseDirectory, fileName), new Base64DecoderX(encodedText).Get());
}
