using BirdGameData.Core;
using BirdGameData.Serialization;
using WelteVik.Generated;
using Xunit;

namespace BirdGame.Tests.Data;

public class SaveFileTests
{
    public SaveFileTests() => GameRun.NewUserDirectory();

    [Fact]
    public void SavedStateLoadsBackAsWritten()
    {
        var state = new SerializedState();
        state.SaveFile.Wallet.Currency = 120;
        state.SaveFile.BannedIds.Add(76561198000000001UL);
        state.SaveFile.History.MarkSeenPointOfInterest(PointOfInterestEnum.Crewmate);
        state.Settings.ShowNameplates = false;
        state.SaveSaveFile();
        state.SaveSettings();

        var loaded = new SerializedState();

        Assert.Equal(120, loaded.SaveFile.Wallet.Currency);
        Assert.Contains(76561198000000001UL, loaded.SaveFile.BannedIds);
        Assert.True(loaded.SaveFile.History.HasSeenPointOfInterest(PointOfInterestEnum.Crewmate));
        Assert.False(loaded.Settings.ShowNameplates);
        Assert.Equal(new ItemId(ItemTypeEnum.Camera, AnyConfigEnum.None), loaded.SaveFile.Inventory.GetItemAtHotbarSlot(0));
    }

    [Fact]
    public void BuyingApparelSpendsItsPriceAndOwnsIt()
    {
        var save = new SaveFile();
        save.Wallet.Currency = 1500;
        var hat = new CosmeticApparel { Price = 1000 };

        Assert.True(save.Wallet.CanAfford(hat.Price));
        save.BuyItem(hat);

        Assert.Equal(500, save.Wallet.Currency);
        Assert.True(hat.HasBeenBought(save));
        Assert.False(save.Wallet.CanAfford(hat.Price));
    }
}
