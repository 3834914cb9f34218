namespace BirdGame.UI;

/// <summary>
/// The tutorial signs in the world, in the order the player meets them.
/// </summary>
public enum TutorialTextPage
{
    HowToReadyCamera,
    HowToZoomAndTakePictures,
    HowToUseGuidebook,
    HowToEmote
}
