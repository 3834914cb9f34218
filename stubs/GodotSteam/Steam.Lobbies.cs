// Stand-in for the GodotSteam bindings: lobbies, their members and their data, kept in this process.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GodotSteam;

public partial class Steam
{
    public enum LobbyType
    {
        Private = 0,
        FriendsOnly = 1,
        Public = 2,
        Invisible = 3,
    }

    public enum LobbyDistanceFilter
    {
        Close = 0,
        Default = 1,
        Far = 2,
        Worldwide = 3,
    }

    [Flags]
    public enum ChatMemberStateChange
    {
        Entered = 1,
        Left = 2,
        Disconnected = 4,
        Kicked = 8,
        Banned = 16,
    }

    /// <summary>The first lobby id handed out: a chat id in the public universe, flagged as a lobby.</summary>
    private const ulong FirstLobbyId = 0x0186000000000001UL;

    private const int ResultOk = 1;
    private const int ResultFail = 2;

    private static readonly List<Lobby> _lobbies = new();
    private static ulong _nextLobbyId = FirstLobbyId;
    private static int? _requestedFreeSlots;

    /// <summary>long connect (a Steam result code), lobby id.</summary>
    public static event Action<long, ulong> LobbyCreated;

    /// <summary>lobby id, permissions, locked, response.</summary>
    public static event Action<ulong, long, bool, ChatRoomEnterResponse> LobbyJoined;

    public static event Action<Godot.Collections.Array> LobbyMatchList;

    /// <summary>success (1 or 0), lobby id, member id (the lobby's own id when the lobby's data changed).</summary>
    public static event Action<uint, ulong, ulong> LobbyDataUpdate;

    /// <summary>lobby id, changed user, user making the change, ChatMemberStateChange. Only the local user is online, so no other member enters or leaves and nothing raises it.</summary>
    public static event Action<ulong, long, long, long> LobbyChatUpdate;

    private partial class Lobby
    {
        public ulong Id;
        public ulong Owner;
        public LobbyType Type;
        public int MemberLimit;
        public readonly List<ulong> Members = new();
        public readonly Dictionary<string, string> Data = new();
    }

    private static Lobby FindLobby(ulong lobbyId) => _lobbies.Find(lobby => lobby.Id == lobbyId);

    private static Lobby LobbyOfLocalUser() => _lobbies.Find(lobby => lobby.Members.Contains(LocalSteamId));

    private static Lobby LobbyOwnedByLocalUser(ulong lobbyId)
    {
        var lobby = FindLobby(lobbyId);
        return _isInitialized && lobby != null && lobby.Owner == LocalSteamId ? lobby : null;
    }

    /// <summary>Creates a lobby owned by the local user, who enters it: LobbyCreated, then LobbyJoined.</summary>
    public static void CreateLobby(LobbyType lobbyType, int maxMembers)
    {
        if (!_isInitialized)
        {
            QueueCallback(() => LobbyCreated?.Invoke(ResultFail, 0));
            return;
        }

        var lobby = new Lobby { Id = _nextLobbyId++, Owner = LocalSteamId, Type = lobbyType, MemberLimit = maxMembers };
        lobby.Members.Add(LocalSteamId);
        _lobbies.Add(lobby);
        QueueCallback(() => LobbyCreated?.Invoke(ResultOk, lobby.Id));
        QueueCallback(() => LobbyJoined?.Invoke(lobby.Id, 0, false, ChatRoomEnterResponse.Success));
    }

    public static void JoinLobby(ulong lobbyId)
    {
        var lobby = FindLobby(lobbyId);
        var response = ChatRoomEnterResponse.Success;
        if (!_isInitialized)
        {
            response = ChatRoomEnterResponse.Error;
        }
        else if (lobby == null)
        {
            response = ChatRoomEnterResponse.DoesntExist;
        }
        else if (!lobby.Members.Contains(LocalSteamId))
        {
            if (lobby.Members.Count >= lobby.MemberLimit)
            {
                response = ChatRoomEnterResponse.Full;
            }
            else
            {
                lobby.Members.Add(LocalSteamId);
            }
        }

        QueueCallback(() => LobbyJoined?.Invoke(lobbyId, 0, false, response));
    }

