/*
 * Wraps the Steamworks calls the game uses behind one shared instance: initialization, lobby
 * creation, search and joining, P2P packets, voice capture and decompression, lobby codes, locale
 * and DLC checks. InitSteam must succeed first, because it sets IsInitialized and subscribes to
 * Steam signals; until then many members return a default value or do nothing. Steam signals are
 * turned into C# events such as CreatedLobby, JoinedLobby, JoinLobbyFailed, LobbyDataUpdated and
 * LobbyChatUpdate. A lobby flow is therefore a start call here, answered later by one of those
 * events. Lobby search results and the DLC override list are kept in fields and reused across
 * calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BirdGameData.Core;
using BirdGameData.Serialization;
using Godot;
using GodotSteam;
using WelteVik.Generated;
using WelteVikCore.Core;
using WelteVikGodot.Core;
using LocalClient = WelteVikGodot.Core.LocalClient;

namespace BirdGame.Core;

/// <summary>
/// Process-wide singleton: the constructor is private, so every caller goes through Instance and
/// shares the same lobby-list cache and event subscriptions.
/// </summary>
public class SteamWrapper
{
    public static readonly SteamWrapper Instance = new();

    private SteamWrapper()
    {
    }

    /// <summary>
    /// Holds the failing SteamInitEx result only when initialization reported a status other than
    /// Ok; it stays at its default otherwise.
    /// </summary>
    public SteamInitExResult SteamworksFailStatus { get; private set; }

    /// <summary>
    /// False from StartRequestLobbies until OnLobbyListResponse runs, so callers can poll it before
    /// reading GetRequestedLobbies.
    /// </summary>
    public bool HasLobbiesResponse { get; private set; }
    /// <summary>
    /// Channel used for heartbeat and ping messages sent by SendSimpleMessage, kept apart from the
    /// channels passed to SendP2PPacket.
    /// </summary>
    public const long HeartbeatChannel = -1;

    /// <summary>
    /// 26 letters plus the digits 1 to 9, so lobby codes are written in base 35 with no zero digit
    /// character.
    /// </summary>
    private const string LobbyCodeVocabulary = "ABCDEFGHIJKLMNOPQRSTUVWXYZ123456789";

    public bool IsInitialized { get; private set; }

    public static bool HasHandledInitialLaunch { get; set; } = false;

    /// <summary>
    /// Raised with the remote Steam id when Steam reports an incoming P2P session request; this
    /// class does not accept the session itself, so subscribers decide what to do.
    /// </summary>
    public event Action<ulong>? IncomingP2PSessionRequested;

    /// <summary>
    /// Host and client peers share this setup: the Steam peer class is created by name through
    /// ClassDB, and relay use is switched on before create_host or create_client is called.
    /// </summary>
    private MultiplayerPeer CreatePeer()
    {
        LocalClient.Print("PEER: Creating Steam Multiplayer Peer");
        var peer = ClassDB.Instantiate(new StringName("SteamMultiplayerPeer")).As<MultiplayerPeer>();
        LocalClient.Print("PEER: Setting Peer Relay");
        peer.Call(new StringName("set_server_relay"), true);
        return peer;
    }

    /// <summary>
    /// Returns null and passes the Godot error out when create_host fails, so the caller can report
    /// why hosting did not start.
    /// </summary>
    public MultiplayerPeer? CreatePeerAsHost(out Error error)
    {
        var peer = CreatePeer();
        LocalClient.Print("PEER: Creating Host");
        // The virtual port passed to create_host is the one create_client uses.
        error = peer.Call(new StringName("create_host"), GameConstants.SteamVirtualPort).As<Error>();
        if (error != Error.Ok)
        {
            LocalClient.Print($"Failed to create steam peer as host, error: {error}");
            return null;
        }

        return peer;
    }

    /// <summary>
    /// Connects to the lobby owner's Steam id on the same virtual port the host listens on; failure
    /// is logged and yields null.
    /// </summary>
    public MultiplayerPeer? CreatePeerAsClient(ulong ownerSteamId)
    {
        var peer = CreatePeer();
        LocalClient.Print("PEER: Creating Client");
        var error = peer.Call(new StringName("create_client"), ownerSteamId, GameConstants.SteamVirtualPort).As<Error>();
        if (error != Error.Ok)
        {
            LocalClient.Print($"Failed to connect to steam id: {ownerSteamId} - {error}");
            return null;
        }

        return peer;
    }


    /// <summary>
    /// Runs at most once successfully. On an early return, whether from a relaunch or a failed
    /// init, IsInitialized stays false and no Steam signals are subscribed.
    /// </summary>
    public void InitSteam()
    {
        if (IsInitialized)
        {
            return;
        }

        uint appId = GameConstants.SteamAppId;
        // When this returns true Steam is relaunching the game, so the method stops without
        // initializing.
        if (Steam.RestartAppIfNecessary(appId))
        {
            LocalClient.Error("App not launched through steam, relaunching");
            return;
        }

        var initResult = Steam.SteamInitEx(appId, false);

        if (initResult.Status != SteamInitExResult.SteamInitExStatus.Ok)
        {
            SteamworksFailStatus = initResult;
            LocalClient.Error($"Steamworks failed to init: {initResult.Status} - {initResult.Verbal}");
            return;
        }

        // Relay network access is set up here, before any peer is created with relay enabled.
        Steam.InitRelayNetworkAccess();

        // A text filtering failure is only logged; Steam still counts as initialized.
        if (Steam.InitFilterText())
        {
            LocalClient.Print("Steamworks Text Filtering enabled");
        }
        else
        {
            LocalClient.Error("Steamworks Text Filtering failed to init!!");
        }

        // The flag is set before the greeting so that GetPersonaName and GetSteamId return real
        // Steam values instead of their fallbacks.
        IsInitialized = true;
        LocalClient.Print("Steam initialized!");
        LocalClient.Print($"Hello {GetPersonaName()} ({GetSteamId()})");

        // Signal handlers are attached only after a successful init, and the IsInitialized guard
        // keeps them from being attached twice.
        Steam.OverlayToggled += OnOverlayToggled;
        Steam.LobbyJoined += OnLobbyJoined;
        Steam.LobbyCreated += OnLobbyCreated;
        Steam.P2PSessionRequest += OnIncomingSessionRequest;
        Steam.P2PSessionConnectFail += OnOutgoingSessionConnectFail;
        Steam.LobbyMatchList += OnLobbyListResponse;
        Steam.LobbyDataUpdate += OnLobbyDataUpdate;
        Steam.LobbyChatUpdate += OnLobbyChatUpdate;
    }

    /// <summary>
    /// Filled by OnLobbyListResponse and cleared by StartRequestLobbies; GetRequestedLobbies
    /// returns this same list object.
    /// </summary>
    private readonly List<ulong> _mostRecentLobbyResponse = [];

    private void OnLobbyListResponse(Godot.Collections.Array lobbies)
    {
        // Appends rather than replaces, so the list is emptied only when a new request starts.
        _mostRecentLobbyResponse.AddRange(lobbies.Select(a => a.AsUInt64()));
        HasLobbiesResponse = true;
    }


    /// <summary>
    /// The filters are added before RequestLobbyList so that they apply to this request: lobbies
    /// from any distance, with a free-slot filter of 0. The cache and flag are reset first so stale
    /// results are not read as the new answer.
    /// </summary>
    public void StartRequestLobbies()
    {
        Steam.AddRequestLobbyListDistanceFilter(Steam.LobbyDistanceFilter.Worldwide);
        Steam.AddRequestLobbyListFilterSlotsAvailable(0);
        _mostRecentLobbyResponse.Clear();
        HasLobbiesResponse = false;
        Steam.RequestLobbyList();
    }

    public IEnumerable<ulong> GetRequestedLobbies() => _mostRecentLobbyResponse;


    private void OnOutgoingSessionConnectFail(ulong steamIdRemote, long sessionError)
    {
        // Steam delivers the error as a long; casting it to the enum makes the log show its name.
        Steam.P2PSessionError error = (Steam.P2PSessionError)sessionError;
        LocalClient.Error(
            $"Tried to send P2P packets to {steamIdRemote} (aka: {GetFriendPersonaName(steamIdRemote)}). Failed due to: Error = {error}");
    }


    private void OnIncomingSessionRequest(ulong steamIdRemote)
    {
        IncomingP2PSessionRequested?.Invoke(steamIdRemote);
    }


    private void OnLobbyDataUpdate(uint success, ulong lobbyId, ulong memberId)
    {
        LobbyDataUpdated?.Invoke(lobbyId);
    }

    public event Action<ulong>? LobbyDataUpdated;

    /// <summary>
    /// Steam passes user ids and the state as signed longs; they are cast to ulong ids and the
    /// member-state enum before the event is raised.
    /// </summary>
    private void OnLobbyChatUpdate(ulong lobbyId, long changedUserId, long userMakingChangeId, long chatState)
    {
        LobbyChatUpdate?.Invoke(lobbyId, (ulong)changedUserId, (ulong)userMakingChangeId,
            (Steam.ChatMemberStateChange)chatState);
    }

    public event Action<ulong, ulong, ulong, Steam.ChatMemberStateChange>? LobbyChatUpdate;

    private void OnOverlayToggled(bool active, bool userInitiated, uint appId)
    {
        if (active)
        {
            LocalClient.Print("Overlay active!");
        }
        else
        {
            LocalClient.Print("Overlay inactive!");
        }
    }

    /// <summary>
    /// Only starts the join; the outcome arrives through OnLobbyJoined as JoinedLobby or
    /// JoinLobbyFailed.
    /// </summary>
    public void StartJoinLobby(ulong lobbyId)
    {
        LocalClient.Print($"Joining lobby with id: {lobbyId}");
        Steam.JoinLobby(lobbyId);
    }

    public void CreateLobby(LobbyMode lobbyMode)
    {
        // Private and Offline both map to a private Steam lobby, while FriendsCanJoin and
        // AnyoneCanSearch both map to a public one. Any other value throws.
        var steamLobbyMode = lobbyMode switch
        {
            LobbyMode.Private or LobbyMode.Offline => Steam.LobbyType.Private,
            LobbyMode.FriendsCanJoin => Steam.LobbyType.Public,
            LobbyMode.AnyoneCanSearch => Steam.LobbyType.Public,
            _ => throw new ArgumentOutOfRangeException(nameof(lobbyMode), lobbyMode, null)
        };

        Steam.CreateLobby(steamLobbyMode, GameConstants.MaxPlayersInLobby);
    }

    /// <summary>
    /// Any response other than Success raises JoinLobbyFailed and stops. On success the owner is
    /// read from Steam and the join is completed.
    /// </summary>
    private void OnLobbyJoined(ulong lobbyId, long permissions, bool locked, ChatRoomEnterResponse response)
    {
        LocalClient.Print($"Lobby joined: {lobbyId}, Locked={locked}, {response}");
        if (response != ChatRoomEnterResponse.Success)
        {
            JoinLobbyFailed?.Invoke(response);
            return;
        }

        FinishJoinLobby(lobbyId, Steam.GetLobbyOwner(lobbyId));
    }

    public event Action<ChatRoomEnterResponse>? JoinLobbyFailed;

    /// <summary>
    /// The host is whoever owns the lobby. For example, if our id equals ownerSteamId, isHost is
    /// true. A heartbeat is sent to the other members before JoinedLobby is raised.
    /// </summary>
    public void FinishJoinLobby(ulong lobbyId, ulong ownerSteamId)
    {
        var isHost = GetSteamId() == ownerSteamId;
        SendHeartbeatToEveryoneInLobby(lobbyId);
        JoinedLobby?.Invoke(ownerSteamId, isHost, lobbyId);
    }

    public void SendSimpleMessage(ulong steamId, HeartbeatOrPingMessage message)
    {
        // Sent unreliably with no delay on HeartbeatChannel, so a lost heartbeat or ping is not
        // resent.
        Steam.SendP2PPacket(steamId, message.ToBytes(), Steam.P2PSend.UnreliableNoDelay, HeartbeatChannel);
    }

    public void SendSimpleMessageToEveryoneInLobby(ulong lobbyId, HeartbeatOrPingMessage message)
    {
        foreach (var id in GetMembersOfLobby(lobbyId))
        {
            // Skips our own id so no message is sent to ourselves.
            if (id == GetSteamId()) continue;
            SendSimpleMessage(id, message);
        }
    }

    public void SendHeartbeatToEveryoneInLobby(ulong lobbyId)
    {
        SendSimpleMessageToEveryoneInLobby(lobbyId, new HeartbeatOrPingMessage
        {
            SentTime = TimeUtilities.TimeNowMilliseconds(),
            MessageType = SimpleNetworkMessageType.Heartbeat
        });
    }

    /// <summary>
    /// Reads at most one packet per call from the given channel. It returns null when Steam is not
    /// initialized, when no packet is waiting or when the read returns an empty dictionary, so
    /// callers loop until null to drain the queue.
    /// </summary>
    public ReadPacketsResponse? ReadAvailablePackets(long channel)
    {
        if (!IsInitialized) return null;

        var size = Steam.GetAvailableP2PPacketSize(channel);
        if (size > 0)
        {
            // The size reported by GetAvailableP2PPacketSize is used as the read size and is
            // returned as PacketSize.
            var read = Steam.ReadP2PPacket(size, channel);
            if (read.Count > 0)
            {
                return new ReadPacketsResponse
                {
                    Data = read["data"].AsByteArray(),
                    SteamIdOfSender = read["remote_steam_id"].AsUInt64(),
                    PacketSize = size
                };
            }
        }

        return null;
    }

    /// <summary>
    /// Both Host/Client joined a lobby 
    /// Data:
    ///  - OwnerSteamId
    ///  - IsHost
    ///  - LobbyId
    /// </summary>
    public event Action<ulong, bool, ulong>? JoinedLobby;

    public event Action<SteamLobbySnapshot>? CreatedLobby;

    /// <summary>
    /// The snapshot is built from the new lobby id as host data and handed to CreatedLobby
    /// subscribers.
    /// </summary>
    private void OnLobbyCreated(long connect, ulong lobbyId)
    {
        LocalClient.Print($"Lobby created {connect} {lobbyId}");
        var lobby = SteamLobbySnapshot.CreateHostLobbyData(lobbyId);
        CreatedLobby?.Invoke(lobby);
    }

    /// <summary>
    /// Builds a remote-lobby snapshot for any lobby id; returns null with an error log when Steam
    /// is not initialized.
    /// </summary>
    public SteamLobbySnapshot? GetLobbySnapshot(ulong lobbyId)
    {
        if (!IsInitialized)
        {
            LocalClient.Error("Steam is not initialized, returning null lobby");
            return null;
        }

        return SteamLobbySnapshot.CreateRemoteLobbyData(lobbyId);
    }

    /// <summary>
    /// Turns a ping location string back into bytes, returning an empty array when Steam reports
    /// that parsing failed.
    /// </summary>
    public byte[] LobbyLocationBytes(string lobbyLocationString)
    {
        var res = Steam.ParsePingLocationString(lobbyLocationString);
        if (!res["success"].AsBool()) return [];
        return res["ping_location"].AsByteArray();
    }

    /// <summary>
    /// Only asks Steam to refresh the lobby's data; the refreshed values arrive later through
    /// LobbyDataUpdated.
    /// </summary>
    public void PollLobbyData(ulong lobbyId)
    {
        if (!IsInitialized)
        {
            return;
        }

        if (!Steam.RequestLobbyData(lobbyId))
        {
            LocalClient.Error($"Failed to request lobby data for {lobbyId}");
        }
    }

    public void HostSetLobbyDataEntry(ulong lobbyId, string key, string value)
    {
        if (!Steam.SetLobbyData(lobbyId, key, value))
        {
            LocalClient.Error("Failed to write lobby data: " + key + " " + value);
        }
    }

    /// <summary>
    /// Returns the lobby a friend is in only if they are playing this game's app id and report a
    /// lobby id that parses to a non-zero ulong; otherwise it returns null.
    /// </summary>
    public ulong? GetFriendLobbyId(ulong friendSteamId)
    {
        var gamePlayed = Steam.GetFriendGamePlayed(friendSteamId);
        if (gamePlayed.Count == 0) return null;
        if (gamePlayed["id"].AsUInt64() != GameConstants.SteamAppId) return null;
        var hasLobbyId = ulong.TryParse(gamePlayed["lobby"].AsString(), out ulong lobby);
        if (!hasLobbyId) return null;
        if (lobby == 0) return null;
        return lobby;
    }

    public void OpenLobbyInviteModal(ulong lobbyId)
    {
        Steam.ActivateGameOverlayInviteDialog(lobbyId);
    }

    /// <summary>
    /// Lazy iterator: the member count is read from Steam again on each step, and nothing is
    /// queried until the result is enumerated.
    /// </summary>
    public IEnumerable<ulong> GetMembersOfLobby(ulong lobbyId)
    {
        for (var lobbyMember = 0; lobbyMember < Steam.GetNumLobbyMembers(lobbyId); lobbyMember++)
        {
            yield return Steam.GetLobbyMemberByIndex(lobbyId, lobbyMember);
        }
    }

    public void SendP2PPacket(ulong destinationSteamId, byte[] buffer, Steam.P2PSend sendType, int channel = 0)
    {
        // Sends to our own id are dropped. Before init GetSteamId is 0, so only a destination of 0
        // would be skipped.
        if (destinationSteamId == GetSteamId()) return;
        Steam.SendP2PPacket(destinationSteamId, buffer, sendType, channel);
    }

    /// <summary>
    /// P2P sessions with every other member are closed first, while the member list is still read
    /// from this lobby, and the lobby is left after that.
    /// </summary>
    public void LeaveLobby(ulong lobbyId)
    {
        foreach (var id in GetMembersOfLobby(lobbyId))
        {
            if (id == GetSteamId()) continue;
            Steam.CloseP2PSessionWithUser(id);
        }

        Steam.LeaveLobby(lobbyId);
    }

    /// <summary>
    /// Returns the whole captured buffer, not just the first written bytes, or null when nothing
    /// was written. Results other than Ok, NoData and BufferTooSmall are logged but do not stop a
    /// non-empty buffer from being returned.
    /// </summary>
    public byte[]? GetVoice(bool shouldLog)
    {
        if (!IsInitialized) return null;
        var voice = Steam.GetVoice();
        if (voice.Count == 0)
        {
            if (shouldLog)
            {
                LocalClient.Error("VOIP: AvailableVoice dictionary is empty");
            }

            return null;
        }

        var buffer = voice["buffer"].As<byte[]>();
        var written = voice["written"].AsUInt32();

        if (shouldLog)
        {
            LocalClient.Print($"VOIP: Buffer is {buffer.Length} bytes long, using {written} bytes.");
        }

        var result = voice["result"].As<Steam.VoiceResult>();

        if (result != Steam.VoiceResult.Ok && result != Steam.VoiceResult.NoData &&
            result != Steam.VoiceResult.BufferTooSmall)
        {
            LocalClient.Print($"VOIP: could not obtain voice due to: {result}");
        }

        if (written == 0 || buffer.Length == 0) return null;
        return buffer;
    }

    public void StopVoiceRecording()
    {
        if (!IsInitialized) return;
        LocalClient.Print("STEAM: Stopping voice recording");
        Steam.StopVoiceRecording();
    }

    public void StartVoiceRecording()
    {
        if (!IsInitialized) return;
        LocalClient.Print("STEAM: Starting voice recording");
        Steam.StartVoiceRecording();
    }

    /// <summary>
    /// Returns 0 before init. Comparisons such as the host check and self-skips then compare
    /// against 0.
    /// </summary>
    public ulong GetSteamId()
    {
        if (!IsInitialized) return 0;
        return Steam.GetSteamID();
    }

    public string GetFriendPersonaName(ulong friendSteamId)
    {
        if (!IsInitialized) return "Unknown Friend";
        return Steam.GetFriendPersonaName(friendSteamId);
    }

    public string GetPersonaName()
    {
        if (!IsInitialized) return "You";
        return Steam.GetPersonaName();
    }

    public uint GetVoiceOptimalSampleRate()
    {
        // Fallback used before Steam is initialized.
        if (!IsInitialized) return 44100; //most common
        return (uint)Steam.GetVoiceOptimalSampleRate();
    }

    /// <summary>
    /// Converts the caller's image in place to RGB8 before writing. A zero return from
    /// WriteScreenshot is treated as failure and logged.
    /// </summary>
    public void SaveScreenshot(Image image)
    {
        image.Convert(Image.Format.Rgb8);
        if (Steam.WriteScreenshot(image.GetData(), image.GetWidth(), image.GetHeight()) != 0)
        {
            return;
        }

        LocalClient.Error("Failed to save screenshot");
    }

    public int? GetVoiceP2PChannel(Node node)
    {
        return node.Multiplayer.GetUniqueIdSafe();
    }

    /// <summary>
    /// Scrambles the lobby id with Hash64 and then writes it in base 35, taking the least
    /// significant digit first and filling the buffer from the end. For example, a hashed value of
    /// 36 gives remainders 1 and 1, so the code is "BB". Zero returns the first character without
    /// hashing. A ulong needs at most 13 base-35 digits, so the 32-character buffer is never
    /// exhausted.
    /// </summary>
    public string EncodeLobbyCode(ulong value)
    {
        if (string.IsNullOrEmpty(LobbyCodeVocabulary))
            throw new ArgumentException("Vocabulary cannot be null or empty.", nameof(LobbyCodeVocabulary));

        if (value == 0)
            return LobbyCodeVocabulary[0].ToString();

        value = Hashing.Hash64(value);

        Span<char> buffer = stackalloc char[32];
        var position = buffer.Length;
        var baseVal = (ulong)LobbyCodeVocabulary.Length;

        while (value > 0)
        {
            var rem = (int)(value % baseVal);
            value /= baseVal;
            buffer[--position] = LobbyCodeVocabulary[rem];
        }

        return new string(buffer[position..]);
    }

    /// <summary>
    /// Rebuilds the number by Horner's rule and applies InverseHash64 to it; "BB" gives 1 × 35 + 1
    /// = 36. Empty input or any character outside the vocabulary returns null. Because the
    /// arithmetic is checked, a code too long for a ulong throws OverflowException instead of
    /// returning null.
    /// </summary>
    public ulong? DecodeLobbyCode(string lobbyCode)
    {
        if (string.IsNullOrEmpty(lobbyCode)) return null;
        var baseVal = LobbyCodeVocabulary.Length;

        // Build lookup table for characters -> index
        var lookup = new Dictionary<char, int>(baseVal);
        for (var i = 0; i < baseVal; i++)
            lookup[LobbyCodeVocabulary[i]] = i;

        ulong value = 0;

        foreach (var c in lobbyCode)
        {
            if (!lookup.TryGetValue(c, out var digit))
            {
                LocalClient.Error($"Decode failed, Invalid character '{c}' in code.");
                return null;
            }

            checked
            {
                value = value * (ulong)baseVal + (ulong)digit;
            }
        }


        return Hashing.InverseHash64(value);
    }

    public void SetLobbyType(ulong lobby, Steam.LobbyType lobbyType)
    {
        if (Steam.SetLobbyType(lobby, lobbyType))
        {
            LocalClient.Print($"This lobby is now {lobbyType}");
        }
        else
        {
            LocalClient.Error("Failed to change lobby type");
        }
    }

    public void SetMemberLimit(ulong lobby, int limit)
    {
        if (Steam.SetLobbyMemberLimit(lobby, limit))
        {
            LocalClient.Print($"This lobby's member limit is now {limit}");
        }
        else
        {
            LocalClient.Error($"Failed to increase lobby limit");
        }
    }

    /// <summary>
    /// Returns the first available locale whose SteamName exactly equals Steam's UI language, or
    /// the table's fallback locale when none matches.
    /// </summary>
    public LocaleEnum GetDefaultLocale()
    {
        var steamUiLanguage = Steam.GetSteamUILanguage();
        LocalClient.Print("Finding best match locale for: " + steamUiLanguage);
        var loc = SerializationConstants.GetLocTable();
        foreach (var locale in loc.AvailableLocales(false))
        {
            var definitions = locale.ReadOrDefault();
            if (definitions.SteamName == steamUiLanguage)
            {
                LocalClient.Print($"Best match locale is {locale}");
                return locale;
            }
        }

        return loc.FallbackLocale;
    }

    /// <summary>
    /// Looks up the Steam DLC entry whose app id matches the definition for the given enum; returns
    /// null if Steam lists no such DLC.
    /// </summary>
    public Dlc? GetDlcInfo(DlcEnum dlcEnum)
    {
        var def = dlcEnum.ReadOrDefault();
        var dlcInfo = Steam.GetDLCData();
        foreach (var info in dlcInfo)
        {
            if (def.AppId == info.AppId)
            {
                return info;
            }
        }

        return null;
    }

    public readonly record struct ReadPacketsResponse(ulong SteamIdOfSender, byte[] Data, uint PacketSize);

    public readonly record struct UncompressedVoipResponse(byte[] UncompressedBytes, int Size)
    {
        /// <summary>
        /// Interprets the first Size bytes as 16-bit samples and scales them by 1/32768, so −32768
        /// maps to −1.0 and 32767 to just under 1.0. An odd trailing byte is ignored; for example,
        /// Size 5 gives 2 samples.
        /// </summary>
        public float[] ConvertFromPcm16ToFloat()
        {
            var samples = Size / sizeof(short);
            var floats = new float[samples];
            for (var index = 0; index < samples; index++)
            {
                var s = BitConverter.ToInt16(UncompressedBytes, index * sizeof(short));
                floats[index] = s / 32768f;
            }

            return floats;
        }
    };


    public UncompressedVoipResponse? DecompressBytes(byte[] bytes, uint sampleRate)
    {
        // The size of the output buffer requested for decompressed PCM.
        var decompressed = Steam.DecompressVoice(bytes, sampleRate, VoipPlayback.BufferSize);

        var size = decompressed["size"].AsInt32();
        var uncompressed = decompressed["uncompressed"].As<byte[]>();
        var result = decompressed["result"].As<Steam.VoiceResult>();
        // A failed decompression or a non-positive size yields null. Size is kept because only
        // that many bytes of the returned buffer hold samples.
        if (result != Steam.VoiceResult.Ok || size <= 0)
        {
            return null;
        }

        return new UncompressedVoipResponse(uncompressed, size);
    }

    public string GetLocalLobbyLocationString()
    {
        return Steam.ConvertPingLocationToString(GetLocalLobbyLocationBytes());
    }

    public byte[] GetLocalLobbyLocationBytes()
    {
        return Steam.GetLocalPingLocation()["location"].AsByteArray();
    }

    private DlcBypass? _underlyingDlcBypass = null;

    /// <summary>
    /// Loaded on first use and cached, so the override file is read at most once per instance.
    /// </summary>
    private DlcBypass DlcBypass => _underlyingDlcBypass ??= LoadDlcBypass();

    /// <summary>
    /// A missing file gives an empty list. Lines that do not parse as a number are added as 0.
    /// </summary>
    private static DlcBypass LoadDlcBypass()
    {
        var dlcManifest = new DlcBypass();
        if (File.Exists(SerializationConstants.DlcBypassTxt))
        {
            var allText = File.ReadAllText(SerializationConstants.DlcBypassTxt);
            dlcManifest = new DlcBypass();
            dlcManifest.AddValues(allText.SplitLines().Select(line =>
                ulong.TryParse(line, out var appId) ? appId : 0));
        }

        return dlcManifest;
    }

    /// <summary>
    /// True when Steam reports a subscription to the app id, or when the id appears in the locally
    /// loaded override list.
    /// </summary>
    public bool HasDlc(uint dlcAppId)
    {
        return Steam.IsSubscribedApp(dlcAppId) || DlcBypass.Check(dlcAppId);
    }
}
