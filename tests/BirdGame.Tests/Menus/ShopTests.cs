/*
 * Buys an item at a woodland shop through its popup and checks the whole chain: the price comes
 * out of the wallet, the item is owned, and the equip popup places it in the chosen hotbar slot. A
 * new SerializedState reads the slot back from disk.
 */
using BirdGame.Core;
using BirdGame.UI;
using BirdGameData.Serialization;
using Godot;
using WelteVik.Generated;
using Xunit;

namespace BirdGame.Tests.Menus;

public class ShopTests
{
    private static readonly ItemId SelfieStick = new(ItemTypeEnum.SelfieStick);

    [Fact]
    public void AnItemBoughtAtTheShopIsPaidForOwnedAndEquippedIntoTheChosenSlot()
    {
        using var run = new GameRun();
        run.HostGameAfterConsent();
        var save = run.State.SerializedState.SaveFile;
        // 1000 covers the $800 item and leaves 200.
        save.Wallet.Currency = 1000;

        var shop = new ShopInWorld { Name = "Shop" };
        // Godot's Set reaches the shop's private _biome field, which decides the stock shown.
        shop.Set("_biome", (uint)BiomeEnum.Woodland);
        run.WalkUpAndInteract(shop);
        var shopPopup = Assert.IsType<ShopPopup>(run.TopPopup);
        // The selfie stick is the item priced $800.
        var button = GameRun.Find<ShopButton>(shopPopup, b => GameRun.Has<Label>(b, l => l.Text == "$800"));
        run.Click(button.MainButton);

        Assert.Equal(200, save.Wallet.Currency);
        Assert.True(save.Inventory.HasItem(SelfieStick));
        var equipPopup = Assert.IsType<HotbarEquipPopup>(run.TopPopup);
        // Button Slot3 is hotbar index 2.
        run.Click(GameRun.Find<Button>(equipPopup, b => b.Name == "Slot3"));

        Assert.IsType<ShopPopup>(run.TopPopup);
        Assert.Equal(SelfieStick, save.Inventory.GetItemAtHotbarSlot(2));
        // The purchase and the slot are already saved, with no menu closed.
        Assert.Equal(SelfieStick, new SerializedState().SaveFile.Inventory.GetItemAtHotbarSlot(2));
    }
}
