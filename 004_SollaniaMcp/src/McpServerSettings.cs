/*
 * Holds the MCP server port and enabled flag, stored as indented JSON in McpServer.json in the
 * application base directory.
 */
using System.IO;
using System.Text.Json;

namespace Sollania.Mcp;

public sealed class McpServerSettings
{
    private static readonly JsonSerializerOptions JsonOptions = new(){WriteIndented=true};
    public int Port { get; set; } = 5137;
    public bool Enabled { get; set; }

    public static string SettingsDirectory => AppContext.BaseDirectory;

    public static string SettingsPath => Path.Combine(SettingsDirectory, "McpServer.json");

    public string Endpoint => $"http://127.0.0.1:{Port}/mcp";

    public void Save()
    {
        // Out-of-range ports are clamped before writing; for example, 80 becomes 1024 and 70000
        // becomes 65535.
        Port=Math.Clamp(Port,1024,65535);
        Directory.CreateDirectory(SettingsDirectory);
        var lf=JsonSerializer.Serialize(this,JsonOptions);
        // Existing CRLFs are first collapsed to LF so the second replace cannot double them:
        // "a\r\nb\n" becomes "a\nb\n", then "a\r\nb\r\n".
        var crlf=lf.Replace("\r\n","\n",StringComparison.Ordinal).Replace("\n","\r\n",StringComparison.Ordinal);
        // The file ends with a CRLF and begins with a UTF-8 byte order mark.
        File.WriteAllText(SettingsPath,crlf+"\r\n",new System.Text.UTF8Encoding(true));
    }

    public static McpServerSettings Load()
    {
        McpServerSettings parsed;
        try
        {
            parsed = File.Exists(SettingsPath)
                ? JsonSerializer.Deserialize<McpServerSettings>(File.ReadAllText(SettingsPath)) ?? new()
                : new();
        }
        catch (Exception exception) when (exception is JsonException or IOException or UnauthorizedAccessException)
        {
            // A malformed or unreadable file falls back to defaults (port 5137, disabled); other
            // exception types still propagate.
            parsed = new();
        }

        // Always publish a usable value even when the file is invalid.
        parsed.Port = Math.Clamp(parsed.Port, 1024, 65535);
        return parsed;
    }
}
