// Replaces the studio framework: small helpers on lists, arrays and dictionaries.
using System;
using System.Collections.Generic;
using System.Linq;

namespace WelteVikCore.Core;

public static partial class CollectionExtensions
{
    public static bool IsValidIndex<T>(this IList<T> list, int index) => index >= 0 && index < list.Count;

    /// <summary>The first index holding item, or -1.</summary>
    public static int ArrayIndexOf<T>(this IList<T> list, T item) => list.IndexOf(item);

    /// <summary>Whether the two differ in length or in any element.</summary>
    public static bool HasDifference<T>(this IList<T> list, IList<T> other) => !list.SequenceEqual(other);

    /// <summary>The value at key, first storing create()'s result there when the key is missing.</summary>
    public static TValue GetOrCreateValue<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, Func<TValue> create)
    {
        if (!dictionary.TryGetValue(key, out var value))
        {
            value = create();
            dictionary[key] = value;
        }

        return value;
    }
}
