/*
 * Holds the stars needed to unlock each biome, loaded from JSON as a list of biome and star pairs.
 */
using Newtonsoft.Json;
using WelteVik.Generated;
using WelteVikCore.Configuration;

namespace BirdGameData.Core;

[SerializedTypeId("ProgressionConfig")]
public class ProgressionConfig : Config
{
    /// <summary>
    /// A linear scan returns the first matching entry; a biome with no entry needs 0 stars.
    /// </summary>
    public int GetStarRequirementForBiome(BiomeEnum biomeEnum)
    {
        foreach (var biomeAndStarReq in BiomeAndStarRequirements)
        {
            if (biomeAndStarReq.BiomeEnum == biomeEnum)
            {
                return biomeAndStarReq.RequiredStars;
            }
        }

        return 0;
    }

    [JsonProperty("star_requirements_per_biome")]
    public required BiomeAndStarRequirement[] BiomeAndStarRequirements { get; init; } = [];
}
