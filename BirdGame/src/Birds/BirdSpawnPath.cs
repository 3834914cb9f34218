using BirdGame.Core;
using Godot;

namespace BirdGame.Birds;

// This is in a separate node so that there can be the possibility of having multiple spawn paths on different parts of the map
public partial class BirdSpawnPath : Path3D
{
	public Vector3 GetRandomPositionAlongPath()
	{
		// Scales a random fraction by the baked length, so points are even along the curve's
		// length.
		return Curve.SampleBaked(Global.CleanRandom.NextFloat() * Curve.GetBakedLength());
	}
}
