/*
 * Builds a face from cosmetic enum values: each eye enum is resolved with ReadOrDefault and handed
 * to its child PlayerEyeUi, and the Mouth node shows the mouth's closed texture.
 */
#region

using Godot;
using WelteVik.Generated;
using WelteVikGodot.Core;

#endregion

namespace BirdGame.UI;

public partial class PlayerFaceUi : Control
{
	public void Initialize(CosmeticEyeEnum leftEye, CosmeticEyeEnum rightEye, CosmeticMouthEnum mouth)
	{
		_leftEye.Get(this).Initialize(leftEye.ReadOrDefault());
		_rightEye.Get(this).Initialize(rightEye.ReadOrDefault());
		// Only the Closed texture is assigned here.
		_mouth.Get(this).Texture = mouth.ReadOrDefault().Closed;
	}

	private readonly CachedNode<PlayerEyeUi> _leftEye = new("LeftEye");
	private readonly CachedNode<TextureRect> _mouth = new("Mouth");
	private readonly CachedNode<PlayerEyeUi> _rightEye = new("RightEye");
}
