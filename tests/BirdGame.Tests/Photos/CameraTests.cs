using BirdGameData.Serialization;
using WelteVik.Generated;
using Xunit;

namespace BirdGame.Tests.Photos;

public class CameraTests
{
    [Fact]
    public void APhotoOfABirdInFrontOfTheCameraGoesOnTheFilmAndToDisk()
    {
        using var run = new GameRun();
        run.HostGameWithCamera();
        run.PlaceBirdInView(BirdSpeciesEnum.Robin, 0.5f);
        // Behind the player: not in the photo.
        run.PlaceBirdInView(BirdSpeciesEnum.Chickadee, -2);

        run.TakePhoto();

        var save = run.State.SerializedState.SaveFile;
        var photo = Assert.Single(save.Film.AllPhotos());
        var bird = Assert.Single(photo.AllQualifyingBirds()).Description;
        Assert.Equal(BirdSpeciesEnum.Robin, bird.Species);
        Assert.True(bird.IsLifer);
        Assert.Equal(1, save.History.NumberOfBirdSightings(BirdSpeciesEnum.Robin.ReadOrDefault()));
        Assert.True(run.StepUntil(() => File.Exists(SerializationConstants.PhotoPath(photo.DesiredFileName))));
    }

    [Fact]
    public void ADevelopedPhotoAndItsGuidebookSlotLoadBackFromDiskAfterQuitting()
    {
        var run = new GameRun();
        run.HostGameWithCamera();
        run.PlaceBirdInView(BirdSpeciesEnum.Robin, 0.5f);
        run.TakePhoto();
        run.DevelopFilmAtTheMachine();
        var save = run.State.SerializedState.SaveFile;
        var name = Assert.Single(save.CameraRoll.Content);
        var pose = PhotographDb.GetPhotograph(name).GuidebookStarBird()!.Value.CalculateGuidebookPose();
        var stars = save.Guidebook.GetEntry(BirdSpeciesEnum.Robin, pose)!.Value.StarCount;

        // Quitting writes the save and empties the photo cache, so what follows reads the files.
        run.Dispose();
        var loaded = new SerializedState().SaveFile;

        Assert.Equal([name], loaded.CameraRoll.Content);
        var entry = loaded.Guidebook.GetEntry(BirdSpeciesEnum.Robin, pose)!.Value;
        Assert.True(stars > 0);
        Assert.Equal(stars, entry.StarCount);
        Assert.Equal(name, entry.Photograph.DesiredFileName);
        Assert.Equal(BirdSpeciesEnum.Robin, entry.Photograph.GuidebookStarBird()?.Species);
        Assert.Equal(0, loaded.Film.PhotoCount());
    }
}
