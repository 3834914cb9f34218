/*
 * Telemetry event stored under the type id app_started, carrying the game locale, app version, OS,
 * device, rendering driver and argument lists as JSON fields.
 */
namespace BirdGameData.Telemetry;

using System;
using Newtonsoft.Json;
using WelteVik.Generated;
using WelteVikCore.Configuration;
using WelteVikCore.Core;
using WelteVikCore.Telemetry;

[SerializedTypeId("app_started")]
public class TelemetryEventAppStarted : TelemetryEvent
{
	[JsonProperty("game_locale")]
	public LocaleEnum GameLocale;

	[JsonProperty("app_version")]
	public WelteVikVersion Version { get; init; } = new WelteVikVersion();

	/// <summary>
	/// Device and OS strings default to "unknown", so fields left unset serialize as that text
	/// rather than null.
	/// </summary>
	[JsonProperty("os_name")]
	public string OperatingSystemName { get; init; } = "unknown";

	[JsonProperty("device_model")]
	public string DeviceModel { get; init; } = "unknown";

	[JsonProperty("device_language")]
	public string DeviceLanguage = "unknown";

	[JsonProperty("rendering_driver")]
	public string RenderingDriver = "unknown";
	
	/// <summary>
	/// Both argument arrays default to empty, so unset lists serialize as [] rather than null.
	/// </summary>
	[JsonProperty("true_args")]
	public string[] TrueArgs { get; init; } = Array.Empty<string>();

	[JsonProperty("user_args")]
	public string[] UserArgs { get; init; } = Array.Empty<string>();
}
