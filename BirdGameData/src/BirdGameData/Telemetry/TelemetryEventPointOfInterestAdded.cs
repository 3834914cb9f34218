/*
 * Telemetry event point_of_interest_added with one enum field; left unset, it serializes as the
 * enum's zero value.
 */
namespace BirdGameData.Telemetry;

using Newtonsoft.Json;
using WelteVikCore.Configuration;
using WelteVikCore.Telemetry;
using WelteVik.Generated;

[SerializedTypeId("point_of_interest_added")]
public class TelemetryEventPointOfInterestAdded : TelemetryEvent
{
	[JsonProperty("point_of_interest")]
	public PointOfInterestEnum PointOfInterest;
}
