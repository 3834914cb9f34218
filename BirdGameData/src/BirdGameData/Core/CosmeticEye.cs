/*
 * Configures a cosmetic eye as two textures, one for the white and one for the pupil.
 */
using Godot;
using Newtonsoft.Json;
using WelteVikCore.Configuration;
using WelteVikGodot.Configuration;

namespace BirdGameData.Core;

[SerializedTypeId("CosmeticEye")]
public class CosmeticEye : Config, ICosmeticConfig
{
    [JsonProperty("white_texture")] public ResourceReference<Texture2D> White { get; init; } = new();

    [JsonProperty("pupil_texture")] public ResourceReference<Texture2D> Pupil { get; init; } = new();

    /// <summary>
    /// Eyes have no player-facing name, so this always returns null.
    /// </summary>
    public LocalizedStringReference? GetNameLocalizedString()
    {
        return null;
    }
}
