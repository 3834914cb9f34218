namespace BirdGame.BirdAi;

/// <summary>
/// The tag sent next to a bird command's bytes, so the receiver knows which struct to rebuild them
/// into (see BirdAiUtilities.UnmarshallBirdCommand). The values travel as ints, so new members go at
/// the end.
/// </summary>
public enum BirdCommandType
{
    TravelThenDance,
    TravelThenSoar,
    TravelThenAttach,
    TravelThenWander,
    Tweet,
    Migrate,
    Delete,
    Spawn,
    Pose,
    TravelThenPeck,
    TravelToAnimatedHangout
}
