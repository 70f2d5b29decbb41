using System.Globalization;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace LicenseManager.Crypto;

/// <summary>
/// Serializer options for the license and keystore files, and the RFC 8785 (JCS) form that
/// signatures cover.
/// </summary>
public static class CanonicalJson
{
    // The relaxed encoder keeps Base64 '+' and non-ASCII names readable in the files.
    public static readonly JsonSerializerOptions Minified = new() { WriteIndented = false, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    public static readonly JsonSerializerOptions Indented = new() { WriteIndented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    /// <summary>
    /// Members sorted by UTF-16 code units, no whitespace, strings written as
    /// ECMAScript's JSON.stringify writes them. A lone surrogate in an object's string is
    /// serialized as U+FFFD; only one in a parsed JsonElement throws.
    /// </summary>
    public static byte[] ToJcsUtf8Bytes<T>(T value)
    {
        var sb = new StringBuilder();
        Write(sb, JsonSerializer.SerializeToElement(value, Minified));
        return new UTF8Encoding(false, throwOnInvalidBytes: true).GetBytes(sb.ToString());
    }

    private static void Write(StringBuilder sb, JsonElement e)
    {
        switch (e.ValueKind)
        {
            case JsonValueKind.Object:
                sb.Append('{');
                var n = 0;
                foreach (var p in e.EnumerateObject().OrderBy(p => p.Name, StringComparer.Ordinal))
                {
                    if (n++ > 0) sb.Append(',');
                    WriteString(sb, p.Name);
                    sb.Append(':');
                    Write(sb, p.Value);
                }
                sb.Append('}');
                break;
            case JsonValueKind.String:
                WriteString(sb, e.GetString()!);
                break;
            default:
                sb.Append(e.GetRawText()); // true, false, null; the license payload holds no numbers or arrays
                break;
        }
    }

    private static void WriteString(StringBuilder sb, string s)
    {
        sb.Append('"');
        foreach (var c in s)
        {
            switch (c)
            {
                case '"': sb.Append("\\\""); break;
                case '\\': sb.Append("\\\\"); break;
                case '\b': sb.Append("\\b"); break;
                case '\f': sb.Append("\\f"); break;
                case '\n': sb.Append("\\n"); break;
                case '\r': sb.Append("\\r"); break;
                case '\t': sb.Append("\\t"); break;
                default:
                    if (c < 0x20) sb.Append("\\u").Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
                    else sb.Append(c);
                    break;
            }
        }
        sb.Append('"');
    }
}
