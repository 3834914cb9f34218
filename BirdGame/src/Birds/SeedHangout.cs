/*
 * An animated hangout that also records the id of the owning player; all other behaviour comes
 * from AnimatedHangout.
 */
using BirdGameData.Core;
using Godot;

namespace BirdGame.Birds;

public class SeedHangout : AnimatedHangout
{
    public SeedHangout(uint id, Vector3 canonicalPosition, PerchPointDescriptor perchDescriptor,
        BirdHangoutAnimation hangoutAnimation, int maxOccupants, int ownerPlayerId) : base(id, canonicalPosition,
        perchDescriptor, hangoutAnimation, maxOccupants)
    {
        OwnerPlayerId = ownerPlayerId;
    }

    public int OwnerPlayerId { get; }
}
