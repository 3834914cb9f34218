using System.Linq;

namespace BirdGameData.Serialization;

/// <summary>
/// Different from a BirdPose. A BirdPose is an interaction between two game objects.
/// The game can have an unlimited number of BirdPoses at any one time.
/// GuidebookPose is an enumation for the limited scope of sequestered screenshots we take to be represented in the guidebook.
/// </summary>
public enum GuidebookPose
{
    Unknown,
    PerchedSideView,
    PerchFrontView,
    InFlight,
    PerchBehindView,

    /// <summary>
    /// Short names the game's code uses for the poses above.
    /// </summary>
    Side = PerchedSideView,
    Front = PerchFrontView,
    Flying = InFlight,
    Back = PerchBehindView,
}
