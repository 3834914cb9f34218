namespace BirdGameData.Serialization;

/// <summary>
/// ScoreCategory (a heading) is first, so it is the default value.
/// </summary>
public enum ScoreEntryType
{
    ScoreCategory,
    Normal,
    NoScore,
    Total,
    Trophy,
    GuidebookShiny,
    OneTime,
    Subnote,
    Rainbow
}
