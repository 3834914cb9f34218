namespace BirdGame.Core;

/// <summary>
/// The kinds of message sent on the Steam P2P heartbeat channel.
/// </summary>
public enum SimpleNetworkMessageType
{
    Heartbeat,
    Ping,
    Pong
}
