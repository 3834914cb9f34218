using WelteVikCore.Core;

namespace BirdGameData.Serialization;

/// <summary>
/// The Steam and offline options are distinct modes shown through localization keys.
/// </summary>
public enum LobbyMode
{
    [EnumDescriptiveName("settings.lobby_mode.steam_friends_only")]
    SteamFriendsOnly,
    [EnumDescriptiveName("settings.lobby_mode.public")]
    OpenToPublic,
    [EnumDescriptiveName("settings.lobby_mode.offline_singleplayer")]
    OfflineSingleplayer,
}
