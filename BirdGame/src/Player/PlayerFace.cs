/*
 * Groups a player's face parts and exposes the mouth child, found at node path "Mouth", to other
 * code.
 */
using BirdGameData.Core;
using Godot;
using WelteVikGodot.Core;

namespace BirdGame.Player;

public partial class PlayerFace : Node3D
{
	private CachedNode<PlayerFaceEye> _leftEye = new("LeftEye");
	private CachedNode<PlayerFaceEye> _rightEye = new("RightEye");
	private readonly CachedNode<PlayerFaceMouth> _mouth = new("Mouth");

	private float _elapsedTime;

	public PlayerFaceMouth Mouth => _mouth.Get(this);
}
