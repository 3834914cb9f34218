/*
 * Turns an eye pivot each frame toward the nearest other player within 10 units, then, after 0.75
 * seconds with no one that close, eases it back to straight ahead. Afterwards the pupil is pushed
 * toward the active camera so it shows in front of the eye. A debug flag turns the effect off and
 * restores the rest pose.
 */
using System;
using BirdGame.Core;
using Godot;
using WelteVikGodot.Core;

namespace BirdGame.Player;

public partial class PlayerEyePivot : Node3D
{
	private readonly ParentWorldOwner _worldOwner = new();
	private readonly CachedAncestor<PlayerThirdPersonVisuals> _playerPivot = new();
	private readonly CachedNode<Node3D> _pupil = new("Pupil");
	private readonly CachedAncestor<PlayerController> _selfPlayer = new();
	private readonly ParentCore _core = new();

	private float _cooldown;
	private float _previousRotation;
	private Vector3 _pupilStartingPosition;

	private WorldState State => _worldOwner.State(this);
	private GameCoreState CoreState => _core.State(this);
	private Node3D Pupil => _pupil.Get(this);

	public override void _Ready()
	{
		// Rest offset, restored before each aim and camera nudge so that nudges don't build up
		// across frames.
		_pupilStartingPosition = Pupil.Position;
	}

	public override void _Process(double delta)
	{
		if (!IsVisibleInTree())
		{
			return;
		}

		if (!CoreState.Debug.IsPupilEnabled)
		{
			Rotation = Vector3.Zero;
			Pupil.Position = _pupilStartingPosition;
			return;
		}

		var self = _selfPlayer.GetOrNull(this);
		var originPosition = GlobalPosition;

		if (self != null)
		{
			originPosition = self.GlobalPosition;
		}

		(Vector3 position, float distance, PlayerController player)? other = null;

		// The strict comparison keeps the first of several equally near players.
		foreach (var otherPlayer in State.PlayerList.AllPlayers())
		{
			if (otherPlayer == self)
			{
				continue;
			}

			var otherPosition = otherPlayer.GlobalPosition;
			var diff = otherPosition - originPosition;
			var distance = diff.Length();

			if (other == null || distance < other.Value.distance)
			{
				other = (otherPosition, distance, otherPlayer);
			}
		}

		if (other.HasValue && other.Value.distance < 10f)
		{
			Pupil.Position = _pupilStartingPosition;

			var position = other.Value.position;
			// The target is set to the pivot's own height so LookAt only turns about Y.
			position.Y = GlobalPosition.Y;
			LookAt(position);

			const float maxRotation = Mathf.Pi * 0.8f;

			var rot = Rotation;
			rot.Y = Math.Clamp(Rotation.Y, -maxRotation, maxRotation);
			Rotation = rot;
			_cooldown = 0.75f;
		}
		else
		{
			_cooldown -= (float) delta;

			if (_cooldown <= 0)
			{
				var rot = Rotation;
				// Yaw shrinks by 10% per frame, e.g. 1.0 rad falls to about 0.35 after ten frames.
				rot.Y = Rotation.Y * 0.9f;
				Rotation = rot;
			}
		}

		CheatOutPupil();
	}

	private void CheatOutPupil()
	{
		var camera = GetViewport().GetCamera3D();
		if (camera != null)
		{
			Pupil.Position = _pupilStartingPosition;

			var startingDirection = camera.GlobalPosition - GlobalPosition;
			var directionRelativeToAngle =
				camera.GlobalPosition - Pupil.GlobalPosition;

			// A pupil that is already nearer the camera than the pivot needs no nudge.
			var cameraIsCloserThanLookAt = startingDirection.Length() > directionRelativeToAngle.Length();

			if (cameraIsCloserThanLookAt)
			{
				return;
			}

			const float centimetersToMoveBy = 0.001f;
			// Moves the pupil toward the camera until it is 0.001 nearer than the pivot.
			var delta = directionRelativeToAngle.Length() - startingDirection.Length();
			var centimetersToMove = directionRelativeToAngle.Normalized() * (delta + centimetersToMoveBy);
			Pupil.GlobalPosition += centimetersToMove;
		}
	}
}
