using WelteVikCore.Core;

namespace BirdGameData.Serialization;

/// <summary>
/// The names of these describe the bird's relationship to the camera.
/// </summary>
public enum BirdPoseType
{
    Left,
    Towards,
    Right,
    Away,
    Above,

    /// <summary>
    /// Names the game's bird visuals use for the same views: facing the camera, facing away with
    /// the head behind the body, and seen from below in flight.
    /// </summary>
    BackwardsLookingUp = Towards,
    BackwardsLookingDown = Away,
    Sideways = Above
}
