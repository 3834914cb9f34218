// Replaces the studio framework: fuzzy text matching for console look-ups.
using System;
using System.Collections.Generic;
using System.Linq;

namespace WelteVikCore.Core;

public static partial class FuzzyUtilities
{
    /// <summary>
    /// The items whose text scores at least minimumScore (0 to 100) against query, best first;
    /// equal scores keep the items' order.
    /// </summary>
    public static IEnumerable<T> Rank<T>(string query, IEnumerable<T> items, Func<T, string> getText, int minimumScore)
    {
        return items
            .Select(item => (item, score: Score(query, getText(item))))
            .Where(pair => pair.score >= minimumScore)
            .OrderByDescending(pair => pair.score)
            .Select(pair => pair.item)
            .ToList();
    }

    /// <summary>
    /// 100 for an exact match (ignoring case), 90 for a prefix, 80 for a part of the text;
    /// otherwise the edit-distance similarity of the two texts, scaled into 0 to 79.
    /// </summary>
    private static int Score(string query, string text)
    {
        query = query.Trim().ToLowerInvariant();
        text = text.Trim().ToLowerInvariant();
        if (query.Length == 0 || text.Length == 0)
        {
            return 0;
        }

        if (text == query)
        {
            return 100;
        }

        if (text.StartsWith(query, StringComparison.Ordinal))
        {
            return 90;
        }

        if (text.Contains(query, StringComparison.Ordinal))
        {
            return 80;
        }

        int distance = LevenshteinDistance(query, text);
        int longest = Math.Max(query.Length, text.Length);
        return (int)Math.Round(100.0 * (longest - distance) / longest * 0.79);
    }

    private static int LevenshteinDistance(string a, string b)
    {
        var previous = new int[b.Length + 1];
        var current = new int[b.Length + 1];
        for (int j = 0; j <= b.Length; j++)
        {
            previous[j] = j;
        }

        for (int i = 1; i <= a.Length; i++)
        {
            current[0] = i;
            for (int j = 1; j <= b.Length; j++)
            {
                int cost = a[i - 1] == b[j - 1] ? 0 : 1;
                current[j] = Math.Min(Math.Min(current[j - 1] + 1, previous[j] + 1), previous[j - 1] + cost);
            }

            (previous, current) = (current, previous);
        }

        return previous[b.Length];
    }
}
