// Replaces the studio framework: the game's own input actions, as listed by Godot's InputMap.
using System.Collections.Generic;
using System.Linq;
using Godot;

namespace WelteVikCore.Core;

public static partial class InputUtilities
{
    /// <summary>Every action in the InputMap except Godot's built-in "ui_" ones, in InputMap order.</summary>
    public static IEnumerable<string> GetAllGameplayActions()
    {
        return InputMap.GetActions()
            .Select(action => action.ToString())
            .Where(action => !action.StartsWith("ui_"))
            .ToList();
    }
}
