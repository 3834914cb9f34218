namespace BirdGame.Core;

/// <summary>
/// Where the local player's camera sits; ToggleThirdPerson cycles through these in order.
/// </summary>
public enum ThirdPersonState
{
    FirstPerson,
    CameraBehind,
    CameraInFront
}
