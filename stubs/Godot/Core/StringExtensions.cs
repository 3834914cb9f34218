// Stand-in for the Godot engine's C# API: the string extension methods that are used.
using System.Text.RegularExpressions;

namespace Godot;

public static partial class StringExtensions
{
    /// <summary>Simple expression match: '*' any characters, '?' one character.</summary>
    public static bool Match(this string instance, string expr, bool caseSensitive = true) =>
        Regex.IsMatch(instance, "^" + Regex.Escape(expr).Replace(@"\*", ".*").Replace(@"\?", ".") + "$",
            caseSensitive ? RegexOptions.None : RegexOptions.IgnoreCase);

    public static bool MatchN(this string instance, string expr) => instance.Match(expr, false);
}
