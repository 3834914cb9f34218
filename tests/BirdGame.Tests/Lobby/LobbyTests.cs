using BirdGame.Core;
using BirdGameData.Serialization;
using Godot;
using GodotSteam;
using Xunit;

namespace BirdGame.Tests.Lobby;

public class LobbyTests
{
    private const string JoinGamePopup = "/root/GameCore/PopupContainer/PopupRoot/JoinGamePopup";
    private const string LobbyGrid = JoinGamePopup + "/PanelContainer/VBoxContainer/MainContent/Scroll/GridContainer";

    [Fact]
    public void ASecondPlayerFindsTheLobbyInTheListAndJoinsIt()
    {
        using var host = new GameRun("""{"preferred_lobby_settings": {"biome_progression_mode": 1}}""");
        host.HostGame();
        using var joiner = new GameRun();

        joiner.Click("/root/GameCore/MainMenuScreen/Buttons/JoinGame");
        Assert.True(joiner.StepUntil(host, () => joiner.Node<GridContainer>(LobbyGrid).GetChildCount() == 10));
        var row = joiner.Node<GridContainer>(LobbyGrid).GetChildren().Skip(5).Cast<Control>().ToArray();
        Assert.Equal($"lobby_created_by_x_button ({Steam.GetPersonaName()})", ((Button)row[0]).Text);
        Assert.Equal("1", ((Label)row[2]).Text);
        Assert.Equal("lobby_settings.progression.open_world", ((Label)row[4]).Text);
        joiner.Click(row[0].GetPath());
        joiner.JoinedLobby(host.State.CurrentSteamLobbyId!.Value);

        Assert.True(joiner.StepUntil(host, () => host.State.WorldState.PlayerList.AllPlayers().Count() == 2));
        Assert.True(joiner.State.IsInGame());
        Assert.False(joiner.State.WorldState.IsHost);
        Assert.Equal(BiomeProgressionMode.Off, joiner.State.WorldState.LobbySettings.BiomeProgressionMode);
    }
}
