/*
 * Keeps this control's minimum size a square whose side is the root window's smaller dimension,
 * and recomputes it whenever the window is resized.
 */
using Godot;

namespace BirdGame.UI;

public partial class AspectRatioSpacer : Control
{
    public override void _Ready()
    {
        SetSizeToScreenAspect();
        GetTree().Root.SizeChanged += SetSizeToScreenAspect;
    }

    private void SetSizeToScreenAspect()
    {
        var size = GetTree().Root.Size;
        // For example, a 1920x1080 window gives a 1080x1080 minimum size.
        var smallerDimension = Mathf.Min(size.X, size.Y);
        CustomMinimumSize = new Vector2(smallerDimension, smallerDimension);
    }
}
