// Stand-in for the Godot engine's C# API: Variant, a box for any value the engine passes around.
using System.Globalization;

namespace Godot;

public partial struct Variant : IDisposable, IEquatable<Variant>
{
    public enum Type
    {
        Nil, Bool, Int, Float, String, Vector2, Vector2I, Rect2, Rect2I, Vector3, Vector3I, Transform2D, Vector4,
        Vector4I, Plane, Quaternion, Aabb, Basis, Transform3D, Projection, Color, StringName, NodePath, Rid, Object,
        Callable, Signal, Dictionary, Array, PackedByteArray,
    }

    private readonly object? _obj;

    private Variant(object? obj) => _obj = Normalize(obj);

    /// <summary>The boxed value: integers as long, reals as double, everything else as given.</summary>
    public object? Obj => _obj;

    public static Variant CreateFrom(object? value) => value is Variant v ? v : new Variant(value);

    public static Variant From<[MustBeVariant] T>(T from) => CreateFrom(from);

    public T As<[MustBeVariant] T>() => (T)ConvertTo(_obj, typeof(T))!;

    /// <summary>
    /// Nothing native is held here, so this does nothing, unlike Godot's Variant, which frees its
    /// native value.
    /// </summary>
    public void Dispose() { }

    private static object? Normalize(object? obj) => obj switch
    {
        null => null,
        Variant v => v._obj,
        sbyte or short or int or long or byte or ushort or uint or ulong => Convert.ToInt64(obj, CultureInfo.InvariantCulture),
        float f => (double)f,
        Enum e => Convert.ToInt64(e, CultureInfo.InvariantCulture),
        _ => obj,
    };

    /// <summary>Converts a boxed value to the type asked for, as the engine's marshalling would.</summary>
    internal static object? ConvertTo(object? value, System.Type type)
    {
        if (value is Variant v)
            value = v._obj;
        if (type == typeof(Variant))
            return new Variant(value);
        if (value == null)
            return type.IsValueType ? Activator.CreateInstance(type) : null;
        if (type.IsInstanceOfType(value))
            return value;
        System.Type target = Nullable.GetUnderlyingType(type) ?? type;
        if (target.IsEnum)
            return System.Enum.ToObject(target, Convert.ToInt64(value, CultureInfo.InvariantCulture));
        if (target == typeof(string))
            return value is bool b ? (b ? "true" : "false") : Convert.ToString(value, CultureInfo.InvariantCulture);
        if (target == typeof(StringName))
            return new StringName(value.ToString());
        if (target == typeof(NodePath))
            return new NodePath(value.ToString());
        if (target.IsPrimitive && value is string text)
        {
            // As in Godot, a string that is no number reads as 0, and a non-empty string as true.
            if (target == typeof(bool))
                return bool.TryParse(text, out bool flag) ? flag : text.Length > 0;
            value = double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double parsed) ? parsed : 0.0;
        }
        if (target.IsPrimitive && value is IConvertible)
        {
            // Reals become integers by truncation, as in Godot.
            if (value is double real && target != typeof(float) && target != typeof(double) && target != typeof(bool))
                value = Math.Truncate(real);
            // Convert.ChangeType checks the range, so a long of 3,000,000,000 read as int throws
            // OverflowException here, while Godot's unchecked cast wraps it to -1,294,967,296.
            return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
        }
        if (value is Collections.Array array)
        {
            if (target.IsArray)
            {
                var result = System.Array.CreateInstance(target.GetElementType()!, array.Count);
                for (int i = 0; i < array.Count; i++)
                    result.SetValue(ConvertTo(array[i], target.GetElementType()!), i);
                return result;
            }
            if (target.IsGenericType && target.GetGenericTypeDefinition() == typeof(Collections.Array<>))
                return Activator.CreateInstance(target, array);
        }
        if (target == typeof(Collections.Array) && value is System.Collections.IEnumerable items and not string)
        {
            var result = new Collections.Array();
            foreach (object? item in items)
                result.Add(CreateFrom(item));
            return result;
        }
        if (value is Collections.Dictionary dictionary && target.IsGenericType
            && target.GetGenericTypeDefinition() == typeof(Collections.Dictionary<,>))
            return Activator.CreateInstance(target, dictionary);
        if (UserConversion(value.GetType(), target) is { } conversion)
            return conversion.Invoke(null, new[] { value });
        throw new InvalidCastException($"Cannot convert a Variant of {value.GetType().Name} to {type.Name}.");
    }

    /// <summary>A conversion operator (implicit or explicit) from one type to the other, declared on either.</summary>
    private static System.Reflection.MethodInfo? UserConversion(System.Type from, System.Type to) =>
        from.GetMethods().Concat(to.GetMethods()).FirstOrDefault(m =>
            (m.Name == "op_Implicit" || m.Name == "op_Explicit") && m.ReturnType == to
            && m.GetParameters() is { Length: 1 } p && p[0].ParameterType == from);

    public bool AsBool() => As<bool>();
    public int AsInt32() => As<int>();
    public uint AsUInt32() => As<uint>();
    public ulong AsUInt64() => As<ulong>();
    public double AsDouble() => As<double>();
    public string AsString() => As<string>() ?? "";
    public StringName AsStringName() => As<StringName>();
    public NodePath AsNodePath() => As<NodePath>();
    public GodotObject AsGodotObject() => As<GodotObject>();
    public byte[] AsByteArray() => As<byte[]>();
    public Collections.Array<T> AsGodotArray<[MustBeVariant] T>() => As<Collections.Array<T>>();

    public static implicit operator Variant(bool from) => new(from);
    public static implicit operator Variant(int from) => new(from);
    public static implicit operator Variant(long from) => new(from);
    public static implicit operator Variant(uint from) => new(from);
    public static implicit operator Variant(ulong from) => new(from);
    public static implicit operator Variant(float from) => new(from);
    public static implicit operator Variant(double from) => new(from);
    public static implicit operator Variant(string from) => new(from);
    public static implicit operator Variant(StringName from) => new(from);
    public static implicit operator Variant(NodePath from) => new(from);
    public static implicit operator Variant(GodotObject from) => new(from);
    public static implicit operator Variant(byte[] from) => new(from);
    public static implicit operator Variant(Collections.Array from) => new(from);
    public static implicit operator Variant(Collections.Dictionary from) => new(from);

    public bool Equals(Variant other) => Equals(_obj, other._obj);

    public override bool Equals(object? obj) => obj is Variant other && Equals(other);

    public override int GetHashCode() => _obj?.GetHashCode() ?? 0;

    public override string ToString() => _obj switch
    {
        null => "<null>",
        bool b => b ? "true" : "false",
        double d => d.ToString(CultureInfo.InvariantCulture),
        IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
        _ => _obj.ToString() ?? "",
    };
}

/// <summary>Marks a generic parameter that must be a Variant-compatible type (no check here).</summary>
[AttributeUsage(AttributeTargets.GenericParameter)]
public sealed class MustBeVariantAttribute : Attribute
{
}
