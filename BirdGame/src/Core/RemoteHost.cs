using System;
using System.Collections.Generic;
using Godot;

namespace BirdGame.Core;

/// <summary>
/// What the rest of the game may ask of the session: leave, kick, message, or run something on
/// every peer. Each request is raised as an event that the World node carries out over the
/// network; with no World listening, a request does nothing.
/// </summary>
public class RemoteHost
{
    public event Action<LeaveReason>? LeaveRequested;
    public event Action<ulong>? KickRequestedById;
    public event Action<string>? KickRequestedByName;
    public event Action<string>? SendMessageRequested;
    public event Action<Node, string, Variant[]>? SendBufferedCommandRequested;
    public event Action<List<string>>? ArbitraryActionRequested;

    /// <summary>
    /// Whether anyone may find and join the lobby, not only friends.
    /// </summary>
    public bool IsLobbyPublic { get; set; }

    public void Leave(LeaveReason reason = LeaveReason.PlayerChoseToLeave)
    {
        LeaveRequested?.Invoke(reason);
    }

    public void KickPlayerById(ulong steamId)
    {
        KickRequestedById?.Invoke(steamId);
    }

    /// <summary>
    /// Kicks the first player whose name starts with the query, ignoring case.
    /// </summary>
    public void KickPlayerByName(string playerNameQuery)
    {
        KickRequestedByName?.Invoke(playerNameQuery.ToLowerInvariant());
    }

    public void SendMessage(string message)
    {
        SendMessageRequested?.Invoke(message);
    }

    /// <summary>
    /// A small named action with string arguments, carried out locally by the World (e.g. "poop",
    /// "thirdperson").
    /// </summary>
    public void DoArbitraryAction(List<string> items)
    {
        ArbitraryActionRequested?.Invoke(items);
    }
}
