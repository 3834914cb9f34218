/*
 * Shows one cosmetic eye by copying its white and pupil textures into the child TextureRect nodes
 * named White and Pupil.
 */
#region

using BirdGameData.Core;
using Godot;
using WelteVikGodot.Core;

#endregion

namespace BirdGame.UI;

public partial class PlayerEyeUi : Control
{
	public void Initialize(CosmeticEye eye)
	{
		_white.Get(this).Texture = eye.White;
		_pupil.Get(this).Texture = eye.Pupil;
	}

	private readonly CachedNode<TextureRect> _pupil = new("Pupil");
	private readonly CachedNode<TextureRect> _white = new("White");
}
