// Stand-in for the Godot engine's C# API: StringName, an interned name compared by value.
namespace Godot;

public sealed partial class StringName : IEquatable<StringName>
{
    /// <summary>
    /// Only the text is kept, with no native interning, so two separately built names with the same
    /// text compare equal here as interned names do in Godot.
    /// </summary>
    private readonly string _value;

    public StringName() => _value = "";

    public StringName(string? name) => _value = name ?? "";

    public bool IsEmpty => _value.Length == 0;

    public static implicit operator StringName(string from) => new(from);

    public static implicit operator string(StringName? from) => from?._value;

    public static bool operator ==(StringName? left, StringName? right) =>
        left is null ? right is null : right is not null && left._value == right._value;

    public static bool operator !=(StringName? left, StringName? right) => !(left == right);

    public static bool operator ==(StringName? left, string? right) => left?._value == right;

    public static bool operator !=(StringName? left, string? right) => !(left == right);

    public static bool operator ==(string? left, StringName? right) => left == right?._value;

    public static bool operator !=(string? left, StringName? right) => !(left == right);

    public bool Equals(StringName? other) => other is not null && other._value == _value;

    public override bool Equals(object? obj) => obj is StringName other ? Equals(other) : obj is string s && s == _value;

    public override int GetHashCode() => _value.GetHashCode();

    public override string ToString() => _value;
}
