namespace BirdGameData.Serialization;

/// <summary>
/// How the arms show an item being used.
/// </summary>
public enum ItemUseAnimation
{
    /// <summary>
    /// No use animation.
    /// </summary>
    None,

    /// <summary>
    /// Raised above the head, e.g. a warp totem or a bell.
    /// </summary>
    RaiseAboveHead,

    /// <summary>
    /// Brought to the mouth, where it bursts, e.g. a whistle.
    /// </summary>
    ExplodeInMouth
}
