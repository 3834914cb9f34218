/*
 * Forwards hover, focus-owner and focus-release calls to a Godot viewport; without one, queries
 * return null and release does nothing.
 */
using Godot;

namespace BirdGame.Core;

public class ViewportWrapper
{
    readonly Viewport _viewport;

    public ViewportWrapper() { }

    public ViewportWrapper(Viewport viewport) => _viewport = viewport;

    public Control GetHoveredControl() => _viewport?.GuiGetHoveredControl();
    public Control GetFocusOwner() => _viewport?.GuiGetFocusOwner();
    public void ReleaseFocus() => _viewport?.GuiReleaseFocus();
}
