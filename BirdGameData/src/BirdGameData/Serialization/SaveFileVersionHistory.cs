using System.Linq;

namespace BirdGameData.Serialization;

/// <summary>
/// Keeps track of the versioning system for save files. This system is different from game version.
/// </summary>
public enum SaveFileVersionHistory
{
    Unknown,
    PrePlaytest1,
    Demo1,
    Demo2,
    FullGameLaunch,
}
