// Stand-in for the Godot engine's C# API: Godot.Collections Array and Dictionary, plain and typed.
using System.Collections;

namespace Godot.Collections;

public sealed partial class Array : IList<Variant>, IReadOnlyList<Variant>
{
    private readonly List<Variant> _items;

    public Array() => _items = new List<Variant>();

    public Array(IEnumerable<Variant> collection) => _items = new List<Variant>(collection);

    public Array(Variant[] array) => _items = new List<Variant>(array);

    public Variant this[int index]
    {
        get => _items[index];
        set => _items[index] = value;
    }

    public int Count => _items.Count;

    public bool IsReadOnly => false;

    public void Add(Variant item) => _items.Add(item);

    public void Insert(int index, Variant item) => _items.Insert(index, item);

    public bool Remove(Variant item) => _items.Remove(item);

    public void RemoveAt(int index) => _items.RemoveAt(index);

    public void Clear() => _items.Clear();

    public bool Contains(Variant item) => _items.Contains(item);

    public int IndexOf(Variant item) => _items.IndexOf(item);

    public void CopyTo(Variant[] array, int arrayIndex) => _items.CopyTo(array, arrayIndex);

    /// <summary>
    /// The deep argument is ignored, so nested arrays and dictionaries stay shared with the copy;
    /// Godot copies them too when deep is true.
    /// </summary>
    public Array Duplicate(bool deep = false) => new(_items);

    public IEnumerator<Variant> GetEnumerator() => _items.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    public override string ToString() => "[" + string.Join(", ", _items) + "]";
}

public sealed partial class Array<[MustBeVariant] T> : IList<T>, IReadOnlyList<T>
{
    private readonly List<T> _items;

    public Array() => _items = new List<T>();

    public Array(IEnumerable<T> collection) => _items = new List<T>(collection);

    public Array(Array array)
    {
        _items = new List<T>(array.Count);
        foreach (Variant item in array)
            _items.Add(item.As<T>());
    }

    public T this[int index]
    {
        get => _items[index];
        set => _items[index] = value;
    }

    public int Count => _items.Count;

    public bool IsReadOnly => false;

    public void Add(T item) => _items.Add(item);

    public void AddRange(IEnumerable<T> collection) => _items.AddRange(collection);

    public void Insert(int index, T item) => _items.Insert(index, item);

    public bool Remove(T item) => _items.Remove(item);

    public void RemoveAt(int index) => _items.RemoveAt(index);

    public void Clear() => _items.Clear();

    public bool Contains(T item) => _items.Contains(item);

    public int IndexOf(T item) => _items.IndexOf(item);

    public void CopyTo(T[] array, int arrayIndex) => _items.CopyTo(array, arrayIndex);

    public IEnumerator<T> GetEnumerator() => _items.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    public override string ToString() => "[" + string.Join(", ", _items) + "]";
}

public sealed partial class Dictionary : IDictionary<Variant, Variant>, IReadOnlyDictionary<Variant, Variant>
{
    private readonly System.Collections.Generic.Dictionary<Variant, Variant> _items = new();

    public Dictionary()
    {
    }

    public Dictionary(IDictionary<Variant, Variant> dictionary) => _items = new(dictionary);

    public Variant this[Variant key]
    {
        get => _items[key];
        set => _items[key] = value;
    }

    public ICollection<Variant> Keys => _items.Keys;

    public ICollection<Variant> Values => _items.Values;

    IEnumerable<Variant> IReadOnlyDictionary<Variant, Variant>.Keys => _items.Keys;

    IEnumerable<Variant> IReadOnlyDictionary<Variant, Variant>.Values => _items.Values;

    public int Count => _items.Count;

    public bool IsReadOnly => false;

    public void Add(Variant key, Variant value) => _items.Add(key, value);

    public bool ContainsKey(Variant key) => _items.ContainsKey(key);

    public bool Remove(Variant key) => _items.Remove(key);

    public bool TryGetValue(Variant key, out Variant value) => _items.TryGetValue(key, out value);

    public void Add(KeyValuePair<Variant, Variant> item) => _items.Add(item.Key, item.Value);

    public void Clear() => _items.Clear();

    public bool Contains(KeyValuePair<Variant, Variant> item) => ((IDictionary<Variant, Variant>)_items).Contains(item);

    public void CopyTo(KeyValuePair<Variant, Variant>[] array, int arrayIndex) => ((IDictionary<Variant, Variant>)_items).CopyTo(array, arrayIndex);

    public bool Remove(KeyValuePair<Variant, Variant> item) => ((IDictionary<Variant, Variant>)_items).Remove(item);

    public IEnumerator<KeyValuePair<Variant, Variant>> GetEnumerator() => _items.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    public override string ToString() => "{" + string.Join(", ", _items.Select(kv => $"{kv.Key}: {kv.Value}")) + "}";
}

public sealed partial class Dictionary<[MustBeVariant] TKey, [MustBeVariant] TValue> : IDictionary<TKey, TValue>, IReadOnlyDictionary<TKey, TValue>
    where TKey : notnull
{
    private readonly System.Collections.Generic.Dictionary<TKey, TValue> _items = new();

    public Dictionary()
    {
    }

    public Dictionary(Dictionary dictionary)
    {
        foreach (var (key, value) in dictionary)
            _items[key.As<TKey>()] = value.As<TValue>();
    }

    public TValue this[TKey key]
    {
        get => _items[key];
        set => _items[key] = value;
    }

    public ICollection<TKey> Keys => _items.Keys;

    public ICollection<TValue> Values => _items.Values;

    IEnumerable<TKey> IReadOnlyDictionary<TKey, TValue>.Keys => _items.Keys;

    IEnumerable<TValue> IReadOnlyDictionary<TKey, TValue>.Values => _items.Values;

    public int Count => _items.Count;

    public bool IsReadOnly => false;

    public void Add(TKey key, TValue value) => _items.Add(key, value);

    public bool ContainsKey(TKey key) => _items.ContainsKey(key);

    public bool Remove(TKey key) => _items.Remove(key);

    public bool TryGetValue(TKey key, out TValue value) => _items.TryGetValue(key, out value!);

    public void Add(KeyValuePair<TKey, TValue> item) => _items.Add(item.Key, item.Value);

    public void Clear() => _items.Clear();

    public bool Contains(KeyValuePair<TKey, TValue> item) => ((IDictionary<TKey, TValue>)_items).Contains(item);

    public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex) => ((IDictionary<TKey, TValue>)_items).CopyTo(array, arrayIndex);

    public bool Remove(KeyValuePair<TKey, TValue> item) => ((IDictionary<TKey, TValue>)_items).Remove(item);

    public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() => _items.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    /// <summary>
    /// A new untyped dictionary is built, so later changes to either one are not seen in the other;
    /// Godot's conversion gives the typed dictionary's own underlying dictionary, which both then
    /// share.
    /// </summary>
    public static explicit operator Dictionary(Dictionary<TKey, TValue> from)
    {
        var result = new Dictionary();
        foreach (var (key, value) in from._items)
            result[Variant.CreateFrom(key)] = Variant.CreateFrom(value);
        return result;
    }
}
