using System;

namespace BirdGame.Core;

/// <summary>
/// The physics layers that the game's rays test, as bits of a collision mask.
/// </summary>
[Flags]
public enum CollisionMask : uint
{
    None = 0,
    /// <summary>
    /// Ground, trees, buildings: anything a player or a thrown seed stands on.
    /// </summary>
    Environment = 1 << 0,
    /// <summary>
    /// Bodies that hide a bird or player from the camera.
    /// </summary>
    BlocksLineOfSight = 1 << 1,
    /// <summary>
    /// Points of interest that a photograph can capture.
    /// </summary>
    IsPointOfInterest = 1 << 2
}
