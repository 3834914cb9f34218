using System;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;
using WelteVikCore.Configuration;

namespace BirdGameData.Core;

/// <summary>
/// Represents a tier of photos in terms of quality and value.
/// </summary>
[SerializedTypeId("Rarity")]
public class Rarity : Config, IComparable<Rarity>
{
    /// <summary>
    /// A rarity without a name yet; loading from JSON fills the name in.
    /// </summary>
    [SetsRequiredMembers]
    public Rarity()
    {
        RarityNameLocalized = new LocalizedStringReference(0);
    }

    /// <summary>
    /// The value attached to a photo with this rarity given it appears in the pool. Defaults to 5.
    /// </summary>
    [JsonProperty("score_value")] 
    public int ScoreValue { get; init; } = 5;
    /// <summary>
    /// How many times a photo with this rarity can appear in a pool. Defaults to 1.
    /// </summary>
    [JsonProperty("count_per_pool")]
    public int CountPerPool { get; init; } = 1;
    /// <summary>
    /// The name that should be displayed for this rarity.
    /// </summary>
    [JsonProperty("name")]
    public required LocalizedStringReference RarityNameLocalized { get; set; }

    /// <summary>
    /// Ordering uses ScoreValue only: two rarities with equal scores compare as equal, and null
    /// sorts before any rarity.
    /// </summary>
    public int CompareTo(Rarity? other)
    {
        if (ReferenceEquals(this, other)) return 0;
        if (other is null) return 1;
        return ScoreValue.CompareTo(other.ScoreValue);
    }
}
