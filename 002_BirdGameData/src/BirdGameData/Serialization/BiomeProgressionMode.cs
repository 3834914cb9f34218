using WelteVikCore.Core;
using WelteVikCore.Core.Misc;
using WelteVikCore.Steam;

namespace BirdGameData.Serialization;

/// <summary>
/// The attributes give the localization keys used for display.
/// </summary>
public enum BiomeProgressionMode
{
    [EnumDescriptiveName("lobby_settings.progression.normal")]
    Normal,
    [EnumDescriptiveName("lobby_settings.progression.open_world")]
    OpenWorld
}
