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
    /// Members sorted by UTF-16 code units, no whitespace, strings and numbers written as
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
            case JsonValueKind.Array:
                sb.Append('[');
                var i = 0;
                foreach (var item in e.EnumerateArray())
                {
                    if (i++ > 0) sb.Append(',');
                    Write(sb, item);
                }
                sb.Append(']');
                break;
            case JsonValueKind.String:
                WriteString(sb, e.GetString()!);
                break;
            case JsonValueKind.Number:
                sb.Append(FormatNumber(e.GetDouble()));
                break;
            default:
                sb.Append(e.GetRawText()); // true, false, null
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

    /// <summary>
    /// ECMAScript Number::toString over the shortest round-trip digits: 1e21 gives "1e+21",
    /// 0.000001 gives "0.000001", 1e-7 gives "1e-7", -0 gives "0". .NET Framework's "R" can give
    /// more than the shortest digits for a few doubles; the license payload holds no numbers.
    /// </summary>
    private static string FormatNumber(double d)
    {
        if (d == 0) return "0";
        var r = Math.Abs(d).ToString("R", CultureInfo.InvariantCulture);
        var ePos = r.IndexOf('E');
        var mantissa = ePos < 0 ? r : r.Substring(0, ePos);
        var dot = mantissa.IndexOf('.');
        var digits = mantissa.Replace(".", "");
        // value = 0.digits × 10^point
        var point = (dot < 0 ? mantissa.Length : dot) + (ePos < 0 ? 0 : int.Parse(r.Substring(ePos + 1), CultureInfo.InvariantCulture));
        point -= digits.Length - digits.TrimStart('0').Length;
        digits = digits.Trim('0');
        var k = digits.Length;
        var s = k <= point && point <= 21 ? digits + new string('0', point - k)
            : 0 < point && point <= 21 ? digits.Substring(0, point) + "." + digits.Substring(point)
            : -6 < point && point <= 0 ? "0." + new string('0', -point) + digits
            : digits.Substring(0, 1) + (k > 1 ? "." + digits.Substring(1) : "") + "e" + (point > 0 ? "+" : "-") + Math.Abs(point - 1);
        return d < 0 ? "-" + s : s;
    }
}
