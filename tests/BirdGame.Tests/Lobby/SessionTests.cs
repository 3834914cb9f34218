/*
 * Drives the host's session controls with a joiner present: banning and unbanning from the session
 * tab and the console, kicking by name prefix, refusing a banned joiner, setting a player's voice
 * volume, and the play-with-a-friend achievement. OpenSessionInfo gives the joiner's player on the
 * host a Steam id of its own and adds the session panel under the pause menu; the Cell extension
 * picks a table cell by column and row from that panel.
 */
using BirdGame.Core;
using GodotSteam;
using Xunit;

namespace BirdGame.Tests.Lobby;

public class SessionTests
{
    private const string PopupRoot = "/root/GameCore/PopupContainer/PopupRoot";
    /// <summary>
    /// The Steam id the host's copy of the joiner's player is given; the tests look for it in
    /// save.json, settings.json and the banlist output.
    /// </summary>
    private const ulong JoinerSteamId = 76561197960265730;

    [Fact]
    public void TheHostBansAPlayerFromTheSessionTabAndCanUnbanThem()
    {
        using var host = GameRun.WithConsole();
        // Consenting first lets telemetry go out, which the player_banned check below needs.
        host.Click(TelemetryTests.ConsentButtons + "Consent");
        host.HostGame();
        using var joiner = host.JoinAsSecondPlayer();
        var panel = OpenSessionInfo(host, joiner);

        // Column 4 is the ban column; row 1 is the second player's row, the joiner's.
        host.Click(panel.Cell(4, 1).Button.GetPath());
        host.Click(PopupRoot + "/BanConfirmModal/Panel/VBoxContainer/HBoxContainer/Confirm");
        Assert.True(host.StepUntil(joiner, () => !joiner.State.IsInGame()));

        Assert.Single(host.State.WorldState.PlayerList.AllPlayers());
        // The ban is stored in the host's save under the joiner's Steam id.
        Assert.Contains($"{JoinerSteamId}", File.ReadAllText(Path.Combine(host.UserDirectory, "save.json")));
        // 300 frames give the queued telemetry time to be sent.
        host.Step(300);
        Assert.Contains("player_banned", host.SentTelemetry());
        // Captures every message printed by both commands, so the banlist line can be checked.
        var printed = GameRun.Printed(() =>
        {
            host.RunCommand("banlist");
            host.RunCommand($"unban {JoinerSteamId}");
        });
        Assert.Contains($"{JoinerSteamId} [unknown]", printed);
        // A frame passes before the save is read again for the unban.
        host.Step();
        Assert.DoesNotContain($"{JoinerSteamId}", File.ReadAllText(Path.Combine(host.UserDirectory, "save.json")));
    }

    [Fact]
    public void TheConsoleKicksThePlayerWhoseNameStartsWithTheQueryInAnyCase()
    {
        using var host = GameRun.WithConsole();
        host.HostGame();
        using var joiner = host.JoinAsSecondPlayer();
        // The joiner's game announces its player's name.
        host.State.WorldState.PlayerList.GetPlayerById(joiner.State.WorldState.LocalPlayerState.PlayerId).RpcAnnounceUsername("Robin");

        // "rOB" matches "Robin" only as a case-insensitive prefix of the name.
        host.RunCommand("kick rOB");

        Assert.True(host.StepUntil(joiner, () => !joiner.State.IsInGame()));
        Assert.Single(host.State.WorldState.PlayerList.AllPlayers());
    }

    [Fact]
    public void ABannedPlayerIsRefusedWhenTheyJoin()
    {
        using var host = new GameRun();
        host.HostGame();
        // Every peer here is the stand-in's one Steam user, so that is whom the ban names.
        host.State.SerializedState.SaveFile.BannedIds.Add(Steam.GetSteamID());
        using var joiner = new GameRun();
        // Points files back at the host's folder after the joiner's creation moved
        // BIRDGAME_USER_DIR.
        host.UseMyUserDirectory();

        joiner.JoinedLobby(host.State.CurrentSteamLobbyId!.Value);

        // First the joiner gets in with a peer id above 1, then the next wait shows it is removed,
        // so refusal comes after the join.
        Assert.True(joiner.StepUntil(host, () => joiner.State.IsInGame() && joiner.State.WorldState.LocalPlayerState.PlayerId > 1));
        Assert.True(joiner.StepUntil(host, () => !joiner.State.IsInGame()));
        Assert.Single(host.State.WorldState.PlayerList.AllPlayers());
    }

