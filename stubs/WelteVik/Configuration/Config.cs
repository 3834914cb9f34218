// Replaces the studio framework: the base of every config class, with its identity as loaded by the ConfigServer.
using System.IO;
using Newtonsoft.Json;

namespace WelteVikCore.Configuration;

/// <summary>
/// Who a config instance is. A value type: change a copy, then assign it back to
/// Config.InstanceInfo.
/// </summary>
public partial record struct ConfigInstanceInfo
{
    /// <summary>The uid the ConfigServer serves the config under; 0 for none.</summary>
    public uint InstanceId { get; set; }

    /// <summary>The config's name, e.g. "Blossom".</summary>
    public string Name { get; set; }

    /// <summary>The [SerializedTypeId] of the config's class, e.g. "Biome".</summary>
    public string TypeId { get; set; }

    /// <summary>The name without any folder or dotted prefix: "Biomes/Blossom.json" gives "Blossom".</summary>
    public string ShortName()
    {
        var name = Path.GetFileNameWithoutExtension((Name ?? string.Empty).Replace('\\', '/'));
        int dot = name.LastIndexOf('.');
        return dot >= 0 ? name.Substring(dot + 1) : name;
    }

    public override string ToString() => $"{TypeId}:{Name} ({InstanceId})";
}

public abstract partial class Config
{
    [JsonIgnore] public ConfigInstanceInfo InstanceInfo { get; set; }

    /// <summary>The JSON text the config was loaded from; empty for a config made in code.</summary>
    [JsonIgnore] public string JsonUntyped { get; set; } = string.Empty;

    public uint Uid() => InstanceInfo.InstanceId;

    public override string ToString() => InstanceInfo.Name ?? GetType().Name;
}

/// <summary>A loaded config whose type id names no config class; its data stays as JSON text.</summary>
[SerializedTypeId("UnknownConfig")]
public partial class UnknownConfig : Config
{
    [JsonIgnore] public string DataJson { get; set; } = "{}";
}

/// <summary>Configs that load what they need (e.g. sounds) once, after the ConfigServer has loaded them.</summary>
public partial interface IHasPreloadStep
{
    void PreloadStep();
}

/// <summary>The config types that an item type can be combined with.</summary>
public enum ConfigTypeEnum
{
    None = 0,
    Biome,
    BirdSpecies,
    Rarity,
    SeedType,
}
