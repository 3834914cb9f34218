namespace BirdGameData.Core;

/// <summary>
/// The idle motion a species plays while standing.
/// </summary>
public enum BirdIdleAnimationType
{
    /// <summary>
    /// Turns left and right; the body itself stays still.
    /// </summary>
    LeftAndRight,

    /// <summary>
    /// Bobs the body forward and down.
    /// </summary>
    Front,

    /// <summary>
    /// Moves only the head.
    /// </summary>
    Head,

    /// <summary>
    /// Bounces in place; such birds get no extra hop while moving on the ground.
    /// </summary>
    Bounce
}
