/*
 * Serializable photo record of species, pose and stars, with a derived guidebook key that is left
 * out of the JSON.
 */
namespace BirdGameData.Telemetry
{
	using BirdGameData.Serialization;
	using Newtonsoft.Json;
	using WelteVik.Generated;

	public class GuidebookPhotoInfo
	{
		[JsonProperty("pose")]
		public GuidebookPose Pose { get; set; }

		[JsonProperty("bird_species")]
		public BirdSpeciesEnum BirdSpecies { get; set; }

		/// <summary>
		/// Rebuilt on each read, so it tracks later changes to species or pose.
		/// </summary>
		[JsonIgnore]
		public GuidebookKey GuidebookKey => new GuidebookKey(this.BirdSpecies, this.Pose);

		[JsonProperty("total_stars")]
		public int TotalStars { get; set; }
	}
}
