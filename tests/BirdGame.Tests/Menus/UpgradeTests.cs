/*
 * Buys camera and utility upgrades at the shop with exact budgets and checks prices, levels,
 * effects and dependencies. OpenCameraUpgrades reaches the camera's upgrade popup from the first
 * shop button, and UpgradeButton finds an upgrade's buy button by its label. The second test shows
 * that Pose Preview stays disabled until Bird Identifier is owned and enabled.
 */
using BirdGame.Core;
using BirdGame.UI;
using Godot;
using WelteVik.Generated;
using Xunit;

namespace BirdGame.Tests.Menus;

public class UpgradeTests
{
    /// <summary>Opens the shop and, from the camera's button (the shop's first), the camera's upgrades.</summary>
    private static ShopUpgradePopup OpenCameraUpgrades(GameRun run)
    {
        run.WalkUpAndInteract(new ShopInWorld { Name = "Shop" });
        run.Click(GameRun.Find<Button>(GameRun.Find<ShopButton>(run.TopPopup!), b => b.Name == "SecondaryButton"));
        return Assert.IsType<ShopUpgradePopup>(run.TopPopup);
    }

    /// <summary>
    /// Panels are matched by their visible upgrade name.
    /// </summary>
    private static Button UpgradeButton(Node popup, string name) =>
        GameRun.Find<ShopUpgradePanel>(popup, p => GameRun.Has<Label>(p, l => l.Text == name)).MainButton;

    [Fact]
    public void UpgradesBoughtAtTheShopTakeEachLevelsPriceAndTakeEffect()
    {
        using var run = new GameRun();
        run.HostGameAfterConsent();
        var save = run.State.SerializedState.SaveFile;
        // 1750 pays exactly for two Film Capacity levels and Bigger Hotbar, ending at 0.
        save.Wallet.Currency = 1750;
        // Film capacity goes from 10 to 20, 5 a level.
        Assert.Equal(10, save.FilmCapacity());

        var popup = OpenCameraUpgrades(run);
        run.Click(UpgradeButton(popup, "Film Capacity"));
        run.Click(UpgradeButton(popup, "Film Capacity"));
        run.Press("ui_cancel");
        // The shop's utility counter, as the ShopPopup scene holds it.
        var utility = new ShopUtilityUpgradeButton { Name = "Utility" };
        Assert.IsType<ShopPopup>(run.TopPopup).AddChild(utility);
        // The counter's Button opens the utility upgrades, now the top popup.
        run.Click(utility.GetNode<Button>("Button"));
        run.Click(UpgradeButton(run.TopPopup!, "Bigger Hotbar"));

        Assert.Equal(0, save.Wallet.Currency);
        Assert.Equal(2, save.Inventory.GetUpgradeLevel(EquipmentUpgradeEnum.CameraFilmCapacity));
        Assert.Equal(20, save.FilmCapacity());
        // Bigger Hotbar takes the hotbar from three slots to four.
        Assert.Equal(4, save.Inventory.CurrentHotbarSize);
    }

    [Fact]
    public void AnUpgradeNeedsItsDependencyOwnedAndEnabledAndAnOwnedOneToggles()
    {
        using var run = new GameRun();
        run.HostGameAfterConsent();
        var inventory = run.State.SerializedState.SaveFile.Inventory;
        run.State.SerializedState.SaveFile.Wallet.Currency = 400;
        var popup = OpenCameraUpgrades(run);
        var identifier = UpgradeButton(popup, "Bird Identifier");
        var posePreview = UpgradeButton(popup, "Pose Preview");
        // Pose Preview depends on Bird Identifier, which is not yet owned.
        Assert.True(posePreview.Disabled);

        // Too dear: nothing happens.
        run.Click(identifier);
        Assert.False(inventory.HasUpgrade(EquipmentUpgradeEnum.CameraIdentifyBird));

        // 500 is the price exactly, so the wallet ends at 0.
        run.State.SerializedState.SaveFile.Wallet.Currency = 500;
        run.Click(identifier);
        Assert.True(inventory.IsUpgradeEnabled(EquipmentUpgradeEnum.CameraIdentifyBird));
        Assert.Equal(0, run.State.SerializedState.SaveFile.Wallet.Currency);
        Assert.False(posePreview.Disabled);

        // Clicking an owned upgrade toggles it off, and its dependant is disabled again.
        run.Click(identifier);
        Assert.False(inventory.IsUpgradeEnabled(EquipmentUpgradeEnum.CameraIdentifyBird));
        Assert.True(posePreview.Disabled);
    }
}
