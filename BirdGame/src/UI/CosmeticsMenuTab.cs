/*
 * Godot control for one cosmetics menu tab, exposing its editor-set cosmetic category, localized
 * name key and icons, substituting a shared missing texture when an icon is unassigned.
 */
using Godot;
using WelteVik.Generated;
using BirdGameData.Serialization;

namespace BirdGame.UI;

public partial class CosmeticsMenuTab : Control, ITabWithCustomName {
	[Export] private Texture2D? _normalIcon;
	[Export] private Texture2D? _selectedIcon;
	[Export] private CosmeticTab _tab;
	/// <summary>
	/// Stays None unless set in the editor.
	/// </summary>
	[Export] private LocalizationTableIds _tabNameLocId = LocalizationTableIds.None;

	public CosmeticTab Tab => _tab;

	public LocalizationTableIds GetCustomTabNameLocKey() => _tabNameLocId;

	public Texture2D GetNormalIcon() => _normalIcon ?? SerializationConstants.MissingTexture;
	public Texture2D GetSelectedIcon() => _selectedIcon ?? SerializationConstants.MissingTexture;

	/// <summary>
	/// Derived tabs may override this; the base returns null.
	/// </summary>
	public virtual Control? GetDefaultFocusNode() => null;
}
