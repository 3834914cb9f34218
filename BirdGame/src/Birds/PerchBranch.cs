/*
 * A hangout that never reports itself full. A bird joins by asking the world state to send that
 * bird to this branch's id.
 */
using BirdGame.Core;
using BirdGameData.Core;
using Godot;

namespace BirdGame.Birds;

public class PerchBranch : Hangout
{
    public PerchBranch(uint id, PerchPointDescriptor perchDescriptor, Vector3 canonicalPosition)
        : base(id, canonicalPosition, perchDescriptor)
    {
    }

    public override void HostJoin(WorldState state, int birdId)
    {
        state.HostSendBirdToBranch(birdId, Id);
    }

    public override bool IsFull(WorldState state)
    {
        return false;
    }
}
