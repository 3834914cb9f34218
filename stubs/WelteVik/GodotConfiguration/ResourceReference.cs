// Replaces the studio framework: config members that name a resource or scene by its "res://" path and load it when first used.
using System;
using Godot;
using Newtonsoft.Json;
using WelteVikCore.Core;
using WelteVikGodot.Core;

namespace WelteVikGodot.Configuration;

/// <summary>A reference written in JSON as its path.</summary>
public partial interface IResourcePathReference
{
    string Path { get; }
}

[JsonConverter(typeof(ResourcePathConverter))]
public partial class ResourceReference<T> : IResourcePathReference where T : Resource
{
    public ResourceReference() : this(string.Empty)
    {
    }

    public ResourceReference(string path)
    {
        Path = path ?? string.Empty;
        CachedResource = new CachedResource<T>(Path);
    }

    public string Path { get; }

    public CachedResource<T> CachedResource { get; }

    public bool HasValue() => !string.IsNullOrEmpty(Path);

    /// <summary>The loaded resource, or null when there is no path or it does not load.</summary>
    public static implicit operator T?(ResourceReference<T>? reference) =>
        reference != null && reference.HasValue() ? reference.CachedResource.GetOrLoadOrNull() : null;

    public override string ToString() => Path;
}

[JsonConverter(typeof(ResourcePathConverter))]
public partial class PackedSceneReferenceTyped<T> : IResourcePathReference where T : Node
{
    public PackedSceneReferenceTyped() : this(string.Empty)
    {
    }

    public PackedSceneReferenceTyped(string path)
    {
        Path = path ?? string.Empty;
        CachedPackedScene = new CachedPackedScene<T>(Path);
    }

    public string Path { get; }

    public CachedPackedScene<T> CachedPackedScene { get; }

    /// <summary>A new instance of the scene as a TAs, or null when it is not one (the instance is then freed).</summary>
    public TAs? LoadAndInstantiateAs<TAs>() where TAs : class
    {
        var node = CachedPackedScene.GetOrLoad().Instantiate();
        if (node is TAs typed)
        {
            return typed;
        }

        node?.Free();
        return null;
    }

    public override string ToString() => Path;
}

/// <summary>Reads and writes resource and scene references as their path strings.</summary>
public partial class ResourcePathConverter : JsonConverter
{
    public override bool CanConvert(Type objectType) =>
        Reflection.IsGenericOf(objectType, typeof(ResourceReference<>)) ||
        Reflection.IsGenericOf(objectType, typeof(PackedSceneReferenceTyped<>));

    public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
    {
        var path = reader.TokenType == JsonToken.Null ? string.Empty : Convert.ToString(reader.Value) ?? string.Empty;
        return Activator.CreateInstance(objectType, path);
    }

    public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
    {
        writer.WriteValue((value as IResourcePathReference)?.Path ?? string.Empty);
    }
}
