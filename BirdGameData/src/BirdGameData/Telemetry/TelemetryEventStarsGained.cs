/*
 * Telemetry event stars_gained pairing the stars earned with the photo's guidebook details and
 * whether it was the first photo in its slot.
 */
namespace BirdGameData.Telemetry;

using System.Collections.Generic;
using Newtonsoft.Json;
using WelteVik.Generated;
using WelteVikCore.Configuration;
using WelteVikCore.Telemetry;

[SerializedTypeId("stars_gained")]
public class TelemetryEventStarsGained : TelemetryEvent, ITelemetryEventInvolvingBirds
{
	[JsonProperty("gained_stars")]
	public int GainedStars { get; set; }

	[JsonProperty("photo_info")]
	public GuidebookPhotoInfo GuidebookPhotoInfo = new GuidebookPhotoInfo();

	[JsonProperty("is_first_photo_in_slot")]
	public bool IsFirstPhotoInSlot { get; set; }

    /// <summary>
    /// The species is read from the nested photo info at call time, so replacing that object
    /// changes what is reported.
    /// </summary>
    public IEnumerable<BirdSpeciesEnum> GetInvolvedBirds()
    {
        yield return this.GuidebookPhotoInfo.BirdSpecies;
    }
}
