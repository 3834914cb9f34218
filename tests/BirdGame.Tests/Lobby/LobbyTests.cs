/*
 * Drives two GameRun instances through Steam to check the join-game popup, lobby codes, console
 * lobby commands and lobby-list filtering. Each test advances its runs with Step or StepUntil,
 * because Steam results such as lobby creation and lobby lists only arrive on a later step.
 * SteamWrapper.Instance is shared, so handlers added to its events are removed again. The tests
 * also leave the Steam lobbies they create, so those lobbies don't show up in later lobby lists.
 */
using BirdGame.Core;
using BirdGame.UI;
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
        var errorMessage = joiner.Node<Label>(JoinGamePopup + "/PanelContainer/VBoxContainer/MainContent/ErrorMessage");
        var shownMessages = new List<string>();
        Assert.True(joiner.StepUntil(host, () =>
        {
            if (errorMessage.Visible) shownMessages.Add(errorMessage.Text);
            // Messages are gathered on every step, not only at the end, because the error label
            // can show and hide again while the list loads. Ten children in the grid means two
            // rows of five cells, and the lobby's cells are the second row.
            return joiner.Node<GridContainer>(LobbyGrid).GetChildCount() == 10;
        }));
        // Until the listed lobby reports back, the popup says it is loading, not that no lobby was found.
        Assert.Contains("loading", shownMessages);
        Assert.DoesNotContain("error.no_lobbies_found", shownMessages);
        // Skipping five reaches the lobby's row: cell 0 is its join button, cell 2 its player
        // count and cell 4 its progression mode.
        var row = joiner.Node<GridContainer>(LobbyGrid).GetChildren().Skip(5).Cast<Control>().ToArray();
        Assert.Equal($"lobby_created_by_x_button ({Steam.GetPersonaName()})", ((Button)row[0]).Text);
        Assert.Equal("1", ((Label)row[2]).Text);
        Assert.Equal("lobby_settings.progression.open_world", ((Label)row[4]).Text);
        joiner.Click(row[0].GetPath());
        // Steam answers the click: the joiner is in the lobby.
        joiner.JoinedLobby(host.State.CurrentSteamLobbyId!.Value);

        Assert.True(joiner.StepUntil(host, () => host.State.WorldState.PlayerList.AllPlayers().Count() == 2));
        Assert.True(joiner.State.IsInGame());
        Assert.False(joiner.State.WorldState.IsHost);
        Assert.Equal(BiomeProgressionMode.Off, joiner.State.WorldState.LobbySettings.BiomeProgressionMode);
    }

    [Fact]
    public void ACodeTypedIntoTheJoinFieldJoinsTheLobbyItNames()
    {
        using var run = new GameRun();
        // This lobby is created with no GameRun hosting it, so the only way to join it is through
        // the typed code.
        var lobbyId = SteamLobby(run).LobbyId;
        var joined = new List<ulong>();
        void OnJoined(ulong owner, bool isHost, ulong lobby) => joined.Add(lobby);
        SteamWrapper.Instance.JoinedLobby += OnJoined;
        try
        {
            // The code is padded with spaces and lowercased, so this passes only if the field
            // trims its input and ignores letter case.
            TypeLobbyCode(run, " " + SteamWrapper.Instance.EncodeLobbyCode(lobbyId).ToLowerInvariant() + " ");
        }
        finally
        {
            SteamWrapper.Instance.JoinedLobby -= OnJoined;
            Steam.LeaveLobby(lobbyId);
        }

        Assert.Equal([lobbyId], joined);
    }

    [Fact]
    public void ACodeOfALobbyThatHasEndedSaysTheJoinFailed()
    {
        using var run = new GameRun();
        var lobbyId = SteamLobby(run).LobbyId;
        // Leaving ends the lobby before its code is typed, so joining must fail.
        Steam.LeaveLobby(lobbyId);

        TypeLobbyCode(run, SteamWrapper.Instance.EncodeLobbyCode(lobbyId));

        Assert.Equal("error.title.join_failed", run.Node<Label>("/root/GameCore/PopupContainer/PopupRoot/ErrorPopup/PanelContainer/Content/Title").Text);
    }

    [Fact]
    public void TheConsoleCopiesTheLobbyCodeAndOpensAPrivateLobbyToEveryone()
    {
        using var run = new GameRun("""{"allow_console": true, "preferred_lobby_settings": {"lobby_mode": 3}}""");
        run.HostGame();
        var lobbyId = run.State.CurrentSteamLobbyId!.Value;
        // The preferred lobby mode in the config keeps the hosted lobby out of public search until
        // openlobby runs.
        Assert.DoesNotContain(lobbyId, PublicLobbies(run));

        run.RunCommand("lobbycode");
        run.RunCommand("openlobby");

        // lobbycode puts the encoded code on the system clipboard, and decoding it must give back
        // the hosted lobby's id.
        Assert.Equal(lobbyId, SteamWrapper.Instance.DecodeLobbyCode(DisplayServer.ClipboardGet()));
        Assert.True(run.State.WorldState.Host.IsLobbyPublic);
        Assert.Contains(lobbyId, PublicLobbies(run));
    }

    [Fact]
    public void TheLobbyListLeavesOutOtherVersionsAndPublicOfflineGames()
    {
        using var run = new GameRun();
        var lobbies = new[] { SteamLobby(run), SteamLobby(run), SteamLobby(run) };
        // What older games and offline games publish.
        Steam.SetLobbyData(lobbies[1].LobbyId, "version", "local-0.9");
        lobbies[2].HostUploadLobbySettings(new LobbySettings { LobbyMode = LobbyMode.Offline });
        try
        {
            run.Click("/root/GameCore/MainMenuScreen/Buttons/JoinGame");
            // Several steps give the lobby request time to return and the grid time to fill.
            run.Step(3);

            // Of the three lobbies, only the first one, left unchanged, should leave a visible
            // button.
            Assert.Single(run.Node<GridContainer>(LobbyGrid).GetChildren().OfType<Button>(), button => button.Visible);
        }
        finally
        {
            foreach (var lobby in lobbies)
            {
                Steam.LeaveLobby(lobby.LobbyId);
            }
        }
    }

    /// <summary>Types a code into the join popup's code field and presses Enter.</summary>
    private static void TypeLobbyCode(GameRun run, string code)
    {
        run.Click("/root/GameCore/MainMenuScreen/Buttons/JoinGame");
        // The join popup's scene holds the code field.
        var joinUi = new JoinLobbyUi { Name = "JoinLobbyUi" };
        // The name must be set before the node is added, so the node keeps this name under the
        // popup.
        run.Node<Node>(JoinGamePopup).AddChild(joinUi);
        // Focus makes the typed keys go into the LineEdit.
        joinUi.GetNode<LineEdit>("LineEdit").GrabFocus();
        run.Type(code);
        // One more step lets the typed Enter be handled.
        run.Step();
    }

    /// <summary>A lobby made by another player of this version, as Steam would list it.</summary>
    private static SteamLobbySnapshot SteamLobby(GameRun run)
    {
        // CreateLobby is asynchronous. The handler is added after this call but before Step,
        // because the result arrives during that step.
        Steam.CreateLobby(Steam.LobbyType.Public, GameConstants.MaxPlayersInLobby);
        // If no created-lobby event fires within that one step, this stays null.
        SteamLobbySnapshot lobby = null!;
        void OnCreated(SteamLobbySnapshot created) => lobby = created;
        SteamWrapper.Instance.CreatedLobby += OnCreated;
        run.Step();
        SteamWrapper.Instance.CreatedLobby -= OnCreated;
        return lobby;
    }

    private static List<ulong> PublicLobbies(GameRun run)
    {
        // Search results arrive during the next step and are read only after it.
        SteamWrapper.Instance.StartRequestLobbies();
        run.Step();
        return SteamWrapper.Instance.GetRequestedLobbies().ToList();
    }
}