    [Fact]
    public void APlayersVoiceVolumeIsSetFromTheSessionTabAndKept()
    {
        using var host = new GameRun();
        host.HostGame();
        using var joiner = host.JoinAsSecondPlayer();
        var panel = OpenSessionInfo(host, joiner);

        // Column 2 is the volume column; the slider is set directly rather than dragged.
        panel.Cell(2, 1).SecretSlider.GodotSlider.Value = 0.25;
        // Pressing pause again closes the menu; after that the volume must be on the player's
        // voice node and in settings.json keyed by the joiner's Steam id.
        host.Press("pause");

        var joinersPlayer = host.State.WorldState.PlayerList.GetPlayerById(joiner.State.WorldState.LocalPlayerState.PlayerId);
        Assert.Equal(0.25f, joinersPlayer.GetNode<VoipPlaybackSpatial>("VoipPlaybackSpatial").VolumeLinear);
        Assert.Contains($"\"{JoinerSteamId}\": 0.25", File.ReadAllText(Path.Combine(host.UserDirectory, "settings.json")));
    }

    [Fact]
    public void PlayingWithSomeoneEarnsTheAchievementOncePerSessionUntilItIsForgotten()
    {
        using var host = GameRun.WithConsole();
        host.HostGame();
        // Clears the achievement first, so the test starts from unearned.
        host.RunCommand("forget achievements");
        using var joiner = host.JoinAsSecondPlayer();
        var joinersPlayer = host.State.WorldState.PlayerList.GetPlayerById(joiner.State.WorldState.LocalPlayerState.PlayerId);

        // The joiner's game announces its player's Steam id, on joining and again later.
        var printed = GameRun.Printed(() =>
        {
            joinersPlayer.RpcAnnounceSteamId(JoinerSteamId);
            // The second announce must not earn it again: only one "Achievement Get!" line is
            // expected.
            joinersPlayer.RpcAnnounceSteamId(JoinerSteamId);
        });
        Assert.True(Steam.GetAchievement("ACH_PLAY_WITH_FRIEND")["achieved"].AsBool());
        Assert.Single(printed, line => line.StartsWith("Achievement Get!"));

        // Typed into the focused control this time; the achievement is then cleared, so the next
        // announce earns it again.
        host.Type("forget achievements");
        Assert.False(Steam.GetAchievement("ACH_PLAY_WITH_FRIEND")["achieved"].AsBool());
        joinersPlayer.RpcAnnounceSteamId(JoinerSteamId);
        Assert.True(Steam.GetAchievement("ACH_PLAY_WITH_FRIEND")["achieved"].AsBool());
    }

    /// <summary>
    /// Opens the pause menu's session tab, with the joiner's player known by a Steam id of its own: the joiner's
    /// game announces it, but the stand-in's joiner is the host's Steam user and has no player node of its own.
    /// </summary>
    private static SessionInfoPanel OpenSessionInfo(GameRun host, GameRun joiner)
    {
        // Without a Steam id announced for the joiner, both players would show the host's Steam
        // user.
        host.State.WorldState.PlayerList.GetPlayerById(joiner.State.WorldState.LocalPlayerState.PlayerId).RpcAnnounceSteamId(JoinerSteamId);
        host.Press("pause");
        // The session tab's panel, as the pause menu's scene holds it.
        var panel = new SessionInfoPanel { Name = "SessionInfo" };
        host.Node<Godot.Node>(PopupRoot + "/PauseMenu").AddChild(panel);
        // Two frames let the panel build its table before cells are looked up.
        host.Step(2);
        return panel;
    }
}

/// <summary>
/// Cell(4, 1), for example, takes the fifth TableColumn child of the panel, then the second
/// TableCell under that column's Content node; ElementAt throws if either index is past the end.
/// </summary>
file static class SessionInfoPanelExtensions
{
    /// <summary>The cell of a column (name, ping, volume, kick, ban) in a player's row.</summary>
    public static TableCell Cell(this SessionInfoPanel panel, int column, int row) =>
        panel.GetChildren().OfType<TableColumn>().ElementAt(column).GetNode("Content").GetChildren().OfType<TableCell>().ElementAt(row);
}
