/*
 * Describes a biome as a serialized config with its icon, localized name, map, two RGB colors,
 * footstep sound kind, ambient and water sounds, and shop roof and warp totem textures. The warp
 * totem material is built on first read and cached. Biomes sort by their translated names.
 */
using System;
using BirdGameData.Serialization;
using Godot;
using Newtonsoft.Json;
using WelteVik.Generated;
using WelteVikCore.Configuration;
using WelteVikGodot.Configuration;

namespace BirdGameData.Core;

[SerializedTypeId("Biome")]
public class Biome : Config, IComparable<Biome>
{
    [JsonProperty("icon")] public ResourceReference<Texture2D> Icon { get; set; } = new();

    [JsonProperty("name")] public LocalizedStringReference BiomeNameLocalized { get; set; }
    [JsonProperty("map")] public ResourceReference<Texture2D> MapTexture { get; set; } = new();
    [JsonProperty("primary_color")] public SerializedColorRgb PrimaryColor { get; set; }
    [JsonProperty("secondary_color")] public SerializedColorRgb SecondaryColor { get; set; }
    
    [JsonProperty("footstep_sounds")]
    public FootstepSoundsEnum FootstepSounds;
    
    [JsonProperty("environmental_sound")] public ResourceReference<AudioStream> EnvironmentalSound { get; set; } = new();
    [JsonProperty("water_environmental_sound")] public ResourceReference<AudioStream> WaterEnvironmentalSound { get; set; } = new();
    [JsonProperty("shop_roof_texture")] public ResourceReference<Texture2D> ShopRoofTexture { get; set; } = new();
    [JsonProperty("warp_totem_texture")] public ResourceReference<Texture2D> WarpTotemTexture { get; set; } = new();

    /// <summary>
    /// Null until WarpTotemMaterial is first read. After that, the same material is returned, so
    /// later changes to WarpTotemTexture are not picked up.
    /// </summary>
    private Material? _cachedWarpTotemMaterial;

    /// <summary>
    /// The material of this biome's warp totem, built once from its texture (or the missing
    /// texture).
    /// </summary>
    [JsonIgnore]
    public Material WarpTotemMaterial => _cachedWarpTotemMaterial ??= new StandardMaterial3D
    {
        AlbedoTexture = WarpTotemTexture.CachedResource.GetOrLoadOrNull() ?? SerializationConstants.MissingTexture
    };

    public int CompareTo(Biome other)
    {
        if (ReferenceEquals(this, other)) return 0;
        if (other is null) return 1;
        // Compares the translated names by character code, so the order can change with the active
        // locale. The same instance compares as 0, and a null other sorts first.
        return string.Compare(BiomeNameLocalized.TranslatedWithFallbackLocale(), other.BiomeNameLocalized.TranslatedWithFallbackLocale(), StringComparison.Ordinal);
    }
}
