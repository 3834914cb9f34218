/*
 * Takes and develops photos, then works the camera roll opened from the guidebook: browsing newest
 * first, the details popup and saving, and swapping the photo in a guidebook slot. The last test
 * runs the console commands that forget the roll, prune unused photo files and export the rest.
 * The node path constants point into the popup scenes, and MainPolaroid is the photo in the middle
 * of the stack.
 */
using BirdGame.Core;
using BirdGame.Guidebook;
using BirdGame.UI;
using BirdGameData.Serialization;
using Godot;
using GodotSteam;
using WelteVik.Generated;
using Xunit;

namespace BirdGame.Tests.Photos;

public class CameraRollTests
{
    private const string Guidebook = "/root/GameCore/PopupContainer/PopupRoot/Guidebook";
    private const string Roll = "/root/GameCore/PopupContainer/PopupRoot/CameraRollPopup";
    private const string MainPolaroid = Roll + "/Stack/AnchorAspectFitter/Container/Slot6/MainPolaroid";
    private const string Details = "/root/GameCore/PopupContainer/PopupRoot/PhotoDetailPopup";

    [Fact]
    public void TheGuidebooksCameraRollShowsThePhotosNewestFirstAndSavesOne()
    {
        using var run = new GameRun();
        run.HostGameWithCamera();
        run.PlaceBirdInView(BirdSpeciesEnum.Robin, 1);
        run.TakePhoto();
        run.TakePhoto();
        run.DevelopFilmAtTheMachine();
        var roll = run.State.SerializedState.SaveFile.CameraRoll.Content;
        // Clearing the achievement first makes the final check depend on this run.
        Steam.ClearAchievement("ACH_SAVE_PHOTO");

        run.Press("guidebook");
        run.Click(Guidebook + "/CameraRollButton");
        var main = run.Node<Polaroid>(MainPolaroid);
        // The roll is shown newest first: roll[1] comes up before roll[0].
        Assert.Equal(roll[1], main.Photograph.DesiredFileName);
        run.Press("guidebook_next_page");
        Assert.Equal(roll[0], main.Photograph.DesiredFileName);
        run.Click(Roll + "/Stack/Bottom/DetailsButton");
        run.Click(Details + "/VStack/Stack/SaveButton");

        // The details give the photo's value, and the robin as a lifer: it was the first photo of one.
        var value = run.Node<Label>(Details + "/VStack/ValueLabel").Text;
        Assert.Contains(new ScoredPhoto(main.Photograph).TotalScore().ToString(), value);
        Assert.Contains(BirdSpeciesEnum.Robin.ReadOrDefault().BirdNameLocalized.TranslatedWithFallbackLocale(), value);
        // The details popup makes its photo the debug subject.
        Assert.Same(main.Photograph, run.State.Debug.SubjectPhoto);
        Assert.True(Steam.GetAchievement("ACH_SAVE_PHOTO")["achieved"].AsBool());
    }

    [Fact]
    public void ChoosingAnotherPhotoForAGuidebookSlotPutsTheOldOneBackInTheRoll()
    {
        using var run = new GameRun();
        run.HostGameWithCamera();
        run.TakePhotoOfABird(BirdSpeciesEnum.Robin, 1);
        run.TakePhotoOfABird(BirdSpeciesEnum.Robin, 1);
        run.TakePhotoOfABird(BirdSpeciesEnum.Chickadee, 1);
        run.DevelopFilmAtTheMachine();
        var save = run.State.SerializedState.SaveFile;
        // The two robin photos, in roll order; the chickadee comes third.
        var (first, second) = (save.CameraRoll.Content[0], save.CameraRoll.Content[1]);
        // The slot is keyed by the first photo's pose.
        var pose = PhotographDb.GetPhotograph(first).GuidebookStarBird()!.Value.CalculateGuidebookPose();

        run.Press("guidebook");
        // A bird spread's left page holds a grid with a cell for each pose.
        var grid = run.Node<GuidebookUi>(Guidebook)
            .GetNode<GuidebookPageScoredPhotos>("RootAspect/PagesAspect/Filler/Pages/Left/ScoredPhotos")
            .GetNode<GridContainer>("BirdPosePhotos/Grid");
        // One cell per guidebook pose, so a pose's index picks its cell.
        var cells = SerializationConstants.GuidebookPoses().Select(_ => new GuidebookGridCell()).ToList();
        cells.ForEach(cell => grid.AddChild(cell));
        var book = run.State.CurrentGuidebookUiState;
        // Pages forward until the robin spread, or stops at the last page.
        while ((book.CurrentPage as GuidebookSpreadBird)?.BirdSpecies.UidAsEnum() != BirdSpeciesEnum.Robin && book.CurrentPageIndex < book.PageCount() - 1)
        {
            run.Press("guidebook_next_page");
        }

        // The engine hands a click on the cell to its _GuiInput.
        cells[SerializationConstants.GuidebookPoses().ToList().IndexOf(pose)]._GuiInput(new InputEventMouseButton { ButtonIndex = MouseButton.Left, Pressed = true });
        run.Step();
        var main = run.Node<Polaroid>(MainPolaroid);
        Assert.Equal(first, main.Photograph.DesiredFileName);
        // Only the robin photos in that pose are offered, the newer chickadee photo not.
        run.Press("guidebook_next_page");
        Assert.Equal(second, main.Photograph.DesiredFileName);
        run.Press("guidebook_next_page");
        Assert.Equal(second, main.Photograph.DesiredFileName);
        // Confirming puts the second photo in the slot and sends the first to the end of the roll.
        run.Click(Roll + "/Stack/Bottom/ConfirmButton");

        var entry = save.Guidebook.GetEntry(BirdSpeciesEnum.Robin, pose)!.Value;
        Assert.Equal((second, 1), (entry.Photograph.DesiredFileName, entry.StarCount));
        Assert.Equal(first, save.CameraRoll.Content[^1]);
        // The guidebook is the top popup again.
        Assert.Same(run.Node<GuidebookUi>(Guidebook), run.State.PopupManager.TopPopup);
    }

    [Fact]
    public void PruningDeletesOnlyUnusedPhotoFilesAndExportWritesTheRest()
    {
        using var run = GameRun.WithConsole();
        run.HostGameWithCamera();
        run.PlaceBirdInView(BirdSpeciesEnum.Robin, 1);
        run.TakePhoto();
        run.TakePhoto();
        run.DevelopFilmAtTheMachine();
        var roll = run.State.SerializedState.SaveFile.CameraRoll.Content;
        // After developing, roll[0] fills the guidebook slot and roll[1] is only in the roll.
        var (inGuidebook, onlyInRoll) = (roll[0], roll[1]);

        // Forgetting the roll leaves the guidebook as the photos' only user, so pruning deletes
        // only onlyInRoll.
        run.RunCommand("forget cameraroll");
        run.RunCommand("prunephotos real");
        run.RunCommand("exportallphotos");

        Assert.True(File.Exists(SerializationConstants.PhotoPath(inGuidebook)));
        Assert.False(File.Exists(SerializationConstants.PhotoPath(onlyInRoll)));
        // Export writes a single png, named after the remaining photo.
        Assert.Equal([inGuidebook + ".png"], Directory.GetFiles(SerializationConstants.UserPath("Exports")).Select(Path.GetFileName));
    }
}
