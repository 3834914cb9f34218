// Replaces the studio framework: reflection helpers (members carrying an attribute, generic type checks).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace WelteVikCore.Core;

public static partial class Reflection
{
    private const BindingFlags AllInstanceAndStatic =
        BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

    /// <summary>
    /// Fields, properties and methods of type (and its base types) that carry TAttribute, in
    /// declaration order, base types first.
    /// </summary>
    public static IEnumerable<MemberInfo> GetAllMembersInTypeWithAttribute<TAttribute>(Type type)
        where TAttribute : Attribute
    {
        var hierarchy = new List<Type>();
        for (var current = type; current != null && current != typeof(object); current = current.BaseType)
        {
            hierarchy.Insert(0, current);
        }

        return hierarchy
            .SelectMany(t => t.GetMembers(AllInstanceAndStatic | BindingFlags.DeclaredOnly)
                .Where(m => m is FieldInfo or PropertyInfo or MethodInfo)
                .Where(m => m.IsDefined(typeof(TAttribute), true))
                .OrderBy(m => m.MetadataToken))
            .ToList();
    }

    /// <summary>Whether type is, or derives from, a construction of the open generic genericDefinition.</summary>
    public static bool IsGenericOf(Type? type, Type genericDefinition)
    {
        for (var current = type; current != null; current = current.BaseType)
        {
            if (current.IsGenericType && current.GetGenericTypeDefinition() == genericDefinition)
            {
                return true;
            }
        }

        return genericDefinition.IsInterface && type != null && type.GetInterfaces()
            .Any(i => i.IsGenericType && i.GetGenericTypeDefinition() == genericDefinition);
    }
}
