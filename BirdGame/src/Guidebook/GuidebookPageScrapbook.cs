/*
 * Shows four scrapbook slots per page side, so eight per scrapbook page. Initialize works out the
 * first slot index from the page number and side, and UpdateVisuals hands each cell its slot index
 * in GetCells order. While the node is in the tree, it listens to the save file's scrapbook
 * OnChanged event so it can redraw and flag the save as dirty.
 */
using System.Collections.Generic;
using System.Linq;
using BirdGame.Core;
using BirdGame.UI;
using BirdGameData.Core;
using Godot;
using WelteVikGodot.Core;

namespace BirdGame.Guidebook;

public partial class GuidebookPageScrapbook : GuidebookPage
{
    private int _startingIndex;

    private readonly CachedNode<GuidebookGridCell> _topLeftCell = new(
        "BirdPosePhotos/Grid/GuidebookGridCellTopLeft");

    private readonly CachedNode<GuidebookGridCell> _topRightCell = new(
        "BirdPosePhotos/Grid/GuidebookGridCellTopRight");

    private readonly CachedNode<GuidebookGridCell> _bottomLeftCell = new(
        "BirdPosePhotos/Grid/GuidebookGridCellBottomLeft");

    private readonly CachedNode<GuidebookGridCell> _bottomRightCell = new(
        "BirdPosePhotos/Grid/GuidebookGridCellBottomRight");

    public override void Initialize(LeftOrRight side)
    {
        GuidebookState guidebookState = CoreState.CurrentGuidebookUiState;
        if (guidebookState.CurrentPage is not GuidebookSpreadScrapbook page)
        {
            return;
        }

        // Eight slots per spread and four per side: page 2 gives 16 for the left side and 20 for
        // the right, so the right cells show slots 20 to 23.
        _startingIndex = page.ScrapbookPageNumber * 8;

        if (side == LeftOrRight.Right)
        {
            _startingIndex += GetCells().Count();
        }

        UpdateVisuals();
    }

    private void UpdateVisuals()
    {
        var index = 0;

        foreach (GuidebookGridCell gridCell in GetCells())
        {
            // A cell's position in GetCells order maps to its slot offset, from top-left at 0
            // through bottom-right at 3.
            var scrapbookIndex = _startingIndex + index;
            gridCell.ShowPolaroidFromScrapbookIfApplicable(scrapbookIndex);
            index++;
        }
    }

    public override void _EnterTree()
    {
        CoreState.SerializedState.SaveFile.Scrapbook.OnChanged +=
            UpdateVisualsAndMarkSaveDataDirty;
    }

    /// <summary>
    /// Removing the handler added in _EnterTree stops the scrapbook event from calling into a page
    /// that has left the tree.
    /// </summary>
    public override void _ExitTree()
    {
        CoreState.SerializedState.SaveFile.Scrapbook.OnChanged -=
            UpdateVisualsAndMarkSaveDataDirty;
    }

    private void UpdateVisualsAndMarkSaveDataDirty()
    {
        UpdateVisuals();
        CoreState.SerializedState.SaveFileDirty = true;
    }

    private IEnumerable<GuidebookGridCell> GetCells()
    {
        yield return _topLeftCell.Get(this);
        yield return _topRightCell.Get(this);
        yield return _bottomLeftCell.Get(this);
        yield return _bottomRightCell.Get(this);
    }

    public override Control? GetDefaultFocusNode()
    {
        return _topLeftCell.Get(this);
    }
}
