/*
 * Checks the ways a session ends: disconnecting from the pause menu, a joiner sent back when its
 * host quits or publishes another version, and quitting from the main menu with the settings and
 * save files written.
 */
using BirdGame.Core;
using BirdGame.UI;
using Godot;
using GodotSteam;
using Xunit;

namespace BirdGame.Tests.Lobby;

public class LeaveTests
{
    private const string PauseMenu = "/root/GameCore/PopupContainer/PopupRoot/PauseMenu";

    [Fact]
    public void DisconnectingFromThePauseMenuLeavesTheLobbyForTheMainMenu()
    {
        using var run = new GameRun();
        run.HostGame();
        // The lobby id is read before disconnecting, because afterwards CurrentSteamLobbyId is
        // null.
        var lobbyId = run.State.CurrentSteamLobbyId!.Value;

        run.Press("pause");
        // The pause menu's scene holds the disconnect button.
        run.Node<Node>(PauseMenu).AddChild(new DisconnectButton { Name = "Disconnect" });
        run.Click(PauseMenu + "/Disconnect");
        run.Step();

        Assert.True(run.Node<MainMenuScreen>("/root/GameCore/MainMenuScreen").IsVisibleInTree());
        Assert.False(run.State.IsInGame());
        Assert.Null(run.State.CurrentSteamLobbyId);
        // No members left shows the Steam lobby itself was left, not only the game screen.
        Assert.Equal(0, Steam.GetNumLobbyMembers(lobbyId));
        Assert.Null(run.Tree.Root.GetNodeOrNull("GameCore/PopupContainer/PopupRoot/ErrorPopup"));
    }

    [Fact]
    public void AJoinerIsSentBackToTheMainMenuWithTheReasonWhenTheHostQuitsOrRunsAnotherVersion()
    {
        // Not in a using: it is disposed by hand below, which makes the host quit while the joiner
        // keeps running.
        var host = new GameRun();
        host.HostGame();
        using var joiner = host.JoinAsSecondPlayer();
        host.Dispose();
        // Only the joiner is stepped, since the host's game has left its tree.
        Assert.True(joiner.StepUntil(() => !joiner.State.IsInGame()));
        Assert.Equal("error.title.disconnected", ErrorTitle(joiner));

        using var otherHost = new GameRun();
        otherHost.HostGame();
        var lobbyId = otherHost.State.CurrentSteamLobbyId!.Value;
        // The lobby data an older version of the game publishes.
        Steam.SetLobbyData(lobbyId, "version", "local-0.9");
        using var otherJoiner = new GameRun();
        otherJoiner.JoinedLobby(lobbyId);
        // Both parts are needed: the joiner can leave the game a frame before the error popup and
        // its title exist.
        Assert.True(otherJoiner.StepUntil(otherHost, () => otherJoiner.State.IsInGame() == false && ErrorTitle(otherJoiner) != null));
        Assert.Equal("error.title.version_mismatch", ErrorTitle(otherJoiner));
        // The host's list holds only the host, so the refused joiner was never added.
        Assert.Single(otherHost.State.WorldState.PlayerList.AllPlayers());
    }

    [Fact]
    public void TheQuitButtonQuitsTheGameWithTheSaveWritten()
    {
        // Not in a using, because it is disposed by hand and its files are read afterwards.
        var run = new GameRun();
        run.State.SerializedState.SaveFile.Wallet.Currency = 42;

        run.Click("/root/GameCore/MainMenuScreen/Buttons/Quit");
        Assert.True(run.Tree.HasQuit);
        // The engine's main loop ends: the game leaves the tree.
        run.Dispose();

        Assert.True(File.Exists(Path.Combine(run.UserDirectory, "settings.json")));
        Assert.Contains("\"currency\": 42", File.ReadAllText(Path.Combine(run.UserDirectory, "save.json")));
    }

    /// <summary>
    /// Null while no error popup is shown, which the wait above relies on.
    /// </summary>
    private static string? ErrorTitle(GameRun run) =>
        run.Tree.Root.GetNodeOrNull<Label>("GameCore/PopupContainer/PopupRoot/ErrorPopup/PanelContainer/Content/Title")?.Text;
}
