/*
 * Configures a cosmetic mouth as two textures, one for the closed state and one for the open
 * state.
 */
using Godot;
using Newtonsoft.Json;
using WelteVikCore.Configuration;
using WelteVikGodot.Configuration;

namespace BirdGameData.Core;

[SerializedTypeId("CosmeticMouth")]
public class CosmeticMouth : Config, ICosmeticConfig
{
    [JsonProperty("closed_texture")] public ResourceReference<Texture2D> Closed { get; init; } = new();

    [JsonProperty("open_texture")] public ResourceReference<Texture2D> Open { get; init; } = new();

    /// <summary>
    /// Mouths have no player-facing name, so this always returns null.
    /// </summary>
    public LocalizedStringReference? GetNameLocalizedString()
    {
        return null;
    }
}
