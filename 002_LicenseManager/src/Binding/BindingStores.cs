using System.Globalization;

namespace LicenseManager.Binding;

/// <summary>
/// Binding state lives per user under the application-data folder, in Company/Product.
/// </summary>
public static class BindingSettings
{
    public static InstallationIdStore CreateStore(string company, string product)
        => new(Path.Combine(DataFolder(company, product), "installation.id"));

    public static LicenseClockStateStore CreateClockStateStore(string company, string product)
        => new(Path.Combine(DataFolder(company, product), "license-clock.state"));

    private static string DataFolder(string company, string product)
        => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), company, product);
}

/// <summary>
/// The installation id is a GUID made on first use and kept in InstallationFilePath; once the file
/// is deleted the installation gets a new id, and licenses bound to the old one no longer match.
/// </summary>
public sealed class InstallationIdStore(string installationFilePath)
{
    public string InstallationFilePath { get; } = installationFilePath;

    public Guid GetOrCreateInstallationId()
    {
        if (File.Exists(InstallationFilePath) && Guid.TryParse(File.ReadAllText(InstallationFilePath).Trim(), out var id))
            return id;

        id = Guid.NewGuid();
        Directory.CreateDirectory(Path.GetDirectoryName(InstallationFilePath)!);
        File.WriteAllText(InstallationFilePath, id.ToString("D"));
        return id;
    }
}

/// <summary>
/// Last UTC time a license verified, as round-trip ("O") text; a missing or unreadable file reads
/// as never seen.
/// </summary>
public sealed class LicenseClockStateStore(string stateFilePath)
{
    public string StateFilePath { get; } = stateFilePath;

    public DateTimeOffset? TryLoadLastSeenUtc()
        => File.Exists(StateFilePath)
           && DateTimeOffset.TryParse(File.ReadAllText(StateFilePath).Trim(), CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var lastSeen)
            ? lastSeen.ToUniversalTime()
            : null;

    public void SaveLastSeenUtc(DateTimeOffset lastSeenUtc)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(StateFilePath)!);
        File.WriteAllText(StateFilePath, lastSeenUtc.ToUniversalTime().ToString("O", CultureInfo.InvariantCulture));
    }
}
