/*
 * Fills a save's inventory with items, quantities, upgrade levels, a disabled upgrade and hotbar
 * slots, writes it, and reads it back through a new SerializedState to check that all of it
 * survives the round trip.
 */
using BirdGameData.Serialization;
using WelteVik.Generated;
using Xunit;

namespace BirdGame.Tests.Menus;

public class InventorySaveTests
{
    [Fact]
    public void ItemsQuantitiesUpgradesAndTheHotbarLoadBackAsSaved()
    {
        using var run = new GameRun();
        var state = run.State.SerializedState;
        var inventory = state.SaveFile.Inventory;
        var seeds = Inventory.AllPossibleItemsSorted().First(i => i.ItemType == ItemTypeEnum.Seeds);
        var camera = new ItemId(ItemTypeEnum.Camera);

        inventory.GrantItem(seeds);
        // Spending 5 after a plain grant leaves 0 and the seeds no longer owned.
        inventory.SpendQuantity(seeds, 5);
        Assert.Equal(0, inventory.GetConsumableQuantity(seeds));
        Assert.False(inventory.HasItem(seeds));
        inventory.GrantConsumable(seeds, 3);
        inventory.BuyUpgrade(EquipmentUpgradeEnum.InventoryIncreaseCapacity);
        inventory.LevelUpUpgrade(EquipmentUpgradeEnum.CameraFilmCapacity);
        inventory.SetUpgradeEnabledState(EquipmentUpgradeEnum.CameraIdentifyBird, false);
        // Index 3 is the fourth slot, one more than a new hotbar has, so it is set after buying
        // the capacity upgrade.
        inventory.SetHotbarSlot(3, seeds);
        inventory.SetHotbarSlot(2, camera);
        state.SaveSaveFile();

        // A new SerializedState loads the file written just above.
        var loaded = new SerializedState().SaveFile;
        Assert.Equal(3, loaded.Inventory.GetConsumableQuantity(seeds));
        Assert.Equal(4, loaded.Inventory.CurrentHotbarSize);
        // The base film holds 10 photos, and one level of CameraFilmCapacity adds 5.
        Assert.Equal(15, loaded.FilmCapacity());
        Assert.True(loaded.Inventory.HasUpgrade(EquipmentUpgradeEnum.CameraIdentifyBird));
        // Disabling an upgrade keeps it owned.
        Assert.False(loaded.Inventory.IsUpgradeEnabled(EquipmentUpgradeEnum.CameraIdentifyBird));
        Assert.True(loaded.Inventory.IsUpgradeEnabled(EquipmentUpgradeEnum.InventoryIncreaseCapacity));
        Assert.Null(loaded.Inventory.GetItemAtHotbarSlot(0));
        Assert.Equal(camera, loaded.Inventory.GetItemAtHotbarSlot(2));
        Assert.Equal(seeds, loaded.Inventory.GetItemAtHotbarSlot(3));
    }
}
