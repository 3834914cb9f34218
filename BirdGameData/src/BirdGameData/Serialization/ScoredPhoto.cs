using BirdGameData.Core;
using WelteVik.Generated;

namespace BirdGameData.Serialization;

/// <summary>
/// Looks up a text by its slug, filling {0}, {1}... from the arguments.
/// </summary>
public delegate TranslatedString Translator(string slug, params object[] templateArguments);

/// <summary>
/// A photograph being developed: its score lines, its own star rating and the guidebook stars it
/// changed.
/// </summary>
public class ScoredPhoto
{
    public ScoredPhoto(Photograph photograph)
    {
        Photograph = photograph;
    }

    public Photograph Photograph { get; }

    /// <summary>
    /// Stars of the guidebook slot before and after this photo, and the stars it gained. Set while
    /// developing; all 0 otherwise.
    /// </summary>
    public int PreviousStarCount { get; private set; }
    public int NewStarCount { get; private set; }
    public int StarDelta { get; private set; }

    public void SetStarDelta(int previousStarCount, int newStarCount, int starDelta)
    {
        PreviousStarCount = previousStarCount;
        NewStarCount = newStarCount;
        StarDelta = starDelta;
    }

    /// <summary>
    /// The star rating (0 to 3) of the photo's guidebook bird; 0 when no bird qualifies.
    /// </summary>
    public int CalculateOwnStarCount(bool shouldLogDetails)
    {
        return Photograph.GuidebookStarBird()?.StarRating(shouldLogDetails) ?? 0;
    }

    /// <summary>
    /// The money the photo earns: the sum of the lines that are credited.
    /// </summary>
    public int TotalScore()
    {
        return ScoreEntries((slug, _) => new TranslatedString(slug)).Where(a => a.ShouldAdd()).Sum(a => a.Value);
    }

    /// <summary>
    /// Per qualifying bird: its rarity value (divided by one more than the times that bird was
    /// photographed before), then bonuses for size, centring, framing, pose, flight, lifers and
    /// shinies. Then bonuses for several birds, points of interest, other players and guidebook
    /// stars gained. A photo with none of these gets one "nothing" line.
    /// </summary>
    public IEnumerable<ScoreEntry> ScoreEntries(Translator translated)
    {
        var entries = new List<ScoreEntry>();
        var birds = Photograph.AllQualifyingBirds().ToList();

        foreach (var bird in birds)
        {
            entries.AddRange(BirdEntries(bird, translated));
        }

        entries.AddRange(GroupEntries(birds, translated));

        foreach (var pointOfInterest in Photograph.PointsOfInterest)
        {
            var name = pointOfInterest.Config.ReadOrDefault().Name;
            entries.Add(pointOfInterest.IsFirstSight
                ? new ScoreEntry(translated("develop.point_of_interest_first_sighting", name), 10) { ScoreType = ScoreEntryType.OneTime }
                : new ScoreEntry(translated("develop.point_of_interest.repeat", name), 2) { ScoreType = ScoreEntryType.Normal });
        }

        if (Photograph.Players.Count > 0)
        {
            entries.Add(new ScoreEntry(translated("develop.other_player", Photograph.Players.Count), 2 * Photograph.Players.Count)
            {
                ScoreType = ScoreEntryType.Normal,
                Achievement = AchievementEnum.PictureOfAFriend
            });
        }

        if (StarDelta > 0)
        {
            entries.Add(new ScoreEntry(translated("develop.guidebook_star_bonus", StarDelta), 10 * StarDelta)
            {
                ScoreType = ScoreEntryType.Trophy
            });
        }

        if (entries.Count == 0)
        {
            entries.Add(new ScoreEntry(translated("develop.nothing"), 0) { ScoreType = ScoreEntryType.NoScore });
        }

        return entries;
    }

