/*
 * Collects one lobby's join events and, once GameAnalytics links them, its players and sessions,
 * exposing settings and session lengths as database columns. Join events supply the owner, the
 * owner's lobby settings, the peak player count and the ids of joining players and sessions.
 * GameAnalytics later resolves those ids and passes the matching collectors to AddPlayer and
 * AddSession, which the session-length columns and ShortSummary read. Settings columns fall back
 * to false or "unknown" when no owner join was seen.
 */
using BirdGameData.Serialization;
using BirdGameData.Telemetry;
using WelteVikCore.Core;
using WelteVikCore.Telemetry;

namespace BirdGameData.Analytics;

public class LobbyAnalytics : BaseAnalytics
{
    [DatabaseColumn("lobby_id", true)]
    private readonly string _lobbyId;
    private LobbySettings? _lobbySettings;

    [DatabaseColumn("player_id", false)]
    public string OwnerId { get; private set; } = "unknown";

    /// <summary>
    /// Raw ids from join events; sets, so repeated joins by the same player or session count once.
    /// </summary>
    public HashSet<string> PlayerIds { get; } = new();
    public HashSet<string> SessionIds { get; } = new();

    private readonly List<PlayerAnalytics> _players = new();
    private readonly List<SessionAnalytics> _sessions = new();
    
    [DatabaseColumn("peak_player_count", false)]
    public int PeakPlayerCount { get; private set; }

    [DatabaseColumn("poop_enabled", false)]
    private bool Poop => _lobbySettings?.EnableBirdPoop ?? false;
    [DatabaseColumn("voice_enabled", false)]
    private bool Voice => _lobbySettings?.EnableVoiceChat ?? false;

    [DatabaseColumn("shiny_enabled", false)]
    private bool Shiny => _lobbySettings?.EnableShinyBirds ?? false;

    [DatabaseColumn("lobby_mode", false)]
    private string LobbyModeName => _lobbySettings?.LobbyMode.ToString() ?? "unknown";

    /// <summary>
    /// Computed from sessions attached through AddSession, so these reflect the linking pass in
    /// GameAnalytics rather than the events themselves.
    /// </summary>
    [DatabaseColumn("shortest_associated_session_minutes", false)]
    private double ShortestSessionLength => _sessions.Min(a => a.DurationTimeSpan().TotalMinutes);
    [DatabaseColumn("longest_associated_session_minutes", false)]
    private double LongestSessionLength => _sessions.Max(a => a.DurationTimeSpan().TotalMinutes);

    public PlayerAnalytics? Owner { get; set; }

    public LobbyAnalytics(string lobbyId)
    {
        _lobbyId = lobbyId;
    }
    
    public override void AddEvent(TelemetryRowDownload row, TelemetryEvent payload)
    {
        if (payload is TelemetryEventLobbyJoined joinedEvent)
        {
            // Only an owner's join sets the owner and settings; if several owner joins arrive, the
            // last one processed wins.
            if (joinedEvent.IsOwner)
            {
                OwnerId = row.PlayerId;
                _lobbySettings = joinedEvent.LobbySettings;
            }
            
            // Keeps the highest count any join reported; joins reporting 2, 4 and 3 leave 4.
            PeakPlayerCount = Math.Max(joinedEvent.PlayerCount, PeakPlayerCount);
            PlayerIds.Add(row.PlayerId);
            SessionIds.Add(row.SessionId);
        }
        
        // Every event passed in is recorded here, not only join events.
        AddEventToSortedList(row, payload);
    }

    public string ShortSummary()
    {
        var s = "Lobby " + _lobbyId;
        long sum = 0;
        long average = 0;
        foreach (var session in _sessions)
        {
            sum += session.DurationTicks;
        }
        if (_sessions.Count > 0)
        {
            // Integer division of ticks: sessions of 10 and 20 minutes average to 15 minutes; with
            // no sessions the average stays 0.
            average = sum / _sessions.Count;
        }

        return $"{s} had a peak player count of {PeakPlayerCount}, players in this lobby played for {new TimeSpan(average)} on average, settings: {_lobbySettings}";
    }

    public void AddPlayer(PlayerAnalytics player)
    {
        _players.Add(player);
    }

    public void AddSession(SessionAnalytics session)
    {
        _sessions.Add(session);
    }
}
