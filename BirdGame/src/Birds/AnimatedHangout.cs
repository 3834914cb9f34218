/*
 * Hangout where birds play a given animation, capped at a fixed number of occupants. Joining is
 * handed to the world state together with this hangout's id.
 */
using BirdGame.Core;
using BirdGameData.Core;
using Godot;

namespace BirdGame.Birds;

public class AnimatedHangout : Hangout
{
    private readonly int _maxOccupants;
    
    public AnimatedHangout(uint id, Vector3 canonicalPosition, PerchPointDescriptor perchDescriptor, 
        BirdHangoutAnimation hangoutAnimation, int maxOccupants) : base(id, canonicalPosition, perchDescriptor)
    {
        HangoutAnimation = hangoutAnimation;
        _maxOccupants = maxOccupants;
    }
    
    public BirdHangoutAnimation HangoutAnimation { get; }
    
    public override void HostJoin(WorldState state, int birdId)
    {
        state.HostSendBirdToAnimatedHangout(birdId, Id);
    }

    public override bool IsFull(WorldState state)
    {
        // The cap counts host occupants. With a cap of 3 it reports full at three birds, and a cap
        // of zero or less is always full.
        return HostOccupants.Count >= _maxOccupants;
    }

    public override string ToString()
    {
        return $"AnimatedHangout ({HangoutAnimation}) {Id}";
    }
}
