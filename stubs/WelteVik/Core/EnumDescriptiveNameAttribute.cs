// Replaces the studio framework: localization keys for an enum member's display name and optional description.
using System;
using System.Reflection;

namespace WelteVikCore.Core;

/// <summary>The keys of an enum member's name and description; Description is null when none is given.</summary>
public readonly partial record struct EnumNameAndDescriptionKeys(string Name, string? Description);

[AttributeUsage(AttributeTargets.Field)]
public partial class EnumDescriptiveNameAttribute : Attribute
{
    public string NameKey { get; }
    public string? DescriptionKey { get; }

    public EnumDescriptiveNameAttribute(string nameKey, string? descriptionKey = null)
    {
        NameKey = nameKey;
        DescriptionKey = descriptionKey;
    }

    /// <summary>
    /// The keys on the member of enumType whose value is enumValue. A member without the attribute
    /// gives its own name as the name key; a value with no member gives the number.
    /// </summary>
    public static EnumNameAndDescriptionKeys GetNameAndDescriptionKeys(Type enumType, int enumValue)
    {
        return GetNameAndDescriptionKeys(enumType, Enum.ToObject(enumType, enumValue));
    }

    internal static EnumNameAndDescriptionKeys GetNameAndDescriptionKeys(Type enumType, object enumValue)
    {
        string? memberName = Enum.GetName(enumType, enumValue);
        if (memberName == null)
        {
            return new EnumNameAndDescriptionKeys(Convert.ToInt64(enumValue).ToString(), null);
        }

        var attribute = enumType.GetField(memberName, BindingFlags.Public | BindingFlags.Static)
            ?.GetCustomAttribute<EnumDescriptiveNameAttribute>();
        return attribute == null
            ? new EnumNameAndDescriptionKeys(memberName, null)
            : new EnumNameAndDescriptionKeys(attribute.NameKey, attribute.DescriptionKey);
    }
}

public static partial class EnumDescriptiveNameExtensions
{
    public static EnumNameAndDescriptionKeys GetNameAndDescriptionKeys(this Enum value)
    {
        return EnumDescriptiveNameAttribute.GetNameAndDescriptionKeys(value.GetType(), value);
    }
}
