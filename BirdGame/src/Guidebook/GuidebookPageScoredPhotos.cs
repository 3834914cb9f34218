/*
 * Fills one bird species' guidebook page. Initialize takes the current page from the shared
 * guidebook UI state and stores it. It sets the page-complete star from HasFinishedPage and the
 * shiny star from the save file's shiny sighting count, then calls ShowPhotos. ShowPhotos clears
 * every grid cell, then pairs cells with guidebook poses by position, labels each with the pose's
 * localized name, and shows a polaroid where an entry exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BirdGame.Core;
using BirdGame.UI;
using BirdGameData;
using BirdGameData.Core;
using BirdGameData.Serialization;
using Godot;
using WelteVik.Generated;
using WelteVikGodot.Core;

namespace BirdGame.Guidebook;

public partial class GuidebookPageScoredPhotos : GuidebookPage
{
    private GuidebookSpreadBird? _page;

    private readonly CachedNode<GridContainer> _gridContainer =
        new("BirdPosePhotos/Grid");

    private readonly CachedNode<Control> _pageCompleteIndicator = new(
        "BirdPosePhotos/HBoxContainer/CompletionStars/PageCompleteIndicator");

    private readonly CachedNode<Control> _shinyFoundIndicator =
        new(
            "BirdPosePhotos/HBoxContainer/CompletionStars/ShinyFoundIndicator");

    public override void Initialize(LeftOrRight side)
    {
        GuidebookState guidebookState = CoreState.CurrentGuidebookUiState;
        // Any other page type leaves the stars and cells as they were.
        if (guidebookState.CurrentPage is not GuidebookSpreadBird page)
        {
            return;
        }

        _page = page;
        BirdSpeciesEnum birdSpecies = page.BirdSpecies.UidAsEnum();

        _pageCompleteIndicator.Get(this).Visible =
            guidebookState.HasFinishedPage(birdSpecies);

        // A species with no sightings entry reads as 0, so the shiny star stays hidden.
        _shinyFoundIndicator.Get(this).Visible = CoreState
            .SerializedState.SaveFile.History.ShinySightings
            .GetValueOrDefault((uint)birdSpecies) >
                                                 0;

        ShowPhotos();
    }

    public override Control? GetDefaultFocusNode()
    {
        return null;
    }

    public IEnumerable<GuidebookGridCell> GridCells()
    {
        // Every child of the grid must be a GuidebookGridCell, or Cast throws when the result is
        // enumerated.
        return _gridContainer.Get(this).GetChildren(false)
            .Cast<GuidebookGridCell>();
    }

    private void ShowPhotos()
    {
        var gridCells = GridCells().ToList();

        // Resetting all cells first means cells past the pose count stay blank.
        foreach (GuidebookGridCell gridCell in gridCells)
        {
            gridCell.InitializeBiomeIcon(_page?.OwningBiome);
            gridCell.HidePolaroid();
        }

        GuidebookState guidebookState = CoreState.CurrentGuidebookUiState;

        if (guidebookState.CurrentPage is not GuidebookSpreadBird page)
        {
            return;
        }

        BirdSpecies birdSpecies = page.BirdSpecies;

        var poses = SerializationConstants.GuidebookPoses().ToList();

        // Stops at the shorter list: with 6 cells and 4 poses, cells 0 to 3 are filled and cells 4
        // and 5 keep their reset state.
        for (var i = 0; i < Math.Min(gridCells.Count, poses.Count); i++)
        {
            GuidebookPose pose = poses[i];
            GuidebookGridCell gridCell = gridCells[i];

            GuidebookEntry? entry =
                guidebookState.GetEntry(birdSpecies.UidAsEnum(), pose);
            gridCell.SetLabel(SerializationConstants.GetPoseName(pose,
                CoreState.SerializedState.Settings.Locale));

            // A pose with no entry keeps its label but shows no polaroid.
            if (entry.HasValue)
            {
                gridCell.ShowPolaroidFromGuidebook(
                    new GuidebookKey(birdSpecies.UidAsEnum(), pose),
                    entry.Value);
            }
        }
    }
}
