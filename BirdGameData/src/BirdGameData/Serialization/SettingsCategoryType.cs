using WelteVikCore.Core;

namespace BirdGameData.Serialization;

/// <summary>
/// None is first and is the default value.
/// </summary>
public enum SettingsCategoryType
{
    None,
    General,
    Graphics,
    Audio,
    Gamepad,
    Keybinds,
    Accessibility,
    Lobby,

    /// <summary>
    /// The lobby creation screen shows the lobby settings' own General category.
    /// </summary>
    CreateLobby = General,
}
