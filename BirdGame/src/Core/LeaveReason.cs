namespace BirdGame.Core;

/// <summary>
/// Why the player left a game; the main menu explains every reason but the player's own choice.
/// </summary>
public enum LeaveReason
{
    PlayerChoseToLeave,
    ConnectionWithHostFailed,
    LobbyIsNotValid,
    LobbyVersionMismatch,
    FailedToCreateServer,
    FailureToConnectToOtherPeer,
    FailedToConnectToENetHost
}
