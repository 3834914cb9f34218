using Newtonsoft.Json;
using WelteVik.Generated;

namespace BirdGameData.Serialization;

/// <summary>
/// Names a guidebook photo slot: either a bird slot or a point of interest. Used to mark photos as
/// recently added.
/// </summary>
public record GuidebookPhotoId(
    [property: JsonProperty("guidebook_key")] GuidebookKey? GuidebookKey,
    [property: JsonProperty("point_of_interest")] PointOfInterestEnum? PointOfInterestEnum)
{
    public static GuidebookPhotoId Bird(GuidebookKey key) => new(key, null);

    public static GuidebookPhotoId PointOfInterest(PointOfInterestEnum pointOfInterest) => new(null, pointOfInterest);
}
