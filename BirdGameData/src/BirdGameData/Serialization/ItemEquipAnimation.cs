namespace BirdGameData.Serialization;

/// <summary>
/// How the arms bring an item out when it is equipped.
/// </summary>
public enum ItemEquipAnimation
{
    /// <summary>
    /// Floats up into the hand and settles.
    /// </summary>
    Default,

    /// <summary>
    /// Also lifts the hand and flicks the item, as if pulling a trigger.
    /// </summary>
    GiveToPlayerWithLiftAndTrigger
}
