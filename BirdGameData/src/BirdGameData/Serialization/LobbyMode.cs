using WelteVikCore.Core;

namespace BirdGameData.Serialization;

/// <summary>
/// The Steam and offline options are distinct modes shown through localization keys.
/// </summary>
public enum LobbyMode
{
    [EnumDescriptiveName("settings.lobby_mode.steam_friends_only")]
    FriendsCanJoin,
    [EnumDescriptiveName("settings.lobby_mode.public")]
    AnyoneCanSearch,
    [EnumDescriptiveName("settings.lobby_mode.offline_singleplayer")]
    Offline,
    /// <summary>
    /// A Steam lobby that only invited players can join.
    /// </summary>
    [EnumDescriptiveName("settings.lobby_mode.private")]
    Private,
    /// <summary>
    /// Hosted over the local network (ENet) instead of Steam.
    /// </summary>
    [EnumDescriptiveName("settings.lobby_mode.local_network")]
    LocalNetwork,
}
