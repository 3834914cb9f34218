// Stand-in for GodotSteam's SteamMultiplayerPeer (a GDExtension class): Godot's high-level multiplayer over Steam, here over the in-process link.
using Godot;

namespace GodotSteam;

/// <summary>
/// The host listens under the key "steam:&lt;its steam id&gt;" and clients connect to the host's steam id, so a host
/// and its clients within one process reach each other. The game makes it through ClassDB and calls it by name.
/// </summary>
public partial class SteamMultiplayerPeer : MultiplayerPeer
{
    /// <summary>The in-process link always relays between clients through the server, so there is nothing to set.</summary>
    public void SetServerRelay(bool serverRelay)
    {
    }

    public Error CreateHost(int virtualPort)
    {
        var steamId = Steam.GetSteamID();
        if (steamId == 0)
        {
            return Error.CantCreate;
        }

        return ListenOn(LinkKey(steamId)) == Error.Ok ? Error.Ok : Error.CantCreate;
    }

    public Error CreateClient(ulong hostSteamId, int virtualPort)
    {
        if (Steam.GetSteamID() == 0 || hostSteamId == 0)
        {
            return Error.CantConnect;
        }

        return ConnectTo(LinkKey(hostSteamId)) == Error.Ok ? Error.Ok : Error.CantConnect;
    }

    /// <summary>The Steam user behind a connected peer: everyone linked in this process is the one signed-in user.</summary>
    public ulong GetSteamIdForPeerId(int peerId) =>
        GetConnectionStatus() == ConnectionStatus.Connected ? Steam.GetSteamID() : 0;

    private static string LinkKey(ulong steamId) => $"steam:{steamId}";
}
