/*
 * Config for a point of interest, loaded from JSON, with a localized display name and description
 * and the biome it belongs to.
 */
using Newtonsoft.Json;
using WelteVik.Generated;
using WelteVikCore.Configuration;

namespace BirdGameData.Core;

[SerializedTypeId("PointOfInterest")]
public class PointOfInterestConfig : Config
{
    [JsonProperty("display_name")] 
    public required LocalizedStringReference Name { get; set; }
    
    [JsonProperty("description")]
    public required LocalizedStringReference Description { get; set; }
    
    [JsonProperty("biome")]
    public required BiomeEnum Biome { get; set; }
}
