/*
 * Spins the control at _spinSpeed full turns per second; when reduced motion is enabled, _Ready
 * turns off per-frame processing so it stays still.
 */
#region

using BirdGame.Core;
using Godot;

#endregion

namespace BirdGame.UI;

public partial class PinwheelSpin : Control
{
	[Export] private float _spinSpeed = 1.0f;

	private readonly ParentCore _core = new();
	private GameCoreState CoreState => _core.State(this);

	public override void _Ready()
	{
		if (CoreState.SerializedState.Settings.ReducedMotion)
			SetProcess(false);
	}

	public override void _Process(double delta)
	{
		// With a speed of 1 and a delta of 0.5, this adds π radians, which is half a turn.
		Rotation += (float)delta * Mathf.Pi * 2f * _spinSpeed;
	}
}
