// Replaces the studio framework: reads and writes a field or a property through one wrapper, converting values to the member's type.
using System;
using System.Reflection;

namespace WelteVikCore.Core;

public partial class FieldOrPropertyInfo
{
    public MemberInfo MemberInfo { get; }

    public FieldOrPropertyInfo(MemberInfo memberInfo)
    {
        MemberInfo = memberInfo;
    }

    /// <summary>The field's or property's type; null for any other kind of member.</summary>
    public Type? AssociatedType()
    {
        return MemberInfo switch
        {
            FieldInfo field => field.FieldType,
            PropertyInfo property => property.PropertyType,
            _ => null,
        };
    }

    public object? GetValue(object? instance)
    {
        return MemberInfo switch
        {
            FieldInfo field => field.GetValue(instance),
            PropertyInfo property => property.GetValue(instance),
            _ => throw new InvalidOperationException($"{MemberInfo.Name} is neither a field nor a property"),
        };
    }

    /// <summary>
    /// A value of another type is converted first, e.g. a long into an int member or an int into
    /// an enum member. Properties with a private or init setter are written too.
    /// </summary>
    public void SetValue(object? instance, object? value)
    {
        var converted = ConvertTo(value, AssociatedType());
        switch (MemberInfo)
        {
            case FieldInfo field:
                field.SetValue(instance, converted);
                break;
            case PropertyInfo property:
                var setter = property.GetSetMethod(true)
                             ?? throw new InvalidOperationException($"{property.Name} has no setter");
                setter.Invoke(instance, new[] { converted });
                break;
            default:
                throw new InvalidOperationException($"{MemberInfo.Name} is neither a field nor a property");
        }
    }

    internal static object? ConvertTo(object? value, Type? type)
    {
        if (value == null || type == null || type.IsInstanceOfType(value))
        {
            return value;
        }

        var target = Nullable.GetUnderlyingType(type) ?? type;
        if (target.IsEnum)
        {
            return value is string text ? Enum.Parse(target, text) : Enum.ToObject(target, value);
        }

        if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(target))
        {
            return Convert.ChangeType(value, target, System.Globalization.CultureInfo.InvariantCulture);
        }

        return value;
    }
}
