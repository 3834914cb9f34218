using BirdGameData.Core;
using WelteVik.Generated;

namespace BirdGameData.Serialization;

/// <summary>
/// One line of a developed photo's score. Made with only a text and a value, it is a total line,
/// which is shown but not credited again.
/// </summary>
public record ScoreEntry(TranslatedString Text, int Value)
{
    public ScoreEntryType ScoreType { get; init; } = ScoreEntryType.Total;

    /// <summary>
    /// Earned when the line is shown; None for most lines.
    /// </summary>
    public AchievementEnum Achievement { get; init; } = AchievementEnum.None;

    /// <summary>
    /// Whether the value is credited to the wallet. Headings, notes and totals are not.
    /// </summary>
    public bool ShouldAdd() => ScoreType is not (ScoreEntryType.ScoreCategory or ScoreEntryType.NoScore
        or ScoreEntryType.Subnote or ScoreEntryType.Total);

    /// <summary>
    /// "$12" for a total, "+$3" or "-$3" for a credited line, empty for a line without value.
    /// </summary>
    public string ValueAsString()
    {
        if (ScoreType == ScoreEntryType.Total)
        {
            return $"${Value}";
        }

        if (Value == 0 && !ShouldAdd())
        {
            return string.Empty;
        }

        return Value < 0 ? $"-${-Value}" : $"+${Value}";
    }
}
