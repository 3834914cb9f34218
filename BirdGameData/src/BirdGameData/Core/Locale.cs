using Newtonsoft.Json;
using WelteVikCore.Configuration;

namespace BirdGameData.Core;

/// <summary>
/// A language the game can be shown in.
/// </summary>
[SerializedTypeId("Locale")]
public class Locale : Config
{
    /// <summary>
    /// The language name Steam reports for its UI, e.g. "french".
    /// </summary>
    [JsonProperty("steam_name")] public string SteamName { get; set; } = string.Empty;

    /// <summary>
    /// The language's name in that language, e.g. "Français".
    /// </summary>
    [JsonProperty("name")] public string LocalizedName { get; set; } = string.Empty;
}
