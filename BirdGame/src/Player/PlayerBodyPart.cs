namespace BirdGame.Player;

/// <summary>
/// Which of the player's colours a mesh wears: the body colour or the arm (hand) colour.
/// </summary>
public enum PlayerBodyPart
{
    Body,
    Arm
}
