using System.Collections.Generic;
using System.Linq;
using WelteVikCore.Core;

namespace BirdGame.Core;

/// <summary>
/// Tracks the last heartbeat heard from each lobby member (by Steam id). A joiner starts it, adds
/// the other members and waits until it has heard from all of them before it goes live.
/// </summary>
public class HeartbeatMonitor
{
    public enum MonitorMode
    {
        NotStarted,
        WaitingForFirstHeartbeat,
        Live
    }

    /// <summary>
    /// The last heartbeat from one member and when it arrived, in milliseconds.
    /// </summary>
    public readonly record struct HeartbeatEntry(HeartbeatOrPingMessage Message, long ReceivedTime);

    /// <summary>
    /// A null entry means nothing has been heard from that member yet.
    /// </summary>
    private readonly Dictionary<ulong, HeartbeatEntry?> _entries = new();
    private long _startTime;

    public MonitorMode Mode { get; private set; } = MonitorMode.NotStarted;

    /// <summary>
    /// Forgets everyone and starts waiting for first heartbeats.
    /// </summary>
    public void Start()
    {
        _entries.Clear();
        _startTime = TimeUtilities.TimeNowMilliseconds();
        Mode = MonitorMode.WaitingForFirstHeartbeat;
    }

    public void SetToLive()
    {
        Mode = MonitorMode.Live;
    }

    /// <summary>
    /// Expects heartbeats from this member; one already heard is kept.
    /// </summary>
    public void Add(ulong steamId)
    {
        _entries.TryAdd(steamId, null);
    }

    public void Remove(ulong steamId)
    {
        _entries.Remove(steamId);
    }

    /// <summary>
    /// Records a heartbeat; a member not added before (one who joined later) is added here.
    /// </summary>
    public void Update(ulong fromSteamId, HeartbeatOrPingMessage message)
    {
        _entries[fromSteamId] = new HeartbeatEntry(message, TimeUtilities.TimeNowMilliseconds());
    }

    public bool HasHeardFrom(ulong steamId) => _entries.GetValueOrDefault(steamId) != null;

    public bool HasHeardFromEveryone() => _entries.Values.All(entry => entry != null);

    public IEnumerable<ulong> ClientsNotHeardFrom() =>
        _entries.Where(pair => pair.Value == null).Select(pair => pair.Key);

    public long MillisecondsSinceStart() => TimeUtilities.TimeNowMilliseconds() - _startTime;

    public IReadOnlyDictionary<ulong, HeartbeatEntry?> GetDebugInformation() => _entries;
}
