/*
 * Launches a fresh GameRun and checks the state at start: main menu shown, not in a game, configs
 * and save loaded, telemetry consent asked. It then checks that hosting from the menu gives a
 * hosted game in TestArea1.
 */
using BirdGame.Core;
using BirdGameData.Core;
using BirdGameData.Serialization;
using Godot;
using WelteVik.Generated;
using WelteVikCore.Configuration;
using Xunit;

namespace BirdGame.Tests.Start;

public class StartTests
{
    [Fact]
    public void TheGameStartsAtTheMainMenuWithConfigsAndSaveLoaded()
    {
        using var run = new GameRun();

        var menu = run.Node<MainMenuScreen>("/root/GameCore/MainMenuScreen");
        Assert.True(menu.IsVisibleInTree());
        Assert.False(run.State.IsInGame());
        Assert.NotEmpty(ConfigServer.Instance.GetAllInstancesOfType<BirdSpecies>());
        Assert.True(LevelEnum.TestArea1.HasValue());
        // The save's first hotbar slot holds the camera, with no config attached.
        Assert.Equal(new ItemId(ItemTypeEnum.Camera, AnyConfigEnum.None), run.State.SerializedState.SaveFile.Inventory.GetItemAtHotbarSlot(0));
        // A first start asks for telemetry consent.
        Assert.True(run.State.PopupManager.IsPopupOpen);
    }

    [Fact]
    public void CreatingAGameFromTheMenuPutsThePlayerInAHostedGame()
    {
        using var run = new GameRun();

        run.HostGame();

        Assert.True(run.State.IsInGame());
        Assert.True(run.State.WorldState.IsHost);
        Assert.Equal(LevelEnum.TestArea1, run.State.WorldState.CurrentLevel);
    }
}
