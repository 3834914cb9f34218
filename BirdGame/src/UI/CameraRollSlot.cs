/*
 * Turns a left mouse press on this slot into a click on its sibling polaroid: it takes the first
 * Polaroid among its parent's children and, if that one is valid and visible, hands it to the
 * nearest CameraRollPopup ancestor and consumes the event so it goes no further.
 */
using BirdGame.Core;
using Godot;
using WelteVikGodot.Core;

namespace BirdGame.UI;

public partial class CameraRollSlot : Control
{
    private readonly CachedAncestor<CameraRollPopup> _cameraRollPopup = new();

    public override void _GuiInput(InputEvent inputEvent)
    {
        if (inputEvent.IsPressed())
            if (inputEvent is InputEventMouseButton mouseButton && mouseButton.ButtonIndex == MouseButton.Left)
            {
                var polaroid = GetPolaroid();
                {
                    if (polaroid.IsValid() && polaroid!.Visible)
                    {
                        _cameraRollPopup.GetOrNull(this)?.OnPolaroidClicked(polaroid);
                        AcceptEvent();
                    }
                }
            }
    }

    /// <summary>
    /// Scans the parent's children in order and returns the first Polaroid it meets, or null when
    /// there is none; any later polaroids are ignored.
    /// </summary>
    private Polaroid? GetPolaroid()
    {
        foreach (var node in GetParent().GetChildren())
            if (node is Polaroid polaroid)
                return polaroid;
        return null;
    }
}
