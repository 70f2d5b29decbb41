// .NET Framework 4.8 lacks these members and Polyfill does not supply them; built into each net48 assembly.
#if NETFRAMEWORK
namespace System;

internal static class Net48Compat
{
    extension(double)
    {
        public static bool IsFinite(double d) => !double.IsNaN(d) && !double.IsInfinity(d);
        public static bool IsNormal(double d)
        {
            long bits = BitConverter.DoubleToInt64Bits(d) & long.MaxValue;
            return bits < 0x7FF0000000000000 && (bits & 0x7FF0000000000000) != 0;
        }
        public static double LogP1(double x) => Math.Log(x + 1);
        public static double ExpM1(double x) => Math.Exp(x) - 1;
        public static double BitIncrement(double x)
        {
            long bits = BitConverter.DoubleToInt64Bits(x);
            if (double.IsNaN(x) || double.IsInfinity(x)) return x == double.NegativeInfinity ? double.MinValue : x;
            if (bits == long.MinValue) return double.Epsilon;
            return BitConverter.Int64BitsToDouble(bits + (bits < 0 ? -1 : 1));
        }
    }

    extension(Math)
    {
        public static double CopySign(double x, double y) => BitConverter.Int64BitsToDouble(
            (BitConverter.DoubleToInt64Bits(x) & long.MaxValue) | (BitConverter.DoubleToInt64Bits(y) & long.MinValue));
        public static double ScaleB(double x, int n) => x * Math.Pow(2, n);
        public static double BitDecrement(double x)
        {
            long bits = BitConverter.DoubleToInt64Bits(x);
            if (double.IsNaN(x) || double.IsInfinity(x)) return x == double.PositiveInfinity ? double.MaxValue : x;
            if (bits == 0) return -double.Epsilon;
            return BitConverter.Int64BitsToDouble(bits + (bits < 0 ? 1 : -1));
        }
    }

    extension(TimeSpan span)
    {
        public double TotalMicroseconds => span.Ticks / 10.0;
    }

    extension(IO.Pipes.PipeOptions)
    {
        // .NET Framework has no CurrentUserOnly pipe option; the pipe keeps the default access.
        public static IO.Pipes.PipeOptions CurrentUserOnly => IO.Pipes.PipeOptions.None;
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

    extension(Environment)
    {
        public static long TickCount64 => Diagnostics.Stopwatch.GetTimestamp() / (Diagnostics.Stopwatch.Frequency / 1000);
    }

    extension(Enum)
    {
        public static bool TryParse(Type enumType, string? value, bool ignoreCase, out object? result)
        {
            try { result = Enum.Parse(enumType, value!, ignoreCase); return true; }
            catch (Exception e) when (e is ArgumentException or OverflowException) { result = null; return false; }
        }
    }
#if WINDOWS_FORMS

    // .NET Framework takes its DPI mode from the application configuration, not at run time.
    extension(Windows.Forms.Application)
    {
        public static bool SetHighDpiMode(HighDpiMode highDpiMode) => false;
    }
#endif
}
#if WINDOWS_FORMS

internal enum HighDpiMode { DpiUnaware, SystemAware, PerMonitor, PerMonitorV2, DpiUnawareGdiScaled }
#endif

internal readonly struct DateOnly
{
    public static bool TryParse(string? s, out DateOnly result)
    {
        result = default;
        return DateTime.TryParse(s, out var value) && value.TimeOfDay == TimeSpan.Zero;
    }
}
#endif
