namespace BirdGame.Birds;

/// <summary>
/// The kind of ground a wander zone offers, set on each WanderZoneOwner in the level.
/// </summary>
public enum WanderType
{
    Ground,
    Water
}
