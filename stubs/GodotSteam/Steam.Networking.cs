// Stand-in for the GodotSteam bindings: P2P packets and ping locations. Only the local user is online, so only packets sent to it arrive.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace GodotSteam;

public partial class Steam
{
    public enum P2PSend
    {
        Unreliable = 0,
        UnreliableNoDelay = 1,
        Reliable = 2,
        ReliableWithBuffering = 3,
    }

    public enum P2PSessionError
    {
        None = 0,
        NoRightsToApp = 2,
        DestinationNotLoggedIn = 3,
        Timeout = 4,
    }

    /// <summary>This machine's ping location, as a Steam location string gives it: data centre code = ping in ms.</summary>
    private const string LocalPingLocation = "local=0";

    private static readonly List<Packet> _packets = new();
    private static readonly HashSet<ulong> _sessions = new();
    private static readonly HashSet<ulong> _failedSessions = new();

    /// <summary>steam id of a user who sent the first packet of a new session.</summary>
    public static event Action<ulong> P2PSessionRequest;

    /// <summary>steam id of the user a session failed with, and a P2PSessionError.</summary>
    public static event Action<ulong, long> P2PSessionConnectFail;

    private readonly record struct Packet(ulong Sender, long Channel, byte[] Data);

    /// <summary>Sends a packet: one to the local user waits for ReadP2PPacket; one to anyone else fails, as nobody else is online.</summary>
    public static bool SendP2PPacket(ulong steamId, byte[] data, P2PSend sendType, long channel = 0)
    {
        if (!_isInitialized || steamId == 0)
        {
            return false;
        }

        if (steamId != LocalSteamId)
        {
            if (_failedSessions.Add(steamId))
            {
                QueueCallback(() => P2PSessionConnectFail?.Invoke(steamId, (long)P2PSessionError.DestinationNotLoggedIn));
            }

            return true;
        }

        if (_sessions.Add(LocalSteamId))
        {
            QueueCallback(() => P2PSessionRequest?.Invoke(LocalSteamId));
        }

        _packets.Add(new Packet(LocalSteamId, channel, data.ToArray()));
        return true;
    }

    /// <summary>The size of the next packet waiting on the channel, or 0.</summary>
    public static uint GetAvailableP2PPacketSize(long channel = 0)
    {
        var index = _packets.FindIndex(packet => packet.Channel == channel);
        return index < 0 ? 0 : (uint)_packets[index].Data.Length;
    }

    /// <summary>Takes the next packet waiting on the channel: "data" (at most packetSize bytes) and "remote_steam_id"; empty if none.</summary>
    public static Godot.Collections.Dictionary ReadP2PPacket(long packetSize, long channel = 0)
    {
        var result = new Godot.Collections.Dictionary();
        var index = _packets.FindIndex(packet => packet.Channel == channel);
        if (index < 0)
        {
            return result;
        }

        var packet = _packets[index];
        _packets.RemoveAt(index);
        result["data"] = packet.Data.Take((int)Math.Min(packetSize, packet.Data.Length)).ToArray();
        result["remote_steam_id"] = packet.Sender;
        return result;
    }

    /// <summary>Accepts the session a user asked for with their first packet; false if there is none.</summary>
    public static bool AcceptP2PSessionWithUser(ulong steamId) => _isInitialized && _sessions.Contains(steamId);

    /// <summary>Ends the session with a user, dropping their waiting packets.</summary>
    public static bool CloseP2PSessionWithUser(ulong steamId)
    {
        _failedSessions.Remove(steamId);
        _packets.RemoveAll(packet => packet.Sender == steamId);
        return _sessions.Remove(steamId);
    }

    public static Godot.Collections.Dictionary GetLocalPingLocation()
    {
        return new Godot.Collections.Dictionary
        {
            ["location"] = Encoding.UTF8.GetBytes(LocalPingLocation),
            ["age"] = 0f,
        };
    }

    public static string ConvertPingLocationToString(byte[] location) => Encoding.UTF8.GetString(location);

    /// <summary>Parses a location string ("code=ping" entries, comma separated); "success" is false for anything else.</summary>
    public static Godot.Collections.Dictionary ParsePingLocationString(string location)
    {
        var isValid = !string.IsNullOrEmpty(location) && location.Split(',').All(IsPingLocationEntry);
        return new Godot.Collections.Dictionary
        {
            ["success"] = isValid,
            ["ping_location"] = isValid ? Encoding.UTF8.GetBytes(location) : Array.Empty<byte>(),
        };
    }

    private static bool IsPingLocationEntry(string entry)
    {
        var parts = entry.Split('=');
        return parts.Length == 2 && parts[0].Length > 0 && int.TryParse(parts[1].Split('+', '/')[0], out _);
    }

    /// <summary>
    /// Estimates the round trip in ms from this machine to a location: the sum of both sides' pings to the
    /// nearest data centre they share, or -1 if the location does not parse or they share none.
    /// </summary>
    public static int EstimatePingTimeFromLocalHost(byte[] location)
    {
        var remote = PingsByDataCentre(Encoding.UTF8.GetString(location));
        var local = PingsByDataCentre(LocalPingLocation);
        var shared = local.Keys.Intersect(remote.Keys).Select(code => local[code] + remote[code]).ToList();
        return shared.Count == 0 ? -1 : shared.Min();
    }

    private static Dictionary<string, int> PingsByDataCentre(string location)
    {
        var pings = new Dictionary<string, int>();
        foreach (var entry in location.Split(','))
        {
            if (IsPingLocationEntry(entry))
            {
                var parts = entry.Split('=');
                pings[parts[0]] = int.Parse(parts[1].Split('+', '/')[0]);
            }
        }

        return pings;
    }
}
