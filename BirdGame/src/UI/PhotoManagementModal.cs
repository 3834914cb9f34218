/*
 * Modal for managing photo files on disk. It shows how many photo files the save file does not use
 * and how many exist in all, and offers to delete the unused ones or export them all. The counts
 * are recomputed when the modal opens and after a deletion.
 */
using System.Linq;
using BirdGameData.Serialization;
using Godot;
using WelteVik.Generated;
using WelteVikGodot.Core;
using Control = Godot.Control;

namespace BirdGame.UI;

public partial class PhotoManagementModal : PopupController
{
    private readonly CachedNode<Button> _deleteExtraPhotos = new("Panel/VBoxContainer/DeleteExtraPhotos");

    private readonly CachedNode<Button> _exportAllPhotos = new("Panel/VBoxContainer/ExportAllPhotos");

    public override Control GetDefaultFocusNode()
    {
        return _deleteExtraPhotos.Get(this);
    }

    protected override void OnPopupOpened()
    {
        _deleteExtraPhotos.Get(this).Pressed += DeleteExtraPhotos;
        _exportAllPhotos.Get(this).Pressed += ExportAllPhotos;
        RefreshText();
    }

    private void RefreshText()
    {
        var allPhotoCount = PhotographDb.GetAllPhotoFiles().Count;
        var usedCount = CoreState.SerializedState.SaveFile.GetAllUsedPhotoFileNames().Count();
        // Extra files are all files minus the names the save uses. For example, 50 files with 42
        // in use gives 8.
        var extraCount = allPhotoCount - usedCount;
        _deleteExtraPhotos.Get(this).Text = CoreState.TranslatedFromId(LocalizationTableIds.photo_management_modal__delete_extra_photos, extraCount);
        _exportAllPhotos.Get(this).Text = CoreState.TranslatedFromId(LocalizationTableIds.photo_management_modal__export_all_photos, allPhotoCount);
    }

    private void DeleteExtraPhotos()
    {
        PhotographDb.DeleteExcessPhotos(true, CoreState.SerializedState.SaveFile);
        // Refreshing after the deletion makes the button show the new, lower count.
        RefreshText();
    }

    private void ExportAllPhotos()
    {
        PhotographDb.ExportAllPhotos();
        // After exporting, opens the Exports folder under the save data path.
        SerializationConstants.OpenSaveDataPath("Exports");
    }

    protected override void OnPopupClosed()
    {
    }

    public override void AfterProcess(double delta)
    {
    }
}
