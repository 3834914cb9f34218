namespace BirdGameData.Serialization;

/// <summary>
/// Header is first, so it is the default value.
/// </summary>
public enum ScoreEntryType
{
    Header,
    Normal,
    NoScore,
    Total,
    GuidebookStar,
    Shiny
}
