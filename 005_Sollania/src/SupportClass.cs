using System.Text;

namespace Sollania;

/// <summary>
/// Shared program texts, file names and text-file helpers. The x* texts are kept encoded and are
/// read through <see cref="Base64DecoderX"/>.
/// </summary>
internal static class SupportClass
{
    public const string xSName = "";
    public const string xLName = "";
    public const string xCopy = "";
    public const string xWeb = "";
    public const string xCrea1 = "";
    public const string xCrea2 = "";

    public const string ConfigurationFileName = "ZonalConfiguration.json";

    /// <summary>Formats elapsed seconds as hh:mm:ss; hours keep counting past a day.</summary>
    public static string FormatTime(double seconds)
    {
        var whole = (long)Math.Max(0d, Math.Floor(seconds));
        return $"{whole / 3600:00}:{whole / 60 % 60:00}:{whole % 60:00}";
    }

    /// <summary>Writes the text as UTF-8 with a byte-order mark and CRLF line endings.</summary>
    public static void WriteUtf8BomCrLfText(string path, string text)
        => File.WriteAllText(path, ToCrLf(text), new UTF8Encoding(true));

    /// <summary>Appends CRLF text; a new file starts with the UTF-8 byte-order mark.</summary>
    public static void AppendUtf8BomCrLfText(string path, string text)
        => File.AppendAllText(path, ToCrLf(text), new UTF8Encoding(!File.Exists(path)));

    private static string ToCrLf(string text)
        => text.Replace("\r\n", "\n").Replace("\n", "\r\n");
}
