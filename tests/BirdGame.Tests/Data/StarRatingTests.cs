/*
 * Checks a bird description's star rating and photo qualification from its head, feet and center
 * screen positions, given as fractions of the frame.
 */
using BirdGameData.Serialization;
using Godot;
using Xunit;

namespace BirdGame.Tests.Data;

public class StarRatingTests
{
    private static BirdDescription Bird(Vector2 head, Vector2 feet, Vector2 center) => new()
    {
        Version = BirdDescription.FormatVersion.CURRENT_VERSION,
        Pose = new BirdPose(BirdPoseType.Left, BirdPoseType.Left),
        HeadPositionPercent = head,
        FeetPositionPercent = feet,
        CenterScreenPercent = center,
    };

    [Fact]
    public void ABigCentredBirdEarnsThreeStarsAndASmallOffCentreOneNone()
    {
        // The big bird spans 0.8 of the frame height (head .1, feet .9) at the center, giving 3
        // stars; the small one spans 0.02 near a corner, giving 0.
        var big = Bird(new Vector2(.5f, .1f), new Vector2(.5f, .9f), new Vector2(.5f, .5f));
        var small = Bird(new Vector2(.9f, .9f), new Vector2(.9f, .92f), new Vector2(.9f, .91f));

        Assert.Equal(3, big.StarRating());
        Assert.True(big.QualifiesForPhoto());
        Assert.Equal(0, small.StarRating());
        Assert.False(small.QualifiesForPhoto());
    }

    [Fact]
    public void ABirdCentredOutsideTheFrameDoesNotQualify()
    {
        // A center x of 1.1 lies past the right edge, so the bird fails despite its 0.8 span.
        var outside = Bird(new Vector2(1.1f, .1f), new Vector2(1.1f, .9f), new Vector2(1.1f, .5f));

        Assert.False(outside.QualifiesForPhoto());
    }
}
