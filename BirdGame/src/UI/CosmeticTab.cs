namespace BirdGame.UI;

/// <summary>
/// The tabs of the character creator; each CosmeticsMenuTab says which one it is.
/// </summary>
public enum CosmeticTab
{
    Color,
    Mouth,
    LeftEye,
    RightEye,
    Hat,
    Shirt,
    Accessory,
    Camera,
    Binoculars
}
