/*
 * Pairs a biome with a required star count, serialized under the keys biome and required_stars.
 */
using Newtonsoft.Json;
using WelteVik.Generated;

namespace BirdGameData.Core;

public record struct BiomeAndStarRequirement(BiomeEnum BiomeEnum, int RequiredStars)
{
    [JsonProperty("biome")]
    public BiomeEnum BiomeEnum { get; set; } = BiomeEnum;
    
    [JsonProperty("required_stars")]
    public int RequiredStars { get; set; } = RequiredStars;
}
