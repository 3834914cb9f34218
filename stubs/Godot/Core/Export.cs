// Stand-in for the Godot engine's C# API: [Export] and friends, and the placeholders for exports a scene would set.
using System.Reflection;

namespace Godot;

public enum PropertyHint : long
{
    None = 0,
}

[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public sealed class ExportAttribute : Attribute
{
    public ExportAttribute(PropertyHint hint = PropertyHint.None, string hintString = "")
    {
        Hint = hint;
        HintString = hintString;
    }

    public PropertyHint Hint { get; }

    public string HintString { get; }
}

[AttributeUsage(AttributeTargets.Class)]
public sealed class GlobalClassAttribute : Attribute
{
}

[AttributeUsage(AttributeTargets.Class)]
public sealed class ScriptPathAttribute : Attribute
{
    public ScriptPathAttribute(string path) => Path = path;

    public string Path { get; }
}

/// <summary>
/// [Export] members that a scene would set and that are still null when a node first enters the tree get a
/// blank value of their type (empty string or array, a new engine object such as a blank texture or a
/// PackedScene that makes what is asked): never game data. Exported nodes stay null.
/// </summary>
internal static class ExportPlaceholders
{
    private static readonly Dictionary<System.Type, MemberInfo[]> _members = new();

    public static void Fill(GodotObject owner)
    {
        foreach (MemberInfo member in ExportedMembers(owner.GetType()))
        {
            switch (member)
            {
                case FieldInfo field when field.GetValue(owner) == null:
                    if (Blank(field.FieldType) is { } fieldValue)
                        field.SetValue(owner, fieldValue);
                    break;
                case PropertyInfo property when property.CanRead && property.CanWrite && property.GetValue(owner) == null:
                    if (Blank(property.PropertyType) is { } propertyValue)
                        property.SetValue(owner, propertyValue);
                    break;
            }
        }
    }

    private static MemberInfo[] ExportedMembers(System.Type type)
    {
        lock (_members)
        {
            if (!_members.TryGetValue(type, out var members))
            {
                const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
                var list = new List<MemberInfo>();
                for (System.Type? t = type; t != null && t != typeof(GodotObject); t = t.BaseType)
                {
                    list.AddRange(t.GetFields(flags | BindingFlags.DeclaredOnly).Where(f => f.IsDefined(typeof(ExportAttribute))));
                    list.AddRange(t.GetProperties(flags | BindingFlags.DeclaredOnly).Where(p => p.IsDefined(typeof(ExportAttribute)) && p.GetIndexParameters().Length == 0));
                }
                _members[type] = members = list.ToArray();
            }
            return members;
        }
    }

    internal static object? Blank(System.Type type)
    {
        if (type.IsValueType)
            return null;
        if (type == typeof(string))
            return "";
        if (type.IsArray)
            return System.Array.CreateInstance(type.GetElementType()!, 0);
        // A node would be one of the scene's; other types than the engine's are the game's own to make.
        if (typeof(Node).IsAssignableFrom(type) || type.Assembly != typeof(GodotObject).Assembly)
            return null;
        if (type.IsAbstract || type.IsInterface || type.GetConstructor(System.Type.EmptyTypes) == null)
            return null;
        return Activator.CreateInstance(type);
    }
}
