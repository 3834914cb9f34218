/*
 * Shows the name of the best-centered bird passed to Update if it is framed well enough, along
 * with a guidebook icon. When the neighbor-preview upgrade is enabled, it also shows the per-pose
 * star preview for that bird. If no bird qualifies, all three elements are hidden. It reads the
 * save file and locale from the parent core state, and it suggests the bird's guidebook page.
 */
using System.Collections.Generic;
using System.Linq;
using BirdGameData.Core;
using BirdGameData.Serialization;
using WelteVik.Generated;
using BirdGame.Core;

namespace BirdGame.UI;

using Godot;
using WelteVikGodot.Core;

public partial class CameraBirdPreviewStatus : Control
{
    private readonly CachedNode<RichTextLabel> _birdNameLabel = new(
        //Path
        "BirdName"
        );

    private readonly CachedNode<CameraGuidebookStatusPreview> _guidebookCellsPreview = new(
        //Path
        "Status/CameraCompletedCells"
        );

    private readonly CachedNode<Control> _guidebookIcon = new(
        //Path
        "Status/GuidebookIcon"
        );

    private readonly ParentCore _parentCore = new();
    private readonly ParentWorldOwner _worldOwner = new();
    private GameCoreState CoreState => _parentCore.State(this);
    
    private WorldState State => _worldOwner.State(this);

    private RichTextLabel BirdNameLabel => _birdNameLabel.Get(this);

    public void Update(List<BirdDescriptionWrapper> birds)
    {
        Inventory inventory = CoreState.SerializedState.SaveFile.Inventory;
        // An empty list gives null. Otherwise MaxBy picks the bird with the highest center rating.
        BirdDescriptionWrapper? bestBird = birds.Count > 0
            ? birds.MaxBy(a => a.Description.CalculateCenterRating())
            : null;

        // The bird qualifies when it is centered above 0.7 with a size above 0.15, or fully
        // centered (at least 1) with a size above 0.05. For example, center 0.8 with size 0.1
        // fails, while center 1.0 with size 0.1 passes.
        bool isValid = bestBird is { } best &&
            ((best.Description.CalculateCenterRating() > 0.7f && best.Description.CalculateSizeRating() > 0.15f)
             || (best.Description.CalculateCenterRating() >= 1f && best.Description.CalculateSizeRating() > 0.05f));
        if (bestBird is not null && isValid)
        {
            BirdNameLabel.Visible = true;
            BirdSpecies bird = bestBird.Value.Description.Species.ReadOrDefault();
            BirdNameLabel.Text = bird.BirdNameLocalized.Translated(CoreState.SerializedState.Settings.Locale);
            _guidebookIcon.Get(this).Visible = true;
            // The suggestion carries a check that stays true only while this control is valid and
            // the icon is visible in the tree.
            CoreState.CurrentGuidebookUiState.SuggestPage(bird, () => this.IsValid() && _guidebookIcon.Get(this).IsVisibleInTree());

            if (inventory.IsUpgradeEnabled(EquipmentUpgradeEnum.GuidebookNeighborPreview))
            {
                _guidebookCellsPreview.Get(this).Visible = true;
                _guidebookCellsPreview.Get(this).ShowForBird(bird.UidAsEnum());
            }
            else
            {
                _guidebookCellsPreview.Get(this).Visible = false;
            }
        }
        else
        {
            BirdNameLabel.Visible = false;
            _guidebookIcon.Get(this).Visible = false;
            _guidebookCellsPreview.Get(this).Visible = false;
        }
    }
}
