namespace BirdGame.Core;

/// <summary>
/// The ping this client sent last, so the matching pong's round trip can be timed.
/// </summary>
public struct LocalPingInfo
{
    public int Id;
    public long StartTimestamp;
}
