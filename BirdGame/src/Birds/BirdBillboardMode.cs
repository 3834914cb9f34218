namespace BirdGame.Birds;

/// <summary>
/// How BillboardTransform turns a bird's sprites each frame.
/// </summary>
public enum BirdBillboardMode
{
    /// <summary>
    /// Faces the camera fully, tilting with it.
    /// </summary>
    LookAtCamera,
    /// <summary>
    /// Faces the camera but only turns about the vertical axis.
    /// </summary>
    LookAtCameraUpright,
    /// <summary>
    /// Lies flat and points along the direction of movement, as seen from below while soaring.
    /// </summary>
    FlatDownWithMovementDirection
}
