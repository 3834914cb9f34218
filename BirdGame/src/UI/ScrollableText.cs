/*
 * Scrolls a rich text label with the up and down UI actions while the label has focus. Each
 * physics tick it moves the label's vertical scroll bar by a speed scaled to frame time.
 */
using BirdGame.Core;
using Godot;
using WelteVikGodot.Core;

namespace BirdGame.UI;

public partial class ScrollableText : RichTextLabel
{
    public override void _Ready()
    {
        
    }

    public override void _PhysicsProcess(double delta)
    {
        float deltaF = (float)delta;

        if (HasFocus())
        {
            // The speed is 600 per second times delta; at a 60 Hz physics rate each tick moves the
            // scroll bar value by 10.
            var scrollSpeed = 600 * deltaF;
            if (Input.IsActionPressed(StringNameCache.UiDown))
            {
                this.GetVScrollBar().Value += scrollSpeed;
            }
            
            if (Input.IsActionPressed(StringNameCache.UiUp))
            {
                this.GetVScrollBar().Value -= scrollSpeed;
            }
        }
    }
}