    private static IEnumerable<ScoreEntry> BirdEntries(BirdDescriptionWrapper bird, Translator translated)
    {
        var description = bird.Description;
        var species = bird.BirdSpecies;
        var rarity = species.Rarity.ReadOrDefault();
        var repeatDivisor = Math.Max(description.RepeatCount, 0) + 1;
        var value = rarity.ScoreValue / repeatDivisor;

        yield return description.RepeatCount > 0
            ? new ScoreEntry(translated("develop.bird_and_rarity_repeat", species.BirdNameLocalized, rarity.RarityNameLocalized, description.RepeatCount), value) { ScoreType = ScoreEntryType.Normal }
            : new ScoreEntry(translated("develop.bird_and_rarity", species.BirdNameLocalized, rarity.RarityNameLocalized), value) { ScoreType = ScoreEntryType.Normal };

        var size = description.CalculateSizeRating();
        yield return RatingEntry(translated, size switch
        {
            >= .8f => ("develop.size.perfect", 3),
            >= .6f => ("develop.size.very_good", 2),
            >= .4f => ("develop.size.mid", 1),
            >= .25f => ("develop.size.mid_bad", 0),
            _ => ("develop.size.bad", 0)
        });

        yield return RatingEntry(translated, description.CalculateCenterRating() switch
        {
            >= 1f => ("develop.centered.perfect", 2),
            >= .6f => ("develop.centered.mid", 1),
            >= .3f => ("develop.centered.mid_bad", 0),
            _ => ("develop.centered.bad", 0)
        });

        var framing = description.CalculateFramingRating();
        yield return RatingEntry(translated, size > 1.2f
            ? ("develop.framing.too_big", 0)
            : framing switch
            {
                >= 1f => ("develop.framing.good", 1),
                >= .6f => ("develop.framing.mid", 0),
                _ => ("develop.framing.bad", 0)
            });

        yield return RatingEntry(translated, description.Pose.GetPoseRating() switch
        {
            >= 1f => ("develop.pose.perfect", 2),
            >= .5f => ("develop.pose.mid", 1),
            _ => ("develop.pose.bad", 0)
        });

        if (description.IsFlying)
        {
            yield return new ScoreEntry(translated("develop.flying"), 2) { ScoreType = ScoreEntryType.Normal };
        }

        if (description.IsLifer)
        {
            yield return new ScoreEntry(translated("develop.lifer", species.BirdNameLocalized), 5) { ScoreType = ScoreEntryType.OneTime };
        }

        if (description.IsShiny)
        {
            if (description.IsFirstShiny)
            {
                yield return new ScoreEntry(translated("develop.first_shiny"), 5 * rarity.ScoreValue) { ScoreType = ScoreEntryType.Rainbow };
            }
            else if (description.RepeatCount > 0)
            {
                yield return new ScoreEntry(translated("develop.shiny_with_penalty"), 2 * rarity.ScoreValue / repeatDivisor) { ScoreType = ScoreEntryType.GuidebookShiny };
            }
            else
            {
                yield return new ScoreEntry(translated("develop.shiny"), 2 * rarity.ScoreValue) { ScoreType = ScoreEntryType.GuidebookShiny };
            }
        }
    }

    /// <summary>
    /// A bonus line, or a note without value when the rating earns nothing.
    /// </summary>
    private static ScoreEntry RatingEntry(Translator translated, (string Slug, int Value) rating)
    {
        return new ScoreEntry(translated(rating.Slug), rating.Value)
        {
            ScoreType = rating.Value > 0 ? ScoreEntryType.Normal : ScoreEntryType.Subnote
        };
    }

    /// <summary>
    /// Two birds of one species, and a male and a female of one bird (same scientific name, opposite
    /// sex configs), each earn a bonus and an achievement.
    /// </summary>
    private static IEnumerable<ScoreEntry> GroupEntries(List<BirdDescriptionWrapper> birds, Translator translated)
    {
        if (birds.GroupBy(a => a.Description.Species).Any(a => a.Count() > 1))
        {
            yield return new ScoreEntry(translated("develop.multiple_birds_same_species"), 3)
            {
                ScoreType = ScoreEntryType.Normal,
                Achievement = AchievementEnum.TwoBirdsSameSpecies
            };
        }

        var hasOppositeSexes = birds
            .Select(a => a.BirdSpecies)
            .Where(a => a.Sex != BirdSex.Unspecified && !string.IsNullOrEmpty(a.ScientificName))
            .GroupBy(a => a.ScientificName)
            .Any(a => a.Select(b => b.Sex).Distinct().Count() > 1);
        if (hasOppositeSexes)
        {
            yield return new ScoreEntry(translated("develop.multiple_birds_different_sex"), 5)
            {
                ScoreType = ScoreEntryType.Normal,
                Achievement = AchievementEnum.TwoBirdsOppositeSex
            };
        }
    }
}
