/*
 * Each physics frame, copies the world camera's global position, rotation and field of view; with
 * no world camera it keeps its last pose.
 */
using Godot;

namespace BirdGame.Core;

public partial class CopyCurrentCamera : Camera3D
{
	private readonly ParentWorldOwner _parentWorldOwner = new();
	private Camera3D? _targetCamera;
	protected WorldState State => _parentWorldOwner.State(this);

	public override void _PhysicsProcess(double delta)
	{
		var camera = State.GetWorldCamera();
		if (camera != null)
		{
			GlobalPosition = camera.GlobalPosition;
			GlobalRotation = camera.GlobalRotation;
			Fov = camera.Fov;
		}
	}
}
