using Godot;
using WelteVikGodot.Core;

namespace BirdGame.UI;

/// <summary>
/// A progress bar drawn with nine-patch art. Hiding the content leaves the empty background showing.
/// </summary>
public partial class NinePatchProgressBar : Control
{
    private readonly CachedNode<NinePatchRect> _fill = new("Fill");

    public void SetContentVisible(bool isVisible)
    {
        _fill.Get(this).Visible = isVisible;
    }
}
