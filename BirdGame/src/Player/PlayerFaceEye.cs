/*
 * Shows one eye of a player's face by putting the white texture on this sprite and the pupil
 * texture on the child at PupilPivot/Pupil.
 */
using BirdGameData.Core;
using BirdGameData.Serialization;
using Godot;
using WelteVik.Generated;
using WelteVikGodot.Core;

namespace BirdGame.Player;

public partial class PlayerFaceEye : PlayerFacePart
{
	private readonly CachedNode<Sprite3D> _pupil = new("PupilPivot/Pupil");

	[Export] private LeftOrRight _side;

	public void SetEye(CosmeticEye eyeResource)
	{
		Texture = eyeResource.White;
		_pupil.Get(this).Texture = eyeResource.Pupil;
	}

	protected override void OnCosmeticsApplied(CosmeticsStructure cosmeticsStructure)
	{
		// The exported side picks which eye of the cosmetics set this node shows.
		var eye = _side == LeftOrRight.Left
			? cosmeticsStructure.LeftEye
			: cosmeticsStructure.RightEye;

		SetEye(eye.ReadOrDefault());
	}
}
