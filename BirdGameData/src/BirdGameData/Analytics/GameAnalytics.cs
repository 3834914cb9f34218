/*
 * Builds every analytics table from a flat list of downloaded telemetry rows in one constructor
 * pass. It first seeds birds, cosmetics and upgrades from config so entries with no events still
 * appear. It then reads each row's payload once and routes it to every matching collector, keyed
 * by lobby, cosmetic, bird, upgrade, item, guidebook, player and session. After all rows are
 * consumed it cross-links the collectors: cheats get their player's totals, sessions are attached
 * to players and chained in order, and lobbies are joined to their players, sessions and owner.
 * GetTableNamesAndValues then hands the collections out by table name.
 */
using BirdGameData.Core;
using BirdGameData.Serialization;
using BirdGameData.Telemetry;
using WelteVik.Generated;
using WelteVikCore.Configuration;
using WelteVikCore.Core;
using WelteVikCore.Telemetry;

namespace BirdGameData.Analytics;

public class GameAnalytics
{
    public Dictionary<AnyConfigEnum, CosmeticAnalytics> Cosmetics { get; } = new();
    public Dictionary<EquipmentUpgradeEnum, UpgradeAnalytics> Upgrades { get; } = new();
    public Dictionary<ItemId, ItemAnalytics> Items { get; } = new();
    public Dictionary<BirdSpeciesEnum, BirdAnalytics> Birds { get; } = new();
    public List<CheatAnalytics> Cheats { get; } = new();
    public Dictionary<string, LobbyAnalytics> Lobbies { get; } = new();
    public Dictionary<string, SessionAnalytics> Sessions { get; } = new();
    public Dictionary<string, PlayerAnalytics> Players { get; } = new();
    public Dictionary<string, GuidebookAnalytics> Guidebooks { get; } = new();

    public Dictionary<string, int> ButtonPressedCounts { get; } = new();

