/*
 * Aggregates one player's telemetry into per-player totals and text reports. AddEvent sorts each
 * event by its payload type, updates counters, lists and per-key dictionaries, then passes the
 * event on to AddEventToSortedList. Sessions are attached separately through AddSession and feed
 * the session count and playtime figures. Members tagged with DatabaseColumn expose these totals
 * under column names, and several of them are computed on read from the collections. ShortSummary
 * and LongSummary format the same state as text, and GetSortedSessions reorders the stored session
 * list by start time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BirdGameData.Core;
using BirdGameData.Serialization;
using BirdGameData.Telemetry;
using WelteVik.Generated;
using WelteVikCore.Telemetry;

namespace BirdGameData.Analytics;

public class PlayerAnalytics : BaseAnalytics
{
    public PlayerAnalytics(string playerId)
    {
        PlayerId = playerId;
    }

    [DatabaseColumn("number_of_guidebook_qualified_photos")]
    public int NumberOfGuidebookQualifiedPhotos;

    [DatabaseColumn("device_locale")]
    private string _deviceLocale = "unknown";

    private readonly List<string> _cheatsUsed = new();

    [DatabaseColumn("game_locale")]
    private LocaleEnum _locale = LocaleEnum.None;

    private readonly List<ulong> _lobbiesJoined = new();
    private readonly List<int> _moneyGainedPerDevelop = new();
    private readonly HashSet<string> _operatingSystems = new();
    private readonly List<SessionAnalytics> _sessions = new();
    /// <summary>
    /// Stars per guidebook key, summed across events, while _starsGained holds the same gains as
    /// one overall total.
    /// </summary>
    private readonly Dictionary<GuidebookKey, int> _starsObtained = new();

    [DatabaseColumn("stars_gained")]
    private int _starsGained;

    [DatabaseColumn("total_photos_developed")]
    private int _totalPhotosDeveloped;
    /// <summary>
    /// Highest level seen per upgrade, so a purchase event that arrives out of order can't lower
    /// it.
    /// </summary>
    private readonly Dictionary<EquipmentUpgradeEnum, int> _upgradeLevels = [];
    /// <summary>
    /// Last toggle state processed per upgrade; LongSummary reports upgrades with no entry here as
    /// enabled.
    /// </summary>
    private readonly Dictionary<EquipmentUpgradeEnum, bool> _upgradeToggleStates = [];

    [DatabaseColumn("cheats_used")]
    public int CheatsUsedCount => _cheatsUsed.Count;

    [DatabaseColumn("number_of_lobbies_joined")]
    public int LobbiesJoinedCount => _lobbiesJoined.Count;

    [DatabaseColumn("number_of_sessions")] private int SessionCount => _sessions.Count;

    [DatabaseColumn("player_id", isPrimaryKey: true)]
    public string PlayerId { get; }

    [DatabaseColumn("average_playtime_minutes")]
    private double AveragePlaytimeMinutes => AveragePlaytime.TotalMinutes;

    /// <summary>
    /// Mean session length from integer division of the total ticks, so any remainder tick is
    /// dropped; e.g. sessions of 10, 20 and 30 minutes give 60 / 3 = 20 minutes. With zero sessions
    /// it returns zero instead of dividing by zero.
    /// </summary>
    private TimeSpan AveragePlaytime
    {
        get
        {
            if (_sessions.Count == 0)
            {
                return TimeSpan.Zero;
            }

            return new TimeSpan(TotalPlaytimeTicks / _sessions.Count);
        }
    }

    [DatabaseColumn("operating_systems")]
    private string OperatingSystems => string.Join(", ", _operatingSystems);

    /// <summary>
    /// A session with no known duration adds zero ticks, because SessionAnalytics.DurationTicks
    /// falls back to 0.
    /// </summary>
    private long TotalPlaytimeTicks => _sessions.Sum(session => session.DurationTicks);

    [DatabaseColumn("total_playtime_minutes")]
    private double TotalPlaytimeMinutes => TotalPlaytime.TotalMinutes;

    private TimeSpan TotalPlaytime => new(TotalPlaytimeTicks);

    [DatabaseColumn("total_money_gained")]
    private int TotalMoneyGained => _moneyGainedPerDevelop.Sum();

    public override void AddEvent(TelemetryRowDownload row, TelemetryEvent payload)
    {
        if (payload is TelemetryEventAppStarted appStarted)
        {
            _operatingSystems.Add(appStarted.OperatingSystemName);
            _deviceLocale = appStarted.DeviceLanguage;
        }

        if (payload is TelemetryEventLobbyJoined lobbyJoined)
        {
            _lobbiesJoined.Add(lobbyJoined.LobbyId);
        }

        if (payload is TelemetryEventCheatUsed cheatUsed)
        {
            _cheatsUsed.Add(cheatUsed.InvokedString());
        }

        if (payload is TelemetryEventStarsGained starsGained)
        {
            _starsGained += starsGained.GainedStars;
            // TryAdd seeds a zero entry the first time a key is seen, so the += below can't throw
            // KeyNotFoundException; e.g. gains of 2 and then 1 for one key leave 3.
            _starsObtained.TryAdd(starsGained.GuidebookPhotoInfo.GuidebookKey, 0);
            _starsObtained[starsGained.GuidebookPhotoInfo.GuidebookKey] += starsGained.GainedStars;
        }

        if (payload is TelemetryEventPhotosDeveloped photosDeveloped)
        {
            _totalPhotosDeveloped += photosDeveloped.CountPhotosDeveloped;
            // This adds to the value, so every develop event's count is kept.
            NumberOfGuidebookQualifiedPhotos += photosDeveloped.GuidebookQualifyingPhotos;
            // Kept per event rather than summed, so LongSummary can report the smallest and
            // largest single-develop gain; TotalMoneyGained adds them up.
            _moneyGainedPerDevelop.Add(photosDeveloped.GainedMoney);
        }

        if (payload is TelemetryEventUpgradeBought upgradeBought)
        {
            int currentLevel = _upgradeLevels.GetValueOrDefault(upgradeBought.ConfigId, 0);
            // E.g. a level 3 purchase followed by a level 2 event keeps 3.
            _upgradeLevels[upgradeBought.ConfigId] = Math.Max(currentLevel, upgradeBought.Level);
        }

        if (payload is TelemetryEventUpgradeToggled upgradeToggled)
        {
            _upgradeToggleStates[upgradeToggled.ConfigId] = upgradeToggled.IsEnabled;
        }

        if (payload is TelemetryEventLocaleChanged localeChanged)
        {
            _locale = localeChanged.Locale;
        }

        if (payload is TelemetryEventCosmeticEquipped cosmeticEquipped)
        {
        }

        // Runs for every payload, including types that none of the checks above match.
        AddEventToSortedList(row, payload);
    }

    public string ShortSummary()
    {
        return
            $"Player {PlayerId} has played {_sessions.Count} times from {OperatingSystems}, has developed {_totalPhotosDeveloped} photos, for a total playtime of {TotalPlaytime} (avg playtime: {AveragePlaytime}) with locale {_locale}";
    }

    public string LongSummary()
    {
        StringBuilder sb = new();
        sb.AppendLine($"Player {PlayerId}");

        sb.AppendLine($"Guidebook:");
        foreach (GuidebookKey guidebookKey in AllGuidebookKeys())
        {
            // Keys with no recorded stars show 0, and stars on keys that AllGuidebookKeys does not
            // produce are left out of this list.
            int stars = _starsObtained.GetValueOrDefault(guidebookKey);
            sb.AppendLine($"- {stars} stars {guidebookKey.Species} {guidebookKey.Pose}");
        }

        sb.AppendLine(
            $"Gained ${TotalMoneyGained} from photos. min: {_moneyGainedPerDevelop.DefaultIfEmpty().Min()} max: {_moneyGainedPerDevelop.DefaultIfEmpty().Max()}");

        // The guard avoids a float division by zero that would print NaN or infinity; e.g. 5
        // qualifying photos out of 20 developed shows 25.0%.
        if (_totalPhotosDeveloped > 0)
        {
            sb.AppendLine(
                $"{NumberOfGuidebookQualifiedPhotos} of their photos qualified for guidebook ({((float)NumberOfGuidebookQualifiedPhotos / _totalPhotosDeveloped) * 100:F1}% of total taken photos)");
        }

        if (_cheatsUsed.Count > 0)
        {
            sb.AppendLine("Cheats:");
            foreach (string cheat in _cheatsUsed)
            {
                sb.AppendLine($"- {cheat}");
            }
        }

        sb.AppendLine("Upgrades:");
        foreach ((EquipmentUpgradeEnum upgradeId, int level) in _upgradeLevels)
        {
            bool isEnabled = true;
            if (_upgradeToggleStates.TryGetValue(upgradeId, out bool state))
            {
                isEnabled = state;
            }

            sb.AppendLine($"- {upgradeId} level {level} {(isEnabled ? "" : "(turned off)")}");
        }

        sb.AppendLine($"Gained {_starsGained} stars");
        sb.AppendLine($"Joined {_lobbiesJoined.Count} lobbies: [{string.Join(", ", _lobbiesJoined)}]");
        sb.AppendLine($"Played {_sessions.Count} sessions");

        return sb.ToString();
    }

    /// <summary>
    /// Enumerates lazily, with four poses per species whose CanSpawn is true, in the order side,
    /// front, behind, flight; each enumeration queries ConfigServer again.
    /// </summary>
    private IEnumerable<GuidebookKey> AllGuidebookKeys()
    {
        foreach (BirdSpecies bird in WelteVikCore.Configuration.ConfigServer.Instance
                     .GetAllInstancesOfType<BirdSpecies>())
        {
            if (bird.CanSpawn())
            {
                yield return new GuidebookKey(bird.UidAsEnum(), GuidebookPose.PerchedSideView);
                yield return new GuidebookKey(bird.UidAsEnum(), GuidebookPose.PerchFrontView);
                yield return new GuidebookKey(bird.UidAsEnum(), GuidebookPose.PerchBehindView);
                yield return new GuidebookKey(bird.UidAsEnum(), GuidebookPose.InFlight);
            }
        }
    }

    public void AddSession(SessionAnalytics session)
    {
        _sessions.Add(session);
    }

    public List<SessionAnalytics> GetSortedSessions()
    {
        // Sorts the stored list in place and returns that same list, so the caller holds the live
        // list and sessions added later by AddSession appear in it unsorted.
        _sessions.Sort((a, b) => a.StartTime.CompareTo(b.StartTime));
        return _sessions;
    }
}
