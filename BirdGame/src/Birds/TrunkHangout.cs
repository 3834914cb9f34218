using BirdGame.Core;
using WelteVikCore.Core;
using BirdGameData.Core;
using Godot;

namespace BirdGame.Birds;

/// <summary>
/// A basic location that a single bird can 'hang' at.
/// </summary>
public class TrunkHangout : Hangout
{
    public TrunkHangout(uint id, Vector3 canonicalPosition, PerchPointDescriptor perchDescriptor) : base(id, canonicalPosition, perchDescriptor)
    {
    }

    public override void HostJoin(WorldState state, int birdId)
    {
        state.HostSendBirdToTrunk(birdId, Id);
    }

    /// <summary>
    /// Full as soon as one host occupant is present, which keeps this spot to a single bird.
    /// </summary>
    public override bool IsFull(WorldState state)
    {
        return HostOccupants.Count >= 1;
    }
}