    public GameAnalytics(List<TelemetryRowDownload> rows)
    {
        // Gotta create all the birds so species without any events are still reported
        foreach (var bird in ConfigServer.Instance.GetAllInstancesOfType<BirdSpecies>())
        {
            Birds[bird.UidAsEnum()] = new BirdAnalytics(bird);
        }

        // Uids of cosmetics that belong to a pack requiring a DLC, used only to flag each
        // CosmeticAnalytics as DLC or not.
        var dlcCosmeticIds = new HashSet<uint>();

        foreach (var pack in ConfigServer.Instance.GetAllInstancesOfType<CosmeticPack>())
        {
            // Ignore unpurchaseable cosmetics
            if (pack.RequiredDlc == DlcEnum.None) continue;

            foreach (var cosmeticId in pack.AllCosmeticIds())
            {
                dlcCosmeticIds.Add(cosmeticId);
            }
        }

        // Also gotta create all the cosmetic analytics so we can report on cosmetics that weren't given out
        foreach (var cosmetic in ConfigServer.Instance.GetAllInstancesOfType<ICosmeticConfig>())
        {
            // Only configs that are also Config instances can supply the uid and enum key, so
            // other ICosmeticConfig implementations get no pre-seeded entry.
            if (cosmetic is not Config config) continue;
            Cosmetics[config.UidAsEnum()] = new CosmeticAnalytics(config, dlcCosmeticIds.Contains(config.Uid()));
        }
        
        // Still gotta create all the upgrades too so we can report on unused upgrades
        foreach (var upgrade in ConfigServer.Instance.GetAllInstancesOfType<EquipmentUpgrade>())
        {
            Upgrades[upgrade.UidAsEnum()] = new UpgradeAnalytics(upgrade);
        }

        // Per-player counter for joins with lobby id 0, so each solo join becomes its own lobby
        // instead of all solo play merging under one id.
        var singlePlayerLobbyIdPerPlayer = new Dictionary<string, int>();
        
        
        foreach (TelemetryRowDownload row in rows)
        {
            var payload = row.ReadPayload();
            if (payload is null) continue;
            
            if (payload is TelemetryEventLobbyJoined lobbyJoinedEvent)
            {
                var lobbyId = lobbyJoinedEvent.LobbyId.ToString();
                if (lobbyId == "0")
                {
                    singlePlayerLobbyIdPerPlayer.TryAdd(row.PlayerId, 0);
                    // Post-increment uses the current count and then bumps it: player p1's first
                    // solo join becomes SinglePlayer:p1_0, the next SinglePlayer:p1_1.
                    lobbyId = $"SinglePlayer:{row.PlayerId}_{singlePlayerLobbyIdPerPlayer[row.PlayerId]++}";
                }
                
                var lobbyAnalytics = Lobbies.GetOrCreateValue(lobbyId, () => new LobbyAnalytics(lobbyId));
                
                // Only lobby-joined events reach a lobby; other events from the same session are
                // not added here.
                lobbyAnalytics.AddEvent(row, payload);
            }

            if (payload is ITelemetryEventInvolvingCosmetic eventInvolvingCosmetic)
            {
                foreach (var cosmetic in eventInvolvingCosmetic.GetInvolvedCosmetics())
                {
                    // Cosmetics that weren't seeded from config get an entry built from a fresh
                    // CosmeticApparel, flagged as not DLC, so their events are still counted.
                    Cosmetics.TryAdd(cosmetic, new CosmeticAnalytics(new CosmeticApparel(), false));
                    Cosmetics[cosmetic].AddEvent(row, payload);
                }
            }

            if (payload is ITelemetryEventInvolvingBirds eventInvolvingBirds)
            {
                foreach (var bird in eventInvolvingBirds.GetInvolvedBirds())
                {
                    // Unlike cosmetics, birds and upgrades are looked up with the indexer, so
                    // every involved species or upgrade must already be among those seeded from
                    // config.
                    Birds[bird].AddEvent(row, payload);
                }
            }

            if (payload is ITelemetryEventInvolvingUpgrade eventInvolvingUpgrade)
            {
                foreach (var upgrade in eventInvolvingUpgrade.GetInvolvedUpgrades())
                {
                    Upgrades[upgrade].AddEvent(row, payload);
                }
            }

            if (payload is ITelemetryEventInvolvingItem eventInvolvingItem)
            {
                foreach (var item in eventInvolvingItem.GetInvolvedItems())
                {
                    // Items aren't seeded, so only items with at least one event get a row.
                    Items.GetOrCreateValue(item, () => new ItemAnalytics(item)).AddEvent(row, payload);
                }
            }

            if (payload is TelemetryEventCheatUsed)
            {
                // Each cheat use becomes its own row rather than being aggregated.
                var cheat = new CheatAnalytics();
                cheat.AddEvent(row, payload);
                Cheats.Add(cheat);
            }

            if (payload is TelemetryEventStarsGained starsGainedEvent)
            {
                // The key combines the player and the serialized guidebook key, so each player
                // gets one row per guidebook entry and stars from different players stay apart.
                var guidebookKey = row.PlayerId + "_" + starsGainedEvent.GuidebookPhotoInfo.GuidebookKey.Serialized();
                Guidebooks.GetOrCreateValue(guidebookKey, () => new GuidebookAnalytics(row.PlayerId, starsGainedEvent.GuidebookPhotoInfo.GuidebookKey)).AddEvent(row, payload);
            }

            // Every row, whatever its payload, feeds both its player and its session.
            Players.GetOrCreateValue(row.PlayerId, () => new PlayerAnalytics(row.PlayerId)).AddEvent(row, payload);
            Sessions.GetOrCreateValue(row.SessionId, () => new SessionAnalytics(row.SessionId, row.PlayerId)).AddEvent(row, payload);

            if (payload is TelemetryEventButtonPressed buttonEvent)
            {
                ButtonPressedCounts.TryAdd(buttonEvent.Description, 0);
                ButtonPressedCounts[buttonEvent.Description]++;
            }
        }

        // This runs after the row loop because a player's cheat count is only complete once all
        // rows are in; a cheat whose player has no entry gets 0.
        foreach (var cheat in Cheats)
        {
            cheat.NumberOfCheatsUsedByPlayer = Players.GetValueOrDefault(cheat.PlayerId)?.CheatsUsedCount ?? 0;
        }

        foreach (var session in Sessions.Values)
        {
            // Links each session and its player both ways; both are created from the same row in
            // the loop above, so the player is normally present.
            if (!Players.TryGetValue(session.PlayerId, out var player)) continue;
            player.AddSession(session);
            session.Player = player;
        }

        foreach (var player in Players.Values)
        {
            // Chains each player's sessions in sorted order both ways: with sessions A, B, C, B's
            // previous is A and its next is C, while A gets no previous and C no next.
            var sortedSessions = player.GetSortedSessions();
            for (int i = 1; i < sortedSessions.Count; i++)
            {
                if (!sortedSessions.IsValidIndex(i)) continue;
                sortedSessions[i].PreviousSession = sortedSessions[i - 1];
                sortedSessions[i - 1].NextSession = sortedSessions[i];
            }
        }

        foreach (var lobby in Lobbies.Values)
        {
            // PlayerIds and SessionIds come from join events; only ids that have a collector are
            // linked.
            foreach (var playerId in lobby.PlayerIds)
            {
                if (Players.TryGetValue(playerId, out var player))
                {
                    lobby.AddPlayer(player);
                }
            }

            foreach (var session in lobby.SessionIds)
            {
                if (Sessions.TryGetValue(session, out var sessionAnalytics))
                {
                    lobby.AddSession(sessionAnalytics);
                    sessionAnalytics.AddLobby(lobby);
                }
            }

            // OwnerId stays "unknown" when no owner join was seen, and then Owner stays null.
            if (Players.TryGetValue(lobby.OwnerId, out var owner))
            {
                lobby.Owner = owner;
            }
        }
    }

    /// <summary>
    /// Lazily yields each table name with its rows in a fixed order; ButtonPressedCounts is not
    /// among them.
    /// </summary>
    public IEnumerable<(string, IEnumerable<BaseAnalytics>)> GetTableNamesAndValues()
    {
        yield return ("players", Players.Values);
        yield return ("sessions", Sessions.Values);
        yield return ("lobbies", Lobbies.Values);
        yield return ("cosmetics", Cosmetics.Values);
        yield return ("upgrades", Upgrades.Values);
        yield return ("items", Items.Values);
        yield return ("birds", Birds.Values);
        yield return ("cheats", Cheats);
        yield return ("guidebooks", Guidebooks.Values);
    }
}
