/*
 * Telemetry event error_black_screen with an optional screenshot that stays null unless supplied
 * at creation.
 */
namespace BirdGameData.Telemetry;

using BirdGameData.Serialization;
using Newtonsoft.Json;
using WelteVikCore.Configuration;
using WelteVikCore.Telemetry;

[SerializedTypeId("error_black_screen")]
public class TelemetryEventErrorBlackScreen : TelemetryEvent
{
	[JsonProperty("screenshot")]
	public SerializedImage? Screenshot { get; init; } = null;
}
