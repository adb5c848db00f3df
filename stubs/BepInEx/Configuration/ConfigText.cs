// Stand-in for BepInEx's value conversion (BepInEx.Configuration.TomlTypeConverter): turns setting
// values into the file's text and back, with the invariant culture.
using System;
using System.Globalization;
using System.Text;

namespace BepInEx.Configuration;

internal static class ConfigText
{
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    /// <summary>
    /// Only strings, bools, int, long, float, double and enums convert in this stub. BepInEx's
    /// converter also handles types such as byte, decimal and Unity's Vector3 and Color, and takes
    /// new ones through AddConverter.
    /// </summary>
    internal static bool Supports(Type type) =>
        type == typeof(string) || type == typeof(bool) || type == typeof(int) || type == typeof(float) ||
        type == typeof(double) || type == typeof(long) || type.IsEnum;

    internal static string ToText(object value, Type type)
    {
        if (type == typeof(string)) return Escape((string)value ?? "");
        if (type == typeof(bool)) return (bool)value ? "true" : "false";
        if (type.IsEnum) return value.ToString();
        if (type == typeof(int) || type == typeof(float) || type == typeof(double) || type == typeof(long))
            return ((IFormattable)value).ToString(null, Inv);
        throw new NotSupportedException("No conversion for settings of type " + type.Name);
    }

    internal static object FromText(string text, Type type)
    {
        if (type == typeof(string)) return Unescape(text);
        if (type == typeof(bool)) return bool.Parse(text);
        if (type == typeof(int)) return int.Parse(text, NumberStyles.Integer, Inv);
        if (type == typeof(long)) return long.Parse(text, NumberStyles.Integer, Inv);
        if (type == typeof(float)) return float.Parse(text, NumberStyles.Float, Inv);
        if (type == typeof(double)) return double.Parse(text, NumberStyles.Float, Inv);
        if (type.IsEnum) return Enum.Parse(type, text, true);
        throw new NotSupportedException("No conversion for settings of type " + type.Name);
    }

    // backslash, newlines and tabs are written as escapes, so each value stays on one line
    private static string Escape(string text) =>
        text.Replace("\\", "\\\\").Replace("\n", "\\n").Replace("\r", "\\r").Replace("\t", "\\t");

    private static string Unescape(string text)
    {
        if (text.IndexOf('\\') < 0) return text;
        StringBuilder result = new(text.Length);
        for (int i = 0; i < text.Length; i++)
        {
            char c = text[i];
            if (c != '\\' || i + 1 == text.Length) { result.Append(c); continue; }
            char next = text[++i];
            result.Append(next switch { 'n' => '\n', 'r' => '\r', 't' => '\t', _ => next });
        }
        return result.ToString();
    }
}
