/*
 * Develops film at the machine and checks where each photo goes: off the film, into the camera
 * roll, into its guidebook slot when it has enough stars, and into the wallet through its score.
 * The second test shows the slot rule across two developments and the roll keeping only its newest
 * 50 names.
 */
using BirdGameData.Serialization;
using GodotSteam;
using WelteVik.Generated;
using Xunit;

namespace BirdGame.Tests.Photos;

public class DevelopTests
{
    [Fact]
    public void DevelopingAtTheMachineFillsTheGuidebookAndPaysForThePhoto()
    {
        using var run = new GameRun();
        run.HostGameWithCamera();
        run.PlaceBirdInView(BirdSpeciesEnum.Robin, 1);
        run.TakePhoto();
        var save = run.State.SerializedState.SaveFile;
        var photo = save.Film.AllPhotos().Single();
        List<ScoredPhoto>? developed = null;
        // Keeps the list passed to OnPhotosDeveloped for the assertions below.
        run.State.WorldState.OnPhotosDeveloped += photos => developed = photos;
        // Cleared so that the assertion shows this development earned it.
        Steam.ClearAchievement("ACH_FIRST_STAR");

        run.DevelopFilmAtTheMachine();

        Assert.Equal(0, save.Film.PhotoCount());
        Assert.Equal([photo.DesiredFileName], save.CameraRoll.Content);
        var entry = save.Guidebook.GetEntry(BirdSpeciesEnum.Robin, photo.GuidebookStarBird()!.Value.CalculateGuidebookPose())!.Value;
        Assert.Equal((photo.DesiredFileName, 1), (entry.Photograph.DesiredFileName, entry.StarCount));
        var scored = Assert.Single(developed!);
        // The slot went from empty to one star.
        Assert.Equal(1, scored.StarDelta);
        // The development popup has shown the photo's score lines and credited them.
        Assert.Null(run.State.PopupManager.TopPopup);
        // The wallet starts this test at 0, so it ends at exactly the score.
        Assert.Equal(scored.TotalScore(), save.Wallet.Currency);
        Assert.True(Steam.GetAchievement("ACH_FIRST_STAR")["achieved"].AsBool());
    }

    [Fact]
    public void DevelopingKeepsTheBestPhotoOfASlotAndTheNewestFiftyInTheRoll()
    {
        using var run = new GameRun();
        var save = run.State.SerializedState.SaveFile;
        // 50 names fill the roll before any real photo is taken.
        save.CameraRoll.Content.AddRange(Enumerable.Range(0, 50).Select(i => $"older-{i}"));
        run.HostGameWithCamera();
        run.TakePhotoOfABird(BirdSpeciesEnum.Robin, 2);
        var far = save.Film.Content.Single();
        run.DevelopFilmAtTheMachine();
        var pose = PhotographDb.GetPhotograph(far).GuidebookStarBird()!.Value.CalculateGuidebookPose();
        var first = save.Guidebook.GetEntry(BirdSpeciesEnum.Robin, pose)!.Value;

        run.TakePhotoOfABird(BirdSpeciesEnum.Robin, 1);
        // The near photo is the last on the film so far.
        var near = save.Film.Content.Last();
        // A second far photo, without stars, must not displace the near one.
        run.TakePhotoOfABird(BirdSpeciesEnum.Robin, 2);
        run.DevelopFilmAtTheMachine();
        var best = save.Guidebook.GetEntry(BirdSpeciesEnum.Robin, pose)!.Value;

        // A first photo takes its slot even without stars; after that only more stars replace it.
        Assert.Equal((far, 0), (first.Photograph.DesiredFileName, first.StarCount));
        Assert.Equal((near, 1), (best.Photograph.DesiredFileName, best.StarCount));
        Assert.Equal(50, save.CameraRoll.Content.Count);
        // 50 older plus 3 new is 53 names, so the three oldest go and older-3 comes first.
        Assert.Equal("older-3", save.CameraRoll.Content[0]);
    }
}
