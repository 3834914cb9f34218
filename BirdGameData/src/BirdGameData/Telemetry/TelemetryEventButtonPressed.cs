/*
 * Telemetry event button_pressed with a free-text description that is empty, not null, by default.
 */
namespace BirdGameData.Telemetry;

using Newtonsoft.Json;
using WelteVikCore.Configuration;
using WelteVikCore.Telemetry;

[SerializedTypeId("button_pressed")]
public class TelemetryEventButtonPressed : TelemetryEvent
{
	[JsonProperty("description")]
	public string Description = string.Empty;
}
