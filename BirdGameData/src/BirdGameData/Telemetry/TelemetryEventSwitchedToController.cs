/*
 * Telemetry event controller_used naming the controller, with "unknown" as the default when no
 * name is set.
 */
namespace BirdGameData.Telemetry;

using Newtonsoft.Json;
using WelteVikCore.Configuration;
using WelteVikCore.Telemetry;

[SerializedTypeId("controller_used")]
public class TelemetryEventSwitchedToController : TelemetryEvent
{
	[JsonProperty("controller_name")]
	public string ControllerName { get; set; } = "unknown";
}
