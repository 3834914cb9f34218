/*
 * Shows the current point-of-interest spread's photo: Initialize reads the spread's point of
 * interest and passes its uid to the cached grid cell, which also serves as the page's default
 * focus.
 */
using Godot;
using WelteVik.Generated;
using WelteVikGodot.Core;
using BirdGame;
using BirdGame.Core;
using BirdGame.UI;
using BirdGameData.Core;

namespace BirdGame.Guidebook;

/// <summary>
/// Guidebook page showing the photo of a point of interest.
/// </summary>
public partial class GuidebookPagePointOfInterestPhoto : GuidebookPage
{
  public override void Initialize(LeftOrRight side)
  {
    // If the current page is not a point-of-interest spread, the cell is left unchanged.
    if(CoreState.CurrentGuidebookUiState.CurrentPage is not GuidebookSpreadPointOfInterest currentPage)
      return;

    PointOfInterestConfig pois = currentPage.PointOfInterest;
    // The grid cell decides whether a polaroid is shown for this uid.
    _gridCell.Get(this).ShowPolaroidFromPointsOfInterestIfApplicable(pois.UidAsEnum());
  }
  
  public override Control? GetDefaultFocusNode()
  {
    return _gridCell.Get(this);
  }

  readonly CachedNode<GuidebookGridCell> _gridCell = new("GridCell");
}
