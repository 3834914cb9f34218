namespace BirdGame.UI;

using Godot;
using BirdGame.Core;
using WelteVikGodot.Core;

public partial class PauseMenuTabsNavigation : Control
{
}
