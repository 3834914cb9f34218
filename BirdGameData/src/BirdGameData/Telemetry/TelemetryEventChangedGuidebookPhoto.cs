/*
 * Telemetry event change_guidebook_photo recording the pose and species of a guidebook photo, and
 * reporting that species for bird usage stats.
 */
namespace BirdGameData.Telemetry;

using System.Collections.Generic;
using Newtonsoft.Json;
using BirdGameData.Serialization;
using WelteVik.Generated;
using WelteVikCore.Configuration;
using WelteVikCore.Telemetry;

[SerializedTypeId("change_guidebook_photo")]
public class TelemetryEventChangedGuidebookPhoto : TelemetryEvent, ITelemetryEventInvolvingBirds
{
	[JsonProperty("pose")]
	public GuidebookPose Pose { get; set; }

	[JsonProperty("bird_species")]
	public BirdSpeciesEnum Bird { get; set; }

    /// <summary>
    /// Always a single-element sequence holding the current species.
    /// </summary>
    public IEnumerable<BirdSpeciesEnum> GetInvolvedBirds()
    {
        yield return Bird;
    }
}
