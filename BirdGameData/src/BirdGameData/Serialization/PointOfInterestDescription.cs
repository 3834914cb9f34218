/*
 * Records a point of interest seen in a photo and whether it was the first sighting.
 */
using Newtonsoft.Json;
using WelteVik.Generated;
using WelteVikCore.Core;

namespace BirdGameData.Serialization;

public record struct PointOfInterestDescription(
	[property: JsonProperty("point_of_interest_uid")] PointOfInterestEnum Config,
	[property: JsonProperty("is_first_sight")] bool IsFirstSight
);
