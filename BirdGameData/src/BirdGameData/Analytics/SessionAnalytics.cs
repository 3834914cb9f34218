/*
 * Collects one session's telemetry into counters, estimated start and end times, and links to
 * neighbouring sessions. AddEvent records the app-started and app-stopped events, widens a
 * start/end window from every other row's timestamp, increments per-type counters and then calls
 * AddEventToSortedList. Lobbies are attached through AddLobby, and neighbouring sessions through
 * the settable PreviousSession and NextSession. Duration prefers the stopped event's reported
 * length over the timestamp window, and the DatabaseColumn-tagged members and LongSummary read
 * these results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BirdGameData.Serialization;
using BirdGameData.Telemetry;
using WelteVikCore.Telemetry;

namespace BirdGameData.Analytics;

public class SessionAnalytics : BaseAnalytics
{
    public SessionAnalytics(string sessionId, string playerId)
    {
        SessionId = sessionId;
        PlayerId = playerId;
    }

    [DatabaseColumn("changed_cosmetic_count")]
    private int _changedCosmeticCount;

    [DatabaseColumn("changed_guidebook_photo_count")]
    private int _changedGuidebookPhotoCount;

    [DatabaseColumn("cheat_used_count")]
    private int _cheatUsedCount;

    [DatabaseColumn("bought_consumable_count")]
    private int _consumablesBoughtCount;

    [DatabaseColumn("money_earned_in_session")]
    private int _earnedMoney;

    /// <summary>
    /// The latest and earliest row timestamps seen, ignoring app-stopped rows; both stay null until
    /// the first such row.
    /// </summary>
    private DateTime? _estimatedEndTime;
    private DateTime? _estimatedStartTime;

    [DatabaseColumn("bought_non_consumable_count")]
    private int _nonConsumableItemBoughtCount;

    [DatabaseColumn("photos_developed_count")]
    private int _photosDevelopedCount;
    [DatabaseColumn("upgrades_bought_count")]
    private int _upgradeBoughtCount;
    [DatabaseColumn("upgrades_toggled_count")]
    private int _upgradeToggledCount;

    [DatabaseColumn("used_controller")]
    private bool _usedController;

    /// <summary>
    /// A set, so adding a config that is already in it doesn't raise the apparel count shown in
    /// LongSummary.
    /// </summary>
    private readonly HashSet<WelteVikCore.Configuration.Config> _boughtApparel = new();
    [DatabaseColumn("branch")]
    private string _branch = "unknown";
    private readonly List<TelemetryEventButtonPressed> _buttonPressedEvents = new();
    private readonly List<LobbyAnalytics> _lobbies = new();

    /// <summary>
    /// Case-sensitive substring match on each button description, so any description containing
    /// "wishlist" counts; the Discord column works the same way.
    /// </summary>
    [DatabaseColumn("wishlist_button_pressed")] private int WishlistButtonPressed =>
        _buttonPressedEvents.Count(a => a.Description.Contains("wishlist"));

    [DatabaseColumn("discord_button_pressed")] private int DiscordButtonPressed =>
        _buttonPressedEvents.Count(a => a.Description.Contains("discord"));

    [DatabaseColumn("player_id")]
    public string PlayerId { get; }

    [DatabaseColumn("session_id", isPrimaryKey: true)]
    public string SessionId { get; }

    public TelemetryEventAppStarted? AppStarted { get; set; }

    private TelemetryEventAppStopped? AppStopped { get; set; }

    public PlayerAnalytics? Player { get; set; }

    [DatabaseColumn("biggest_lobby_joined_size")]
    public int BiggestLobbySize => _lobbies.Count == 0 ? 0 : _lobbies.Max(a => a.PeakPlayerCount);

    public string RunCommand
    {
        get
        {
            // On macOS the user arguments are used, on other systems the TrueArgs list; both are
            // joined with spaces, and a session without an app-started event gives "unknown".
            if (AppStarted is not null)
            {
                if (AppStarted.OperatingSystemName == "macOS")
                {
                    return string.Join(" ", AppStarted.UserArgs);
                }

                return string.Join(" ", AppStarted.TrueArgs);
            }

            return "unknown";
        }
    }

    [DatabaseColumn("duration_minutes")]
    public double DurationMinutes => DurationTimeSpan().TotalMinutes;

    [DatabaseColumn("player_session_kind")]
    public string PlayerSessionKind
    {
        get
        {
            // Relies on PreviousSession and NextSession being linked by the caller; an unlinked
            // session counts as both first and last, so it reports "Only". In a chain of three
            // sessions the middle one is "Normal".
            if (IsFirstSession && IsLastSession)
            {
                return "Only";
            }
            else if (IsFirstSession)
            {
                return "First";
            }
            else if (IsLastSession)
            {
                return "Last";
            }
            else
            {
                return "Normal";
            }
        }
    }

    public bool IsFirstSession => PreviousSession == null;
    public bool IsLastSession => NextSession == null;

    /// <summary>
    /// 0 when Duration has nothing to go on.
    /// </summary>
    public long DurationTicks => Duration()?.Ticks ?? 0;

    [DatabaseColumn("start_time")]
    public DateTime StartTime => _estimatedStartTime ?? DateTime.UtcNow;

    [DatabaseColumn("end_time")]
    public DateTime EndTime => _estimatedEndTime ?? DateTime.UtcNow;

    public SessionAnalytics? PreviousSession { get; set; }
    public SessionAnalytics? NextSession { get; set; }

    public string LongSummary()
    {
        System.Text.StringBuilder stringBuilder = new();
        stringBuilder.Append($"Session {SessionId} played by {PlayerId} on {_branch}");

        TimeSpan? duration = Duration();
        stringBuilder.AppendLine();
        if (duration != null)
        {
            stringBuilder.Append($"- Ran for {duration.Value}");
            // Without an app-stopped event the duration came from the timestamp window, which is
            // why it is marked as estimated.
            if (AppStopped == null)
            {
                stringBuilder.Append(" (estimated)");
            }
        }

        stringBuilder.AppendLine();

        if (_lobbies.Count > 0)
        {
            stringBuilder.AppendLine(
                $"- Joined {_lobbies.Count} lobbies, the biggest of which was {_lobbies.Max(a => a.PeakPlayerCount)} players at its peak");
        }

        stringBuilder.AppendLine($"- Bought {_boughtApparel.Count} apparel items");
        stringBuilder.AppendLine($"- Bought {_nonConsumableItemBoughtCount} non-consumable items");
        stringBuilder.AppendLine($"- Bought {_consumablesBoughtCount} consumable items");
        stringBuilder.AppendLine($"- Bought {_upgradeBoughtCount} upgrades");
        stringBuilder.AppendLine($"- Toggled Upgrades {_upgradeToggledCount} times");

        stringBuilder.AppendLine($"- Used {_cheatUsedCount} cheats");
        stringBuilder.AppendLine($"- Changed {_changedGuidebookPhotoCount} photos in guidebook");
        stringBuilder.AppendLine($"- Changed cosmetics {_changedCosmeticCount} times");

        stringBuilder.AppendLine($"- Developed {_photosDevelopedCount} photos");
        stringBuilder.AppendLine($"- Earned ${_earnedMoney}");

        stringBuilder.AppendLine($"- Used controller: ${_usedController}");
        return stringBuilder.ToString();
    }

    /// <summary>
    /// An app-stopped event's SessionDuration wins. Otherwise it returns the span between the
    /// earliest and latest event, e.g. events at 10:00, 10:05 and 10:30 give 30 minutes. With
    /// neither, it returns null.
    /// </summary>
    private TimeSpan? Duration()
    {
        if (AppStopped is not null)
        {
            return AppStopped.SessionDuration;
        }

        if (_estimatedStartTime.HasValue && _estimatedEndTime.HasValue)
        {
            return _estimatedEndTime.Value - _estimatedStartTime.Value;
        }

        return null;
    }

    public TimeSpan DurationTimeSpan()
    {
        return new TimeSpan(DurationTicks);
    }

    public override void AddEvent(TelemetryRowDownload row, TelemetryEvent payload)
    {
        if (payload is TelemetryEventAppStarted appStarted)
        {
            AppStarted = appStarted;
        }

        _branch = row.Branch;
        // App-stopped rows don't move the window, so their timestamp never stretches the estimate;
        // Duration uses their reported length directly instead.
        if (payload is not TelemetryEventAppStopped)
        {
            if (_estimatedEndTime == null)
            {
                _estimatedEndTime = row.CreatedAtTimeStamp;
            }
            else
            {
                // Only a later timestamp moves the end, so rows may arrive in any order.
                if (_estimatedEndTime.Value < row.CreatedAtTimeStamp)
                {
                    _estimatedEndTime = row.CreatedAtTimeStamp;
                }
            }

            // Mirrors the end check: only an earlier timestamp moves the start.
            if (_estimatedStartTime == null || _estimatedStartTime.Value > row.CreatedAtTimeStamp)
            {
                _estimatedStartTime = row.CreatedAtTimeStamp;
            }
        }

        if (payload is TelemetryEventAppStopped appStopped)
        {
            AppStopped = appStopped;
        }

        if (payload is TelemetryEventButtonPressed buttonPressed)
        {
            _buttonPressedEvents.Add(buttonPressed);
        }

        if (payload is TelemetryEventApparelBought apparelBought)
        {
            WelteVikCore.Configuration.Config? config =
                WelteVikCore.Configuration.ConfigServer.Instance.GetInstanceUntyped((uint)apparelBought.ConfigId);
            if (config is not null)
            {
                _boughtApparel.Add(config);
            }
        }

        if (payload is TelemetryEventCosmeticEquipped cosmeticEquipped)
        {
            _changedCosmeticCount++;
        }

        if (payload is TelemetryEventPhotosDeveloped photosDeveloped)
        {
            _photosDevelopedCount += photosDeveloped.CountPhotosDeveloped;
            _earnedMoney += photosDeveloped.GainedMoney;
        }

        if (payload is TelemetryEventChangedGuidebookPhoto changedGuidebookPhoto)
        {
            _changedGuidebookPhotoCount++;
        }

        if (payload is TelemetryEventCheatUsed cheat)
        {
            _cheatUsedCount++;
        }

        if (payload is TelemetryEventItemBought itemBought)
        {
            // Each item purchase lands in exactly one of the two counters.
            if (itemBought.ItemId.IsConsumable())
            {
                _consumablesBoughtCount++;
            }
            else
            {
                _nonConsumableItemBoughtCount++;
            }
        }

        if (payload is TelemetryEventUpgradeBought upgradeBought)
        {
            _upgradeBoughtCount++;
        }
        if (payload is TelemetryEventUpgradeToggled upgradeToggled)
        {
            _upgradeToggledCount++;
        }

        if (payload is TelemetryEventSwitchedToController switchedToController)
        {
            // Once set, it stays true for the rest of the session.
            _usedController = true;
        }

        // Called for every payload, after the per-type updates.
        AddEventToSortedList(row, payload);
    }

    public void AddLobby(LobbyAnalytics lobby)
    {
        _lobbies.Add(lobby);
    }
}
