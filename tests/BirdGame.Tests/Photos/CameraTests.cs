/*
 * Takes photos from a hosted game and checks what the film, the sighting history and the disk
 * record. It checks that a bird behind the player is left out, that zooming enlarges a bird and
 * narrows the field of view, that a film of 10 refuses the eleventh shot, and that a developed
 * photo and its guidebook slot load back after the run ends.
 */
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
        // The last argument places the bird at that distance in front, or behind when negative.
        run.PlaceBirdInView(BirdSpeciesEnum.Robin, 1);
        // Behind the player: not in the photo.
        run.PlaceBirdInView(BirdSpeciesEnum.Chickadee, -1);

        run.TakePhoto();

        var save = run.State.SerializedState.SaveFile;
        var photo = Assert.Single(save.Film.AllPhotos());
        var bird = Assert.Single(photo.AllQualifyingBirds()).Description;
        Assert.Equal(BirdSpeciesEnum.Robin, bird.Species);
        // The first robin ever photographed counts as a lifer.
        Assert.True(bird.IsLifer);
        Assert.Equal(1, save.History.NumberOfBirdSightings(BirdSpeciesEnum.Robin.ReadOrDefault()));
        // The image is written after the shot, so the test steps frames until the file appears.
        Assert.True(run.StepUntil(() => File.Exists(SerializationConstants.PhotoPath(photo.DesiredFileName))));
    }

    [Fact]
    public void ZoomingInMakesTheSameBirdBiggerInThePhoto()
    {
        using var run = new GameRun();
        run.HostGameWithCamera();
        run.PlaceBirdInView(BirdSpeciesEnum.Robin, 2);

        run.TakePhoto(zoomNotch: 1);
        run.TakePhoto(zoomNotch: 6);

        var photos = run.State.SerializedState.SaveFile.Film.AllPhotos().Select(photo => new ScoredPhoto(photo)).ToList();
        var sizes = photos.Select(photo => photo.Photograph.GuidebookStarBird()!.Value.CalculateSizeRating()).ToList();
        // At notch 6 the robin rates more than twice its size at notch 1.
        Assert.True(sizes[1] > 2 * sizes[0]);
        Assert.True(photos[1].Photograph.Metadata.CameraFov < photos[0].Photograph.Metadata.CameraFov);
        // Only the zoomed photo earns a star: 0, then 1.
        Assert.Equal([0, 1], photos.Select(photo => photo.CalculateOwnStarCount(false)));
    }

    [Fact]
    public void AFullFilmRefusesTheShot()
    {
        using var run = new GameRun();
        run.HostGameWithCamera();
        var film = run.State.SerializedState.SaveFile.Film;
        var failures = 0;
        film.PhotoTakeFailed += () => failures++;

        // Eleven shots against a film of 10: one must fail.
        for (var i = 0; i < 11; i++)
        {
            run.TakePhoto();
        }

        Assert.Equal(10, film.PhotoCount());
        Assert.Equal(1, failures);
    }

    [Fact]
    public void ADevelopedPhotoAndItsGuidebookSlotLoadBackFromDiskAfterQuitting()
    {
        // Declared outside the using so that they outlast the run's disposal.
        string name;
        GuidebookPose pose;
        int stars;
        using (var run = new GameRun())
        {
            run.HostGameWithCamera();
            run.PlaceBirdInView(BirdSpeciesEnum.Robin, 1);
            run.TakePhoto();
            run.DevelopFilmAtTheMachine();
            var save = run.State.SerializedState.SaveFile;
            name = Assert.Single(save.CameraRoll.Content);
            pose = PhotographDb.GetPhotograph(name).GuidebookStarBird()!.Value.CalculateGuidebookPose();
            stars = save.Guidebook.GetEntry(BirdSpeciesEnum.Robin, pose)!.Value.StarCount;
        }

        // Quitting wrote the save and emptied the photo cache, so this reads the files.
        var loaded = new SerializedState().SaveFile;

        Assert.Equal([name], loaded.CameraRoll.Content);
        var entry = loaded.Guidebook.GetEntry(BirdSpeciesEnum.Robin, pose)!.Value;
        // The stars captured before quitting are checked to be 1, alongside the loaded name.
        Assert.Equal((name, 1), (entry.Photograph.DesiredFileName, stars));
        Assert.Equal(stars, entry.StarCount);
        Assert.Equal(BirdSpeciesEnum.Robin, entry.Photograph.GuidebookStarBird()?.Species);
        // Developing emptied the film, and that is saved too.
        Assert.Equal(0, loaded.Film.PhotoCount());
    }
}
