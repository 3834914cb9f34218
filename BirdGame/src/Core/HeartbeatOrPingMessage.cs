namespace BirdGame.Core;

/// <summary>
/// The payload of the Steam P2P heartbeat channel, sent as its raw bytes. A pong carries the id
/// of the ping it answers.
/// </summary>
public struct HeartbeatOrPingMessage
{
    public SimpleNetworkMessageType MessageType;
    public int Id;
    /// <summary>
    /// When the sender sent it, in milliseconds (TimeUtilities.TimeNowMilliseconds).
    /// </summary>
    public long SentTime;
}
