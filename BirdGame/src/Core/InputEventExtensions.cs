/*
 * Maps an input event to a controller icon path, returning null when the lookup gives an empty or
 * blank path.
 */
using ControllerIcons;
using Godot;

namespace BirdGame.Core;

public static class InputEventExtensions
{
    public static string? ControllerIconPath(this InputEvent inputEvent)
    {
        var iconPath = CI.ConvertEventToPath(inputEvent);
        if (string.IsNullOrWhiteSpace(iconPath))
        {
            return null;
        }

        return iconPath;
    }
}
