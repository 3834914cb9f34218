using WelteVikCore.Core;
using WelteVikCore.Core.Misc;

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
    Above
}
