using Godot;
using WelteVik.Generated;

namespace BirdGame.UI;

/// <summary>
/// A tab page that names itself: TabContainerWithCustomNames shows its icons instead of the node
/// name.
/// </summary>
public interface ITabWithCustomName
{
    LocalizationTableIds GetCustomTabNameLocKey();
    Texture2D GetNormalIcon();
    Texture2D GetSelectedIcon();
}
