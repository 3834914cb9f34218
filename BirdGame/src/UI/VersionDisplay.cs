/*
 * Shows the game version as this label's text when ready.
 */
using Godot;
using WelteVikGodot.Core;

namespace BirdGame.UI;

public partial class VersionDisplay : Label
{
    public override void _Ready()
    {
        Text = VersionManager.GetVersion().ToString();
    }
}
