/*
 * Wraps a body part's local position and rotation as tweenables and keeps the pose it had at
 * construction, so animations can return to it. The parameterless form is not tied to a node and
 * starts at the origin with identity rotation.
 */
using ExTween;
using WelteVikGodot.Tweenables;
using Godot;

namespace BirdGame.Player;

public class TweenableBodyPart
{
	public TweenableBodyPart()
	{
		Position = new TweenableVector3();
		Rotation = new TweenableQuaternion();

		StartingPose = new PoseSnapshot(Vector3.Zero, Quaternion.Identity);
	}

	public TweenableBodyPart(Node3D node3d)
	{
		Position = node3d.TweenableLocalPosition();
		Rotation = node3d.TweenableLocalRotationQuaternion();

		// The starting pose is read from the node's local transform at the moment of construction.
		StartingPose = CurrentPose();
	}

	public readonly record struct PoseSnapshot(Vector3 Position, Quaternion Rotation);
	
	public PoseSnapshot StartingPose { get; }
	
	public TweenableVector3 Position { get; }
	public TweenableQuaternion Rotation { get; }

	public PoseSnapshot CurrentPose()
	{
		// The tweenables are converted to their current Vector3 and Quaternion values, so the
		// snapshot does not follow later tweening.
		return new PoseSnapshot(Position, Rotation);
	}
 }
