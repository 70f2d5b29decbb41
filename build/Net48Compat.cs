// .NET Framework 4.8 lacks these members and Polyfill does not supply them; built into each net48 assembly.
#if NETFRAMEWORK
namespace System;

internal static class Net48Compat
{
    extension(double)
    {
        public static bool IsFinite(double d) => !double.IsNaN(d) && !double.IsInfinity(d);
    }

    extension(float)
    {
        public static bool IsFinite(float f) => !float.IsNaN(f) && !float.IsInfinity(f);
    }

    extension(string text)
    {
        public string Replace(string oldValue, string? newValue, StringComparison comparison)
        {
            var result = new Text.StringBuilder();
            int start = 0, index;
            while ((index = text.IndexOf(oldValue, start, comparison)) >= 0)
            {
                result.Append(text, start, index - start).Append(newValue);
                start = index + oldValue.Length;
            }
            return result.Append(text, start, text.Length - start).ToString();
        }
    }

    // StringSplitOptions.TrimEntries (.NET 5+); the framework's Split refuses the value, so it has
    // its own type and the trimming Split below is the one that binds.
    extension(StringSplitOptions)
    {
        public static TrimEntriesOption TrimEntries => default;
    }

    extension(string text)
    {
        public string[] Split(char separator, TrimEntriesOption options) => Array.ConvertAll(text.Split(separator), part => part.Trim());
    }

    public readonly struct TrimEntriesOption;
}
#endif
