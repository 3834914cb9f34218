/*
 * Telemetry event photos_developed summarizing stars and money gained, counts of photos,
 * guidebook-qualifying photos and birds pictured, an average star rating, and the set of species
 * seen, which also feeds bird usage stats.
 */
namespace BirdGameData.Telemetry;

using System.Collections.Generic;
using Newtonsoft.Json;
using WelteVik.Generated;
using WelteVikCore.Configuration;
using WelteVikCore.Telemetry;

[SerializedTypeId("photos_developed")]
public class TelemetryEventPhotosDeveloped : TelemetryEvent, ITelemetryEventInvolvingBirds
{
	[JsonProperty("gained_stars")]
	public int GainedStars { get; set; }

	[JsonProperty("number_of_guidebook_qualifying_photos")]
	public int GuidebookQualifyingPhotos { get; set; }

	/// <summary>
	/// The set of bird species in photos.
	/// </summary>
	[JsonProperty("birds_used")]
	public HashSet<BirdSpeciesEnum> BirdSpeciesUsed { get; set; } = new HashSet<BirdSpeciesEnum>();

    /// <summary>
    /// Returns the set itself rather than a copy, so each species appears once and later changes to
    /// the set show through to callers.
    /// </summary>
    public IEnumerable<BirdSpeciesEnum> GetInvolvedBirds()
    {
        return BirdSpeciesUsed;
    }

    [JsonProperty("money_gained")]
	public int GainedMoney { get; set; }

	/// <summary>
	/// The total number of photos developed
	/// </summary>
	[JsonProperty("number_of_photos_developed")]
	public int CountPhotosDeveloped { get; set; }

	/// <summary>
	/// A float field in the JSON.
	/// </summary>
	[JsonProperty("average_star_rating")]
	public float AverageStarRating { get; set; }

	[JsonProperty("number_of_birds_pictured")]
	public int TotalBirdsPictured { get; set; }
}
