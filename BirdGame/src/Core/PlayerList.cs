/*
 * Tracks connected players in a list, which backs AllPlayers and PlayerCount, and in a dictionary
 * keyed by multiplayer authority that also stores ping. AddPlayer and RemovePlayer update both
 * collections, and RemovePlayer reports the removed authority through RemovedPlayer. Lookups by id
 * fall back to defaults for unknown ids ("???" for names, 0 for ping and stars) instead of
 * throwing. Nameplates are not stored here, only forwarded to subscribers.
 */
using BirdGame.Player;
using WelteVikGodot.Core;

namespace BirdGame.Core;

public class PlayerList
{
    public class PlayerListEntry(PlayerController playerController, long ping)
    {
        public PlayerController PlayerController { get; } = playerController;
        public long Ping { get; set; } = ping;
    }

    private readonly List<PlayerController> _players = new();
    private readonly Dictionary<int, PlayerListEntry> _playersById = new();

    public PlayerController? GetPlayerById(int id)
    {
        return _playersById.GetValueOrDefault(id)?.PlayerController;
    }

    /// <summary>
    /// Pings for peers not yet added are dropped rather than stored.
    /// </summary>
    public void SetPlayerPing(int peer, long ping)
    {
        if (_playersById.TryGetValue(peer, out var entry))
        {
            entry.Ping = ping;
        }
    }

    public string GetNameOfPeer(int peer)
    {
        return _playersById.GetValueOrDefault(peer)?.PlayerController?.PlayerName ?? "???";
    }

    public long GetPingOfPeer(int peer)
    {
        return _playersById.GetValueOrDefault(peer)?.Ping ?? 0;
    }

    public void AddPlayer(PlayerController playerController)
    {
        _players.Add(playerController);
        // Keyed by authority: adding a second controller with the same authority replaces its
        // entry, while the list keeps both. Ping starts at 0.
        _playersById[playerController.GetMultiplayerAuthority()] = new PlayerListEntry(playerController, 0);
    }

    public event Action<int>? RemovedPlayer;

    public void RemovePlayer(PlayerController playerController)
    {
        _players.Remove(playerController);
        var authority = playerController.GetMultiplayerAuthority();
        _playersById.Remove(authority);
        RemovedPlayer?.Invoke(authority);
    }

    public IEnumerable<PlayerController> AllPlayers()
    {
        return _players;
    }

    public IEnumerable<(int Id, PlayerController PlayerController)> IdsAndPlayers()
    {
        // Enumerates the dictionary, not the list, so the order is not tied to join order.
        foreach (var (id, entry) in _playersById)
        {
            var player = entry.PlayerController;
            if (player is not null) yield return (id, player);
        }
    }

    public void AddNameplate(NameplateUi nameplateUi)
    {
        OnNameplateAdded?.Invoke(nameplateUi);
    }

    public event Action<NameplateUi>? OnNameplateAdded;

    public int PlayerCount()
    {
        return _players.Count;
    }

    public int GetStarCountOfPlayer(int playerId)
    {
        if (_playersById.TryGetValue(playerId, out var entry))
            return entry.PlayerController?.StarCount ?? 0;

        return 0;
    }

    /// <summary>
    /// Returns 0 when no players are registered.
    /// </summary>
    public int GetTotalStarsOfAllPlayers()
    {
        return _playersById.Values.Sum(player => player.PlayerController?.StarCount ?? 0);
    }

    /// <summary>
    /// With no players, Min on an int selector throws InvalidOperationException, so this needs at
    /// least one registered player.
    /// </summary>
    public int GetSmallestStarCountOfAllPlayers()
    {
        return _playersById.Values.Min(player => player.PlayerController?.StarCount ?? 0);
    }

    public int GetTotalStarsOfPlayer(int playerId)
    {
        return _playersById.GetValueOrDefault(playerId)?.PlayerController?.StarCount ?? 0;
    }
}
