using System.Globalization;

namespace Sollania.Services;

/// <summary>Display number formatting shared by the program's views.</summary>
public static class NumberFormatter
{
    /// <summary>The user's current display culture.</summary>
    public static IFormatProvider CurrentProvider => CultureInfo.CurrentCulture;
}
