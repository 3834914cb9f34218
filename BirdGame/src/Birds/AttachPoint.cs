/*
 * A hangout spot whose world position is read live from a provider. It accepts any biome and holds
 * at most one bird, and joining is handed to the world state.
 */
using BirdGame.Core;
using BirdGameData.Core;
using Godot;
using WelteVikGodot.Core;

namespace BirdGame.Birds;

public class AttachPoint : Hangout
{
	public AttachPoint(uint id, Vector3Provider positionProvider, PerchPointDescriptor? perchDescriptor)
		: base(id, Vector3.Zero, perchDescriptor ?? PerchPointDescriptor.Wildcard)
	{
		_positionProvider = positionProvider;
		IsBiomeAgnostic = true;
	}

	public Vector3 WorldPosition => _positionProvider.Value;

	public override void HostJoin(WorldState state, int birdId) => state.HostAttachBirdToPoint(birdId, Id);

	public override bool IsFull(WorldState state) => HostOccupants.Count >= 1;

	private readonly Vector3Provider _positionProvider;
}
