namespace BirdGameData.Serialization;

/// <summary>
/// None is the default value and means no slot.
/// </summary>
public enum ApparelSlot
{
    None,
    Hat,
    Shirt,
    Accessory,
    Camera,
    Binoculars,
    /// <summary>
    /// The slot on the player's back, where the camera hangs.
    /// </summary>
    Back = Camera
}
