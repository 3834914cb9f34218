/*
 * Telemetry event locale_changed carrying the locale as its only JSON field.
 */
namespace BirdGameData.Telemetry;

using Newtonsoft.Json;
using WelteVik.Generated;
using WelteVikCore.Configuration;
using WelteVikCore.Telemetry;

[SerializedTypeId("locale_changed")]
public class TelemetryEventLocaleChanged : TelemetryEvent
{
	[JsonProperty("locale")]
	public LocaleEnum Locale { get; set; }
}
