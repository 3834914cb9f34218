using WelteVikCore.Core;

namespace BirdGameData.Serialization;

/// <summary>
/// The attributes give the localization keys used for display.
/// </summary>
public enum BiomeProgressionMode
{
    /// <summary>
    /// Gates open on the stars of all players together.
    /// </summary>
    [EnumDescriptiveName("lobby_settings.progression.normal")]
    GLOBAL,
    /// <summary>
    /// Every gate is open from the start.
    /// </summary>
    [EnumDescriptiveName("lobby_settings.progression.open_world")]
    Off,
    /// <summary>
    /// Every player must hold the required stars.
    /// </summary>
    [EnumDescriptiveName("lobby_settings.progression.group")]
    Group,
    /// <summary>
    /// The requirement grows with each extra player; stars are pooled.
    /// </summary>
    [EnumDescriptiveName("lobby_settings.progression.individual")]
    Individual
}
