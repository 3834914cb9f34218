/*
 * Immutable value pairing a 3D position with one float rotation, built positionally and
 * deconstructible back into both parts.
 */
using Godot;
using WelteVikGodot.Core;

namespace BirdGame.Core;

public readonly record struct PositionAndFacingDirection
{
	public PositionAndFacingDirection(Vector3 Position, float Rotation)
	{
		this.Position = Position;
		this.Rotation = Rotation;
	}

	public Vector3 Position { get; init; }
	public float Rotation { get; init; }

	/// <summary>
	/// Lets callers unpack it as var (position, rotation) = value.
	/// </summary>
	public void Deconstruct(out Vector3 Position, out float Rotation)
	{
		Position = this.Position;
		Rotation = this.Rotation;
	}
}
