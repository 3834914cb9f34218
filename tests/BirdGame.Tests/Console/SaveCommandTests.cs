/*
 * Exercises console commands that change the save file. forget resets named sections and save
 * writes save.json. Inventory commands add and equip items only once a game is hosted.
 * redevelopallphotos rebuilds the film, wallet and sighting history from photos already written to
 * disk; that test adds two photos through PhotographDb and waits on its finished event before
 * running the command.
 */
using BirdGameData.Core;
using BirdGameData.Serialization;
using Godot;
using WelteVik.Generated;
using Xunit;

namespace BirdGame.Tests.Console;

/// <summary>Commands that change the save file.</summary>
public class SaveCommandTests
{
    [Fact]
    public void ForgetAndSaveWorkOnTheSaveFile()
    {
        using var run = GameRun.WithConsole();
        var save = run.State.SerializedState.SaveFile;
        var savePath = Path.Combine(run.UserDirectory, "save.json");

        // Money is added first so that forget wallet visibly clears it back to 0.
        run.RunCommand("givemoney 30");
        run.RunCommand("forget wallet");
        run.RunCommand("forget inventory");
        Assert.Equal(0, save.Wallet.Currency);
        Assert.Null(save.Inventory.GetItemAtHotbarSlot(0));
        // Deleting the file first makes the Exists check prove that save wrote it, not an earlier
        // write.
        File.Delete(savePath);
        run.RunCommand("save");
        Assert.True(File.Exists(savePath));

        // The error lists the sections forget accepts, starting with scrapbook; birds is not one
        // of them.
        Assert.Contains("forget: argument 1 should be one of scrapbook", run.RunCommand("forget birds"));
    }

    [Fact]
    public void InventoryCommandsGrantAndEquipItemsOnlyInAGame()
    {
        using var run = GameRun.WithConsole();
        var inventory = run.State.SerializedState.SaveFile.Inventory;
        // Before hosting, inventory commands refuse with this message and change nothing.
        Assert.Contains("Must be in-game", run.RunCommand("inventory add seeda 3"));
        run.HostGame();

        run.RunCommand("inventory add seeda 3");
        // A species name matches the whistle item for that species, as the HasItem check below
        // shows; it needs no quantity.
        run.RunCommand("inventory add chickadee");
        run.RunCommand("inventory equip seeda 2");

        var seeds = new ItemId(ItemTypeEnum.Seeds, AnyConfigEnum.SeedTypeSeedA);
        Assert.Equal(3, inventory.GetConsumableQuantity(seeds));
        Assert.True(inventory.HasItem(new ItemId(ItemTypeEnum.Whistle, AnyConfigEnum.BirdSpeciesChickadee)));
        Assert.Equal(seeds, inventory.GetItemAtHotbarSlot(2));
        Assert.Contains("Whistle BirdSpeciesChickadee", run.RunCommand("inventory list"));
        Assert.Contains("Could not find an item matching `zzzzqqq`", run.RunCommand("inventory add zzzzqqq"));
        // A consumable such as seeds needs a quantity, unlike the chickadee whistle added above.
        Assert.Contains("missing Quantity", run.RunCommand("inventory add seedb"));
        Assert.Contains("missing Hotbar Slot", run.RunCommand("inventory equip seedb"));
    }

    [Fact]
    public void RedevelopingAllPhotosRefillsTheFilmAndPaysForThem()
    {
        using var run = GameRun.WithConsole();
        var save = run.State.SerializedState.SaveFile;
        // Bumped by SavePhotoFinished; reaching 2 means both photos are on disk.
        var written = 0;
        Action onWritten = () => written++;
        PhotographDb.SavePhotoFinished += onWritten;
        // Two photos of a chickadee on disk, as the camera saves them.
        var photos = new[] { new Vector2(.5f, .5f), new Vector2(.4f, .6f) }.Select(center =>
        {
            var photo = new Photograph(Image.CreateEmpty(8, 8, false, Image.Format.Rgb8), default);
            // Each photo holds one chickadee whose three screen points are its center and points
            // 0.2 above and below it; for center (.5,.5) these are (.5,.7) and (.5,.3).
            photo.AddBird(new BirdDescriptionWrapper(new BirdDescription(BirdDescription.FormatVersion.CURRENT_VERSION,
                BirdSpeciesEnum.Chickadee, default, false, Vector3.Zero, false, default, false, false,
                center, center + new Vector2(0, .2f), center - new Vector2(0, .2f), default, 0)));
            PhotographDb.AddPhoto(photo);
            return photo;
        }).ToList();
        // The photos are written on the thread pool, so this waits in real time.
        Assert.True(SpinWait.SpinUntil(() =>
        {
            run.Step();
            return written == 2;
        }, TimeSpan.FromSeconds(20)));
        // The event is static, so unsubscribing keeps this handler from outliving the test.
        PhotographDb.SavePhotoFinished -= onWritten;

        run.RunCommand("redevelopallphotos");

        Assert.Equal(2, save.Film.PhotoCount());
        // The wallet must equal the sum of both photos' scores; the check below guards against
        // both scores being 0.
        Assert.Equal(photos.Sum(photo => new ScoredPhoto(photo).TotalScore()), save.Wallet.Currency);
        Assert.True(save.Wallet.Currency > 0);
        // Two sightings, one per redeveloped photo.
        Assert.Equal(2, save.History.NumberOfBirdSightings(BirdSpeciesEnum.Chickadee.ReadOrDefault()));
    }
}
