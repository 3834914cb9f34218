using Godot;
using WelteVikGodot.Core;
using BirdGameData.Core;


namespace BirdGame.Guidebook;


/// <summary>
/// guidebook page that is complementary to a 3D view of the main character
/// </summary>
public partial class GuidebookPageCharacter : GuidebookPage
{
    private readonly CachedNode<Button> _button = new ("VBoxContainer/Button");


    /// <summary>
    /// Nothing to fill in; the page content is static beside the 3D view.
    /// </summary>
    public override void Initialize(LeftOrRight side)
    {
    }

    /// <summary>
    /// Focus starts on the page's single button.
    /// </summary>
    public override Control GetDefaultFocusNode()
    {
        return _button.Get(this);
    }
}
