using WelteVikCore.Core;

namespace BirdGameData.Serialization;

/// <summary>
/// The attributes give the localization keys used for display.
/// </summary>
public enum BiomeProgressionMode
{
    [EnumDescriptiveName("lobby_settings.progression.normal")]
    Normal,
    [EnumDescriptiveName("lobby_settings.progression.open_world")]
    OpenWorld,
    /// <summary>
    /// Every player must hold the required stars.
    /// </summary>
    [EnumDescriptiveName("lobby_settings.progression.group")]
    Group,
    /// <summary>
    /// The requirement grows with each extra player; stars are pooled.
    /// </summary>
    [EnumDescriptiveName("lobby_settings.progression.individual")]
    Individual,

    /// <summary>
    /// Names the game's code uses: Normal pools every player's stars, OpenWorld has every gate open.
    /// </summary>
    GLOBAL = Normal,
    Off = OpenWorld
}
