/*
 * Sets the label's font colour with a black outline for light colours and a white outline for dark
 * ones.
 */
using Godot;

namespace BirdGame.Player;

public partial class NameplateUi : Label
{
	public Color FontColor { get => GetThemeColor("font_color"); set { AddThemeColorOverride("font_color", value); if (value.Luminance > 0.5) { AddThemeColorOverride("font_outline_color", Colors.Black); } else { AddThemeColorOverride("font_outline_color", Colors.White); } } }

}
