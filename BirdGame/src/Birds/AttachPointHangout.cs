/*
 * Single-bird hangout whose position comes from a live provider rather than a fixed point. The
 * base gets Vector3.Zero as its canonical position, and the hangout is marked biome agnostic.
 * Joining asks the world state to attach the bird to this point by id.
 */
using BirdGame.Core;
using BirdGameData.Core;
using Godot;
using WelteVikGodot.Core;

namespace BirdGame.Birds;

public class AttachPointHangout : Hangout
{
    private readonly Vector3Provider _positionProvider;
    
    public AttachPointHangout(uint id, Vector3Provider positionProvider, PerchPointDescriptor perchDescriptor) : base(id, Vector3.Zero, perchDescriptor)
    {
        _positionProvider = positionProvider;
        IsBiomeAgnostic = true;
    }

    public Vector3 WorldPosition => _positionProvider.Value;
    
    public override void HostJoin(WorldState state, int birdId)
    {
        state.HostAttachBirdToPoint(birdId, Id);
    }

    public override bool IsFull(WorldState state)
    {
        return HostOccupants.Count >= 1;
    }
}
