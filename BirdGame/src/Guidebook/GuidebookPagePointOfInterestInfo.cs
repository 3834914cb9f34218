using Godot;
using WelteVik.Generated;
using WelteVikGodot.Core;
using BirdGame;
using BirdGame.Core;
using BirdGame.UI;
using BirdGameData.Core;

namespace BirdGame.Guidebook;

/// <summary>
/// Guidebook page showing point of interest information, or generic text if no photo has been taken yet.
/// </summary>
public partial class GuidebookPagePointOfInterestInfo : GuidebookPage
{
  public override void Initialize(LeftOrRight side)
  {
    // Only a point-of-interest spread supplies a point to show; any other current page leaves the
    // labels untouched.
    if(CoreState.CurrentGuidebookUiState.CurrentPage is not GuidebookSpreadPointOfInterest currentPage)
      return;

    PointOfInterestConfig pois = currentPage.PointOfInterest;

    // The photo check gates the real name and description, so an unphotographed point never
    // reveals them.
    if(CoreState.SerializedState.SaveFile.Guidebook.HasPointOfInterestPhoto(pois.UidAsEnum()))
    {
      _title.Get(this).Text = CoreState.Translated(pois.Name);
      _description.Get(this).Text = CoreState.Translated(pois.Description);
    }
    else
    {
      // We haven't taken a photo, show generic text.
      _title.Get(this).Text = CoreState.TranslatedFromId(LocalizationTableIds.PoiTooFarBasicName);
      _description.Get(this).Text = CoreState.TranslatedFromId(LocalizationTableIds.PoiTooFarBasicDescription);
    }
  }

  public override Control? GetDefaultFocusNode()
  {
    // Focus goes to the description rather than the title, since the rich text label is the
    // control the player reads.
    return _description.Get(this);
  }
    
  readonly CachedNode<RichTextLabel> _description = new("VBoxContainer/Description");
  readonly CachedNode<Label> _title = new("VBoxContainer/Title");
}
