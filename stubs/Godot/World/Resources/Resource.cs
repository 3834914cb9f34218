// Stand-in for the Godot engine's C# API: Resource, the base of data objects loaded from files.
using System;
using System.Reflection;

namespace Godot;

public partial class Resource : RefCounted
{
    /// <summary>The path it was loaded from (empty for a resource made in code).</summary>
    public string ResourcePath { get; set; } = "";

    /// <summary>A copy of the same type with the same values; <paramref name="subresources"/> copies nested resources too.</summary>
    public virtual Resource Duplicate(bool subresources = false)
    {
        var copy = (Resource)Activator.CreateInstance(GetType(), nonPublic: true)!;
        for (Type type = GetType(); type != null && type != typeof(RefCounted); type = type.BaseType)
        {
            foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                object value = field.GetValue(this);
                if (subresources && value is Resource resource)
                    value = resource.Duplicate(true);
                field.SetValue(copy, value);
            }
        }
        copy.ResourcePath = "";
        return copy;
    }
}
