/*
 * Checks buying cosmetics at the stand: a purchase takes the price, dresses the host's player and
 * is saved with the chosen colour, while a DLC item is refused without the DLC and, with it,
 * without enough money. OpenCharacterCreator opens the creator popup and waits for its grids;
 * PricedButton finds an item button by its price label.
 */
using BirdGame.Core;
using BirdGame.Cosmetic;
using BirdGame.Player;
using BirdGame.UI;
using BirdGameData.Core;
using BirdGameData.Serialization;
using Godot;
using GodotSteam;
using WelteVik.Generated;
using WelteVikCore.Configuration;
using Xunit;

namespace BirdGame.Tests.Menus;

public class CosmeticsTests
{
    /// <summary>Walks up to the cosmetics stand, interacts and waits until its grids are built (one a frame).</summary>
    private static CharacterCreator OpenCharacterCreator(GameRun run)
    {
        run.WalkUpAndInteract(new CosmeticsInWorld { Name = "Cosmetics" });
        var creator = Assert.IsType<CharacterCreator>(run.TopPopup);
        // Ten frames give the grids, built one a frame, time to be complete.
        run.Step(10);
        return creator;
    }

    /// <summary>
    /// The first button holding a label with exactly the price text, such as "$400".
    /// </summary>
    private static CosmeticButtonBase PricedButton(Node creator, string price) =>
        GameRun.Find<CosmeticButtonBase>(creator, b => GameRun.Has<Label>(b, l => l.Text == price));

    [Fact]
    public void ACosmeticBoughtAtTheStandIsPaidForWornAndSaved()
    {
        using var run = new GameRun();
        run.HostGameAfterConsent();
        var save = run.State.SerializedState.SaveFile;
        save.Wallet.Currency = 500;
        var creator = OpenCharacterCreator(run);

        // The blue bucket hat is the one priced $400.
        run.Click(PricedButton(creator, "$400"));
        // Emitting ColorChanged acts as picking red in the colour picker; it is saved as "ff0000".
        GameRun.Find<ColorPicker>(creator).EmitSignal(ColorPicker.SignalName.ColorChanged, new Color(1, 0, 0));
        // Cancelling closes the creator, so no popup is left on top.
        run.Press("ui_cancel");

        Assert.Null(run.TopPopup);
        Assert.Equal(CosmeticApparelEnum.BucketHatBlue, run.Node<PlayerController>(GameRun.WorldPath + "/1").CurrentVisibleCosmetics.Hat);
        // 500 minus the $400 price leaves 100.
        Assert.Equal(100, save.Wallet.Currency);
        // A new SerializedState's save is checked, not the live one the run holds.
        var saved = new SerializedState().SaveFile;
        Assert.Equal(CosmeticApparelEnum.BucketHatBlue, saved.Cosmetics.Hat);
        Assert.Equal("ff0000", saved.Cosmetics.BodyColor);
        Assert.True(CosmeticApparelEnum.BucketHatBlue.ReadOrDefault().HasBeenBought(saved));
    }

    [Fact]
    public void ADlcCosmeticCannotBeBoughtWithoutTheDlcNorAnyCosmeticWithoutTheMoney()
    {
        using var run = new GameRun();
        run.HostGameAfterConsent();
        // The content has no DLC pack: one is loaded as AllConfigs.txt would list it, holding the plaid shirt.
        const uint appId = 4000001;
        // Loads a Dlc config carrying appId, and a catalogue that requires it.
        ConfigServer.Instance.LoadFromJsonUntyped("Dlc.json", $$$"""{"type": "Dlc", "uid": 3022658359, "name": "SupporterPack", "data": {"app_id": {{{appId}}}}}""", true);
        ConfigServer.Instance.LoadFromJsonUntyped("Supporter.json", """{"type": "CosmeticCatalogue", "uid": 1509236035, "name": "SupporterPack", "data": {"name": "Supporter Pack", "required_dlc": 3022658359, "sort_order": 1, "apparel": [4185350532]}}""", true);
        var save = run.State.SerializedState.SaveFile;
        save.Wallet.Currency = 1000;
        var creator = OpenCharacterCreator(run);
        // The DLC item is the button whose DlcScrim is visible.
        var dlcShirt = GameRun.Find<CosmeticButtonBase>(creator, b => b.GetNode<Control>("DlcScrim").Visible);
        var plaid = CosmeticApparelEnum.ShirtPlaidA.ReadOrDefault();

        // Without the DLC, clicking neither takes money nor buys.
        run.Click(dlcShirt);
        Assert.Equal(1000, save.Wallet.Currency);
        Assert.False(plaid.HasBeenBought(save));

        try
        {
            // The subscription is undone in finally, so a failed assert cannot leave it set for
            // other tests.
            Steam.SetSubscribedApp(appId, true);
            run.Step();
            // One frame lets the stand notice the DLC and hide the scrim.
            Assert.False(dlcShirt.GetNode<Control>("DlcScrim").Visible);
            // 599 is refused and 600 accepted, so the shirt costs exactly 600.
            save.Wallet.Currency = 599;
            run.Click(dlcShirt);
            Assert.False(plaid.HasBeenBought(save));
            save.Wallet.Currency = 600;
            run.Click(dlcShirt);
            Assert.True(plaid.HasBeenBought(save));
            Assert.Equal(CosmeticApparelEnum.ShirtPlaidA, save.Cosmetics.Shirt);
        }
        finally
        {
            Steam.SetSubscribedApp(appId, false);
        }
    }
}
