// Stand-in for the FastEnum package (not served here): only what this program calls.
using System.Reflection;

namespace FastEnumUtility;

public static class FastEnumExtensions
{
    /// <summary>
    /// The member's [Label] text, or null when the member has none.
    /// </summary>
    public static string? GetLabel<T>(this T value) where T : struct, Enum
    {
        return typeof(T).GetField(value.ToString())?.GetCustomAttribute<LabelAttribute>()?.Value;
    }
}