    /// <summary>Leaving passes ownership to the next member; the last member to leave ends the lobby.</summary>
    public static void LeaveLobby(ulong lobbyId)
    {
        var lobby = FindLobby(lobbyId);
        if (lobby == null || !lobby.Members.Remove(LocalSteamId))
        {
            return;
        }

        if (lobby.Members.Count == 0)
        {
            _lobbies.Remove(lobby);
        }
        else if (lobby.Owner == LocalSteamId)
        {
            lobby.Owner = lobby.Members[0];
        }
    }

    public static void AddRequestLobbyListDistanceFilter(LobbyDistanceFilter distanceFilter)
    {
        // Every lobby is in this process, so every distance filter lets them all through.
    }

    public static void AddRequestLobbyListFilterSlotsAvailable(int slotsAvailable)
    {
        _requestedFreeSlots = slotsAvailable;
    }

    /// <summary>Answers with LobbyMatchList: the public lobbies that pass the filters added since the last request.</summary>
    public static void RequestLobbyList()
    {
        var freeSlots = _requestedFreeSlots;
        _requestedFreeSlots = null;
        var ids = _lobbies
            .Where(lobby => _isInitialized && lobby.Type == LobbyType.Public)
            .Where(lobby => freeSlots == null || lobby.MemberLimit - lobby.Members.Count >= freeSlots)
            .Select(lobby => lobby.Id)
            .ToList();
        QueueCallback(() =>
        {
            var lobbies = new Godot.Collections.Array();
            foreach (var id in ids)
            {
                lobbies.Add(id);
            }

            LobbyMatchList?.Invoke(lobbies);
        });
    }

    /// <summary>Asks for a lobby's data; LobbyDataUpdate answers, with success 0 if the lobby does not exist.</summary>
    public static bool RequestLobbyData(ulong lobbyId)
    {
        if (!_isInitialized || lobbyId == 0)
        {
            return false;
        }

        var success = FindLobby(lobbyId) != null ? 1u : 0u;
        QueueCallback(() => LobbyDataUpdate?.Invoke(success, lobbyId, lobbyId));
        return true;
    }

    public static string GetLobbyData(ulong lobbyId, string key)
    {
        var lobby = FindLobby(lobbyId);
        return lobby != null && lobby.Data.TryGetValue(key, out var value) ? value : "";
    }

    /// <summary>Only the owner writes lobby data; the members hear of it through LobbyDataUpdate.</summary>
    public static bool SetLobbyData(ulong lobbyId, string key, string value)
    {
        var lobby = LobbyOwnedByLocalUser(lobbyId);
        if (lobby == null || string.IsNullOrEmpty(key))
        {
            return false;
        }

        lobby.Data[key] = value;
        QueueCallback(() => LobbyDataUpdate?.Invoke(1, lobbyId, lobbyId));
        return true;
    }

    public static bool SetLobbyType(ulong lobbyId, LobbyType lobbyType)
    {
        var lobby = LobbyOwnedByLocalUser(lobbyId);
        if (lobby == null)
        {
            return false;
        }

        lobby.Type = lobbyType;
        return true;
    }

    public static bool SetLobbyMemberLimit(ulong lobbyId, int maxMembers)
    {
        var lobby = LobbyOwnedByLocalUser(lobbyId);
        if (lobby == null || maxMembers < lobby.Members.Count)
        {
            return false;
        }

        lobby.MemberLimit = maxMembers;
        return true;
    }

    public static ulong GetLobbyOwner(ulong lobbyId) => FindLobby(lobbyId)?.Owner ?? 0;

    public static int GetNumLobbyMembers(ulong lobbyId) => FindLobby(lobbyId)?.Members.Count ?? 0;

    public static ulong GetLobbyMemberByIndex(ulong lobbyId, int index)
    {
        var members = FindLobby(lobbyId)?.Members;
        return members != null && index >= 0 && index < members.Count ? members[index] : 0;
    }
}
