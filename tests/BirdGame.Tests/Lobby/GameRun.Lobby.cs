using System.Reflection;
using BirdGame.Core;
using GodotSteam;
using Newtonsoft.Json;
using WelteVikCore.Telemetry;
using WelteVikGodot.Core;

namespace BirdGame.Tests;

/// <summary>Steps for lobbies: a second player in the same process, and both runs pumped together.</summary>
public sealed partial class GameRun
{
    private GameRun(string userDirectory, bool isLaunchedAgain)
    {
        UserDirectory = userDirectory;
        UseMyUserDirectory();
        Core = new GameCore { Name = "GameCore" };
        Tree.Root.AddChild(Core);
        Step();
    }

    /// <summary>The game started again on an earlier run's user folder.</summary>
    public static GameRun LaunchAgain(string userDirectory) => new(userDirectory, true);

    /// <summary>The user folder that this run's files go to while another run shares the process.</summary>
    public void UseMyUserDirectory() => System.Environment.SetEnvironmentVariable("BIRDGAME_USER_DIR", UserDirectory);

    /// <summary>
    /// A second player starts the game and joins this run's Steam lobby, and both play until the host has spawned
    /// them. Files keep going to this run's user folder.
    /// </summary>
    public GameRun JoinAsSecondPlayer(string? settingsJson = null)
    {
        var joiner = new GameRun(settingsJson);
        UseMyUserDirectory();
        joiner.JoinedLobby(State.CurrentSteamLobbyId!.Value);
        if (!StepUntil(joiner, () => State.WorldState.PlayerList.GetPlayerById(joiner.State.WorldState?.LocalPlayerState.PlayerId ?? 0) != null))
        {
            throw new InvalidOperationException("the second player did not join");
        }

        return joiner;
    }

    /// <summary>
    /// Steam tells the game it has joined a lobby. The stand-in's one signed-in user owns the lobbies, so it tells
    /// every game it is the host; this tells this run's GameCore what Steam tells a second user: joined, not host.
    /// </summary>
    public void JoinedLobby(ulong lobbyId)
    {
        typeof(GameCore).GetMethod("OnJoinedLobby", BindingFlags.NonPublic | BindingFlags.Instance)!
            .Invoke(Core, [Steam.GetLobbyOwner(lobbyId), false, lobbyId]);
    }

    /// <summary>Pumps this run and the other a frame each in turn until the condition holds.</summary>
    public bool StepUntil(GameRun other, Func<bool> condition, int maxFrames = 600)
    {
        for (var i = 0; i < maxFrames && !condition(); i++)
        {
            Step();
            other.Step();
        }

        return condition();
    }

    /// <summary>What the game prints while the action runs.</summary>
    public static List<string> Printed(Action action)
    {
        var printed = new List<string>();
        LocalClient.OnMessage += printed.Add;
        try
        {
            action();
        }
        finally
        {
            LocalClient.OnMessage -= printed.Add;
        }

        return printed;
    }

    /// <summary>The event types of the telemetry rows sent so far, in order, from the game's log of sent telemetry.</summary>
    public List<string> SentTelemetry()
    {
        var log = Path.Combine(UserDirectory, "SentTelemetry");
        return File.Exists(log)
            ? File.ReadLines(log).Select(line => JsonConvert.DeserializeObject<TelemetryRowUpload>(line)!.EventTypeId).ToList()
            : [];
    }
}
