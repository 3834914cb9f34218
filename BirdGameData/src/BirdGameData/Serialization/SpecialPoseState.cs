/*
 * Special pose states; the two Force names share their values with LeftAndRightOnly and Sideways.
 */
namespace BirdGameData.Serialization;

public enum SpecialPoseState
{
    None,
    LeftAndRightOnly,
    Sideways,
    LeftOnly,
    RightOnly,
    TowardsOnly, 
    AwayOnly,
    ForceLeftRightDoNotLookAtCamera = LeftAndRightOnly,
    ForceSideways = Sideways,
}
