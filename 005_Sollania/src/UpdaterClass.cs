using System.Diagnostics;

namespace Sollania;

internal static class UpdaterClass
{
    /// <summary>The file version of the running program.</summary>
    public static string GetLocalFileVersion()
        => FileVersionInfo.GetVersionInfo(typeof(UpdaterClass).Assembly.Location).FileVersion ?? "0.0.0.0";
}
