namespace BirdGame.Core;

/// <summary>
/// Which of the game's viewports was just set.
/// </summary>
public enum ViewportType
{
    /// <summary>
    /// The viewport that renders the 3D world.
    /// </summary>
    World
}
