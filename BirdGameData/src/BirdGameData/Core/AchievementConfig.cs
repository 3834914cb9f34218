using Newtonsoft.Json;
using WelteVikCore.Configuration;

namespace BirdGameData.Core;

/// <summary>
/// An achievement and the name Steam knows it by.
/// </summary>
[SerializedTypeId("Achievement")]
public class AchievementConfig : Config
{
    [JsonProperty("steam_api_name")] public string SteamApiName { get; set; } = string.Empty;
}
