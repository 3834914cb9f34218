using BirdGame.Core;
using BirdGameData.Core;
using Godot;
using WelteVikGodot.Core;

namespace BirdGame.Guidebook;

public partial class GuidebookPageIndexPointOfInterestInfo : GuidebookPage
{
    /// <summary>
    /// This page has no content to build, so initialization does nothing.
    /// </summary>
    public override void Initialize(LeftOrRight side) { }

    public override Control GetDefaultFocusNode()
    {
        // Something is weird with this page.
        // If it has a default focus control, it's wrong.
        // If it has null, it works. So, hax.
        return null;
    }
}
