using System;
using System.Diagnostics.CodeAnalysis;
using Godot;
using Newtonsoft.Json;
using WelteVik.Generated;
using WelteVikCore.Configuration;
using WelteVikCore.Core;
using WelteVikGodot.Configuration;
using Array = Godot.Collections.Array;
//source=LevelGenerated.cs,config=Level


namespace BirdGameData.Core;

/// <summary>
/// The deserialized version of a 'Level' config
/// </summary>
[SerializedTypeId("Level")]
public class Level : Config
{
    [JsonProperty("name")] public LocalizedStringReference LocalizedName { get; init; } = null!;
    /// <summary>
    /// There is no explicit default, so a missing "progression" gives the enum's default value.
    /// </summary>
    [JsonProperty("progression")] public ProgressionConfigEnum Progression { get; init; }
    /// <summary>
    /// Scene and map default to empty references, not null.
    /// </summary>
    [JsonProperty("scene")] public PackedSceneReferenceTyped<Node3D> Scene { get; init; } = new();
    /// <summary>
    /// A missing "biomes" gives an empty array, never null.
    /// </summary>
    [JsonProperty("biomes")] public BiomeEnum[] Biomes { get; init; } = System.Array.Empty<BiomeEnum>();
    [JsonProperty("at_least_one_bird_achievement")] public AchievementEnum AtLeastOneBirdAchievement { get; set; }
    [JsonProperty("all_poses_achievement")] public AchievementEnum AllPosesAchievement { get; set; }
    [JsonProperty("all_3_star_achievement")] public AchievementEnum All3StarsAchievement { get; set; }
    [JsonProperty("all_shinies_achievement")] public AchievementEnum AllShiniesAchievement { get; set; }
    [JsonProperty("one_photo_per_biome_achievement")] public AchievementEnum OnePhotoPerBiomeAchievement { get; set; }
    /// <summary>
    /// This JSON key has no "_achievement" suffix, unlike its neighbours. Config files must match
    /// it exactly.
    /// </summary>
    [JsonProperty("all_points_of_interest")] public AchievementEnum AllPointsOfInterestAchievement { get; set; }
    [JsonProperty("map")] public ResourceReference<Texture2D> MapTexture { get; set; } = new();
    /// <summary>
    /// The biome that is open from the start; the others open through their gates.
    /// </summary>
    [JsonProperty("starting_biome")] public BiomeEnum StartingBiome { get; init; }
    /// <summary>
    /// How many birds may be in the level at once.
    /// </summary>
    [JsonProperty("bird_population_cap")] public int BirdPopulationCap { get; init; } = 60;
}
