/*
 * Shows a controller button icon on a texture rect, either for a concrete input event or for a
 * named action; an event with no known icon path hides the control instead.
 */
using BirdGame.Core;
using Godot;
using WelteVikGodot.Core;

namespace BirdGame.UI;

public partial class HardwareButtonDisplay : TextureRect
{
    private InputEvent _savedEvent;

    #region functions

    public void DisplayExactEvent(InputEvent inputEvent)
    {
        var iconPath = inputEvent.ControllerIconPath();
        // An event that maps to no icon path is logged and the control hidden, leaving the
        // previous texture in place.
        if (iconPath == null)
        {
            LocalClient.Print($"Could not display controller icon for {inputEvent.AsText()} tried: {iconPath}");
            Visible = false;
            return;
        }

        Texture = new ControllerIconTexture { path = iconPath };
    }

    public void DisplayAction(string actionName)
    {
        Texture = new ControllerIconTexture { path = actionName };
    }

    #endregion
}
